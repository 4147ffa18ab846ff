<%@ Page Title="Shipping Rounds" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_pc_label.aspx.cs" Inherits="edicenter.plan_pc_label" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblMGName" runat="server" />
    Plant <asp:Label ID="lblPlant" runat="server" />
    Vender <asp:Label ID="lblVender" runat="server" />
    SA <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> - <asp:Label ID="lblDateTo" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Button ID="btnDLAll" runat="server" Text="Excel" OnClick="btnDLAll_Click" />
    <asp:Button ID="btnDLSH" runat="server" Text="Shipping" OnClick="btnDLSH_Click" />
    <asp:Button ID="btnDLLB" runat="server" Text="Label" OnClick="btnDLLB_Click" />
    <asp:Button ID="btnDLCommon" runat="server" Text="Shipping and Label" OnClick="btnDLCommon_Click" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate><table><tr><th>Month</th><th>Date</th><th>Time</th><th>Round</th><th>Qty</th><th>Amount</th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><%# valueTB[Container.ItemIndex * 6] %></td>
                <td class="date"><%# valueTB[Container.ItemIndex * 6 + 1] %></td>
                <td class="time"><%# valueTB[Container.ItemIndex * 6 + 2] %></td>
                <td class="round"><a href='plan_pc_label_seq.aspx?DC=<%# ConvertDate(valueTB[Container.ItemIndex * 6 + 1].ToString(), valueTB[Container.ItemIndex * 6 + 2].ToString(), valueTB[Container.ItemIndex * 6 + 3].ToString()) %>'><%# valueTB[Container.ItemIndex * 6 + 3] %></a></td>
                <td class="qty"><%# Text_Qty(valueTB[Container.ItemIndex * 6 + 4].ToString()) %></td>
                <td class="amount"><%# Text_Qty(valueTB[Container.ItemIndex * 6 + 5].ToString()) %></td>
                <td><a href='plan_previewpdf_pc.aspx?DC=<%# ConvertDate(valueTB[Container.ItemIndex * 6 + 1].ToString(), valueTB[Container.ItemIndex * 6 + 2].ToString(), valueTB[Container.ItemIndex * 6 + 3].ToString()) %>' target="_blank">Preview</a></td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Content>
