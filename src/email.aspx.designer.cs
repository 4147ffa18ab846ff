namespace edicenter
{
    public partial class email
    {
        protected global::System.Web.UI.WebControls.Label lblVenderID;
        protected global::System.Web.UI.WebControls.TextBox txtVender;
        protected global::System.Web.UI.WebControls.Label lblMailx;
        protected global::System.Web.UI.WebControls.TextBox txtMail;
        protected global::System.Web.UI.WebControls.Button btnSearch;
        protected global::System.Web.UI.WebControls.Button btnSearchAll;
        protected global::System.Web.UI.WebControls.Label lblAdd;
        protected global::System.Web.UI.WebControls.TextBox txtAddmail;
        protected global::System.Web.UI.WebControls.Button btnAdd;
        protected global::System.Web.UI.WebControls.Label lblResultSearch;
        protected global::System.Web.UI.WebControls.Button btnExcel;
        protected global::System.Web.UI.WebControls.Repeater myRepeater;
    }
}
