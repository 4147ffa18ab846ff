<%@ Page Title="Plan Forecast & Firm" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_order_home_new.aspx.cs" Inherits="edicenter.plan_order_home_new" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:DropDownList ID="ddlF" runat="server" />
    From <asp:TextBox ID="txtSearchDate" runat="server" />
    To <asp:TextBox ID="txtSearchDateLast" runat="server" />
    <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <table>
        <asp:Repeater ID="myRepeater" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Container.ItemIndex + 1 %></td>
                    <td><%# HttpUtility.HtmlEncode(Eval("SANo_")) %></td>
                    <td><%# HttpUtility.HtmlEncode(Eval("Item_")) %></td>
                    <td><%# HttpUtility.HtmlEncode(Eval("Company_")) %></td>
                    <td><a href='plan_order.aspx?DC=<%# HttpUtility.UrlEncode(Eval("SANo_").ToString().Trim() + Eval("Item_").ToString().Trim()) %>'>Plan</a></td>
                    <td><%# showLabel ? "<a href='plan_vender_label.aspx?DC=" + HttpUtility.UrlEncode(Eval("SANo_").ToString().Trim()) + "'>Label</a>" : "" %></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
