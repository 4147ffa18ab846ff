<%@ Page Title="MP_Cancel" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="MP_Cancel.aspx.cs" Inherits="edicenter.MP_Cancel" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <%-- MP_Cancel ends here only when nothing was cancelled (SAP answered no row): back to the lines, which show the failure alert. --%>
    <script>window.open('plan_upload_seq.aspx?DC=<%= HttpUtility.UrlEncode(Convert.ToString(Session["refresh_plan_upload"])) %>','_self')</script>
</asp:Content>
