<%@ Page Title="Shipping Rounds" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_mrp_label.aspx.cs" Inherits="edicenter.plan_mrp_label" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="Label6" runat="server" Text="MRP" /> <asp:Label ID="lblMRP" runat="server" />
    <asp:Label ID="Label3" runat="server" Text="Name" /> <asp:Label ID="lblMRPName" runat="server" />
    <asp:Label ID="Label8" runat="server" Text="Plant" /> <asp:Label ID="lblPlant" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" /> <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA No." /> <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> <asp:Label ID="lblTo" runat="server" Text="To" /> <asp:Label ID="lblDateTo" runat="server" />
    <br />
    <asp:Button ID="btnDLAll" runat="server" Text="Excel" OnClick="btnDLAll_Click" />
    <asp:Button ID="btnDLSH" runat="server" Text="Shipping" OnClick="btnDLSH_Click" />
    <asp:Button ID="btnDLLB" runat="server" Text="Label" OnClick="btnDLLB_Click" />
    <asp:Button ID="btnDLCommon" runat="server" Text="Shipping and Label" OnClick="btnDLCommon_Click" />
    <asp:Button ID="btnSendMail" runat="server" Text="Send to vender" OnClick="btnSendMail_Click" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate>
            <table id="tblRounds">
                <tr><th>Month</th><th>Date</th><th>Time</th><th>Round</th><th>Qty</th><th>Last sent</th><th></th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr>
                    <td><%# Container.DataItem %></td>
                    <td><%# valueTB[Container.ItemIndex * 5 + 1] %></td>
                    <td><%# valueTB[Container.ItemIndex * 5 + 2] %></td>
                    <td><a href='plan_mrp_label_seq.aspx?DC=<%# ConvertDate(valueTB[Container.ItemIndex * 5 + 1].ToString(), valueTB[Container.ItemIndex * 5 + 2].ToString(), valueTB[Container.ItemIndex * 5 + 3].ToString()) %>'><%# valueTB[Container.ItemIndex * 5 + 3] %></a></td>
                    <td><%# Text_Qty(valueTB[Container.ItemIndex * 5 + 4].ToString()) %></td>
                    <td><span style='color:<%# valueDML[Container.ItemIndex].ToString() == "N/A" ? "red" : "black" %>'><%# valueDML[Container.ItemIndex] %></span></td>
                    <td><a href='plan_previewpdf.aspx?DC=<%# ConvertDate(valueTB[Container.ItemIndex * 5 + 1].ToString(), valueTB[Container.ItemIndex * 5 + 2].ToString(), valueTB[Container.ItemIndex * 5 + 3].ToString()) %>' target="_blank">Preview</a></td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
</asp:Content>
