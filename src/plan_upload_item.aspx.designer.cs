namespace edicenter
{
    public partial class plan_upload_item
    {
        protected global::System.Web.UI.WebControls.Label lblCompany;
        protected global::System.Web.UI.WebControls.Label lblMRP;
        protected global::System.Web.UI.WebControls.Label lblPlant;
        protected global::System.Web.UI.WebControls.Label lblVender;
        protected global::System.Web.UI.WebControls.Label lblSANo;
        protected global::System.Web.UI.WebControls.Label lblDateFrm;
        protected global::System.Web.UI.WebControls.Label lblDateTo;
        protected global::System.Web.UI.WebControls.Button btnMailA2;
        protected global::System.Web.UI.WebControls.Label lblEvent;
        protected global::System.Web.UI.WebControls.Label lblResultSearch;
        protected global::System.Web.UI.WebControls.Repeater myRepeater;
        protected global::System.Web.UI.WebControls.Button btnLoadA1;
        protected global::System.Web.UI.WebControls.Button btnLoadA2;
    }
}
