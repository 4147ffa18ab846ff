<%@ Page Title="Shipping rounds" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="plan_vender_label.aspx.cs" Inherits="edicenter.plan_vender_label" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="lblCompany" runat="server" />
    Vender <asp:Label ID="lblVender" runat="server" />
    SA <asp:Label ID="lblSANo" runat="server" />
    <asp:Label ID="lblEvent" runat="server" />
    <asp:Label ID="lblDateFrm" runat="server" /> - <asp:Label ID="lblDateTo" runat="server" />
    <asp:Label ID="lblResultSearch" runat="server" />
    <table>
        <asp:Repeater ID="myRepeater" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# valueTB[Container.ItemIndex * 5] %></td>
                    <td><%# valueTB[Container.ItemIndex * 5 + 1] %></td>
                    <td><%# valueTB[Container.ItemIndex * 5 + 2] %></td>
                    <td>Round <%# valueTB[Container.ItemIndex * 5 + 3] %></td>
                    <td><%# Text_Qty(valueTB[Container.ItemIndex * 5 + 4].ToString()) %></td>
                    <td><a href='plan_vender_label_seql.aspx?DC=<%# ConvertDate(valueTB[Container.ItemIndex * 5 + 1].ToString(), valueTB[Container.ItemIndex * 5 + 2].ToString(), valueTB[Container.ItemIndex * 5 + 3].ToString()) %>'>Open</a></td>
                    <td><a href='plan_previewpdf_vender.aspx?DC=<%# ConvertDate(valueTB[Container.ItemIndex * 5 + 1].ToString(), valueTB[Container.ItemIndex * 5 + 2].ToString(), valueTB[Container.ItemIndex * 5 + 3].ToString()) %>'>Preview</a></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
