<%@ Page Title="Contact" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Contact.aspx.cs" Inherits="edicenter.Contact" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h3>Contact</h3>
    <p>EDI Center support: <a href="mailto:edi.support@company.example">edi.support@company.example</a></p>
</asp:Content>
