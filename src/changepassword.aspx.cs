/*
 * Lets a signed-in user of type P at level 1, 2 or 3 replace the password stored for them in
 * tb_useracess. Page_Load checks access from session values and sends anyone else to Default.aspx.
 * When the user arrives from a flow other than main or this page, it first resets the shared
 * session keys through ClearToPage. btnUpdate_Click runs the three text boxes through a fixed
 * chain of checks, reads the stored password by the session's ULogin value, and writes the new one
 * only when every check passes. Most failed checks raise a browser alert through ShowMessage, and
 * all three boxes are blanked after every attempt.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;
using SAP.Middleware.Connector;
using System.Security.Cryptography.X509Certificates;
using System.Drawing.Imaging;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

namespace edicenter
{
    public class editor_changepassword : System.Web.UI.Page
    {
        protected Label lblName;
        protected TextBox txtOldPass;
        protected Label Label2;
        protected TextBox txtNewPass;
        protected Label Label3;
        protected TextBox txtConNewPass;
        protected Button btnUpdate;

        /// <summary>
        /// Supplies the connection string through str_con(); each database step below builds a
        /// fresh SqlConnection from it rather than reusing objConn's initial instance.
        /// </summary>
        private Function obj_new = new Function();
        private SqlConnection objConn = new SqlConnection();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Attached on every load, so each click of the update button first asks the user to
            // confirm. Returning false from confirm cancels the postback.
            btnUpdate.Attributes.Add("onclick", "javascript:return confirm('Press Button Yes to Update?');");

            try
            {
                // Arriving from any flow other than main or this page resets the shared session
                // keys. The marker is then set to this page's name, so later postbacks of the page
                // skip the reset.
                if (Session["session_flow"] != "main" && Session["session_flow"] != "plan_editor_changepassword")
                    this.ClearToPage();
                Session["session_flow"] = "plan_editor_changepassword";
                // Read here so that a missing USNAME throws, and the catch below redirects to
                // Default.aspx.
                String name = Session["USNAME"].ToString();

                // The empty branches act as an allow list. Type P with level 1, 2 or 3 stays on
                // the page; every other combination, or a missing LEVELS or TYPES key, is
                // redirected.
                if (Session["LEVELS"].ToString() == "1" && Session["TYPES"].ToString() == "P")
                {
                }
                else if (Session["LEVELS"].ToString() == "2" && Session["TYPES"].ToString() == "P")
                {
                }
                else if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P")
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

            // On first load the three boxes start empty; btnUpdate_Click clears them after each
            // postback.
            if (!IsPostBack)
            {
                txtConNewPass.Text = "";
                txtNewPass.Text = "";
                txtOldPass.Text = "";
            }
        }
        /// <summary>
        /// Puts the session keys that other pages of the flow read back to their starting values.
        /// VENDER, SearchMRP, SearchPlant and id_plant must already exist in the session, since
        /// ToString on a missing key throws. When called from Page_Load, that throw ends in the
        /// redirect to Default.aspx.
        /// </summary>
        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";
            if (String.IsNullOrEmpty(Session["SearchMRP"].ToString()))
                Session["SearchMRP"] = "";
            if (String.IsNullOrEmpty(Session["SearchPlant"].ToString()))
                Session["SearchPlant"] = "";
            if (String.IsNullOrEmpty(Session["id_plant"].ToString()))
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
            Session["checkPDF"] = "1";
        }
        /// <summary>
        /// Queues a JavaScript alert to run when the returned page loads. The script is registered
        /// under the fixed key MessageBox for the page's type, so if several calls happen in one
        /// request only the first registered message appears.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// Applies its checks in a fixed order and stops at the first failure: field lengths, new
        /// equals confirmation, user row found, old password equals the stored value, new differs
        /// from old, then the character rules. The UPDATE runs only when every check passes, and
        /// the boxes are cleared whatever the outcome.
        /// </summary>
        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            // ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz
            // 0123456789


            if (txtOldPass.Text.Length >= 8 && txtNewPass.Text.Length == 10 && txtConNewPass.Text.Length == 10)
            {
                // Case-sensitive comparison that returns 0 only for matching text, so Abcde12345
                // and abcde12345 count as different.
                if (String.Compare(txtNewPass.Text, txtConNewPass.Text) == 0)
                {
                    // The row is looked up by ULogin, not by the USNAME value that Page_Load
                    // checked.
                    String name = Session["ULogin"].ToString();
                    ArrayList UsAccess = new ArrayList();
                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();
                    string chCv = "SELECT pass_name FROM tb_useracess WHERE user_name = @user_name";
                    SqlCommand cmdCv = new SqlCommand(chCv, objConn);
                    cmdCv.Parameters.AddWithValue("@user_name", name);
                    // Every matching row is collected after trimming, but only the first is
                    // compared below. The trim means leading or trailing spaces in the stored
                    // value do not block a match.
                    SqlDataReader dtrCv = cmdCv.ExecuteReader();

                    while (dtrCv.Read())
                    {
                        UsAccess.Add(dtrCv[0].ToString().Trim());
                    }
                    dtrCv.Close();
                    // The reader and connection are closed before the checks, so the update below
                    // opens its own connection.
                    objConn.Close();

                    // With no row for the user, nothing is updated and no alert is raised; the
                    // boxes are still cleared at the end.
                    if (UsAccess.Count > 0)
                    {
                        if (String.Compare(txtOldPass.Text, UsAccess[0].ToString()) == 0)
                        {
                            // Compares the old password against the confirmation, which already
                            // equals the new password at this point.
                            if (String.Compare(txtOldPass.Text, txtConNewPass.Text) != 0)
                            {
                                // The letters are ASCII A to Z and a to z only. arrSpe lists the
                                // symbols that make a password fail.
                                string Permitted = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
                                char[] arrPer = Permitted.ToCharArray();
                                char[] arrNo = "0123456789".ToCharArray();
                                char[] arrSpe = "*$-+?_&=!%{}/|^.@~,".ToCharArray();
                                char[] arrQe = txtConNewPass.Text.ToCharArray();

                                // chk_NO and chk_char start at 0 and become 1 once a digit or a
                                // letter is found. chk_Spe and chk_Qe start at 1 and drop to 0
                                // once a listed symbol or a space is found. Each scan stops at its
                                // first hit.
                                int chk_NO = 0;
                                int chk_char = 0;
                                int chk_Spe = 1;
                                int chk_Qe = 1;

                                for (int x = 0; x < arrQe.Length; x++)
                                {
                                    for (int y = 0; y < arrNo.Length; y++)
                                    {
                                        if (arrQe[x] == arrNo[y])
                                        {
                                            chk_NO = 1;
                                            break;
                                        }
                                    }
                                    if (chk_NO == 1)
                                        break;
                                }

                                for (int x = 0; x < arrQe.Length; x++)
                                {
                                    for (int y = 0; y < arrPer.Length; y++)
                                    {
                                        if (arrQe[x] == arrPer[y])
                                        {
                                            chk_char = 1;
                                            break;
                                        }
                                    }
                                    if (chk_char == 1)
                                        break;
                                }

                                for (int x = 0; x < arrQe.Length; x++)
                                {
                                    for (int y = 0; y < arrSpe.Length; y++)
                                    {
                                        if (arrQe[x] == arrSpe[y])
                                        {
                                            chk_Spe = 0;
                                            break;
                                        }
                                    }
                                    if (chk_Spe == 0)
                                        break;
                                }

                                for (int x = 0; x < arrQe.Length; x++)
                                {
                                    if (arrQe[x] == ' ')
                                    {
                                        chk_Qe = 0;
                                        break;
                                    }
                                }

                                // Example: abcde12345 has a digit, a letter, no listed symbol and
                                // no space, so it reaches the loop below. abcdefghij fails here
                                // for lack of a digit, and abc_e12345 fails because of the listed
                                // underscore.
                                if (chk_NO != 0 && chk_char != 0 && chk_Spe != 0 && chk_Qe != 0)
                                {
                                    // Second pass: every character must be an ASCII letter or
                                    // digit. This also rejects characters the earlier scans never
                                    // look for, such as # or accented letters. So abcd#12345
                                    // passes the checks above, fails here, and gets the same
                                    // message.
                                    int chk_per = 1;
                                    for (int x = 0; x < arrQe.Length; x++)
                                    {
                                        int chk_correct = 0;
                                        for (int y = 0; y < arrPer.Length; y++)
                                        {
                                            if (arrQe[x] == arrPer[y])
                                            {
                                                chk_correct = 1;
                                                break;
                                            }
                                        }
                                        if (chk_correct != 1)
                                        {
                                            for (int z = 0; z < arrNo.Length; z++)
                                            {
                                                if (arrQe[x] == arrNo[z])
                                                {
                                                    chk_correct = 1;
                                                    break;
                                                }
                                            }
                                        }

                                        if (chk_correct == 0)
                                        {
                                            chk_per = 0;
                                            break;
                                        }
                                    }

                                    if (chk_per != 0)
                                    {
                                        // A new connection is opened for the update. finally
                                        // closes it even if the command throws, but the exception
                                        // itself is not caught in this method.
                                        objConn = new SqlConnection(obj_new.str_con());
                                        try
                                        {
                                            objConn.Open();
                                            string Update = "UPDATE tb_useracess SET pass_name = @pass_name WHERE user_name = @user_name";
                                            SqlDataAdapter Ada = new SqlDataAdapter();
                                            Ada.UpdateCommand = new SqlCommand(Update, objConn);
                                            // The confirmation text is stored, which at this point
                                            // is identical to txtNewPass.
                                            Ada.UpdateCommand.Parameters.AddWithValue("@pass_name", txtConNewPass.Text);
                                            Ada.UpdateCommand.Parameters.AddWithValue("@user_name", name);
                                            Ada.UpdateCommand.ExecuteNonQuery();
                                        }
                                        finally
                                        {
                                            objConn.Close();
                                        }
                                        ShowMessage("อัพเดทรหัส Password เสร็จเรียบร้อย", this.Page);
                                    }
                                    else
                                    {
                                        ShowMessage("รหัส Password ต้องเป็นภาษาอังกฤษมีตัวเลขกับตัวอักษรและไม่มีสัญลักษณ์ใดๆ", this.Page);
                                    }
                                }
                                else
                                {
                                    ShowMessage("รหัส Password ต้องเป็นภาษาอังกฤษมีตัวเลขกับตัวอักษรและไม่มีสัญลักษณ์ใดๆ", this.Page);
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

            // Reached on every path, so the user retypes all three fields after any attempt,
            // successful or not.
            txtOldPass.Text = "";
            txtNewPass.Text = "";
            txtConNewPass.Text = "";

        }
    }
}
