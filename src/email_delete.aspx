<%@ Page Title="Email" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="email_delete.aspx.cs" Inherits="edicenter.email_delete" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
