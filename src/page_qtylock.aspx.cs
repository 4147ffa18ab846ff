/*
 * Toggles the QtyLk_ flag of one dbo.tb_planing_status row, picked by the id query value, then
 * sends the user back to plan_upload_seq.aspx. Page_Load first requires a level "3", type "P"
 * session and the ShowPageLK session entry. It then reads the row's current flag and writes the
 * opposite value, setting CheckMP_Confirm to "1" when an update ran. ShowPageLK is set to 0 before
 * the final redirect.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;


namespace edicenter
{
    public class page_qtylock : System.Web.UI.Page
    {

        private Function obj_new = new Function();
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();
        private SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();


        protected void Page_Load(object sender, EventArgs e)
        {

            try
            {
                // Reading USNAME throws when the session has no user, and the catch below turns
                // that into a redirect to Default.aspx.
                string getsss = Session["USNAME"].ToString();
                if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P")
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

            Session["CheckMP_Confirm"] = "0"; //เก็บ Session Check ว่าเป็นการกดจากหน้า MP Confirm
            try
            {
                // The toggle runs only when this comparison holds; otherwise the user is
                // redirected to Default.aspx.
                if (Session["ShowPageLK"] == (object)"1")
                {
                    string datagetrequest = Request["id"];
                    // Replaces the field's connection with one built from obj_new.str_con(); the
                    // finally block closes it.
                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();
                    string SQLcmdLKTJ = "SELECT QtyLk_ FROM dbo.tb_planing_status WHERE indexes_ = @id";
                    SqlCommand SQLcmdLKTJ2 = new SqlCommand(SQLcmdLKTJ, objConn);
                    SQLcmdLKTJ2.Parameters.AddWithValue("@id", datagetrequest ?? string.Empty);

                    SqlDataReader queryLKTJ;
                    queryLKTJ = SQLcmdLKTJ2.ExecuteReader();
                    System.Collections.ArrayList sListsLKTJ = new System.Collections.ArrayList();
                    // Every matching row is collected, but only the first is used.
                    while (queryLKTJ.Read())
                    {
                        sListsLKTJ.Add(queryLKTJ[0]);
                    }
                    queryLKTJ.Close();
                    // With no matching row nothing is updated and CheckMP_Confirm stays "0".
                    if (sListsLKTJ.Count > 0)
                    {
                        // Trimming lets padded values such as "1 " count as "1".
                        sListsLKTJ[0] = sListsLKTJ[0].ToString().Trim();
                        // Any value other than "1", including "0" or an empty string from NULL,
                        // becomes 1; a stored "1" becomes 0.
                        if (sListsLKTJ[0].ToString() != "1")
                        {
                            string StrSQlive = "UPDATE dbo.tb_planing_status SET QtyLk_ = 1 WHERE indexes_ = @id";

                            SqlDataAdapter xLoadLive = new SqlDataAdapter();
                            xLoadLive.UpdateCommand = new SqlCommand(StrSQlive, objConn);
                            xLoadLive.UpdateCommand.Parameters.AddWithValue("@id", datagetrequest ?? string.Empty);
                            xLoadLive.UpdateCommand.ExecuteNonQuery();

                            Session["CheckMP_Confirm"] = "1";
                        }
                        else
                        {
                            string StrSQlive = "UPDATE dbo.tb_planing_status SET QtyLk_ = 0 WHERE indexes_ = @id";

                            SqlDataAdapter xLoadLive = new SqlDataAdapter();
                            xLoadLive.UpdateCommand = new SqlCommand(StrSQlive, objConn);
                            xLoadLive.UpdateCommand.Parameters.AddWithValue("@id", datagetrequest ?? string.Empty);
                            xLoadLive.UpdateCommand.ExecuteNonQuery();

                            Session["CheckMP_Confirm"] = "1";
                        }
                    }


                }
                else
                {
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                // On any failure the confirm marker is reset before leaving for Default.aspx.
                Session["CheckMP_Confirm"] = "0";
                Response.Redirect("Default.aspx");
            }
            finally
            {
                objConn.Close();
            }

            // Clearing the flag means a later load is sent to Default.aspx unless ShowPageLK is
            // set to "1" again.
            Session["ShowPageLK"] = 0;
            // Returns to the upload sequence page with the DC value kept in the session.
            Response.Redirect("plan_upload_seq.aspx?DC=" + Session["refresh_plan_upload"].ToString());

        }
    }

}
