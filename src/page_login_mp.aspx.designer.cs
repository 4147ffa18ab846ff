namespace edicenter
{
    public partial class page_login_mp
    {
        protected global::System.Web.UI.WebControls.TextBox txtUser;

        protected global::System.Web.UI.WebControls.TextBox txtPass;

        protected global::System.Web.UI.WebControls.DropDownList ddlPlant;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
