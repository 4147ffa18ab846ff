<%@ Page Title="Plan Approve" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_approve_item.aspx.cs" Inherits="edicenter.plan_approve_item" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="Label20" runat="server" Text="Manager" /> <asp:Label ID="lblMGName" runat="server" />
    <asp:Label ID="Label6" runat="server" Text="Plant" /> <asp:Label ID="lblPlant" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA No" /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> <asp:Label ID="lblTo" runat="server" Text="To" /> <asp:Label ID="lblDateTo" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table id="tblItem"><tr><th>Item</th><th>Article</th><th>Material</th><th>Description</th><th>Qty</th><th>Unit</th><th>Value</th><th>Status</th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr class="item">
                <td><a href='plan_approve_seq.aspx?DC=<%# valueTB[cntTB + 1] %>'><%# valueTB[cntTB + 1] %></a></td>
                <td><%# valueTB[cntTB + 2] %></td>
                <td><%# valueTB[cntTB + 3] %></td>
                <td><%# valueTB[cntTB + 4] %></td>
                <td class="qty"><%# Text_Qty(valueTB[cntTB + 5].ToString()) %></td>
                <td><%# valueTB[cntTB + 6] %></td>
                <td class="value"><%# Text_TotalPrice(valueTB[cntTB + 7].ToString()) %></td>
                <td><%# Text_UpStatus(Session["event_f"].ToString(), valueTB[cntTB + 8].ToString(), valueTB[cntTB + 9].ToString(), valueTB[cntTB + 10].ToString(), valueTB[cntTB + 12].ToString(), valueTB[cntTB + 13].ToString()) %></td>
            </tr><%# (cntTB += 16) < 0 ? "" : "" %>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
