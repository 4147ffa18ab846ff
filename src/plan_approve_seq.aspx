<%@ Page Title="Plan Approve" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_approve_seq.aspx.cs" Inherits="edicenter.plan_approve_seq" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="Label20" runat="server" Text="Manager" /> <asp:Label ID="lblMGName" runat="server" />
    <asp:Label ID="Label22" runat="server" Text="Plant" /> <asp:Label ID="lblPlant" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA No" /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="Label13" runat="server" Text="Item" /> <asp:Label ID="lblItem" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> <asp:Label ID="lblTo" runat="server" Text="To" /> <asp:Label ID="lblDateTo" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnDLAll" runat="server" Text="Export Excel" OnClick="btnDLAll_Click" />
    <asp:Button ID="btnApproveAll" runat="server" Text="Approve" OnClick="btnApproveAll_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table id="tblSeq"><tr><th>No.</th><th>Item</th><th>Seq</th><th>Location</th><th>Plant</th><th>Article</th><th>Material</th><th>Description</th><th>Date</th><th>Time</th><th>Qty</th><th>Vender Qty</th><th>Unit</th><th>Price</th><th>Total</th><th>Reschedule</th><th>Status</th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr class="line" id='row<%# ID_indexes_plant(Container.DataItem) %>'>
                <td><%# Text_CheckColumn(8, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(1, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(2, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(19, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(7, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(12, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(9, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(4, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="date"><%# Text_CheckColumn(3, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(14, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="qty"><%# Text_Qty(Text_CheckColumn(5, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# Text_VenderQty(Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(6, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="price"><%# Text_Price(Container.DataItem) %></td>
                <td class="total"><%# Text_TotalPrice(Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(20, Session["event_f"].ToString(), Container.DataItem) %> <%# Text_CheckColumn(21, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="status"><%# Text_CheckVenderFirm(Container.DataItem) %></td>
                <td><input type='<%# Button_CheckModify(Container.DataItem) %>' value='<%# Text_CheckModify(Container.DataItem) %>' onclick="location.href='plan_revise_mgr.aspx?DC=<%# ID_indexes(Container.DataItem) %>'" /></td>
            </tr><%# (bfUpAll += Convert.ToInt32(Text_CheckBtnUpload(Button_CheckVenderFirm(Container.DataItem)))) < 0 ? "" : "" %>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
