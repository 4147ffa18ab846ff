<%@ Page Title="Cancel" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="BU_Cancel.aspx.cs" Inherits="edicenter.BU_Cancel" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
