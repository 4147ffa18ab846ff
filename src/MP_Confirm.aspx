<%@ Page Title="MP_Confirm" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="MP_Confirm.aspx.cs" Inherits="edicenter.MP_Confirm" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <%-- MP_Confirm ends here without a redirect, done or not: back to the lines, which show the result (or the failure alert). --%>
    <script>window.open('plan_upload_seq.aspx?DC=<%= HttpUtility.UrlEncode(Convert.ToString(Session["refresh_plan_upload"])) %>','_self')</script>
</asp:Content>
