<%@ Page Title="Shipping round" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_vender_label_seql.aspx.cs" Inherits="edicenter.plan_vender_labe_seql" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA" /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblRound" runat="server" /> <asp:Label ID="lblDate" runat="server" /> <asp:Label ID="lblTime" runat="server" />
    <asp:Button ID="btnDLAll" runat="server" Text="Excel" OnClick="btnDLAll_Click" />
    <asp:Button ID="btnDLSH" runat="server" Text="Shipping list" OnClick="btnDLSH_Click" />
    <asp:Button ID="btnDLLB" runat="server" Text="Label" OnClick="btnDLLB_Click" />
    <asp:Button ID="btnDLCommon" runat="server" Text="Shipping list and label" OnClick="btnDLCommon_Click" />
    <asp:Button ID="btnPreview" runat="server" Text="Preview" OnClick="btnPreview_Click" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <table>
        <asp:Repeater ID="myRepeater" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(1, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(2, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(3, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(13, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(9, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(12, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(4, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(5, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(6, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(7, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(14, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(15, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(16, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(SaveMRPControl(Text_CheckColumn(10, Convert.ToString(Session["event_f"]), Container.DataItem))) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(11, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(SaveLocation(Text_CheckColumn(17, Convert.ToString(Session["event_f"]), Container.DataItem))) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckVenderFirm(Container.DataItem)) %></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
