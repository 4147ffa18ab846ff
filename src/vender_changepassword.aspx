<%@ Page Title="Change Password" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="vender_changepassword.aspx.cs" Inherits="edicenter.vender_changepassword" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblName" runat="server" Text="Old password" /> <asp:TextBox ID="txtOldPass" runat="server" TextMode="Password" />
    <asp:Label ID="Label2" runat="server" Text="New password" /> <asp:TextBox ID="txtNewPass" runat="server" TextMode="Password" />
    <asp:Label ID="Label3" runat="server" Text="Confirm new password" /> <asp:TextBox ID="txtConNewPass" runat="server" TextMode="Password" />
    <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="btnUpdate_Click" />
</asp:Content>
