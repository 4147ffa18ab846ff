<%@ Page Title="SA Order" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="download_sa.aspx.cs" Inherits="edicenter.download_sa" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" />
    <asp:TextBox ID="txtVender" runat="server" />
    <asp:DropDownList ID="ddl1" runat="server" />
    <asp:Button ID="Button1" runat="server" Text="Download" OnClick="Button1_Click" />
    <asp:Button ID="Button2" runat="server" Text="Download all venders" OnClick="Button2_Click" />
</asp:Content>
