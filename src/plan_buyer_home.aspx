<%@ Page Title="Plan Approve" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_buyer_home.aspx.cs" Inherits="edicenter.plan_buyer_home" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    Plant <asp:TextBox ID="txtPlant" runat="server" />
    Vender <asp:TextBox ID="txtVender" runat="server" />
    <asp:DropDownList ID="ddlF" runat="server" />
    From <asp:TextBox ID="txtSearchDate" runat="server" />
    <asp:ImageButton ID="imgCalendar" runat="server" AlternateText="Calendar" OnClick="imgCalendar_Click" />
    <asp:Calendar ID="Calendar" runat="server" OnSelectionChanged="Calendar_SelectionChanged" OnVisibleMonthChanged="Calendar_VisibleMonthChanged" />
    To <asp:TextBox ID="txtSearchDateLast" runat="server" />
    <asp:ImageButton ID="imgCalendar2" runat="server" AlternateText="Calendar" OnClick="imgCalendar2_Click" />
    <asp:Calendar ID="Calendar2" runat="server" OnSelectionChanged="Calendar2_SelectionChanged" OnVisibleMonthChanged="Calendar2_VisibleMonthChanged" />
    <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnApproveAll" runat="server" Text="Approve All" OnClick="btnApproveAll_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table><tr><th>SA No</th><th>Vender</th><th>Company</th><th>Qty</th><th>Amount</th><th>Status</th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><a href='plan_buyer_item.aspx?DC=<%# valueTB[Container.ItemIndex * 10 + 1] %>'><%# valueTB[Container.ItemIndex * 10 + 1] %></a></td>
                <td><%# valueTB[Container.ItemIndex * 10 + 2] %></td>
                <td><%# valueTB[Container.ItemIndex * 10 + 3] %></td>
                <td class="qty"><%# Text_Qty(valueTB[Container.ItemIndex * 10 + 4].ToString()) %></td>
                <td class="amount"><%# Text_Qty(valueTB[Container.ItemIndex * 10 + 5].ToString()) %></td>
                <td><%# Text_StatusApprove(Session["event_f"].ToString(), valueTB[Container.ItemIndex * 10 + 6].ToString()) %></td>
                <td>
                    <input type='<%# Type_StatusApprove(Session["event_f"].ToString(), valueTB[Container.ItemIndex * 10 + 6].ToString()) %>' value="Approve" onclick="window.open('plan_buyer_item.aspx?DC=<%# valueTB[Container.ItemIndex * 10 + 1] %>','_self')" />
                    <input type='<%# Type_StatusShip(Session["event_f"].ToString()) %>' value="Shipping/Label" onclick="window.open('plan_pc_label.aspx?DC=<%# valueTB[Container.ItemIndex * 10 + 1] %>','_self')" />
                </td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
