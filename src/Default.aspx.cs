/*
 * Handles a login form: the first GET resets a set of session keys, and the submit button checks
 * the typed user name and password against SQL Server tables. On success it fills session keys,
 * writes a row to a login log, and sends the browser to MainPage.aspx with a script. The plant
 * drop-down picks the path. Index 0 tries the user-access table with site "0000" and then a vendor
 * login table plus a vendor detail table in a second database. Any other index tries the
 * user-access table for the code from plant() and then a lookup in tb_admin_password by password
 * alone. The objConn field is opened by btnSubmit_Click and reused by insert_logNew, so logging
 * has to happen before the finally block closes it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Data;
using System.Data.OleDb;

namespace edicenter
{
    public partial class _Default : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies the two connection strings (str_con, str_con_dbvender) and the client IPv4
        /// address written to the login log.
        /// </summary>
        Function objStr = new Function();
        /// <summary>
        /// Replaced by an opened connection inside btnSubmit_Click; insert_logNew runs its INSERT
        /// on whatever this field holds, so it only works between that Open and the Close in the
        /// finally block.
        /// </summary>
        System.Data.SqlClient.SqlConnection objConn = new System.Data.SqlClient.SqlConnection();
        /// <summary>
        /// Used only by insert_logNew; btnSubmit_Click declares local commands with the same name
        /// that hide this field.
        /// </summary>
        System.Data.SqlClient.SqlCommand objCmd = new System.Data.SqlClient.SqlCommand();

        #region Constructors

        public _Default()
        {
        }
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {

            // The reset runs only on a GET, not on postbacks, so the drop-down selection and typed
            // values reach btnSubmit_Click intact.
            if (!this.IsPostBack)
            {
                try
                {
                    // Abandon takes effect when the current request ends, so the browser's next
                    // request starts with a new session.
                    Session.Abandon();
                    Session["choose_f"] = "";
                    Session["choose_venderid"] = "";
                    Session["choose_date"] = "";
                    Session["event_f"] = "";
                    Session["SearchMRP"] = "";
                    Session["SearchPlant"] = "";
                    Session["id_plant"] = "";
                    // UEmail gets a fixed address here, and every successful login path sets the
                    // same fixed value again.
                    Session["UEmail"] = "it_developer@company.example";
                    Session["UserLogout"] = "0";
                    Session["event_f"] = "";

                    // Empties both boxes so the first render of the form shows no credentials.
                    txtUser.Text = "";
                    txtPass.Text = "";
                    Session["id_vender_search"] = "";
                    Session["ULogin"] = "";
                }
                catch
                {
                    // The catch repeats the reset, except that id_vender_search and ULogin are not
                    // assigned here.
                    Session.Abandon();
                    Session["choose_f"] = "";
                    Session["choose_venderid"] = "";
                    Session["choose_date"] = "";
                    Session["event_f"] = "";
                    Session["SearchMRP"] = "";
                    Session["SearchPlant"] = "";
                    Session["id_plant"] = "";
                    Session["UEmail"] = "it_developer@company.example";
                    Session["UserLogout"] = "0";
                    Session["event_f"] = "";
                    txtUser.Text = "";
                    txtPass.Text = "";
                }
            }
        }

        /// <summary>
        /// Shows a browser alert after the page loads.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            // Single quotes are backslash-escaped so the text stays inside the JavaScript string
            // literal, e.g. It's becomes alert('It\'s');. The script is registered under the key
            // "MessageBox" for the page type, so when it is called twice in one request only the
            // first alert is emitted.
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }
        /// <summary>
        /// Adds one row to tb_login_user_edi through the shared objConn field, which must already
        /// be open. Every caller passes the login as both login_user and name_user and "YES" as the
        /// message. Exceptions are not caught here; they reach the catch in btnSubmit_Click.
        /// </summary>
        private void insert_logNew(string ulogin, string us_name, string vender_id, string smg, string site_n)
        {
            string strSql;
            // The address may be null; the @ip_address parameter turns that into DBNull so the
            // column receives SQL NULL.
            string id_dn = this.objStr.GetIP4Address();
            // Date and time are stored as text in the server culture's long formats, not as
            // DateTime values.
            string s_dates = DateTime.Now.ToLongDateString();
            string s_time = DateTime.Now.ToLongTimeString();

            strSql = "INSERT INTO tb_login_user_edi (login_user,name_user, vender_id, sys_date, sys_time,msg_login,ip_address,site_new)" +
                     "VALUES (@login_user,@name_user,@vender_id,@sys_date,@sys_time,@msg_login,@ip_address,@site_new)";

            objCmd.Connection = objConn;
            objCmd.CommandText = strSql;
            objCmd.CommandType = CommandType.Text;
            // The command object is a field, so old parameters are removed before adding these;
            // adding the same names twice to one command would fail.
            objCmd.Parameters.Clear();
            objCmd.Parameters.AddWithValue("@login_user", ulogin);
            objCmd.Parameters.AddWithValue("@name_user", us_name);
            objCmd.Parameters.AddWithValue("@vender_id", vender_id);
            objCmd.Parameters.AddWithValue("@sys_date", s_dates);
            objCmd.Parameters.AddWithValue("@sys_time", s_time);
            objCmd.Parameters.AddWithValue("@msg_login", smg);
            objCmd.Parameters.AddWithValue("@ip_address", (object)id_dn ?? DBNull.Value);
            objCmd.Parameters.AddWithValue("@site_new", site_n);
            objCmd.ExecuteNonQuery();
        }

        private string plant()
        {
            // Maps the selected position to a four-digit site code: 0 gives "0000", 3 gives
            // "1003", and any other index, including 6 or higher and -1 when nothing is selected,
            // falls through to "1006".
            if (ddlPlant.SelectedIndex == 0) return "0000";
            else if (ddlPlant.SelectedIndex == 1) return "1001";
            else if (ddlPlant.SelectedIndex == 2) return "1002";
            else if (ddlPlant.SelectedIndex == 3) return "1003";
            else if (ddlPlant.SelectedIndex == 4) return "1004";
            else if (ddlPlant.SelectedIndex == 5) return "1005";
            else return "1006";
        }
        /// <summary>
        /// Validates the login and, on success, fills session keys, logs the login and redirects
        /// through script. Index 0 accepts user-access rows only at level "2" or "3" and then falls
        /// back to the vendor tables. Other indexes accept any level for the chosen site and then
        /// fall back to tb_admin_password. Both branches repeat nearly the same session-filling
        /// code, so changing a key means editing every copy.
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // With index 0 selected, plant() always returns "0000", so this branch only ever
            // checks site "0000".
            if (ddlPlant.SelectedIndex == 0)
            {
                Function Fm = new Function();
                // The values are copied and the boxes cleared, so the form comes back empty
                // whatever the outcome.
                string vLogin = txtUser.Text;
                string vPass = txtPass.Text;
                txtUser.Text = "";
                txtPass.Text = "";


                // Both fields must be non-empty; otherwise only the fill-in alert at the end of
                // this branch is shown and no query runs.
                if (!string.IsNullOrEmpty(vLogin) && !string.IsNullOrEmpty(vPass))
                {
                    try
                    {
                        string s_pn = plant();

                        // This assigns the field rather than a local, so insert_logNew and the
                        // finally Close both act on this connection.
                        objConn = new System.Data.SqlClient.SqlConnection(objStr.str_con());
                        objConn.Open();
                        // User name, password and site must all match; the typed values travel as
                        // parameters, not as SQL text.
                        string strSql = "SELECT TOP(1) * FROM tb_useracess WHERE user_name = @user_name" +
                                     " AND pass_name = @pass_name AND site_new = @site_new ";
                        System.Data.SqlClient.SqlCommand objCmd = new System.Data.SqlClient.SqlCommand(strSql, objConn);
                        objCmd.Parameters.AddWithValue("@user_name", vLogin);
                        objCmd.Parameters.AddWithValue("@pass_name", vPass);
                        objCmd.Parameters.AddWithValue("@site_new", s_pn);
                        System.Data.SqlClient.SqlDataReader datap;
                        datap = objCmd.ExecuteReader();
                        System.Collections.ArrayList objArrayList = new System.Collections.ArrayList();
                        // TOP(1) limits the result to one row, so the list ends with either 0 or
                        // exactly 15 entries. A DBNull value's ToString gives "", so NULL columns
                        // become empty strings. A table with fewer than 15 columns makes the
                        // indexer throw, and the catch redirects.
                        while (datap.Read())
                        {
                            for (int i = 0; i < 15; i++)
                            {
                                objArrayList.Add(datap[i].ToString().Trim());
                            }
                        }
                        datap.Close();

                        // An empty list means no user-access row matched for site "0000", and the
                        // vendor tables are tried next.
                        if (objArrayList.Count > 0)
                        {
                            // Accepts only when column 5 is "1" and column 10 (stored as LEVELS)
                            // is "2" or "3". For example, column 5 "1" with column 10 "1" is
                            // rejected with the error alert even though the password matched.
                            if ((string.Compare(objArrayList[5].ToString().Trim(), "1") == 0 &&
                                string.Compare(objArrayList[10].ToString().Trim(), "2") == 0) ||
                              (string.Compare(objArrayList[5].ToString().Trim(), "1") == 0 &&
                                string.Compare(objArrayList[10].ToString().Trim(), "3") == 0))
                            {
                                // Column positions used here: 1 login, 3 name, 8 vender, 9 type,
                                // 10 level, 12 site, 13 email.
                                Session["ULogin"] = objArrayList[1].ToString();
                                // This UEmail value is replaced a few lines below by the fixed
                                // address; the column 13 value stays only in UEmail_Excel.
                                Session["UEmail"] = objArrayList[13].ToString();
                                Session["USNAME"] = objArrayList[3].ToString();
                                Session["VENDER"] = objArrayList[8].ToString();
                                Session["LEVELS"] = objArrayList[10].ToString();
                                Session["TYPES"] = objArrayList[9].ToString();
                                Session["UNameFull"] = objArrayList[3].ToString();
                                Session["UEmail_Excel"] = objArrayList[13].ToString();
                                Session["SearchMRP"] = "";
                                Session["SearchPlant"] = "";
                                Session["id_plant"] = "";
                                Session["UEmail"] = "it_developer@company.example";
                                Session["NAME_USER"] = objArrayList[3].ToString();
                                Session["SITE_LOGIN"] = objArrayList[12].ToString();
                                // Logging happens while objConn is still open, before the finally
                                // block closes it.
                                this.insert_logNew(Session["ULogin"].ToString(), Session["ULogin"].ToString(), Session["VENDER"].ToString(), "YES",
                                    Session["SITE_LOGIN"].ToString());
                                Session["UserLogout"] = "1";
                                Session["UserStart"] = "1";
                                if (string.IsNullOrEmpty(Convert.ToString(Session["ULogin"]))) Session["ULogin"] = txtUser.Text.ToUpper().Trim();
                                // The script makes the browser load MainPage.aspx in the same
                                // window. The response is not ended, so the page's own markup is
                                // still rendered after the script.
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
                            ////////*********** Search all venders Database *************************************

                            string strSql_v = "SELECT user_vender FROM tb_user_vender_login WHERE user_vender = @user_vender" +
                                              " AND password_vender = @password_vender ";
                            // Checks the vendor login table by user and password. Only column 0 is
                            // read, and the list is used only to test whether a row exists.
                            System.Data.SqlClient.SqlCommand objCmd_v = new System.Data.SqlClient.SqlCommand(strSql_v, objConn);
                            objCmd_v.Parameters.AddWithValue("@user_vender", vLogin);
                            objCmd_v.Parameters.AddWithValue("@password_vender", vPass);
                            System.Data.SqlClient.SqlDataReader datap_v;
                            datap_v = objCmd_v.ExecuteReader();
                            System.Collections.ArrayList objArrayList_v = new System.Collections.ArrayList();
                            while (datap_v.Read())
                            {
                                objArrayList_v.Add(datap_v[0].ToString().Trim());
                            }

                            datap_v.Close();

                            // When the vendor credentials match, the vendor's details are read
                            // from a separate database, keyed by VID2 equal to the typed login.
                            if (objArrayList_v.Count > 0)
                            {
                                System.Data.SqlClient.SqlConnection objConn1 = new System.Data.SqlClient.SqlConnection();
                                // Uses the vendor database connection string. This connection is
                                // closed before logging; insert_logNew still writes through
                                // objConn.
                                objConn1 = new System.Data.SqlClient.SqlConnection(objStr.str_con_dbvender());
                                objConn1.Open();
                                string strSql1 = "SELECT TOP(1) * FROM tb_vender WHERE VID2 = @VID2 ";
                                System.Data.SqlClient.SqlCommand objCmd1 = new System.Data.SqlClient.SqlCommand(strSql1, objConn1);
                                objCmd1.Parameters.AddWithValue("@VID2", vLogin);
                                System.Data.SqlClient.SqlDataReader datap1;
                                datap1 = objCmd1.ExecuteReader();
                                System.Collections.ArrayList objArrayList1 = new System.Collections.ArrayList();
                                while (datap1.Read())
                                {
                                    // Reads 58 columns of the single TOP(1) row; a table with
                                    // fewer columns makes the indexer throw into the catch.
                                    for (int i = 0; i < 58; i++)
                                    {
                                        objArrayList1.Add(datap1[i].ToString().Trim());
                                    }
                                }

                                datap1.Close();
                                objConn1.Close();

                                // With a detail row, the session takes column 2 as login, user
                                // name and vender, column 6 as full name and column 25 as the
                                // Excel email. LEVELS "0", TYPES "P" and SITE_LOGIN "0000" are
                                // fixed for vendor logins.
                                if (objArrayList1.Count > 0)
                                {
                                    Session["ULogin"] = objArrayList1[2].ToString().Trim();
                                    Session["UEmail"] = "-";
                                    Session["USNAME"] = objArrayList1[2].ToString().Trim();
                                    Session["VENDER"] = objArrayList1[2].ToString().Trim();
                                    Session["LEVELS"] = "0";
                                    Session["TYPES"] = "P";
                                    Session["UNameFull"] = objArrayList1[6].ToString().Trim();
                                    Session["UEmail_Excel"] = objArrayList1[25].ToString().Trim();
                                    Session["SearchMRP"] = "";
                                    Session["SearchPlant"] = "";
                                    Session["id_plant"] = "";
                                    Session["UEmail"] = "it_developer@company.example";
                                    Session["NAME_USER"] = objArrayList1[2].ToString().Trim();
                                    Session["SITE_LOGIN"] = "0000";
                                    this.insert_logNew(Session["ULogin"].ToString(), Session["ULogin"].ToString(), Session["VENDER"].ToString(), "YES",
                                        Session["SITE_LOGIN"].ToString());
                                    Session["UserLogout"] = "1";
                                    Session["UserStart"] = "1";
                                    if (string.IsNullOrEmpty(Convert.ToString(Session["ULogin"]))) Session["ULogin"] = txtUser.Text.ToUpper().Trim();
                                    Response.Write("<script>");
                                    Response.Write("window.open('MainPage.aspx','_self')");
                                    Response.Write("</script>");
                                }
                                else
                                {
                                    // Without a detail row the login still succeeds, and every
                                    // name-type key, including UEmail_Excel, is filled with the
                                    // typed login itself.
                                    Session["ULogin"] = vLogin;
                                    Session["UEmail"] = "-";
                                    Session["USNAME"] = vLogin;
                                    Session["VENDER"] = vLogin;
                                    Session["LEVELS"] = "0";
                                    Session["TYPES"] = "P";
                                    Session["UNameFull"] = vLogin;
                                    Session["UEmail_Excel"] = vLogin;
                                    Session["SearchMRP"] = "";
                                    Session["SearchPlant"] = "";
                                    Session["id_plant"] = "";
                                    Session["UEmail"] = "it_developer@company.example";
                                    Session["NAME_USER"] = vLogin;
                                    Session["SITE_LOGIN"] = "0000";
                                    this.insert_logNew(Session["ULogin"].ToString(), Session["ULogin"].ToString(), Session["VENDER"].ToString(), "YES",
                                        Session["SITE_LOGIN"].ToString());
                                    Session["UserLogout"] = "1";
                                    Session["UserStart"] = "1";
                                    if (string.IsNullOrEmpty(Convert.ToString(Session["ULogin"]))) Session["ULogin"] = txtUser.Text.ToUpper().Trim();
                                    Response.Write("<script>");
                                    Response.Write("window.open('MainPage.aspx','_self')");
                                    Response.Write("</script>");
                                }

                            }
                            else
                            {
                                // Reached only when neither tb_useracess nor tb_user_vender_login
                                // matched.
                                ShowMessage("User หรือ Password ไม่ถูกต้อง", this.Page);
                            }
                        }
                    }
                    catch
                    {
                        // Any exception in this block lands here, such as a connection failure or
                        // a short column count. The redirect reloads this page as a GET, so
                        // Page_Load resets the session; the finally block still runs.
                        Response.Redirect("Default.aspx");
                    }
                    finally
                    {
                        // SqlConnection.Close may be called on an already closed or never opened
                        // connection without error, so this also covers failures before Open.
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

                // This branch uses the site code from plant() for the chosen index, and any level
                // is accepted as long as column 5 is "1".
                Function Fm = new Function();
                string vLogin = txtUser.Text;
                string vPass = txtPass.Text;
                txtUser.Text = "";
                txtPass.Text = "";
                if (!string.IsNullOrEmpty(vLogin) && !string.IsNullOrEmpty(vPass))
                {
                    try
                    {
                        // Index 1 gives "1001" and so on; this code must equal the row's site_new
                        // value for the first query to match.
                        string s_pn = plant();

                        objConn = new System.Data.SqlClient.SqlConnection(objStr.str_con());
                        objConn.Open();
                        string strSql = "SELECT TOP(1) * FROM tb_useracess WHERE user_name = @user_name" +
                                     " AND pass_name = @pass_name AND site_new = @site_new ";
                        System.Data.SqlClient.SqlCommand objCmd = new System.Data.SqlClient.SqlCommand(strSql, objConn);
                        objCmd.Parameters.AddWithValue("@user_name", vLogin);
                        objCmd.Parameters.AddWithValue("@pass_name", vPass);
                        objCmd.Parameters.AddWithValue("@site_new", s_pn);
                        System.Data.SqlClient.SqlDataReader datap;
                        datap = objCmd.ExecuteReader();
                        System.Collections.ArrayList objArrayList = new System.Collections.ArrayList();

                        // Same one-row, 15-column read as in the index 0 branch; NULLs become
                        // empty strings.
                        while (datap.Read())
                        {
                            for (int i = 0; i < 15; i++)
                            {
                                objArrayList.Add(datap[i].ToString().Trim());
                            }
                        }

                        datap.Close();

                        if (objArrayList.Count > 0)
                        {

                            // Unlike the index 0 branch, column 10 is not checked here; the level
                            // only selects which search keys are filled below.
                            if (string.Compare(objArrayList[5].ToString().Trim(), "1") == 0)
                            {
                                Session["ULogin"] = objArrayList[1].ToString();
                                Session["UEmail"] = objArrayList[13].ToString();
                                Session["USNAME"] = objArrayList[3].ToString();
                                Session["VENDER"] = objArrayList[8].ToString();
                                Session["LEVELS"] = objArrayList[10].ToString();
                                Session["TYPES"] = objArrayList[9].ToString();
                                Session["UNameFull"] = objArrayList[3].ToString();
                                Session["UEmail_Excel"] = objArrayList[13].ToString();

                                if (string.Compare(objArrayList[10].ToString().Trim(), "3") == 0)
                                {
                                    //id vender ----- mrp
                                    Session["SearchMRP"] = Session["ULogin"].ToString().Substring(0, 3);
                                    // Level "3" splits the login by position: "ABC-1001" gives
                                    // SearchMRP "ABC" and SearchPlant "1001", and the character at
                                    // index 3 is skipped. A login shorter than 8 characters makes
                                    // Substring throw, and the catch redirects.
                                    Session["SearchPlant"] = Session["ULogin"].ToString().Substring(4, 4);
                                    Session["id_plant"] = "";
                                    Session["UEmail"] = "it_developer@company.example";
                                }
                                else if (string.Compare(objArrayList[10].ToString().Trim(), "1") == 0)
                                {
                                    //buyer 
                                    Session["SearchMRP"] = "";
                                    Session["SearchPlant"] = "";
                                    // Level "1" takes the four characters starting at index 3:
                                    // "BYR1001" gives id_plant "1001". A login needs at least 7
                                    // characters, otherwise the catch redirects.
                                    Session["id_plant"] = Session["ULogin"].ToString().Substring(3, 4);
                                    Session["UEmail"] = "it_developer@company.example";
                                }
                                else
                                {
                                    //supper container
                                    Session["SearchMRP"] = "";
                                    // Any other level leaves all three search keys empty.
                                    Session["SearchPlant"] = "";
                                    Session["id_plant"] = "";
                                    Session["UEmail"] = "it_developer@company.example";
                                }
                                Session["NAME_USER"] = objArrayList[3].ToString();
                                // SITE_LOGIN comes from column 12 of the row, not from the code
                                // that plant() returned.
                                Session["SITE_LOGIN"] = objArrayList[12].ToString();
                                this.insert_logNew(Session["ULogin"].ToString(), Session["ULogin"].ToString(), Session["VENDER"].ToString(), "YES",
                                    Session["SITE_LOGIN"].ToString());
                                Session["UserLogout"] = "1";
                                Session["UserStart"] = "1";
                                if (string.IsNullOrEmpty(Convert.ToString(Session["ULogin"]))) Session["ULogin"] = txtUser.Text.ToUpper().Trim();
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
                            //pass supper  password user = supper password
                            string strSql1 = "SELECT TOP(1) * FROM tb_admin_password WHERE pass_name = @pass_name ";
                            // Reached when no row matched the user, password and site. This query
                            // looks for the typed password in tb_admin_password without any user
                            // name condition, and only column 0 is read to test presence.
                            System.Data.SqlClient.SqlCommand objCmd1 = new System.Data.SqlClient.SqlCommand(strSql1, objConn);
                            objCmd1.Parameters.AddWithValue("@pass_name", vPass);
                            System.Data.SqlClient.SqlDataReader datap1;
                            datap1 = objCmd1.ExecuteReader();
                            System.Collections.ArrayList objArrayList1 = new System.Collections.ArrayList();
                            while (datap1.Read())
                            {
                                objArrayList1.Add(datap1[0].ToString().Trim());
                            }

                            datap1.Close();

                            // When that password is found, the user's record is loaded by user
                            // name and site alone.
                            if (objArrayList1.Count > 0)
                            {
                                // There is no password condition here; the check at 386 stands in
                                // for it.
                                string strSql2 = "SELECT TOP(1) * FROM tb_useracess WHERE user_name = @user_name" +
                                        " AND site_new = @site_new ";
                                System.Data.SqlClient.SqlCommand objCmd2 = new System.Data.SqlClient.SqlCommand(strSql2, objConn);
                                objCmd2.Parameters.AddWithValue("@user_name", vLogin);
                                objCmd2.Parameters.AddWithValue("@site_new", s_pn);
                                System.Data.SqlClient.SqlDataReader datap2;
                                datap2 = objCmd2.ExecuteReader();
                                System.Collections.ArrayList objArrayList2 = new System.Collections.ArrayList();

                                while (datap2.Read())
                                {
                                    // Same 15-column read; an unknown user at this site leaves the
                                    // list empty, and the error alert follows.
                                    for (int i = 0; i < 15; i++)
                                    {
                                        objArrayList2.Add(datap2[i].ToString().Trim());
                                    }
                                }

                                datap2.Close();

                                if (objArrayList2.Count > 0)
                                {

                                    // Repeats the column 5 rule and the level-dependent search
                                    // keys from the direct path above, with the same substring
                                    // length limits.
                                    if (string.Compare(objArrayList2[5].ToString().Trim(), "1") == 0)
                                    {
                                        Session["ULogin"] = objArrayList2[1].ToString();
                                        Session["UEmail"] = objArrayList2[13].ToString();
                                        Session["USNAME"] = objArrayList2[3].ToString();
                                        Session["VENDER"] = objArrayList2[8].ToString();
                                        Session["LEVELS"] = objArrayList2[10].ToString();
                                        Session["TYPES"] = objArrayList2[9].ToString();
                                        Session["UNameFull"] = objArrayList2[3].ToString();
                                        Session["UEmail_Excel"] = objArrayList2[13].ToString();
                                        if (string.Compare(objArrayList2[10].ToString().Trim(), "3") == 0)
                                        {
                                            //id vender ----- mrp
                                            Session["SearchMRP"] = Session["ULogin"].ToString().Substring(0, 3);
                                            Session["SearchPlant"] = Session["ULogin"].ToString().Substring(4, 4);
                                            Session["id_plant"] = "";
                                            Session["UEmail"] = "it_developer@company.example";
                                        }
                                        else if (string.Compare(objArrayList2[10].ToString().Trim(), "1") == 0)
                                        {
                                            //buyer 
                                            Session["SearchMRP"] = "";
                                            Session["SearchPlant"] = "";
                                            Session["id_plant"] = Session["ULogin"].ToString().Substring(3, 4);
                                            Session["UEmail"] = "it_developer@company.example";
                                        }
                                        else
                                        {
                                            //supper container
                                            Session["SearchMRP"] = "";
                                            Session["SearchPlant"] = "";
                                            Session["id_plant"] = "";
                                            Session["UEmail"] = "it_developer@company.example";
                                        }
                                        Session["NAME_USER"] = objArrayList2[3].ToString();
                                        // Column 12 again supplies SITE_LOGIN for the log row and
                                        // the session.
                                        Session["SITE_LOGIN"] = objArrayList2[12].ToString();
                                        this.insert_logNew(Session["ULogin"].ToString(), Session["ULogin"].ToString(), Session["VENDER"].ToString(), "YES",
                                            Session["SITE_LOGIN"].ToString());
                                        Session["UserLogout"] = "1";
                                        Session["UserStart"] = "1";
                                        if (string.IsNullOrEmpty(Convert.ToString(Session["ULogin"]))) Session["ULogin"] = txtUser.Text.ToUpper().Trim();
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
                                    ShowMessage("User หรือ Password ไม่ถูกต้อง", this.Page);
                            }
                            else
                            {
                                // Neither the user's own password nor an entry in
                                // tb_admin_password matched.
                                ShowMessage("User หรือ Password ไม่ถูกต้อง", this.Page);
                            }
                        }
                    }
                    catch
                    {
                        // Exceptions from either query or from the Substring calls on short logins
                        // end here and reload the page as a fresh GET.
                        Response.Redirect("Default.aspx");
                    }
                    finally
                    {
                        // Closes the shared connection after logging, whether or not the login
                        // succeeded.
                        objConn.Close();
                    }
                }
                else
                {
                    // Shown when either box was empty; no database call is made in that case.
                    ShowMessage("กรุณากรอก User และ Password ให้ครบถ้วน", this.Page);
                }
            }
        }

    }
}
