namespace edicenter
{
    public partial class vender_changepassword
    {
        protected global::System.Web.UI.WebControls.Label lblName;

        protected global::System.Web.UI.WebControls.TextBox txtOldPass;

        protected global::System.Web.UI.WebControls.Label Label2;

        protected global::System.Web.UI.WebControls.TextBox txtNewPass;

        protected global::System.Web.UI.WebControls.Label Label3;

        protected global::System.Web.UI.WebControls.TextBox txtConNewPass;

        protected global::System.Web.UI.WebControls.Button btnUpdate;
    }
}
