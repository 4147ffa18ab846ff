<%@ Page Title="Shipping Round" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_mgr_label_seq.aspx.cs" Inherits="edicenter.plan_mgr_label_seq" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="Label6" runat="server" Text="Manager" /> <asp:Label ID="lblMGName" runat="server" />
    <asp:Label ID="Label22" runat="server" Text="Plant" /> <asp:Label ID="lblPlant" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA No" /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblRound" runat="server" /> <asp:Label ID="lblDate" runat="server" /> <asp:Label ID="lblTime" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnDLAll" runat="server" Text="Export Excel" OnClick="btnDLAll_Click" />
    <asp:Button ID="btnDLSH" runat="server" Text="Shipping List" OnClick="btnDLSH_Click" />
    <asp:Button ID="btnDLLB" runat="server" Text="Label" OnClick="btnDLLB_Click" />
    <asp:Button ID="btnDLCommon" runat="server" Text="Shipping List and Label" OnClick="btnDLCommon_Click" />
    <asp:Button ID="btnPreview" runat="server" Text="Preview" OnClick="btnPreview_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table id="tblShip"><tr><th>No.</th><th>Item</th><th>Seq</th><th>Location</th><th>Plant</th><th>Article</th><th>Material</th><th>Description</th><th>MRP</th><th>Date</th><th>Time</th><th>Qty</th><th>Unit</th><th>Vender Date</th><th>Vender Time</th><th>Vender Qty</th><th>Price</th><th>Reschedule</th><th>Status</th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr class="line" style='color:<%# Text_Color(Container.DataItem) %>'>
                <td><%# Text_CheckColumn(8, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(1, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(2, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# SaveLocation(Text_CheckColumn(17, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# SavePlant(Text_CheckColumn(7, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# Text_CheckColumn(12, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(9, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(4, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# SaveMRPControl(Text_CheckColumn(10, Session["event_f"].ToString(), Container.DataItem)) %> <%# Text_CheckColumn(11, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="date"><%# Text_CheckColumn(3, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(13, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="qty"><%# Text_CheckColumn(5, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(6, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(15, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(14, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(16, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="price"><%# Text_CheckColumn(20, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(18, Session["event_f"].ToString(), Container.DataItem) %> <%# Text_CheckColumn(19, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="status"><%# Text_CheckVenderFirm(Container.DataItem) %></td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
