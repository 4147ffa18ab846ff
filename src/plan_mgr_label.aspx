<%@ Page Title="Shipping Rounds" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_mgr_label.aspx.cs" Inherits="edicenter.plan_mgr_label" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="Label20" runat="server" Text="Manager" /> <asp:Label ID="lblMGName" runat="server" />
    <asp:Label ID="Label8" runat="server" Text="Plant" /> <asp:Label ID="lblPlant" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA No" /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> <asp:Label ID="lblTo" runat="server" Text="To" /> <asp:Label ID="lblDateTo" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table id="tblRound"><tr><th>Month</th><th>Date</th><th>Time</th><th>Round</th><th>Qty</th><th>Amount</th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr class="round">
                <td><%# valueTB[cntTB] %></td>
                <td><a href='plan_mgr_label_seq.aspx?DC=<%# ConvertDate(valueTB[cntTB + 1].ToString(), valueTB[cntTB + 2].ToString(), valueTB[cntTB + 3].ToString()) %>'><%# valueTB[cntTB + 1] %></a></td>
                <td><%# valueTB[cntTB + 2] %></td>
                <td><%# valueTB[cntTB + 3] %></td>
                <td class="qty"><%# Text_Qty(valueTB[cntTB + 4].ToString()) %></td>
                <td class="amount"><%# Text_Qty(valueTB[cntTB + 5].ToString()) %></td>
                <td><a href='plan_previewpdf_mgr.aspx?DC=<%# ConvertDate(valueTB[cntTB + 1].ToString(), valueTB[cntTB + 2].ToString(), valueTB[cntTB + 3].ToString()) %>' target="_blank">PDF</a></td>
            </tr><%# (cntTB += 6) < 0 ? "" : "" %>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
