<%@ Page Title="Plan Approve Item" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_buyer_item.aspx.cs" Inherits="edicenter.plan_buyer_item" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblMGName" runat="server" />
    Plant <asp:Label ID="lblPlant" runat="server" />
    Vender <asp:Label ID="lblVender" runat="server" />
    SA <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> - <asp:Label ID="lblDateTo" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table><tr><th>Item</th><th>Article</th><th>Material</th><th>Description</th><th>Qty</th><th>Unit</th><th>Price</th><th>Amount</th><th>Location</th><th>Status</th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><a href='plan_buyer_seq.aspx?DC=<%# valueTB[Container.ItemIndex * 16 + 1] %>'><%# valueTB[Container.ItemIndex * 16 + 1] %></a></td>
                <td><%# valueTB[Container.ItemIndex * 16 + 2] %></td>
                <td><%# valueTB[Container.ItemIndex * 16 + 3] %></td>
                <td><%# valueTB[Container.ItemIndex * 16 + 4] %></td>
                <td class="qty"><%# Text_Qty(valueTB[Container.ItemIndex * 16 + 5].ToString()) %></td>
                <td><%# valueTB[Container.ItemIndex * 16 + 6] %></td>
                <td class="price"><%# Text_Price(valueTB[Container.ItemIndex * 16 + 7].ToString(), valueTB[Container.ItemIndex * 16 + 5].ToString()) %></td>
                <td class="amount"><%# Text_TotalPrice(valueTB[Container.ItemIndex * 16 + 7].ToString()) %></td>
                <td><%# valueTB[Container.ItemIndex * 16 + 11] %></td>
                <td class="status"><%# Text_UpStatus(Session["event_f"].ToString(), valueTB[Container.ItemIndex * 16 + 8].ToString(), valueTB[Container.ItemIndex * 16 + 9].ToString(), valueTB[Container.ItemIndex * 16 + 10].ToString(), valueTB[Container.ItemIndex * 16 + 12].ToString(), valueTB[Container.ItemIndex * 16 + 13].ToString()) %></td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
