<%@ Page Title="EDI Center" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="MainPage.aspx.cs" Inherits="edicenter.MainPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
