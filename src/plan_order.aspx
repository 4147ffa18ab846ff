<%@ Page Title="Plan" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_order.aspx.cs" Inherits="edicenter.plan_order" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA" /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="Label13" runat="server" Text="Item" /> <asp:Label ID="lblItem" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> <asp:Label ID="lblTo" runat="server" Text="-" /> <asp:Label ID="lblDateTo" runat="server" />
    <asp:Label ID="lblResultMonth" runat="server" />
    <asp:Button ID="btnDL" runat="server" Text="Download Excel" OnClick="btnDL_Click" />
    <asp:Button ID="btnUpExcel" runat="server" Text="Upload Excel" OnClick="btnUpExcel_Click" />
    <asp:FileUpload ID="FileUpload1" runat="server" />
    <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <table>
        <asp:Repeater ID="myRepeater" runat="server">
            <ItemTemplate>
                <tr id='row<%# ID_indexes(Container.DataItem) %>'>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(0, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(1, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(2, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(13, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(7, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(10, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(16, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(4, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(9, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(3, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(14, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(15, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(5, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(6, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(11, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(12, Convert.ToString(Session["event_f"]), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckVenderFirm(Container.DataItem)) %></td>
                    <td><input type="text" id='qty<%# Value_ID_DIV(Container.DataItem) %>' value='<%# HttpUtility.HtmlAttributeEncode(Value_TxtQty(Container.DataItem)) %>' <%# ReadOnly_TxtQty(Container.DataItem) %> /></td>
                    <td><input type="text" id='time<%# Value_ID_DIV(Container.DataItem) %>' value='<%# HttpUtility.HtmlAttributeEncode(Value_TxtTime(Container.DataItem)) %>' <%# ReadOnly_TimeDate(Container.DataItem) %> /></td>
                    <td><input type="text" id='date<%# Value_ID_DIV(Container.DataItem) %>' value='<%# HttpUtility.HtmlAttributeEncode(Value_TxtDate(Container.DataItem)) %>' <%# ReadOnly_TimeDate(Container.DataItem) %> /></td>
                    <td><input type='<%# Button_CheckVenderFirm(Container.DataItem) %>' value="Confirm" onclick="var i='<%# Value_ID_DIV(Container.DataItem) %>';location.href='Vender_Confirm.aspx?DC='+i+'?'+document.getElementById('qty'+i).value+'?'+document.getElementById('time'+i).value+'?'+document.getElementById('date'+i).value;" /></td>
                    <td><input type='<%# Button_CheckModify(Container.DataItem) %>' value='<%# Text_CheckModify(Container.DataItem) %>' onclick="location.href='plan_revise_vender.aspx?DC=<%# ID_indexes(Container.DataItem) %>';" /></td>
                    <td><a href='Vender_ExportExcel.aspx?DC=<%# ID_indexes(Container.DataItem) %>'>Excel</a></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
