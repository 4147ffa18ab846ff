<%@ Page Title="Plan Approve" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_approve_home.aspx.cs" Inherits="edicenter.plan_approve_home" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblPlant" runat="server" Text="Plant" />
    <asp:TextBox ID="txtPlant" runat="server" />
    <asp:Label ID="Label6" runat="server" Text="Vender ID" />
    <asp:TextBox ID="txtVender" runat="server" />
    <asp:DropDownList ID="ddlF" runat="server" />
    <asp:Label ID="lblFrom" runat="server" Text="From" />
    <asp:TextBox ID="txtSearchDate" runat="server" />
    <asp:ImageButton ID="imgCalendar" runat="server" AlternateText="Calendar" OnClick="imgCalendar_Click" />
    <asp:Calendar ID="Calendar" runat="server" OnSelectionChanged="Calendar_SelectionChanged" OnVisibleMonthChanged="Calendar_VisibleMonthChanged" />
    <asp:Label ID="lblTo" runat="server" Text="To" />
    <asp:TextBox ID="txtSearchDateLast" runat="server" />
    <asp:ImageButton ID="imgCalendar2" runat="server" AlternateText="Calendar" OnClick="imgCalendar2_Click" />
    <asp:Calendar ID="Calendar2" runat="server" OnSelectionChanged="Calendar2_SelectionChanged" OnVisibleMonthChanged="Calendar2_VisibleMonthChanged" />
    <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnApproveAll" runat="server" Text="Approve All" OnClick="btnApproveAll_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table id="tblSA"><tr><th>SA No</th><th>Vender ID</th><th>Company</th><th>Qty</th><th>Value</th><th>Status</th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr class="sa">
                <td><a href='plan_approve_item.aspx?DC=<%# valueTB[cntTB + 1] %>'><%# valueTB[cntTB + 1] %></a></td>
                <td><%# valueTB[cntTB + 2] %></td>
                <td><%# valueTB[cntTB + 3] %></td>
                <td class="qty"><%# Text_Qty(valueTB[cntTB + 4].ToString()) %></td>
                <td class="value"><%# Text_Qty(valueTB[cntTB + 5].ToString()) %></td>
                <td><%# Text_StatusApprove(Session["event_f"].ToString(), valueTB[cntTB + 6].ToString()) %></td>
                <td>
                    <input type='<%# Type_StatusApprove(Session["event_f"].ToString(), valueTB[cntTB + 6].ToString()) %>' value="Approve" onclick="location.href='plan_approve_item.aspx?DC=<%# valueTB[cntTB + 1] %>'" />
                    <input type='<%# Type_StatusShip(Session["event_f"].ToString()) %>' value="Ship" onclick="location.href='plan_mgr_label.aspx?DC=<%# valueTB[cntTB + 1] %>'" />
                </td>
            </tr><%# (cntTB += 10) < 0 ? "" : "" %>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
