<%@ Page Title="Email" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="email.aspx.cs" Inherits="edicenter.email" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" />
    <asp:TextBox ID="txtVender" runat="server" />
    <asp:Label ID="lblMailx" runat="server" Text="Email" />
    <asp:TextBox ID="txtMail" runat="server" />
    <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
    <asp:Button ID="btnSearchAll" runat="server" Text="Search all" OnClick="btnSearchAll_Click" />
    <br />
    <asp:Label ID="lblAdd" runat="server" Text="Add email" />
    <asp:TextBox ID="txtAddmail" runat="server" />
    <asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
    <br />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnExcel" runat="server" Text="Export Excel" OnClick="btnExcel_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate>
            <table>
                <tr><th>ID</th><th>Vender ID</th><th>Email</th><th>New email</th><th></th><th></th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr>
                    <td><%# Text_CheckColumn(0, Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(1, Container.DataItem) %></td>
                    <td><%# Server.HtmlEncode(Text_CheckColumn(2, Container.DataItem)) %></td>
                    <td><input type="text" id="mail_<%# ID_indexes(Container.DataItem) %>" value="<%# Server.HtmlEncode(Value_TxtMail(Container.DataItem)) %>" /></td>
                    <td><a href="email_update.aspx?DC=<%# ID_indexes(Container.DataItem) %>?" onclick="location.href = this.getAttribute('href') + encodeURIComponent(document.getElementById('mail_<%# ID_indexes(Container.DataItem) %>').value); return false;">Edit</a></td>
                    <td><a href="email_delete.aspx?DC=<%# ID_indexes(Container.DataItem) %>?<%# Text_CheckColumn(1, Container.DataItem) %>" onclick="return confirm('Delete this email?');">Delete</a></td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
</asp:Content>
