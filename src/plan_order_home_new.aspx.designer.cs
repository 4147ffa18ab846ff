namespace edicenter
{
    public partial class plan_order_home_new
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlF;

        protected global::System.Web.UI.WebControls.TextBox txtSearchDate;

        protected global::System.Web.UI.WebControls.TextBox txtSearchDateLast;

        protected global::System.Web.UI.WebControls.Button btnSearch;

        protected global::System.Web.UI.WebControls.Label lblResultSearch;

        protected global::System.Web.UI.WebControls.Repeater myRepeater;
    }
}
