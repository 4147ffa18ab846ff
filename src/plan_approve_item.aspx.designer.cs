namespace edicenter
{
    public partial class plan_approve_item
    {
        protected global::System.Web.UI.WebControls.Label lblCompany;
        protected global::System.Web.UI.WebControls.Label Label20;
        protected global::System.Web.UI.WebControls.Label lblMGName;
        protected global::System.Web.UI.WebControls.Label Label6;
        protected global::System.Web.UI.WebControls.Label lblPlant;
        protected global::System.Web.UI.WebControls.Label lblVenderID;
        protected global::System.Web.UI.WebControls.Label lblVender;
        protected global::System.Web.UI.WebControls.Label Label23;
        protected global::System.Web.UI.WebControls.Label lblSANo;
        protected global::System.Web.UI.WebControls.Label lblEvent;
        protected global::System.Web.UI.WebControls.Label lblDateFrm;
        protected global::System.Web.UI.WebControls.Label lblTo;
        protected global::System.Web.UI.WebControls.Label lblDateTo;
        protected global::System.Web.UI.WebControls.Label lblResultSearch;
        protected global::System.Web.UI.WebControls.Repeater myRepeater;
    }
}
