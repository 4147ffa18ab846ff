using System;
using System.Web.UI;

namespace edicenter
{
    /// <summary>
    /// Ends the session and returns to the login page.
    /// </summary>
    public class Logout : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Session.Abandon();
            Response.Redirect("Default.aspx", false);
        }
    }
}
