<%@ Page Title="Insert Invoice" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_invoice_home.aspx.cs" Inherits="edicenter.plan_invoice_home" %>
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
    <br />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnDownload" runat="server" Text="Download Excel" OnClick="btnDownload_Click" />
    <asp:Button ID="btnUpExcel" runat="server" Text="Upload Excel" OnClick="btnUpExcel_Click" />
    <asp:FileUpload ID="FileUpload1" runat="server" />
    <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate>
            <table id="tblInvoiceSA">
                <tr><th>No.</th><th>SA No.</th><th>Vender</th><th>Company</th><th>Qty</th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr>
                    <td><%# Container.ItemIndex + 1 %></td>
                    <td><a href='plan_invoice_item.aspx?DC=<%# HttpUtility.UrlEncode(valueTB[Container.ItemIndex * 5 + 1].ToString()) %>'><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 5 + 1]) %></a></td>
                    <td><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 5 + 2]) %></td>
                    <td><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 5 + 3]) %></td>
                    <td><%# Text_Qty(valueTB[Container.ItemIndex * 5 + 4].ToString()) %></td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
</asp:Content>
