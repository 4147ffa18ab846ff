namespace edicenter
{
    public partial class _Default
    {
        protected global::System.Web.UI.WebControls.TextBox txtUser;
        protected global::System.Web.UI.WebControls.TextBox txtPass;
        protected global::System.Web.UI.WebControls.DropDownList ddlPlant;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
