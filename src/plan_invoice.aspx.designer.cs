namespace edicenter
{
    public partial class plan_invoice
    {
        protected global::System.Web.UI.WebControls.Label lblCompany;

        protected global::System.Web.UI.WebControls.Label lblVenderID;

        protected global::System.Web.UI.WebControls.Label lblVender;

        protected global::System.Web.UI.WebControls.Label Label23;

        protected global::System.Web.UI.WebControls.Label lblSANo;

        protected global::System.Web.UI.WebControls.Label Label13;

        protected global::System.Web.UI.WebControls.Label lblItem;

        protected global::System.Web.UI.WebControls.Label lblEvent;

        protected global::System.Web.UI.WebControls.Label lblDateFrm;

        protected global::System.Web.UI.WebControls.Label lblTo;

        protected global::System.Web.UI.WebControls.Label lblDateTo;

        protected global::System.Web.UI.WebControls.Label lblResultSearch;

        protected global::System.Web.UI.WebControls.Button btnDL;

        protected global::System.Web.UI.WebControls.Button btnUpExcel;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.Button btnUpload;

        protected global::System.Web.UI.WebControls.Repeater myRepeater;
    }
}
