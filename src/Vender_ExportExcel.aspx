<%@ Page Title="Export Excel" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Vender_ExportExcel.aspx.cs" Inherits="edicenter.Vender_ExportExcel" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
