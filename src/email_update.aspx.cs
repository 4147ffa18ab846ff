/*
 * Changes the address of one tb_user_vender row chosen on email.aspx, logs the change and sends
 * the browser back. It uses the same session gate as the delete page, and Session["email_update"]
 * is reset to "0" before any work is done. The new address arrives after the '?' in the DC
 * parameter. The row's old vendor code and address are read first so the UPDATE log row records
 * both old and new values. One connection serves the read, the update and the insert, and the
 * finally block closes it.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Data.SqlClient;
using System.Drawing.Imaging;

using SAP.Middleware.Connector;
using Microsoft.Reporting.WebForms;
using ICSharpCode.SharpZipLib;

using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics.Eventing.Reader;

namespace edicenter
{
    public partial class email_update : System.Web.UI.Page
    {
        Function obj_new = new Function();

        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();

        public string flagFunc = "";

        string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        ArrayList PercentDiv = new ArrayList();
        ArrayList valueSH = new ArrayList();
        ArrayList valueBF = new ArrayList();

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P" && String.Compare(Session["session_flow"].ToString(), "email") == 0 && String.Compare(Session["email_update"].ToString(), "1") == 0)
                {
                    Session["email_update"] = "0";
                    // DC of "12?abc" gives row id "12" and new address "abc". A missing '?' makes
                    // Substring throw, and the catch redirects to Default.aspx.
                    String DC = (Request["DC"]);
                    String DataID = DC.Substring(0, DC.IndexOf("?"));
                    String v_vender = DC.Substring(DC.IndexOf("?") + 1).Trim();

                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();
                    String sql = "SELECT vendor_sap,mail FROM tb_user_vender WHERE id_index = @id_index";
                    SqlCommand objCmd5 = new SqlCommand(sql, objConn);
                    objCmd5.Parameters.AddWithValue("@id_index", DataID);
                    SqlDataReader dr5 = objCmd5.ExecuteReader();
                    // Local list holding vendor_sap, then mail, of the matched row.
                    ArrayList valueBF = new ArrayList();
                    while (dr5.Read())
                    {
                        valueBF.Add(dr5[0].ToString().Trim());
                        valueBF.Add(dr5[1].ToString().Trim());
                    }
                    dr5.Close();

                    // For an unknown id there is no update and no log row, and email_update_page
                    // keeps its value.
                    if (valueBF.Count > 0)
                    {
                        // Saving the new address as the mail filter makes BindData_Re on
                        // email.aspx query by the new address, so the edited row stays in the
                        // restored list.
                        Session["email_vender_txtmail"] = v_vender;

                        String sqlINT = "UPDATE tb_user_vender SET mail = @mail WHERE id_index = @id_index";
                        SqlDataAdapter objINT = new SqlDataAdapter();
                        objINT.UpdateCommand = new SqlCommand(sqlINT, objConn);
                        objINT.UpdateCommand.Parameters.AddWithValue("@mail", v_vender);
                        objINT.UpdateCommand.Parameters.AddWithValue("@id_index", DataID);
                        objINT.UpdateCommand.ExecuteNonQuery();

                        // mail records the old address and mail_new the new one, together with the
                        // login and the server time.
                        String sqlINTSet = "INSERT INTO tb_user_vender_setting (vendor_sap,mail,eventF,mrp_user,workdate,mail_new) VALUES (@vendor_sap,@mail,'UPDATE',@mrp_user,GETDATE(),@mail_new) ";
                        SqlDataAdapter objINTSet = new SqlDataAdapter();
                        objINTSet.InsertCommand = new SqlCommand(sqlINTSet, objConn);
                        objINTSet.InsertCommand.Parameters.AddWithValue("@vendor_sap", valueBF[0].ToString().Trim());
                        objINTSet.InsertCommand.Parameters.AddWithValue("@mail", valueBF[1].ToString().Trim());
                        objINTSet.InsertCommand.Parameters.AddWithValue("@mrp_user", Session["ULogin"].ToString().Trim());
                        objINTSet.InsertCommand.Parameters.AddWithValue("@mail_new", v_vender);
                        objINTSet.InsertCommand.ExecuteNonQuery();

                        // Same event-to-page mapping as the delete page. email_update_delete is
                        // not set here, so email.aspx shows the update alert.
                        if (String.Compare(Session["email_event"].ToString(), "0") == 0)
                            Session["email_update_page"] = "1";
                        else if (String.Compare(Session["email_event"].ToString(), "1") == 0)
                            Session["email_update_page"] = "2";
                        else
                            Session["email_update_page"] = "3";
                    }
                }

                // Navigates back to email.aspx in the same window, whether or not a row was
                // changed.
                Response.Write("<script>");
                Response.Write("window.open('email.aspx','_self')");
                Response.Write("</script>");
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }
            finally
            {
                // Runs whether the script was written or the catch redirected, closing the
                // connection used by all three statements.
                objConn.Close();
            }

            // Same access check as email.aspx: USNAME must exist and only LEVELS "3" with TYPES
            // "P" is allowed.
            try
            {
                String vb = Session["USNAME"].ToString();
                if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P")
                {
                    //ALREADY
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
        }


        //ALERT
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            // Cleans the message to allow single quotation marks
            string cleanMessage = HttpUtility.JavaScriptStringEncode(MessageText);

            // Escaped text goes into a single-quoted alert registered under the key "MessageBox".
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + cleanMessage + "');", true);
        }
    }
}
