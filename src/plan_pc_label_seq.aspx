<%@ Page Title="Shipping Round" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_pc_label_seq.aspx.cs" Inherits="edicenter.plan_pc_label_seq" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblMGName" runat="server" />
    Plant <asp:Label ID="lblPlant" runat="server" />
    Vender <asp:Label ID="lblVender" runat="server" />
    SA <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblRound" runat="server" />
    <asp:Label ID="lblDate" runat="server" />
    <asp:Label ID="lblTime" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnDLAll" runat="server" Text="Excel" OnClick="btnDLAll_Click" />
    <asp:Button ID="btnDLSH" runat="server" Text="Shipping" OnClick="btnDLSH_Click" />
    <asp:Button ID="btnDLLB" runat="server" Text="Label" OnClick="btnDLLB_Click" />
    <asp:Button ID="btnDLCommon" runat="server" Text="Shipping and Label" OnClick="btnDLCommon_Click" />
    <asp:Button ID="btnPreview" runat="server" Text="Preview" OnClick="btnPreview_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table><tr><th>File No</th><th>Item</th><th>Seq</th><th>Date</th><th>Time</th><th>Vender Date</th><th>Vender Time</th><th>Plant</th><th>Material</th><th>Description</th><th>Qty</th><th>Vender Qty</th><th>Unit</th><th>Location</th><th>MRP</th><th>Status</th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><%# ID_indexes(Container.DataItem) %></td>
                <td><%# Text_CheckColumn(1, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(2, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(3, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(13, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(15, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(14, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# SavePlant(Text_CheckColumn(7, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# Text_CheckColumn(9, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(4, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="qty"><%# Text_CheckColumn(5, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(16, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(6, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td class="location"><%# SaveLocation(Text_CheckColumn(17, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td class="mrp"><%# SaveMRPControl(Text_CheckColumn(10, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# Text_CheckVenderFirm(Container.DataItem) %></td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
