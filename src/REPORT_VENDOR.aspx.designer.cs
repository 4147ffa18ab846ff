namespace edicenter
{
    public partial class report_invoice_vender
    {
        protected global::System.Web.UI.WebControls.Label lblVenderID;
        protected global::System.Web.UI.WebControls.TextBox txtVender;
        protected global::System.Web.UI.WebControls.DropDownList ddlF;
        protected global::System.Web.UI.WebControls.Label lblFrom;
        protected global::System.Web.UI.WebControls.TextBox txtSearchDate;
        protected global::System.Web.UI.WebControls.ImageButton imgCalendar;
        protected global::System.Web.UI.WebControls.Calendar Calendar;
        protected global::System.Web.UI.WebControls.Label lblTo;
        protected global::System.Web.UI.WebControls.TextBox txtSearchDateLast;
        protected global::System.Web.UI.WebControls.ImageButton imgCalendar2;
        protected global::System.Web.UI.WebControls.Calendar Calendar2;
        protected global::System.Web.UI.WebControls.Button btnSearch;
        protected global::System.Web.UI.WebControls.Label lblResultSearch;
        protected global::Microsoft.Reporting.WebForms.ReportViewer ReportViewer1;
    }
}
