<%@ Page Title="Log in" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="page_login_mp.aspx.cs" Inherits="edicenter.page_login_mp" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    User <asp:TextBox ID="txtUser" runat="server" />
    Password <asp:TextBox ID="txtPass" runat="server" TextMode="Password" />
    Plant
    <asp:DropDownList ID="ddlPlant" runat="server">
        <asp:ListItem Value="0000">Head office</asp:ListItem>
        <asp:ListItem Value="1001">1001</asp:ListItem>
        <asp:ListItem Value="1002">1002</asp:ListItem>
        <asp:ListItem Value="1003">1003</asp:ListItem>
        <asp:ListItem Value="1004">1004</asp:ListItem>
        <asp:ListItem Value="1005">1005</asp:ListItem>
        <asp:ListItem Value="1006">1006</asp:ListItem>
    </asp:DropDownList>
    <asp:Button ID="btnSubmit" runat="server" Text="Log in" OnClick="btnSubmit_Click" />
</asp:Content>
