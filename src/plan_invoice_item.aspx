<%@ Page Title="Insert Invoice - Items" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_invoice_item.aspx.cs" Inherits="edicenter.plan_invoice_item" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    <asp:Label ID="lblVenderID" runat="server" Text="Vender ID" />
    <asp:Label ID="lblVender" runat="server" />
    <asp:Label ID="Label23" runat="server" Text="SA No." />
    <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" />
    <asp:Label ID="lblTo" runat="server" Text="To" />
    <asp:Label ID="lblDateTo" runat="server" />
    <br />
    <asp:Label ID="lblResultSearch" runat="server" />
    <asp:Repeater ID="myRepeater" runat="server">
        <HeaderTemplate>
            <table id="tblInvoiceItem">
                <tr><th>No.</th><th>Item</th><th>Article</th><th>Material</th><th>Description</th><th>Qty</th><th>Unit</th><th>Location</th><th>Plant</th><th>Status</th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr>
                    <td><%# Container.ItemIndex + 1 %></td>
                    <td><a href='plan_invoice.aspx?DC=<%# HttpUtility.UrlEncode(valueTB[Container.ItemIndex * 12 + 1].ToString()) %>'><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 12 + 1]) %></a></td>
                    <td><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 12 + 2]) %></td>
                    <td><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 12 + 3]) %></td>
                    <td><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 12 + 4]) %></td>
                    <td><%# Text_Qty(valueTB[Container.ItemIndex * 12 + 5].ToString()) %></td>
                    <td><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 12 + 6]) %></td>
                    <td><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 12 + 10]) %></td>
                    <td><%# HttpUtility.HtmlEncode(valueTB[Container.ItemIndex * 12 + 11]) %></td>
                    <td><%# Text_UpStatus("F2", valueTB[Container.ItemIndex * 12 + 7].ToString(), valueTB[Container.ItemIndex * 12 + 8].ToString(), valueTB[Container.ItemIndex * 12 + 9].ToString()) %></td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
</asp:Content>
