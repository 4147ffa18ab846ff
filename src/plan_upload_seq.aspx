<%@ Page Title="Plan Release Lines" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_upload_seq.aspx.cs" Inherits="edicenter.plan_upload_seq" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <%-- The row actions below check these flags; page_qtylock, MP_Cancel, MP_Confirm and MP_Confirm_New reset them after one use. --%>
    <% Session["ShowPageLK"] = "1"; Session["ShowPageMPCancel"] = "1"; Session["ShowPageMPConfirm"] = "1"; Session["ShowPageMGConfirm"] = "1"; %>
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="Label6" runat="server" Text="MRP" /> <asp:Label ID="lblMRP" runat="server" />
    <asp:Label ID="Label20" runat="server" Text="Name" /> <asp:Label ID="lblMRPName" runat="server" />
    <asp:Label ID="Label22" runat="server" Text="Plant" /> <asp:Label ID="lblPlant" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA No" /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="Label13" runat="server" Text="Item" /> <asp:Label ID="lblItem" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> <asp:Label ID="lblTo" runat="server" Text="to" /> <asp:Label ID="lblDateTo" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnDLAll" runat="server" Text="Export Excel" OnClick="btnDLAll_Click" />
    <asp:Button ID="btnUploadAll" runat="server" Text="Release All" OnClick="btnUploadAll_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate>
            <table>
            <tr><th>FileNo</th><th>Item</th><th>Seq</th><th>Date</th><th>Time</th><th>Location</th><th>Plant</th><th>Article</th><th>Material</th><th>Description</th><th>Qty</th><th>Unit</th>
                <th>Reschedule</th><th>Reschedule Status</th><th>Vender Time</th><th>Vender Date</th><th>Vender Qty</th><th>Status</th><th></th></tr>
        </HeaderTemplate>
        <ItemTemplate>
            <tr style='color:<%# Text_Color(Container.DataItem) %>'>
                <td><%# Text_CheckColumn(8, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(1, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(2, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(3, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(13, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(17, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# Text_CheckColumn(7, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(12, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(9, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(4, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# Text_CheckColumn(5, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(6, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# Text_CheckColumn(18, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(19, Session["event_f"].ToString(), Container.DataItem)) %></td>
                <td><%# Text_CheckColumn(14, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(15, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckColumn(16, Session["event_f"].ToString(), Container.DataItem) %></td>
                <td><%# Text_CheckVenderFirm(Container.DataItem) %></td>
                <td><%# (bfUpAll += Convert.ToInt32(Text_CheckBtnUpload(Button_CheckVenderFirm(Container.DataItem)))) < 0 ? "" : "" %>
                    <input type='<%# Button_CheckModify(Container.DataItem) %>' value='<%# Text_CheckModify(Container.DataItem) %>' onclick="window.open('plan_revise_mrp.aspx?DC=<%# ID_indexes(Container.DataItem) %>','_self')" />
                    <input type='<%# Button_CheckQtyLk(Session["event_f"].ToString(), Container.DataItem) %>' value='<%# Text_CheckQtyLk(Session["event_f"].ToString(), Container.DataItem) %>' onclick="window.open('page_qtylock.aspx?id=<%# ID_indexes(Container.DataItem) %>','_self')" />
                    <input type='<%# Button_CancelFirm(Container.DataItem) %>' value='Cancel' onclick="if (confirm('Press Button Yes to Confirm?')) window.open('MP_Cancel.aspx?id=<%# ID_indexes(Container.DataItem) %>','_self')" />
                    <input type='<%# Button_CheckVenderFirm(Container.DataItem) %>' value='Confirm' onclick="if (confirm('Press Button Yes to Confirm?')) window.open('MP_Confirm.aspx?id=<%# ID_indexes_plant(Container.DataItem) %>','_self')" />
                    <input type='<%# Session["event_f"].ToString() == "FA" ? Button_CheckVenderFirm(Container.DataItem) : "hidden" %>' value='Release SA' onclick="if (confirm('Press Button Yes to Confirm?')) window.open('MP_Confirm_New.aspx?id=<%# ID_indexes(Container.DataItem) %>','_self')" />
                </td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
