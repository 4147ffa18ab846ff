<%@ Page Title="page_qtylock" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="page_qtylock.aspx.cs" Inherits="edicenter.page_qtylock" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">

</asp:Content>
