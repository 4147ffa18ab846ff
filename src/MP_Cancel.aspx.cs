/*
 * Cancels a plan entry by setting its status to "FCMP", for a session user with level "3" and type
 * "P". Page_Load checks the role first. It then does work only when the session flag
 * ShowPageMPCancel is "1", and chooses a path by Session["event_f"]. For "FA" or "F1" it updates
 * plan rows. For "F2" it updates the status row directly. For any other value it sends a
 * cancellation mail, calls an SAP RFC function, and updates the status row when SAP returns rows.
 * Session["CheckMP_Confirm"] records whether an update ran, and that decides the final redirect to
 * the upload page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using SAP.Middleware.Connector;

namespace edicenter
{
    public partial class MP_Cancel : System.Web.UI.Page
    {
        /// <summary>
        /// obj_new supplies the connection string, the cancellation mail sender and the SAP
        /// connection settings used in Page_Load.
        /// </summary>
        Function obj_new = new Function();
        /// <summary>
        /// Page_Load replaces this connection before using it; the instance created here gives the
        /// finally block something to close when Page_Load fails before opening one.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();
        /// <summary>
        /// SAP connection parameters; obj_new.SAPConnect fills them just before the RFC destination
        /// is looked up.
        /// </summary>
        RfcConfigParameters rfc = new RfcConfigParameters();

        /// <summary>
        /// Runs the whole cancel on each request: role check, flagged work, then the redirect
        /// decision.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // If any of these session keys is missing, ToString throws, and the catch redirects to
            // the login page. An expired session is therefore handled the same way as a wrong
            // role.
            try
            {
                String user = Session["USNAME"].ToString();
                // Only level "3" with type "P" may continue; any other combination is sent to
                // Default.aspx.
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
            // Reset before the work so that only an update that actually runs below can set it to
            // "1".
            Session["CheckMP_Confirm"] = "0";

            try
            {
                // The calling page sets this flag. Without it the request goes to Default.aspx,
                // and the flag is cleared again at the end of the method.
                if (Session["ShowPageMPCancel"] == "1")
                {
                    // dateStr is read by position: characters 0–1 are the day, 3–4 the month, and
                    // 6 onward the year. A dd/MM/yyyy value becomes yyyy-MM-dd for the SQL
                    // BETWEEN. A shorter string makes Substring throw, which ends in the catch.
                    String dateStrFrom = Session["dateStr"].ToString().Trim().Substring(6) + "-";
                    dateStrFrom += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
                    dateStrFrom += Session["dateStr"].ToString().Trim().Substring(0, 2);
                    String dateStrTo = Session["dateStp"].ToString().Trim().Substring(6) + "-";
                    dateStrTo += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
                    dateStrTo += Session["dateStp"].ToString().Trim().Substring(0, 2);
                    // The plan or status index comes from the "id" query value. A null is sent as
                    // "" to the queries, which matches no row.
                    String indexes = Request["id"];

                    // One connection serves every branch and is closed in the finally block.
                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();

                    if (Session["event_f"].ToString() == "FA" || Session["event_f"].ToString() == "F1")
                    {
                        String strSql = "SELECT SANo,Item,Vender FROM tb_planing_plan WHERE indexes = @indexes";
                        SqlCommand myCommandSql = new SqlCommand(strSql, objConn);
                        myCommandSql.Parameters.AddWithValue("@indexes", indexes ?? "");
                        // Each row adds three values in a row. With several rows, only the first
                        // row's SANo, Item and Vender (indices 0–2) are used.
                        SqlDataReader myReaderSql = myCommandSql.ExecuteReader();
                        ArrayList alist2 = new ArrayList();
                        while (myReaderSql.Read())
                        {
                            alist2.Add(myReaderSql[0]);
                            alist2.Add(myReaderSql[1]);
                            alist2.Add(myReaderSql[2]);
                        }
                        myReaderSql.Close();
                        if (alist2.Count > 0)
                        {
                            // This marks every WorkOn = 1 plan row of the same vendor, SA number
                            // and item whose Date falls in the session range, not only the row
                            // picked by id.
                            strSql = "UPDATE dbo.tb_planing_plan SET StatusAck = 'FCMP' WHERE Vender = @vender AND WorkOn = 1 AND (Date BETWEEN @datefrom AND @dateto) AND SANo = @sano AND Item = @item";
                            // The adapter only holds the command; ExecuteNonQuery is called on it
                            // directly.
                            SqlDataAdapter myDA = new SqlDataAdapter();
                            myDA.UpdateCommand = new SqlCommand(strSql, objConn);
                            myDA.UpdateCommand.Parameters.AddWithValue("@vender", alist2[2].ToString().Trim());
                            myDA.UpdateCommand.Parameters.AddWithValue("@datefrom", dateStrFrom);
                            myDA.UpdateCommand.Parameters.AddWithValue("@dateto", dateStrTo);
                            myDA.UpdateCommand.Parameters.AddWithValue("@sano", alist2[0].ToString().Trim());
                            myDA.UpdateCommand.Parameters.AddWithValue("@item", alist2[1].ToString().Trim());
                            myDA.UpdateCommand.ExecuteNonQuery();
                            Session["CheckMP_Confirm"] = "1";
                        }
                    }
                    else if (Session["event_f"].ToString() == "F2")
                    {
                        // F2 updates the status row without looking it up first. CheckMP_Confirm
                        // becomes "1" even when no row matches.
                        String strSql = "UPDATE dbo.tb_planing_status SET Status_ = 'FCMP' WHERE indexes_ = @indexes";
                        SqlDataAdapter myDA = new SqlDataAdapter();
                        myDA.UpdateCommand = new SqlCommand(strSql, objConn);
                        myDA.UpdateCommand.Parameters.AddWithValue("@indexes", indexes ?? "");
                        myDA.UpdateCommand.ExecuteNonQuery();
                        Session["CheckMP_Confirm"] = "1";
                    }
                    else
                    {
                        // For the remaining event types, the status row's SA key, MRP firm date
                        // and time, and sequence become the SAP call's parameters, at indices 0–3.
                        String strSql = "SELECT SAKey_,MRP_Firm_Date_,MRP_Firm_Time_,Sequence_ FROM tb_planing_status WHERE indexes_ = @indexes";
                        SqlCommand myCommandSql = new SqlCommand(strSql, objConn);
                        myCommandSql.Parameters.AddWithValue("@indexes", indexes ?? "");
                        SqlDataReader myReaderSql = myCommandSql.ExecuteReader();
                        ArrayList alistStatus = new ArrayList();
                        while (myReaderSql.Read())
                        {
                            alistStatus.Add(myReaderSql[0]);
                            alistStatus.Add(myReaderSql[1]);
                            alistStatus.Add(myReaderSql[2]);
                            alistStatus.Add(myReaderSql[3]);
                        }
                        myReaderSql.Close();
                        if (alistStatus.Count > 0)
                        {
                            String NameStatus = "Vender Firm";
                            // The mail is sent before the SAP call, so it goes out even when the
                            // SAP call later throws. The send result is not used further.
                            string subject = "ของ Vender ID:" + Session["id_vender"].ToString().Trim() + "   " + Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString() + " FileNo" + indexes.ToString();
                            string body2 = "MP ยกเลิกรายการ " + NameStatus + " ของ Vender ID:" + Session["id_vender"].ToString().Trim() + "   " + Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString() + " FileNo" + indexes.ToString();
                            int SendMail_output = obj_new.SendMailCancelTo_MP(Session["event_f"].ToString(), subject, Session["UEmail"].ToString().Replace(" ", ""), body2);

                            // SAPConnect fills rfc; the destination is then resolved from those
                            // parameters.
                            rfc = obj_new.SAPConnect(rfc);
                            RfcDestination rfcDest = RfcDestinationManager.GetDestination(rfc);
                            // The RFC call asks SAP to update ("U") the scheduling line to status
                            // FCMP, with version "2" and quantity "0".
                            IRfcFunction function = rfcDest.Repository.CreateFunction("ZMMI009_7");
                            function.SetValue("INSERT_OR_UPDATE", "U");
                            function.SetValue("SA_KEY", alistStatus[0].ToString().Trim());
                            function.SetValue("STATUS", "FCMP");
                            function.SetValue("VERSION", "2");
                            function.SetValue("QUANTITY", "0");
                            function.SetValue("UPDATE_DELIVERY_DATE_4_F2_STAR", alistStatus[1].ToString().Trim());
                            function.SetValue("UPDATE_TIME_4_F2_STAR", alistStatus[2].ToString().Trim());
                            function.SetValue("SCHEDULING_LINE", alistStatus[3].ToString().Trim());
                            function.Invoke(rfcDest);
                            // Rows in SA_INFORMATION count as success. With zero rows the local
                            // status stays unchanged and CheckMP_Confirm stays "0".
                            IRfcTable saInformation = function.GetTable("SA_INFORMATION");
                            if (saInformation.RowCount > 0)
                            {
                                strSql = "UPDATE dbo.tb_planing_status SET Status_ = 'FCMP' WHERE indexes_ = @indexes";
                                SqlDataAdapter myDA = new SqlDataAdapter();
                                myDA.UpdateCommand = new SqlCommand(strSql, objConn);
                                myDA.UpdateCommand.Parameters.AddWithValue("@indexes", indexes ?? "");
                                myDA.UpdateCommand.ExecuteNonQuery();
                                Session["CheckMP_Confirm"] = "1";
                            }
                        }
                        else
                        {
                            // false: no ThreadAbortException, which the catch below would turn into
                            // a redirect to the login page.
                            Response.Redirect("plan_upload_seq.aspx?DC=" + Session["refresh_plan_upload"].ToString(), false);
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
                // Any exception, including database, SAP or date-parsing failures, clears the
                // success flag and sends the user to Default.aspx.
                Session["CheckMP_Confirm"] = "0";
                Response.Redirect("Default.aspx");
            }
            finally
            {
                // This runs on every path. Closing a connection that was never opened is allowed.
                objConn.Close();
            }
            // Clearing the gate means the next load goes to Default.aspx until the calling page
            // sets it again.
            Session["ShowPageMPCancel"] = "0";
            // After a successful update, the user returns to plan_upload_seq.aspx, with
            // refresh_plan_upload passed as DC.
            if (Session["CheckMP_Confirm"] != "0") { Response.Redirect("plan_upload_seq.aspx?DC=" + Session["refresh_plan_upload"].ToString()); }
        }
    }
}
