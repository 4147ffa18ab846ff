namespace edicenter
{
    public partial class plan_previewpdf
    {
        protected global::System.Web.UI.WebControls.Label lblMRPName;
        protected global::System.Web.UI.WebControls.Label lblCompany;
        protected global::System.Web.UI.WebControls.Label lblMRP;
        protected global::System.Web.UI.WebControls.Label lblPlant;
        protected global::System.Web.UI.WebControls.Label lblVender;
        protected global::System.Web.UI.WebControls.Label lblSANo;
        protected global::System.Web.UI.WebControls.Label lblEvent;
        protected global::System.Web.UI.WebControls.Label lblRound;
        protected global::System.Web.UI.WebControls.Label lblDate;
        protected global::System.Web.UI.WebControls.Label lblTime;
        protected global::System.Web.UI.WebControls.Label lblResultSearch;
        protected global::System.Web.UI.WebControls.Button btnDLAll;
        protected global::System.Web.UI.WebControls.Button btnDLSH;
        protected global::System.Web.UI.WebControls.Button btnDLLB;
        protected global::System.Web.UI.WebControls.Button btnDLCommon;
        protected global::System.Web.UI.WebControls.Button btnSendMailSB;
        protected global::System.Web.UI.WebControls.Button btnPreview;
        protected global::System.Web.UI.WebControls.Repeater myRepeater;
    }
}
