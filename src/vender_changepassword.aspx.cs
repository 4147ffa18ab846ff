/*
 * Lets a session with LEVELS "0" and TYPES "P" change its password in tb_user_vender_login.
 * Page_Load gates access, may reset navigation state through ClearToPage, and marks session_flow.
 * btnUpdate_Click validates the three text boxes and reads the stored password for Session ULogin.
 * It writes the new one only when every rule passes. Outcomes reach the browser as JavaScript
 * alerts through ShowMessage, and the boxes are emptied after each attempt.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace edicenter
{
    public partial class vender_changepassword : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies the connection string through str_con; a new connection is built from it for
        /// each database step.
        /// </summary>
        Function obj_new = new Function();
        /// <summary>
        /// Replaced with a fresh connection before each use in btnUpdate_Click, so this initial
        /// instance is never opened.
        /// </summary>
        private SqlConnection objConn = new SqlConnection();
        /// <summary>
        /// Access gate: if a session key read here is missing, ToString throws, and the catch sends
        /// the browser to Default.aspx.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Adds a browser confirm dialog; choosing Cancel returns false, and no postback for
            // btnUpdate happens.
            btnUpdate.Attributes.Add("onclick", "javascript:return " + "confirm('Press Button Yes to Update?');");
            
            
                try
                {
                    if (Session["session_flow"] != "main" && Session["session_flow"] != "plan_vender_changepassword")
                    {
                        ClearToPage();
                    }
                    // The master menu has no Back mapping for this flow value, so its Back link
                    // becomes "#" on this page.
                    Session["session_flow"] = "plan_vender_changepassword";
                    string stLogin = Session["USNAME"].ToString();
                    // Only LEVELS "0" together with TYPES "P" may stay; every other combination is
                    // redirected.
                    if (Session["LEVELS"].ToString() == "0" && Session["TYPES"].ToString() == "P")
                    {
                    }
                    else
                    {
                        Response.Redirect("Default.aspx");
                    }
                }
                catch
                {
                    Response.Redirect("Default.aspx");
                }
            
            
            // The first GET starts with empty boxes; postbacks keep what was typed until
            // btnUpdate_Click clears them.
            if (!IsPostBack)
            {
                txtConNewPass.Text = "";
                txtNewPass.Text = "";
                txtOldPass.Text = "";
            }
        }

        /// <summary>
        /// Resets navigation and search state in session. VENDER, SearchMRP, SearchPlant and
        /// id_plant must already exist, because ToString on a missing one throws and Page_Load's
        /// catch redirects. The last three keep their current values.
        /// </summary>
        void ClearToPage()
        {
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";
            // id_user takes the vendor code stored under VENDER.
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";
            if (string.IsNullOrEmpty(Session["SearchMRP"].ToString())) Session["SearchMRP"] = "";
            if (string.IsNullOrEmpty(Session["SearchPlant"].ToString())) Session["SearchPlant"] = "";
            if (string.IsNullOrEmpty(Session["id_plant"].ToString())) Session["id_plant"] = "";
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
            Session["checkPDF"] = "1";
        }

        /// <summary>
        /// Queues a JavaScript alert to run when the page loads. The key "MessageBox" is fixed, so
        /// only the first message registered in a request is shown.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(),
            "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// Rules are checked in this order: all three boxes exactly 10 characters, new equal to
        /// confirmation, stored password matching the old one, new different from old, then
        /// character rules. The first failing rule picks the alert, and if ULogin has no row, no
        /// alert appears.
        /// </summary>
        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            // Length must be exactly 10, not at least 10, so a 9- or 11-character entry gets the
            // fill-in and length message.
            if ((txtOldPass.Text.Length == 10) && (txtNewPass.Text.Length == 10) && (txtConNewPass.Text.Length == 10))
            {
                if (string.Compare(txtNewPass.Text, txtConNewPass.Text) == 0  )
                {
                    // The stored row is looked up by ULogin, not by USNAME, which Page_Load
                    // checked.
                    string user_login = Session["ULogin"].ToString();
                    ArrayList pass_confirm = new ArrayList();

                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();
                    string scriptMax = "SELECT password_vender FROM tb_user_vender_login WHERE user_vender = @user_vender";
                    SqlCommand cmdMax = new SqlCommand(scriptMax, objConn);
                    cmdMax.Parameters.AddWithValue("@user_vender", user_login);
                    SqlDataReader rdMax = cmdMax.ExecuteReader();
                    while (rdMax.Read())
                    {
                        // The stored value is trimmed before comparison, so padding spaces in it
                        // do not prevent a match.
                        pass_confirm.Add(rdMax[0].ToString().Trim());
                    }
                    rdMax.Close();
                    objConn.Close();
                    if (pass_confirm.Count > 0)
                    {
                        // The comparison is case-sensitive, and only the first returned row
                        // counts.
                        if (string.Compare(txtOldPass.Text, pass_confirm[0].ToString()) == 0)
                        {
                            // Compares the old password with the confirmation, which at this point
                            // already equals the new password.
                            if (string.Compare(txtOldPass.Text, txtConNewPass.Text) != 0)
                            {
                                string alpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
                                char[] az = alpha.ToCharArray();
                                char[] arr_num = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                                // The listed symbols are forbidden here. Characters in none of the
                                // three sets, such as '#', are caught later by the zCheck pass.
                                char[] symBol_number = { '*', '$', '-', '+', '?', '_', '&', '=', '!', '%', '{', '}', '/', '|', '^', '.', '@', '~', ',' };

                                char[] texNewPass = txtConNewPass.Text.ToCharArray();
                                int cNum = 0;
                                int cAlpha = 0;
                                // cWrongS and cWrongSpace start at 1 and drop to 0 when a listed
                                // symbol or a space is found, while cNum and cAlpha rise to 1 on
                                // the first digit or ASCII letter.
                                int cWrongS = 1;
                                int cWrongSpace = 1;
                                for (int i = 0; i < texNewPass.Length; i++)
                                {
                                    for (int subi = 0; subi < arr_num.Length; subi++)
                                    {
                                        if (texNewPass[i] == arr_num[subi])
                                        {
                                            cNum = 1;
                                            break;
                                        }
                                    }
                                    if (cNum == 1)
                                    {
                                        break;
                                    }
                                }
                                for (int i = 0; i < texNewPass.Length; i++)
                                {
                                    for (int subi = 0; subi < az.Length; subi++)
                                    {
                                        if (texNewPass[i] == az[subi])
                                        {
                                            cAlpha = 1;
                                            break;
                                        }
                                    }
                                    if (cAlpha == 1)
                                    {
                                        break;
                                    }
                                }
                                for (int i = 0; i < texNewPass.Length; i++)
                                {
                                    for (int subi = 0; subi < symBol_number.Length; subi++)
                                    {
                                        if (texNewPass[i] == symBol_number[subi])
                                        {
                                            cWrongS = 0;
                                            break;
                                        }
                                    }
                                    if (cWrongS == 0)
                                    {
                                        break;
                                    }
                                }
                                for (int i = 0; i < texNewPass.Length; i++)
                                {
                                    if (texNewPass[i] == ' ')
                                    {
                                        cWrongSpace = 0;
                                        break;
                                    }
                                }
                                // Rejects the password when it lacks a digit or an ASCII letter,
                                // or contains a listed symbol or a space; for example, abcdefghij
                                // fails because it has no digit.
                                if ((cNum != 0 && cAlpha != 0 && cWrongS != 0) == false || (cWrongSpace == 0))
                                {
                                    ShowMessage("รหัส Password ต้องเป็นภาษาอังกฤษมีตัวเลขกับตัวอักษรและไม่มีสัญลักษณ์ใดๆ", this.Page);
                                }
                                else
                                {
                                    // Second pass requires every character to be an ASCII letter
                                    // or digit. For example, abc#123def passes the check above
                                    // because '#' is not listed, but fails here.
                                    int zCheck = 1;
                                    for (int i = 0; i < texNewPass.Length; i++)
                                    {
                                        int prepassEC = 0;
                                        for (int subi = 0; subi < az.Length; subi++)
                                        {
                                            if (texNewPass[i] == az[subi])
                                            {
                                                prepassEC = 1;
                                                break;
                                            }
                                        }
                                        if (prepassEC != 1)
                                        {
                                            for (int subi = 0; subi < arr_num.Length; subi++)
                                            {
                                                if (texNewPass[i] == arr_num[subi])
                                                {
                                                    prepassEC = 1;
                                                    break;
                                                }
                                            }
                                        }

                                        if (prepassEC == 0)
                                        {
                                            zCheck = 0;
                                            break;
                                        }
                                    }

                                    if (zCheck != 0)
                                    {
                                        // Writes the confirmation text as the new password for the
                                        // same ULogin used in the lookup; abc123defg, for
                                        // instance, reaches this point.
                                        objConn = new SqlConnection(obj_new.str_con());
                                        objConn.Open();
                                        string scriptUpdate = "UPDATE tb_user_vender_login SET password_vender = @password_vender WHERE user_vender = @user_vender";
                                        // The adapter only holds the command, which is then
                                        // executed directly.
                                        SqlDataAdapter UpdateCmd = new SqlDataAdapter();
                                        UpdateCmd.UpdateCommand = new SqlCommand(scriptUpdate, objConn);
                                        UpdateCmd.UpdateCommand.Parameters.AddWithValue("@password_vender", txtConNewPass.Text);
                                        UpdateCmd.UpdateCommand.Parameters.AddWithValue("@user_vender", user_login);
                                        UpdateCmd.UpdateCommand.ExecuteNonQuery();
                                        objConn.Close();
                                        ShowMessage("อัพเดทรหัส Password เสร็จเรียบร้อย", this.Page);
                                    }
                                    else
                                    {
                                        ShowMessage("รหัส Password ต้องเป็นภาษาอังกฤษมีตัวเลขกับตัวอักษรและไม่มีสัญลักษณ์ใดๆ", this.Page);
                                    }
                                }
                            }
                            else
                            {
                                ShowMessage("Password ที่เปลี่ยนใหม่ต้องไม่เหมือนกับ Password เก่า", this.Page);
                            }
                        }
                        else
                        {
                            ShowMessage("Password ไม่ถูกต้อง", this.Page);
                        }
                    }
                }
                else
                {
                    ShowMessage("Password ที่เปลี่ยนใหม่ข้อมูลไม่ตรงกันกับที่ยืนยัน", this.Page);
                }
            }
            else
            {
                ShowMessage("กรุณากรอกข้อมูลให้ครบถ้วน และรหัส Password ต้องมีความยาว 10 ตัวอักษร", this.Page);
            }
            // The boxes are emptied after every attempt, whether it succeeded or not.
            txtOldPass.Text = "";
            txtNewPass.Text = "";
            txtConNewPass.Text = "";
        }

        
    }
}
