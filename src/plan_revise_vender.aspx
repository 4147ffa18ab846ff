<%@ Page Title="Revise" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_revise_vender.aspx.cs" Inherits="edicenter.plan_revise_vender" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA" /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="Label13" runat="server" Text="Item" /> <asp:Label ID="lblItem" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <table>
        <asp:Repeater ID="myRepeater" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(0, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(1, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(2, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(3, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(4, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(5, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(6, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(7, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(8, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(9, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(10, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(12, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(13, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(14, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td class="mrp"><%# HttpUtility.HtmlEncode(Text_CheckColumn(15, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td class="mrpname"><%# HttpUtility.HtmlEncode(Text_CheckColumn(16, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(17, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
