/*
 * Serves a second login page with the same logout, session-reset and DC handling as its
 * counterpart, storing the parsed DC parts under pc_ keys. Page_Load logs out a session whose
 * UserLogout is "1" through insert_logNew, and otherwise resets session defaults and splits DC.
 * btnSubmit_Click checks credentials against tb_useracess and, for the "0000" site, falls back to
 * tb_vender. A matching row with the eleventh column "2" for the "0000" site sets pc_login and
 * opens plan_buyer_home.aspx; every other accepted login opens MainPage.aspx. The objConn field is
 * opened by each caller before insert_logNew uses it.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace edicenter
{
    public partial class page_login_pc : System.Web.UI.Page
    {
        /// <summary>
        /// Provides the connection strings and the client address for the log row. Each branch of
        /// btnSubmit_Click creates its own local instance.
        /// </summary>
        private Function objStr = new Function();
        /// <summary>
        /// Shared with insert_logNew. It is replaced by an opened connection before every query or
        /// log insert, and it is unopened until then.
        /// </summary>
        private System.Data.SqlClient.SqlConnection objConn =
            new System.Data.SqlClient.SqlConnection();

        /// <summary>
        /// One command object is reused for log inserts. Its parameters are cleared on each call.
        /// </summary>
        System.Data.SqlClient.SqlCommand objCmd =
            new System.Data.SqlClient.SqlCommand();

        /// <summary>
        /// Only non-postback requests reset state and parse DC. The login button's postback leaves
        /// the session as this method set it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                try
                {
                    // A session without UserLogout throws on ToString, which routes it to the
                    // catch block. There it gets the same defaults and DC parse as the else
                    // branch.
                    string logout = Session["UserLogout"].ToString();
                    if (logout == "1")
                    {
                        // These keys are read before Session.Abandon so the logout row names the
                        // user. A missing key throws into the catch block, and no row is written.
                        string V_ulogin = Session["ULogin"].ToString();
                        string V_us_name = Session["USNAME"].ToString();
                        string V_vender_id = Session["VENDER"].ToString();
                        string V_site_n = Session["SITE_LOGIN"].ToString();

                        // Opened for insert_logNew, which uses objConn without opening it.
                        objConn =
                            new System.Data.SqlClient.SqlConnection(objStr.str_con());
                        objConn.Open();

                        insert_logNew(V_ulogin, V_us_name, V_vender_id, "YES", V_site_n);
                        // Closed straight after the log row, since nothing later in Page_Load uses
                        // the database.
                        objConn.Close();

                        Session.Abandon();

                        Session["choose_f"] = "";                   // *** For รองรับหน้า buyer reply To date ***
                        Session["choose_venderid"] = "";
                        Session["choose_date"] = "";
                        Session["event_f"] = "";                    // *** For รองรับหน้า buyer Save & Cancel To date ***
                        Session["SearchMRP"] = "";
                        Session["SearchPlant"] = "";
                        Session["id_plant"] = "";

                        Session["UEmail"] = "edi.support@company.example";

                        Session["UserLogout"] = "0";
                        Session["event_f"] = "";

                        txtUser.Text = "";
                        txtPass.Text = "";
                        // The page is requested again, so that the fresh session reads the link's DC.
                        Response.Redirect(Request.RawUrl, false);
                    }
                    else
                    {
                        // These are the defaults used elsewhere in the session, reset so that an
                        // earlier visit leaves no values behind.
                        Session["choose_f"] = "";                               // *** For รองรับหน้า buyer reply To date ***
                        Session["choose_venderid"] = "";
                        Session["choose_date"] = "";
                        Session["event_f"] = "";                                // *** For รองรับหน้า buyer Save & Cancel To date ***
                        Session["id_vender"] = "";
                        Session["selectSA"] = "";
                        Session["selectItem"] = "";
                        Session["SearchMRP"] = "";
                        Session["SearchPlant"] = "";
                        Session["id_plant"] = "";

                        Session["dateStr"] = "";
                        Session["dateStp"] = "";
                        Session["event_f"] = "";

                        Session["BackofUpItem"] = "0";         //  ***  For รองรับ menu back *** 
                        Session["BackofAppItem"] = "0";        //  ***  For รองรับ menu back *** 
                        Session["BackofVdItem"] = "0";         //  ***  For รองรับ menu back *** 
                        Session["UploadExcelError"] = "";      //  ***  For รองรับการ Upload excel ***

                        Session["config_sap"] = "0";
                        Session["selectMonthYear"] = "0";
                        Session["startOrHome"] = "0";          //  ***  For รองรับหน้า start - home ***

                        Session["swPlanOrder"] = "1";
                        Session["Revise_vender"] = "0";        //  ***  For Run ตัวเลขในหน้า Revise ***
                        Session["Revise_mrp"] = "0";           //  ***  For Run ตัวเลขในหน้า Revise ***
                        Session["Revise_mgr"] = "0";           //  ***  For Run ตัวเลขในหน้า Revise ***
                        Session["checkPDF"] = "1";
                        Session["swPlanOrder"] = "1";
                        Session["CheckMP_Confirm"] = "1";      //  ***  FOR .net แสดง รายการ Plan ที่อนุมัติแล้ว ***

                        // DC is split on underscores into vendor, plant, start value and an
                        // 8-character end value. For "V9_1001_X_ABCDEFGH", the underscores are at
                        // 2, 7 and 9, giving "V9", "1001" and "X". The 8 characters from index 10
                        // give "ABCDEFGH", and anything after them is ignored.
                        string DC = Request["DC"]; //  เรียกข้อมูลที่ส่งมา
                        // If DC is absent, has too few underscores, or has fewer than 8 characters
                        // after the third underscore, a call below throws and control moves to the
                        // catch block.
                        int stent_comp = DC.IndexOf("_", 0);
                        string V_vender = DC.Substring(0, stent_comp);

                        int stent_comp_f = DC.IndexOf("_", stent_comp + 1);
                        string P_plnat = DC.Substring(stent_comp + 1, stent_comp_f - (stent_comp + 1));

                        int stent_comp_t = DC.IndexOf("_", stent_comp_f + 1);
                        string P_date_f = DC.Substring(stent_comp_f + 1, stent_comp_t - (stent_comp_f + 1));

                        string P_date_t = DC.Substring(stent_comp_t + 1, 8);

                        // Written only after all four parts parsed, so a bad DC leaves earlier pc_
                        // values untouched.
                        Session["pc_vender"] = V_vender;
                        Session["pc_plant"] = P_plnat;
                        Session["pc_dateFrm"] = P_date_f;
                        Session["pc_dateTo"] = P_date_t;
                    }
                }
                catch
                {
                    // Reached for a missing UserLogout, a failed logout step or a failed DC parse.
                    // It sets the same defaults as the else branch, so each case ends alike.
                    Session["choose_f"] = "";                               // *** For รองรับหน้า buyer reply To date ***
                    Session["choose_venderid"] = "";
                    Session["choose_date"] = "";
                    Session["event_f"] = "";                                // *** For รองรับหน้า buyer Save & Cancel To date ***
                    Session["id_vender"] = "";
                    Session["selectSA"] = "";
                    Session["selectItem"] = "";
                    Session["SearchMRP"] = "";
                    Session["SearchPlant"] = "";
                    Session["id_plant"] = "";

                    Session["dateStr"] = "";
                    Session["dateStp"] = "";
                    Session["event_f"] = "";

                    Session["BackofUpItem"] = "0";         //  ***  For รองรับ menu back *** 
                    Session["BackofAppItem"] = "0";        //  ***  For รองรับ menu back *** 
                    Session["BackofVdItem"] = "0";         //  ***  For รองรับ menu back *** 
                    Session["UploadExcelError"] = "";      //  ***  For รองรับการ Upload excel ***

                    Session["config_sap"] = "0";
                    Session["selectMonthYear"] = "0";
                    Session["startOrHome"] = "0";          //  ***  For รองรับหน้า start - home ***

                    Session["swPlanOrder"] = "1";       //  ***  For รองรับหน้า buyer summary plan order ***
                    Session["Revise_vender"] = "0";        //  ***  For Run ตัวเลขในหน้า Revise ***
                    Session["Revise_mrp"] = "0";           //  ***  For Run ตัวเลขในหน้า Revise ***
                    Session["Revise_mgr"] = "0";           //  ***  For Run ตัวเลขในหน้า Revise ***
                    Session["checkPDF"] = "1";
                    Session["swPlanOrder"] = "1";
                    Session["CheckMP_Confirm"] = "1";      //  ***  FOR .net แสดง รายการ Plan ที่อนุมัติแล้ว ***

                    // The parse is retried with its error ignored, so the login form is still
                    // shown when DC is missing or malformed.
                    try
                    {
                    string DC = Request["DC"]; //  เรียกข้อมูลที่ส่งมา
                    int stent_comp = DC.IndexOf("_", 0);
                    string V_vender = DC.Substring(0, stent_comp);

                    int stent_comp_f = DC.IndexOf("_", stent_comp + 1);
                    string P_plnat = DC.Substring(stent_comp + 1, stent_comp_f - (stent_comp + 1));

                    int stent_comp_t = DC.IndexOf("_", stent_comp_f + 1);
                    string P_date_f = DC.Substring(stent_comp_f + 1, stent_comp_t - (stent_comp_f + 1));

                    string P_date_t = DC.Substring(stent_comp_t + 1, 8);

                    Session["pc_vender"] = V_vender;
                    Session["pc_plant"] = P_plnat;
                    Session["pc_dateFrm"] = P_date_f;
                    Session["pc_dateTo"] = P_date_t;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Registers one alert per request under the key "MessageBox" on the page type. A later
        /// call with the same key is ignored. The text is placed inside a single-quoted script
        /// string.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// Adds one row to tb_login_user_edi on objConn, which the caller must have opened. Nulls
        /// become empty strings. The date and time come from the server clock as long date and long
        /// time strings in the current culture.
        /// </summary>
        private void insert_logNew(string ulogin, string us_name, string vender_id, string smg, string site_n)
        {
            string V_SQL;

            string IP_names = objStr.GetIP4Address();                    //  ip address

            string ldyear = System.DateTime.Now.ToLongDateString();      //  วันที่

            string ldtimes = System.DateTime.Now.ToLongTimeString();     // เวลา

            V_SQL = "INSERT INTO tb_login_user_edi" +
                  " (login_user,name_user, vender_id, sys_date, sys_time,msg_login,ip_address,site_new)" +
                  " VALUES (@login_user,@name_user,@vender_id,@sys_date,@sys_time,@msg_login,@ip_address,@site_new)";

            objCmd.Connection = objConn;
            objCmd.CommandText = V_SQL;
            objCmd.CommandType = CommandType.Text;
            // Without this clear, the shared command would still carry parameters from any earlier
            // insert.
            objCmd.Parameters.Clear();
            objCmd.Parameters.AddWithValue("@login_user", ulogin ?? "");
            objCmd.Parameters.AddWithValue("@name_user", us_name ?? "");
            objCmd.Parameters.AddWithValue("@vender_id", vender_id ?? "");
            objCmd.Parameters.AddWithValue("@sys_date", ldyear);
            objCmd.Parameters.AddWithValue("@sys_time", ldtimes);
            objCmd.Parameters.AddWithValue("@msg_login", smg ?? "");
            objCmd.Parameters.AddWithValue("@ip_address", IP_names ?? "");
            objCmd.Parameters.AddWithValue("@site_new", site_n ?? "");
            objCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Converts the plant list position to a site code. Position 0 gives "0000", 1 to 5 give
        /// "1001" to "1005", and any other value, including -1 or 6, gives "1006". For example,
        /// position 2 gives "1002".
        /// </summary>
        private string plant()
        {
            if (ddlPlant.SelectedIndex == 0)
                return "0000";
            else if (ddlPlant.SelectedIndex == 1)
                return "1001";
            else if (ddlPlant.SelectedIndex == 2)
                return "1002";
            else if (ddlPlant.SelectedIndex == 3)
                return "1003";
            else if (ddlPlant.SelectedIndex == 4)
                return "1004";
            else if (ddlPlant.SelectedIndex == 5)
                return "1005";
            else
                return "1006";
        }

        /// <summary>
        /// The plant choice is checked first, and each branch then reads and clears the boxes and
        /// checks for empty input on its own. The "0000" branch adds a level check and a vendor
        /// fallback. The other branch accepts a row on one column and sets search keys by level.
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            if (ddlPlant.SelectedIndex == 0)
            {
                Function objStr = new Function();
                // The values are taken before the boxes are cleared, so the form always returns
                // empty.
                string userstr = txtUser.Text;
                string passstr = txtPass.Text;
                txtUser.Text = "";
                txtPass.Text = "";

                if (!string.IsNullOrEmpty(userstr) && !string.IsNullOrEmpty(passstr))
                {
                    try
                    {
                        string V_plant = plant();

                        objConn =
                                   new System.Data.SqlClient.SqlConnection(objStr.str_con());
                        // Opened here and used both by the query and by insert_logNew on success.
                        // The finally block closes it.
                        objConn.Open();

                        string sSQL;
                        // TOP(1) limits the result to one row, so the list holds 0 or 15 values in
                        // column order.
                        sSQL = "SELECT TOP(1) * FROM tb_useracess WHERE user_name" +
                                " = @user_name AND pass_name" + " = @pass_name" +
                                " AND site_new = @site_new ";
                        System.Data.SqlClient.SqlCommand cmd =
                            new System.Data.SqlClient.SqlCommand(sSQL, objConn);
                        cmd.Parameters.AddWithValue("@user_name", userstr);
                        cmd.Parameters.AddWithValue("@pass_name", passstr);
                        cmd.Parameters.AddWithValue("@site_new", V_plant);
                        System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();

                        ArrayList objlistshow = new ArrayList();
                        while (dr.Read())
                        {
                            // Columns are read by position up to index 14. A table with fewer
                            // columns throws, which ends in a redirect to Default.aspx.
                            for (int i = 0; i < 15; i++)
                            {
                                objlistshow.Add(dr[i].ToString().Trim());
                            }
                        }
                        dr.Close();

                        if (objlistshow.Count > 0)
                        {
                            // Needs the sixth column "1" and the eleventh column "2". A row that
                            // fails this shows the alert and does not go on to tb_vender.
                            if (string.Compare(objlistshow[5].ToString().Trim(), "1") == 0 &&
                                string.Compare(objlistshow[10].ToString().Trim(), "2") == 0)
                            {
                                // Column 1 fills ULogin, 3 fills the name keys, 8 fills VENDER, 9
                                // fills TYPES, 10 fills LEVELS and 12 fills SITE_LOGIN. Column 13
                                // fills UEmail_Excel, and UEmail until the fixed value below.
                                Session["ULogin"] = objlistshow[1].ToString();
                                Session["UEmail"] = objlistshow[13].ToString();
                                Session["USNAME"] = objlistshow[3].ToString();
                                Session["VENDER"] = objlistshow[8].ToString();
                                Session["LEVELS"] = objlistshow[10].ToString();
                                Session["TYPES"] = objlistshow[9].ToString();
                                Session["UNameFull"] = objlistshow[3].ToString();
                                Session["UEmail_Excel"] = objlistshow[13].ToString();

                                Session["SearchMRP"] = "";
                                Session["SearchPlant"] = "";
                                Session["id_plant"] = "";

                                Session["UEmail"] = "edi.support@company.example";

                                Session["NAME_USER"] = objlistshow[3].ToString();
                                Session["SITE_LOGIN"] = objlistshow[12].ToString();

                                // Logs ULogin as both login and name columns over the still-open
                                // objConn.
                                insert_logNew(Session["ULogin"].ToString(), Session["ULogin"].ToString(), Session["VENDER"].ToString(), "YES", Session["SITE_LOGIN"].ToString());   //   เก็บ log การเปิด log in
                                // With UserLogout "1", the next first-time load of this page logs
                                // this user out in Page_Load.
                                Session["UserLogout"] = "1";
                                Session["UserStart"] = "1";

                                // pc_login is set only on this "0000" path with the eleventh
                                // column "2".
                                Session["pc_login"] = "1";

                                // The written script sends the browser to plan_buyer_home.aspx,
                                // while the vendor and other-site paths open MainPage.aspx.
                                Response.Write("<script>");
                                Response.Write("window.open('plan_buyer_home.aspx','_self')");
                                Response.Write("</script>");
                            }
                            else
                            {
                                ShowMessage("User หรือ Password ไม่ถูกต้อง", this.Page);
                            }
                        }
                        else
                        {
                            // With no tb_useracess row, the same input is tried as a vendor id and
                            // password on a separate connection, which is closed after reading.
                            System.Data.SqlClient.SqlConnection objConn2 =
                                new System.Data.SqlClient.SqlConnection(objStr.str_con_dbvender());
                            objConn2.Open();
                            string sSQL2;
                            sSQL2 = "SELECT TOP(1) * FROM tb_vender WHERE VID2" +
                                    " = @vid2 AND VPassword" + " = @vpassword ";
                            System.Data.SqlClient.SqlCommand cmd2 =
                                new System.Data.SqlClient.SqlCommand(sSQL2, objConn2);
                            cmd2.Parameters.AddWithValue("@vid2", userstr);
                            cmd2.Parameters.AddWithValue("@vpassword", passstr);
                            System.Data.SqlClient.SqlDataReader dr2 = cmd2.ExecuteReader();

                            ArrayList objlistshow2 = new ArrayList();
                            while (dr2.Read())
                            {
                                // The vendor row is read as 58 columns by position. Fewer columns
                                // throw and lead to Default.aspx.
                                for (int i = 0; i < 58; i++)
                                {
                                    objlistshow2.Add(dr2[i].ToString().Trim());
                                }
                            }
                            dr2.Close();
                            objConn2.Close();

                            // When no vendor row matches, no session keys are set and no alert is
                            // shown.
                            if (objlistshow2.Count > 0)
                            {
                                // Column 2 fills login, name, vendor id and NAME_USER. Level "0",
                                // type "P" and site "0000" are fixed values.
                                Session["ULogin"] = objlistshow2[2].ToString().Trim();
                                Session["UEmail"] = "-";
                                Session["USNAME"] = objlistshow2[2].ToString().Trim();
                                Session["VENDER"] = objlistshow2[2].ToString().Trim();
                                Session["LEVELS"] = "0";
                                Session["TYPES"] = "P";
                                Session["UNameFull"] = objlistshow2[6].ToString().Trim();
                                Session["UEmail_Excel"] = objlistshow2[25].ToString().Trim();

                                Session["SearchMRP"] = "";
                                Session["SearchPlant"] = "";
                                Session["id_plant"] = "";

                                Session["UEmail"] = "edi.support@company.example";

                                Session["NAME_USER"] = objlistshow2[2].ToString().Trim();
                                Session["SITE_LOGIN"] = "0000";

                                // Logged through objConn, the tb_useracess connection, not the
                                // vendor one.
                                insert_logNew(Session["ULogin"].ToString(), Session["ULogin"].ToString(), Session["VENDER"].ToString(), "YES", Session["SITE_LOGIN"].ToString());   //   เก็บ log การเปิด log in

                                Session["UserLogout"] = "1";
                                Session["UserStart"] = "1";

                                Response.Write("<script>");
                                Response.Write("window.open('MainPage.aspx','_self')");
                                Response.Write("</script>");
                            }
                        }
                    }
                    catch
                    {
                        // Any exception in the lookup or the session filling redirects to
                        // Default.aspx. The finally block still closes objConn.
                        Response.Redirect("Default.aspx");
                    }
                    finally
                    {
                        objConn.Close();
                    }
                }
                else
                {
                    ShowMessage("กรุณากรอก User และ Password ให้ครบถ้วน", this.Page);
                }
            }
            else
            {
                Function objStr = new Function();
                string userstr = txtUser.Text;
                string passstr = txtPass.Text;
                txtUser.Text = "";
                txtPass.Text = "";

                if (!string.IsNullOrEmpty(userstr) && !string.IsNullOrEmpty(passstr))
                {
                    try
                    {
                        // For sites "1001" to "1006", there is no vendor fallback, and a row is
                        // accepted when its sixth column is "1".
                        string V_plant = plant();

                        objConn =
                                new System.Data.SqlClient.SqlConnection(objStr.str_con());
                        objConn.Open();

                        string sSQL;
                        sSQL = "SELECT TOP(1) * FROM tb_useracess WHERE user_name" +
                                " = @user_name AND pass_name" + " = @pass_name" +
                                " AND site_new = @site_new ";
                        System.Data.SqlClient.SqlCommand cmd =
                            new System.Data.SqlClient.SqlCommand(sSQL, objConn);
                        cmd.Parameters.AddWithValue("@user_name", userstr);
                        cmd.Parameters.AddWithValue("@pass_name", passstr);
                        cmd.Parameters.AddWithValue("@site_new", V_plant);
                        System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();

                        ArrayList objlistshow = new ArrayList();
                        while (dr.Read())
                        {
                            for (int i = 0; i < 15; i++)
                            {
                                objlistshow.Add(dr[i].ToString().Trim());
                            }
                        }
                        dr.Close();

                        if (objlistshow.Count > 0)
                        {
                            if (string.Compare(objlistshow[5].ToString().Trim(), "1") == 0)
                            {
                                Session["ULogin"] = objlistshow[1].ToString();
                                Session["UEmail"] = objlistshow[13].ToString();
                                Session["USNAME"] = objlistshow[3].ToString();
                                Session["VENDER"] = objlistshow[8].ToString();
                                Session["LEVELS"] = objlistshow[10].ToString();
                                Session["TYPES"] = objlistshow[9].ToString();
                                Session["UNameFull"] = objlistshow[3].ToString();
                                Session["UEmail_Excel"] = objlistshow[13].ToString();

                                // For level "3", SearchMRP is the first three login characters and
                                // SearchPlant is the four from index 4; "ABC_1001" gives "ABC" and
                                // "1001". Logins under 8 characters throw and lead to
                                // Default.aspx.
                                if (string.Compare(objlistshow[10].ToString().Trim(), "3") == 0)
                                {
                                    Session["SearchMRP"] = Session["ULogin"].ToString().Substring(0, 3);
                                    Session["SearchPlant"] = Session["ULogin"].ToString().Substring(4, 4);
                                    Session["id_plant"] = "";

                                    Session["UEmail"] = "edi.support@company.example";
                                }
                                else if (string.Compare(objlistshow[10].ToString().Trim(), "1") == 0)
                                {
                                    Session["SearchMRP"] = "";
                                    Session["SearchPlant"] = "";
                                    // For level "1", four characters from index 3 become id_plant,
                                    // so "ABC1001" gives "1001". Logins under 7 characters throw.
                                    Session["id_plant"] = Session["ULogin"].ToString().Substring(3, 4);

                                    Session["UEmail"] = "edi.support@company.example";
                                }
                                else
                                {
                                    // Other levels leave the search and plant keys empty.
                                    Session["SearchMRP"] = "";
                                    Session["SearchPlant"] = "";
                                    Session["id_plant"] = "";

                                    Session["UEmail"] = "edi.support@company.example";
                                }

                                Session["NAME_USER"] = objlistshow[3].ToString();
                                Session["SITE_LOGIN"] = objlistshow[12].ToString();

                                insert_logNew(Session["ULogin"].ToString(), Session["ULogin"].ToString(), Session["VENDER"].ToString(), "YES", Session["SITE_LOGIN"].ToString());   //   เก็บ log การเปิด log in

                                // Marks the session so the next first-time load of this page logs
                                // the user out.
                                Session["UserLogout"] = "1";
                                Session["UserStart"] = "1";

                                // This path opens MainPage.aspx and sets no pc_login.
                                Response.Write("<script>");
                                Response.Write("window.open('MainPage.aspx','_self')");
                                Response.Write("</script>");
                            }
                            else
                            {
                                ShowMessage("User หรือ Password ไม่ถูกต้อง", this.Page);
                            }
                        }
                        else
                        {
                            // The alert is the same as for a rejected row, so a missing user and a
                            // rejected row look alike.
                            ShowMessage("User หรือ Password ไม่ถูกต้อง", this.Page);
                        }
                    }
                    catch
                    {
                        Response.Redirect("Default.aspx");
                    }
                    finally
                    {
                        objConn.Close();
                    }
                }
                else
                {
                    // Shown when either box was empty. The database is not touched.
                    ShowMessage("กรุณากรอก User และ Password ให้ครบถ้วน", this.Page);
                }
            }
        }
    }
}
