<%@ Page Title="Plan Release" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_upload_home.aspx.cs" Inherits="edicenter.plan_upload_home" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    MRP <asp:Label ID="lblMRP" runat="server" />
    Plant <asp:Label ID="lblPlant" runat="server" />
    Vender ID <asp:TextBox ID="txtVender" runat="server" />
    <asp:DropDownList ID="ddlF" runat="server" />
    From <asp:TextBox ID="txtSearchDate" runat="server" />
    To <asp:TextBox ID="txtSearchDateLast" runat="server" />
    <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table><tr><th>SA No</th><th>Vender</th><th>Company</th><th>Qty</th><th></th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><%# Container.DataItem %></td>
                <td><%# valueTB[Container.ItemIndex * 4 + 1] %></td>
                <td><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 4 + 2]) %></td>
                <td><%# valueTB[Container.ItemIndex * 4 + 3] %></td>
                <td><a href='plan_upload_item.aspx?DC=<%# HttpUtility.UrlEncode(Container.DataItem.ToString()) %>'>Items</a></td>
                <td><a href='plan_mrp_label.aspx?DC=<%# HttpUtility.UrlEncode(Container.DataItem.ToString()) %>'>Labels</a></td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
