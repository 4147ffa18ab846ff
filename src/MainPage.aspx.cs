/*
 * Checks that a user name is in session and, if so, resets the shared working keys and marks the
 * flow as main; a missing user or any exception along the way sends the browser to Default.aspx.
 */
using System;
using System.Web.UI;

namespace edicenter
{
    /// <summary>
    /// The landing page every login opens and every menu's Home link. It starts the main flow
    /// with the working state reset, since the pages entered from main skip their own reset.
    /// </summary>
    public class MainPage : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // USNAME marks a logged-in user; Redirect with false lets the request finish
                // instead of ending it at once.
                if (Session["USNAME"] == null)
                    Response.Redirect("Default.aspx", false);
                else
                {
                    ClearToPage();
                    Session["session_flow"] = "main";
                }
            }
            catch
            {
                // Reached when ClearToPage reads a key absent from session, since ToString on a
                // missing entry throws.
                Response.Redirect("Default.aspx", false);
            }
        }

        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";
            // VENDER must already be in session, or this throws and Page_Load redirects.
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";
            // These three keys keep any non-empty value, so earlier search choices survive a
            // return to main.
            if (string.IsNullOrEmpty(Session["SearchMRP"].ToString()))
                Session["SearchMRP"] = "";
            if (string.IsNullOrEmpty(Session["SearchPlant"].ToString()))
                Session["SearchPlant"] = "";
            if (string.IsNullOrEmpty(Session["id_plant"].ToString()))
                Session["id_plant"] = "";
            Session["dateStr"] = "";
            Session["dateStp"] = "";
            Session["event_f"] = "";
            Session["BackofUpItem"] = "0";
            Session["BackofAppItem"] = "0";
            Session["BackofVdItem"] = "0";
            Session["UploadExcelError"] = "";
            Session["config_sap"] = "0";
            Session["selectMonthYear"] = "0";
            Session["startOrHome"] = "0";
            Session["Revise_vender"] = "0";
            Session["Revise_mrp"] = "0";
            Session["Revise_mgr"] = "0";
            Session["checkPDF"] = "1";
        }
    }
}
