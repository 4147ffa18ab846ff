<%@ Page Title="Shipping List Preview" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_previewpdf.aspx.cs" Inherits="edicenter.plan_previewpdf" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblMRP" runat="server" /> <asp:Label ID="lblMRPName" runat="server" /> <asp:Label ID="lblPlant" runat="server" />
    <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDate" runat="server" /> <asp:Label ID="lblTime" runat="server" /> <asp:Label ID="lblRound" runat="server" />
    <br />
    <asp:Button ID="btnDLAll" runat="server" Text="Excel" OnClick="btnDLAll_Click" />
    <asp:Button ID="btnDLSH" runat="server" Text="Shipping" OnClick="btnDLSH_Click" />
    <asp:Button ID="btnDLLB" runat="server" Text="Label" OnClick="btnDLLB_Click" />
    <asp:Button ID="btnDLCommon" runat="server" Text="Shipping and Label" OnClick="btnDLCommon_Click" />
    <asp:Button ID="btnPreview" runat="server" Text="Preview" OnClick="btnPreview_Click" />
    <asp:Button ID="btnSendMailSB" runat="server" Text="Send to vender" OnClick="btnSendMailSB_Click" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate>
            <table id="tblRoundLines">
                <tr><th>Item</th><th>Seq</th><th>Date</th><th>Time</th><th>Vender Date</th><th>Vender Time</th><th>Vender Qty</th><th>Location</th><th>Material</th><th>Article</th><th>Description</th><th>Qty</th><th>Unit</th><th>Status</th><th></th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr style='color:<%# Text_Color(Container.DataItem) %>'>
                    <td><%# Text_CheckColumn(1, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(2, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(3, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(13, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(15, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(14, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(16, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# HttpUtility.HtmlEncode(SaveLocation(Text_CheckColumn(17, Session["event_f"].ToString(), Container.DataItem))) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(9, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(12, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(4, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# Text_CheckColumn(5, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(6, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# Text_CheckVenderFirm(Container.DataItem) %></td>
                    <td><input type='<%# Button_CheckModify(Container.DataItem) %>' value='<%# Text_CheckModify(Container.DataItem) %>' onclick="location.href='plan_revise_mrp.aspx?DC=<%# ID_indexes(Container.DataItem) %>'" /></td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
</asp:Content>
