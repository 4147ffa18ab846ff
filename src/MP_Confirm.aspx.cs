/*
 * Confirms a plan entry for a session user with level "3" and type "P". It mails an approval
 * request that carries a manager login link, then sets F1Upload = 1 on the matching plan rows.
 * When ShowPageMPConfirm is "1", Page_Load splits the "id" query value into a plan index and a
 * four-character sequence. It then checks a send log keyed on user, vendor, send day and session
 * date range. On the first confirm of a day it mails, logs and updates; on later confirms it only
 * updates. CheckMP_Confirm ends as "1" only when the plan update ran.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace edicenter
{
    public partial class MP_Confirm : System.Web.UI.Page
    {
        /// <summary>
        /// obj_new supplies the connection string and the manager mail sender.
        /// </summary>
        Function obj_new = new Function();
        /// <summary>
        /// Page_Load replaces this connection; the initial instance lets the finally block call
        /// Close on any path.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();
        /// <summary>
        /// Holds the send-log INSERT statement prepared in Page_Load.
        /// </summary>
        String cmd = "";

        /// <summary>
        /// Runs the role check, the flagged confirm and the clearing of the gate flag on each
        /// request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Reset first, so any early exit leaves "0" and only a completed plan update sets "1".
            Session["CheckMP_Confirm"] = "0";
            try
            {
                // A missing session key throws here, and the catch redirects to the login page.
                String user = Session["USNAME"].ToString();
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

            try
            {
                // Set by the calling page; without it the request goes to Default.aspx.
                if (Session["ShowPageMPConfirm"] == "1")
                {
                    // The day is read from characters 0–1, the month from 3–4 and the year from 6
                    // onward, so dd/MM/yyyy becomes yyyy-MM-dd for the Date range filter.
                    String dateStrFrom = Session["dateStr"].ToString().Trim().Substring(6) + "-";
                    dateStrFrom += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
                    dateStrFrom += Session["dateStr"].ToString().Trim().Substring(0, 2);
                    String dateStrTo = Session["dateStp"].ToString().Trim().Substring(6) + "-";
                    dateStrTo += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
                    dateStrTo += Session["dateStp"].ToString().Trim().Substring(0, 2);
                    String indexes_Seq = Request["id"];
                    // The last four characters of "id" are the sequence and the rest is the plan
                    // index; for example, "12340007" gives indexes "1234" and seqxx "0007". A null
                    // or shorter value throws and ends in the catch.
                    String indexes = indexes_Seq.Substring(0, (indexes_Seq.Length - 4));
                    String seqxx = indexes_Seq.Substring(indexes_Seq.Length - 4);

                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();

                    //check log send mail
                    String Day_ = DateTime.Now.Day.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Year.ToString();
                    // Day_ has no zero padding: day 5 of month 3 gives "5-3-" plus the year. The
                    // log match compares this exact text and the raw session dates, not the
                    // reformatted ones.
                    String strSqlLog = "Select indexes From dbo.tb_planing_logsendmail WHERE id_user = @id_user AND id_vender = @id_vender AND datesend = @datesend AND datefrom = @datefrom AND dateto = @dateto";
                    SqlCommand myCommandSqlLog = new SqlCommand(strSqlLog, objConn);
                    myCommandSqlLog.Parameters.AddWithValue("@id_user", Session["ULogin"].ToString());
                    myCommandSqlLog.Parameters.AddWithValue("@id_vender", Session["id_vender"].ToString());
                    myCommandSqlLog.Parameters.AddWithValue("@datesend", Day_);
                    myCommandSqlLog.Parameters.AddWithValue("@datefrom", Session["dateStr"].ToString());
                    myCommandSqlLog.Parameters.AddWithValue("@dateto", Session["dateStp"].ToString());
                    // Any returned row means a mail for this user, vendor, day and range was
                    // already sent.
                    SqlDataReader myReaderSqlLog = myCommandSqlLog.ExecuteReader();
                    ArrayList alistLog = new ArrayList();
                    while (myReaderSqlLog.Read())
                    {
                        alistLog.Add(myReaderSqlLog[0]);
                    }
                    myReaderSqlLog.Close();
                    // An empty log starts the mail path; otherwise the else branch updates without
                    // mailing.
                    if (alistLog.Count == 0) //send once
                    {
                        //write log send mail
                        cmd = "INSERT INTO dbo.tb_planing_logsendmail (id_user,id_vender,datesend,datefrom,dateto) VALUES (@id_user,@id_vender,@datesend,@datefrom,@dateto)";
                        // The insert is only prepared here; it executes later, after a successful
                        // send.
                        SqlDataAdapter myDALog = new SqlDataAdapter();
                        myDALog.InsertCommand = new SqlCommand(cmd, objConn);
                        myDALog.InsertCommand.Parameters.AddWithValue("@id_user", Session["ULogin"].ToString());
                        myDALog.InsertCommand.Parameters.AddWithValue("@id_vender", Session["id_vender"].ToString());
                        myDALog.InsertCommand.Parameters.AddWithValue("@datesend", Day_);
                        myDALog.InsertCommand.Parameters.AddWithValue("@datefrom", Session["dateStr"].ToString());
                        myDALog.InsertCommand.Parameters.AddWithValue("@dateto", Session["dateStp"].ToString());

                        // The lookup matches vendor_id against Session["id_user"]. The loop leaves
                        // name_user and email_user from the last row read, and keeps any earlier
                        // values when no row matches.
                        String strSql = "Select user_name,email_new From dbo.tb_useracess WHERE vender_id = @vender_id";
                        SqlCommand myCommandSql = new SqlCommand(strSql, objConn);
                        myCommandSql.Parameters.AddWithValue("@vender_id", Convert.ToString(Session["id_user"]));
                        SqlDataReader myReaderSql = myCommandSql.ExecuteReader();
                        while (myReaderSql.Read())
                        {
                            Session["name_user"] = myReaderSql[0].ToString();
                            Session["email_user"] = myReaderSql[1];
                        }
                        myReaderSql.Close();

                        // The code is built as "mgrtest_", the event type, id_user left-padded
                        // with zeros to 10 characters, the vendor id padded the same way, the raw
                        // date range and the sequence, joined by "_". For example, id_user "123"
                        // becomes "0000000123"; ids of 10 or more characters are added unchanged.
                        String LinkGen = "mgrtest_" + Session["event_f"] + "_";
                        if (Session["id_user"].ToString().Length < 10)
                        {
                            for (int i = Session["id_user"].ToString().Length; i < 10; i++)
                            {
                                LinkGen += "0";
                            }
                        }
                        // Concatenating the session object uses its ToString, so the unpadded id
                        // follows the zeros.
                        LinkGen += Session["id_user"] + "_";
                        if (Session["id_vender"].ToString().Length < 10)
                        {
                            for (int i = Session["id_vender"].ToString().Length; i < 10; i++)
                            {
                                LinkGen += "0";
                            }
                        }
                        LinkGen += Session["id_vender"] + "_";
                        LinkGen += Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString();
                        LinkGen += "_" + seqxx;

                        String NameStatus = "";
                        // Only "F1" is labelled Forecast; every other event type, including "FA",
                        // is labelled Firm.
                        if (Session["event_f"].ToString() == "F1") NameStatus = "Forecast";
                        else NameStatus = "Firm";
                        // The subject and body hold the vendor id and date range. The body ends
                        // with the manager login page address, with LinkGen as its DC query value.
                        string subject = "ของ Vender ID:" + Session["id_vender"] + "   " + Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString();
                        string body2 = "โปรดอนุมัติรายการ " + NameStatus + " ของ Vender ID:" + Session["id_vender"] + "   " + Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString() + "\n \r\nhttp://planning.example/pageLogIn_MNGR.aspx?DC=" + LinkGen;
                        // The send gets the event type, subject, the user's email with all spaces
                        // removed, and the body; its first argument is an empty string.
                        int SendMail_output = obj_new.SendMailForecastTo_MGRMP("", Session["event_f"].ToString(), subject, Session["UEmail"].ToString().Replace(" ", ""), body2);

                        // After a new mail, the send is logged and the plan marked uploaded only
                        // when the send reports a non-zero result, so a retry mails again.
                        if (SendMail_output != 0)
                        {
                            myDALog.InsertCommand.ExecuteNonQuery();
                            // After the log insert, the connection is closed and a fresh one is
                            // opened for the plan lookup and update.
                            objConn.Close();
                            objConn = new SqlConnection(obj_new.str_con());
                            objConn.Open();

                            // Only the first matching row's SANo and Item (indices 0 and 1) are
                            // used.
                            strSql = "SELECT SANo,Item FROM tb_planing_plan WHERE indexes = @indexes";
                            myCommandSql = new SqlCommand(strSql, objConn);
                            myCommandSql.Parameters.AddWithValue("@indexes", indexes);
                            myReaderSql = myCommandSql.ExecuteReader();
                            ArrayList alist2 = new ArrayList();
                            while (myReaderSql.Read())
                            {
                                alist2.Add(myReaderSql[0]);
                                alist2.Add(myReaderSql[1]);
                            }
                            myReaderSql.Close();
                            if (alist2.Count > 0)
                            {
                                // The vendor comes from the session, not from the plan row. Every
                                // WorkOn = 1 row with this SA number and item in the date range is
                                // marked.
                                strSql = "UPDATE dbo.tb_planing_plan SET F1Upload = 1 WHERE  Vender = @vender AND SANo = @sano AND Item = @item AND WorkOn = 1 AND (Date BETWEEN @datefrom AND @dateto) ";
                                SqlDataAdapter myDA = new SqlDataAdapter();
                                myDA.UpdateCommand = new SqlCommand(strSql, objConn);
                                myDA.UpdateCommand.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                                myDA.UpdateCommand.Parameters.AddWithValue("@sano", alist2[0].ToString().Trim());
                                myDA.UpdateCommand.Parameters.AddWithValue("@item", alist2[1].ToString().Trim());
                                myDA.UpdateCommand.Parameters.AddWithValue("@datefrom", dateStrFrom);
                                myDA.UpdateCommand.Parameters.AddWithValue("@dateto", dateStrTo);
                                myDA.UpdateCommand.ExecuteNonQuery();
                                Session["CheckMP_Confirm"] = "1";
                            }
                        }
                    }
                    else //excuted log send mail
                    {
                        // A mail was already logged for today, so this path skips mailing and only
                        // marks the plan rows, as the first-time path does.
                        objConn.Close();
                        objConn = new SqlConnection(obj_new.str_con());
                        objConn.Open();
                        String strSql = "SELECT SANo,Item FROM tb_planing_plan WHERE indexes = @indexes";
                        SqlCommand myCommandSql = new SqlCommand(strSql, objConn);
                        myCommandSql.Parameters.AddWithValue("@indexes", indexes);
                        SqlDataReader myReaderSql = myCommandSql.ExecuteReader();
                        ArrayList alist2 = new ArrayList();
                        while (myReaderSql.Read())
                        {
                            alist2.Add(myReaderSql[0]);
                            alist2.Add(myReaderSql[1]);
                        }
                        myReaderSql.Close();
                        if (alist2.Count > 0)
                        {
                            strSql = "UPDATE dbo.tb_planing_plan SET F1Upload = 1 WHERE Vender = @vender AND SANo = @sano AND Item = @item AND WorkOn = 1 AND (Date BETWEEN @datefrom AND @dateto) ";
                            SqlDataAdapter myDA = new SqlDataAdapter();
                            myDA.UpdateCommand = new SqlCommand(strSql, objConn);
                            myDA.UpdateCommand.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                            myDA.UpdateCommand.Parameters.AddWithValue("@sano", alist2[0].ToString().Trim());
                            myDA.UpdateCommand.Parameters.AddWithValue("@item", alist2[1].ToString().Trim());
                            myDA.UpdateCommand.Parameters.AddWithValue("@datefrom", dateStrFrom);
                            myDA.UpdateCommand.Parameters.AddWithValue("@dateto", dateStrTo);
                            myDA.UpdateCommand.ExecuteNonQuery();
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
                // Any exception, such as a short id, a missing session value or a database error,
                // clears the success flag and redirects to Default.aspx.
                Session["CheckMP_Confirm"] = "0";
                Response.Redirect("Default.aspx");
            }
            finally
            {
                // Runs on every path, including after redirects, to release whichever connection
                // is current.
                objConn.Close();
            }
            // Clearing the gate means a reload goes to Default.aspx until the calling page sets it
            // again.
            Session["ShowPageMPConfirm"] = "0";
        }
    }
}
