namespace edicenter
{
    public partial class plan_upload_home
    {
        protected global::System.Web.UI.WebControls.Label lblMRP;
        protected global::System.Web.UI.WebControls.Label lblPlant;
        protected global::System.Web.UI.WebControls.TextBox txtVender;
        protected global::System.Web.UI.WebControls.DropDownList ddlF;
        protected global::System.Web.UI.WebControls.TextBox txtSearchDate;
        protected global::System.Web.UI.WebControls.TextBox txtSearchDateLast;
        protected global::System.Web.UI.WebControls.Button btnSearch;
        protected global::System.Web.UI.WebControls.Label lblResultSearch;
        protected global::System.Web.UI.WebControls.Repeater myRepeater;
    }
}
