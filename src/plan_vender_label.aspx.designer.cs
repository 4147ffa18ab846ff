namespace edicenter
{
    public partial class plan_vender_label
    {
        protected global::System.Web.UI.WebControls.Label lblCompany;

        protected global::System.Web.UI.WebControls.Label lblVender;

        protected global::System.Web.UI.WebControls.Label lblSANo;

        protected global::System.Web.UI.WebControls.Label lblEvent;

        protected global::System.Web.UI.WebControls.Label lblDateFrm;

        protected global::System.Web.UI.WebControls.Label lblDateTo;

        protected global::System.Web.UI.WebControls.Label lblResultSearch;

        protected global::System.Web.UI.WebControls.Repeater myRepeater;
    }
}
