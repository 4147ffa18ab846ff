namespace edicenter
{
    public partial class plan_approve_home
    {
        protected global::System.Web.UI.WebControls.Label lblPlant;
        protected global::System.Web.UI.WebControls.TextBox txtPlant;
        protected global::System.Web.UI.WebControls.Label Label6;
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
        protected global::System.Web.UI.WebControls.Button btnApproveAll;
        protected global::System.Web.UI.WebControls.Repeater myRepeater;
    }
}
