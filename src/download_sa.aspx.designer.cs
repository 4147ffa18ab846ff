namespace edicenter
{
    public partial class download_sa
    {
        protected global::System.Web.UI.WebControls.Label lblVenderID;

        protected global::System.Web.UI.WebControls.TextBox txtVender;

        protected global::System.Web.UI.WebControls.DropDownList ddl1;

        protected global::System.Web.UI.WebControls.Button Button1;

        protected global::System.Web.UI.WebControls.Button Button2;
    }
}
