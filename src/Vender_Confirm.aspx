<%@ Page Title="Vender Confirm" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Vender_Confirm.aspx.cs" Inherits="edicenter.Vender_Confirm" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
