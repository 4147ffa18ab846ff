<%@ Page Title="Delivery Report" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="DeliveryReport.aspx.cs" Inherits="edicenter.DeliveryReport" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:UpdatePanel ID="UpdatePanel2" runat="server">
        <ContentTemplate>
            <asp:Label ID="lblHeadOverview" runat="server" Text="Overview" />
            <asp:Label ID="lblFrom2" runat="server" Text="From" />
            <asp:TextBox ID="txtSearchDate2" runat="server" />
            <asp:ImageButton ID="imgCalendar3" runat="server" AlternateText="Calendar" OnClick="imgCalendar3_Click" />
            <asp:Calendar ID="Calendar3" runat="server" OnSelectionChanged="Calendar3_SelectionChanged" OnVisibleMonthChanged="Calendar3_VisibleMonthChanged" />
            <asp:Label ID="lblTo2" runat="server" Text="To" />
            <asp:TextBox ID="txtSearchDateLast2" runat="server" />
            <asp:ImageButton ID="imgCalendar4" runat="server" AlternateText="Calendar" OnClick="imgCalendar4_Click" />
            <asp:Calendar ID="Calendar4" runat="server" OnSelectionChanged="Calendar4_SelectionChanged" OnVisibleMonthChanged="Calendar4_VisibleMonthChanged" />
            <asp:Button ID="btnSearchOverview" runat="server" Text="Search" OnClick="btnSearchOverview_Click" />
            <asp:Button ID="btnClearOverview" runat="server" Text="Clear" OnClick="btnClearOverview_Click" />
            <asp:Label ID="lblResult1" runat="server" />
            <asp:Chart ID="Chart1" runat="server">
                <Titles><asp:Title Name="Title1" /></Titles>
                <Series><asp:Series Name="Default" /></Series>
                <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
                <Legends><asp:Legend Name="Legend1" /></Legends>
            </asp:Chart>
            <asp:Label ID="lblOV_KK" runat="server" />
            <asp:Label ID="lblOV_KM23" runat="server" />
            <asp:Label ID="lblOV_MPI" runat="server" />
            <asp:Label ID="lblOV_RJN" runat="server" />
            <asp:Label ID="lblOV_Banpho" runat="server" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel3" runat="server">
        <ContentTemplate>
            <asp:Label ID="lblHeadBy" runat="server" Text="Search by" />
            <asp:Label ID="lblPlant" runat="server" Text="Plant" />
            <asp:DropDownList ID="ddlPlant" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlPlant_SelectedIndexChanged" />
            <asp:Label ID="lblMRP" runat="server" Text="MRP" />
            <asp:DropDownList ID="ddlMRP" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlMRP_SelectedIndexChanged" />
            <asp:Label ID="lblVender" runat="server" Text="Vender" />
            <asp:DropDownList ID="ddlVender" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlVender_SelectedIndexChanged" />
            <asp:Label ID="lblMat" runat="server" Text="Material" />
            <asp:DropDownList ID="ddlMat" runat="server" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:Label ID="lblFrom" runat="server" Text="From" />
            <asp:TextBox ID="txtSearchDate" runat="server" />
            <asp:ImageButton ID="imgCalendar" runat="server" AlternateText="Calendar" OnClick="imgCalendar_Click" />
            <asp:Calendar ID="Calendar" runat="server" OnSelectionChanged="Calendar_SelectionChanged" OnVisibleMonthChanged="Calendar_VisibleMonthChanged" />
            <asp:Label ID="lblTo" runat="server" Text="To" />
            <asp:TextBox ID="txtSearchDateLast" runat="server" />
            <asp:ImageButton ID="imgCalendar2" runat="server" AlternateText="Calendar" OnClick="imgCalendar2_Click" />
            <asp:Calendar ID="Calendar2" runat="server" OnSelectionChanged="Calendar2_SelectionChanged" OnVisibleMonthChanged="Calendar2_VisibleMonthChanged" />
            <asp:Button ID="btnSearchBy" runat="server" Text="Search" OnClick="btnSearchBy_Click" />
            <asp:Label ID="lblResult2" runat="server" />
            <asp:Chart ID="Chart2" runat="server">
                <Series><asp:Series Name="Default" /></Series>
                <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
                <Legends><asp:Legend Name="Legend1" /></Legends>
            </asp:Chart>
            <rsweb:ReportViewer ID="ReportViewer1" runat="server" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
