<%@ Page Title="MP_Confirm_New" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="MP_Confirm_New.aspx.cs" Inherits="edicenter.MP_Confirm_New" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">

</asp:Content>
