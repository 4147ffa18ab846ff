<%@ Page Title="Plan Report" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="report_plan_vender.aspx.cs" Inherits="edicenter.report_plan_vender" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" />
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
    <rsweb:ReportViewer ID="ReportViewer1" runat="server" />
</asp:Content>
