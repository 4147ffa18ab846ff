namespace edicenter
{
    public partial class report_plan_mrp
    {
        protected global::System.Web.UI.WebControls.Label Label6;

        protected global::System.Web.UI.WebControls.TextBox txtMrpControl;

        protected global::System.Web.UI.WebControls.Label lblVenderID;

        protected global::System.Web.UI.WebControls.TextBox txtVender;

        protected global::System.Web.UI.WebControls.Label Label12;

        protected global::System.Web.UI.WebControls.TextBox txtPlant;

        protected global::System.Web.UI.WebControls.DropDownList ddlF;

        protected global::System.Web.UI.WebControls.Label lblFrom;

        protected global::System.Web.UI.WebControls.TextBox txtSearchDate;

        protected global::System.Web.UI.WebControls.ImageButton imgCalendar;

        protected global::System.Web.UI.WebControls.Calendar Calendar;

        protected global::System.Web.UI.WebControls.TextBox txtSearchDateLast;

        protected global::System.Web.UI.WebControls.ImageButton imgCalendar2;

        protected global::System.Web.UI.WebControls.Calendar Calendar2;

        protected global::System.Web.UI.WebControls.Button btnSearch;

        protected global::System.Web.UI.WebControls.Label lblResultSearch;

        protected global::Microsoft.Reporting.WebForms.ReportViewer ReportViewer1;
    }
}
