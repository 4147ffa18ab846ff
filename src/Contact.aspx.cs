/*
 * Tracks which page flow the user is in through Session["session_flow"]. When the user arrives at
 * the contact page from any flow other than main or contact, ClearToPage resets the plan, search
 * and revise session keys to their starting values before the flow is set to contact.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace edicenter
{
    public class Contact : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Only a visitor whose previous flow was neither main nor contact gets the reset.
                if (Session["session_flow"] != "main")
                {
                    if (Session["session_flow"] != "contact")
                        ClearToPage();
                }

                // If ClearToPage throws, for example because VENDER is missing, this line is
                // skipped and the empty catch hides the error, so the next load tries the reset
                // again.
                Session["session_flow"] = "contact";
            }
            catch
            {
            }
        }

        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";

            Session["id_user"] = Session["VENDER"].ToString();

            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";

            // SearchMRP, SearchPlant and id_plant keep any non-empty value. A missing key makes
            // ToString throw, which stops the reset there.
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
            Session["swPlanOrder"] = "1";

            Session["Revise_vender"] = "0";
            Session["Revise_mrp"] = "0";
            Session["Revise_mgr"] = "0";

            //ใช้ กับ revise Externel
            Session["checkPDF"] = "1";
        }
    }
}
