<%@ Page Title="Insert Invoice - Lines" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_invoice.aspx.cs" Inherits="edicenter.plan_invoice" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" />
    <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA No." />
    <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="Label13" runat="server" Text="Item" />
    <asp:Label ID="lblItem" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" />
    <asp:Label ID="lblTo" runat="server" Text="To" />
    <asp:Label ID="lblDateTo" runat="server" />
    <br />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnDL" runat="server" Text="Download Excel" OnClick="btnDL_Click" />
    <asp:Button ID="btnUpExcel" runat="server" Text="Upload Excel" OnClick="btnUpExcel_Click" />
    <asp:FileUpload ID="FileUpload1" runat="server" />
    <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate>
            <table id="tblInvoiceLine">
                <tr><th>No.</th><th>SA No.</th><th>Item</th><th>Seq</th><th>Article</th><th>Description</th><th>Location</th><th>Plant</th><th>MRP time</th><th>MRP date</th><th>MRP qty</th><th>Unit</th><th>Vender time</th><th>Vender date</th><th>Vender qty</th><th>MRP</th><th>Status</th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr id='<%# ID_indexes(Container.DataItem) %>'>
                    <td><%# Container.ItemIndex + 1 %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(0, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(1, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(2, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(10, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(4, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(13, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(7, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(9, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(3, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(5, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(6, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><input type="text" id='time<%# Value_ID_DIV(Container.DataItem) %>' value='<%# HttpUtility.HtmlAttributeEncode(Value_TxtTime(Container.DataItem)) %>' <%# ReadOnly_TimeDate(Container.DataItem) %> /></td>
                    <td><input type="text" id='date<%# Value_ID_DIV(Container.DataItem) %>' value='<%# HttpUtility.HtmlAttributeEncode(Value_TxtDate(Container.DataItem)) %>' <%# ReadOnly_TimeDate(Container.DataItem) %> /></td>
                    <td><input type="text" id='qty<%# Value_ID_DIV(Container.DataItem) %>' value='<%# HttpUtility.HtmlAttributeEncode(Value_TxtQty(Container.DataItem)) %>' <%# ReadOnly_TxtQty(Container.DataItem) %> /></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(11, Session["event_f"].ToString(), Container.DataItem)) %> <%# HttpUtility.HtmlEncode(Text_CheckColumn(12, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# Text_CheckVenderFirm(Container.DataItem) %></td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
</asp:Content>
