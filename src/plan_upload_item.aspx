<%@ Page Title="Plan Release" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_upload_item.aspx.cs" Inherits="edicenter.plan_upload_item" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <p>Company: <asp:Label ID="lblCompany" runat="server" /> Vender: <asp:Label ID="lblVender" runat="server" />
       MRP: <asp:Label ID="lblMRP" runat="server" /> Plant: <asp:Label ID="lblPlant" runat="server" />
       SA: <asp:Label ID="lblSANo" runat="server" /> Event: <asp:Label ID="lblEvent" runat="server" />
       <asp:Label ID="lblDateFrm" runat="server" /> to <asp:Label ID="lblDateTo" runat="server" /></p>
    <p><asp:Button ID="btnMailA2" runat="server" Text="Send Format A-02 to vender" OnClick="btnMailA2_Click" />
       <asp:Button ID="btnLoadA1" runat="server" Text="Download plan (colours)" OnClick="btnLoadA1_Click" />
       <asp:Button ID="btnLoadA2" runat="server" Text="Download plan" OnClick="btnLoadA2_Click" /></p>
    <asp:Label ID="lblResultSearch" runat="server" />
    <table>
        <tr><th>Item</th><th>Material</th><th>Article</th><th>Description</th><th>Unit</th></tr>
        <asp:Repeater ID="myRepeater" runat="server">
            <ItemTemplate>
                <tr><td><a href='plan_upload_seq.aspx?DC=<%# HttpUtility.UrlEncode(Eval("Item").ToString().Trim()) %>'><%# HttpUtility.HtmlEncode(Eval("Item")) %></a></td>
                    <td><%# HttpUtility.HtmlEncode(Eval("MatNo")) %></td><td><%# HttpUtility.HtmlEncode(Eval("ArticleMat")) %></td>
                    <td><%# HttpUtility.HtmlEncode(Eval("Description")) %></td><td><%# HttpUtility.HtmlEncode(Eval("Unit")) %></td></tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
