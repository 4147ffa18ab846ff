<%@ Page Title="Plan Approve Lines" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_buyer_seq.cs" Inherits="edicenter.plan_buyer_seq" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblMGName" runat="server" />
    Plant <asp:Label ID="lblPlant" runat="server" />
    Vender <asp:Label ID="lblVender" runat="server" />
    SA <asp:Label ID="lblSANo" runat="server" />
    Item <asp:Label ID="lblItem" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> - <asp:Label ID="lblDateTo" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnDLAll" runat="server" Text="Excel" OnClick="btnDLAll_Click1" />
    <asp:Button ID="btnApproveAll" runat="server" Text="Approve" OnClick="btnApproveAll_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table><tr><th>File No</th><th>Item</th><th>Seq</th><th>Date</th><th>Time</th><th>Material</th><th>Description</th><th>Qty</th><th>Unit</th><th>Vender Date</th><th>Vender Time</th><th>Vender Qty</th><th>Location</th><th>Price</th><th>Amount</th><th>Status</th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><%# ID_indexes(Container.DataItem) %></td>
                <td><%# Text_CheckColumn(1, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(2, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(3, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(14, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(9, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(4, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="qty"><%# Text_CheckColumn(5, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(6, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(15, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(16, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_VenderQty(Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(19, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="price"><%# Text_Price(Container.DataItem) %></td>
                <td class="amount"><%# Text_TotalPrice(Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="status"><%# Text_CheckVenderFirm(Container.DataItem) %></td>
                <td>
                    <%# (bfUpAll += Convert.ToInt32(Text_CheckBtnUpload(Button_CheckVenderFirm(Container.DataItem)))) < 0 ? "" : "" %>
                    <input type='<%# Button_CancelFirm(Session["event_f"].ToString(), Container.DataItem) %>' value="Cancel" onclick="if (confirm('Cancel?')) window.open('BU_Cancel.aspx?id=<%# ID_indexes(Container.DataItem) %>','_self')" />
                </td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
