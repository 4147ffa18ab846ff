namespace edicenter
{
    public partial class SiteMaster
    {
        protected global::System.Web.UI.WebControls.Label lblMenu;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    }
}
