<%@ Page Title="Email" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="email_update.aspx.cs" Inherits="edicenter.email_update" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
