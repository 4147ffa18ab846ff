<%@ Page Title="Revisions" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_revise_mrp.aspx.cs" Inherits="edicenter.plan_revise_mrp" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA No." /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="Label13" runat="server" Text="Item" /> <asp:Label ID="lblItem" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <br />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate>
            <table id="tblRevisions">
                <tr><th>No.</th><th>SA No</th><th>Item</th><th>Seq</th><th>Location</th><th>Plant</th><th>Article</th><th>Description</th><th>Date</th><th>Time</th><th>Qty</th><th>Unit</th><th>Vender Date</th><th>Vender Time</th><th>Vender Qty</th><th>MRP</th><th>MRP Name</th><th>Work date</th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr>
                    <td><%# Text_CheckColumn(11, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(0, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(1, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(2, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(3, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# Text_CheckColumn(4, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(5, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(6, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# Text_CheckColumn(8, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(7, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(9, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(10, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# Text_CheckColumn(13, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(12, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(14, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# Text_CheckColumn(15, Session["event_f"].ToString(), Container.DataItem) %></td>
                    <td><%# HttpUtility.HtmlEncode(Text_CheckColumn(16, Session["event_f"].ToString(), Container.DataItem)) %></td>
                    <td><%# Text_CheckColumn(17, Session["event_f"].ToString(), Container.DataItem) %></td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
</asp:Content>
