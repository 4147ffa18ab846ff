<%@ Page Title="Invoice Report" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="REPORT_MRP.aspx.cs" Inherits="edicenter.report_invoice_mrp" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="Label6" runat="server" Text="MRP" />
    <asp:TextBox ID="txtMrpControl" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" />
    <asp:TextBox ID="txtVender" runat="server" />
    <asp:Label ID="Label12" runat="server" Text="Plant" />
    <asp:TextBox ID="txtPlant" runat="server" />
    <asp:DropDownList ID="ddlF" runat="server" />
    <asp:Label ID="lblFrom" runat="server" Text="From" />
    <input type="text" name="_dateFrm" value="<%: tdatefrm %>" />
    <asp:TextBox ID="txtSearchDate" runat="server" />
    <asp:ImageButton ID="imgCalendar" runat="server" AlternateText="Calendar" OnClick="imgCalendar_Click" />
    <asp:Calendar ID="Calendar" runat="server" OnSelectionChanged="Calendar_SelectionChanged" OnVisibleMonthChanged="Calendar_VisibleMonthChanged" />
    To
    <input type="text" name="_dateTo" value="<%: tdateto %>" />
    <asp:TextBox ID="txtSearchDateLast" runat="server" />
    <asp:ImageButton ID="imgCalendar2" runat="server" AlternateText="Calendar" OnClick="imgCalendar2_Click" />
    <asp:Calendar ID="Calendar2" runat="server" OnSelectionChanged="Calendar2_SelectionChanged" OnVisibleMonthChanged="Calendar2_VisibleMonthChanged" />
    <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <rsweb:ReportViewer ID="ReportViewer1" runat="server" />
</asp:Content>
