/*
 * Shows the planning lines of one item of a vendor's schedule for a date range and lets the user
 * release them or download them as an Excel file. The lines come from the plan table or the status
 * table, depending on the session event code. Page_Load checks the session level and type,
 * left-pads the DC query value and fills the header labels from session keys set earlier. It then
 * calls BindData_New, which binds a repeater through a data reader and decides which buttons show.
 * btnUploadAll_Click mails a manager at most once per user, vendor, day and range, logs that send,
 * sets F1Upload on the matching lines and leaves CheckMP_Confirm for the next Page_Load to report,
 * while btnDLAll_Click streams a matching selection as an xlsx file. The static Button_*, Text_*
 * and ID_* helpers each take one bound row and try plan-table column names first, falling back to
 * the underscore-suffixed status-table names when DataBinder.Eval throws for a missing column.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;
using System.Globalization;
using System.IO;

namespace edicenter
{
    public partial class plan_upload_seq : System.Web.UI.Page
    {
        #region Initializing
        /// <summary>
        /// Helper object that supplies the connection string through str_con() and the manager mail
        /// call through SendMailForecastTo_MGRMP; every database method on this page opens its
        /// connection from it.
        /// </summary>
        Function obj_new = new Function();
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();

        /// <summary>
        /// Instance state for the page object; a new page instance is built for each request, so
        /// nothing here survives between postbacks except what is put in Session.
        /// </summary>
        ArrayList dataSA = new ArrayList();
        public string flagFunc = "";

        /// <summary>
        /// Zeroed on every load and again in BindData_New, then read after the repeater's DataBind,
        /// so only a value raised while the rows bind can make the upload-all button appear.
        /// </summary>
        public int bfUpAll = 0;

        /// <summary>
        /// Today's date as dd-MM-yyyy, computed when the page object is constructed, that is once
        /// per request.
        /// </summary>
        string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        #endregion End Function

        #region Function

        //startup page
        protected void Page_Load(object sender, EventArgs e)
        {
            // Records in session that the user is in the plan_seq flow.
            Session["session_flow"] = "plan_seq";
            int myint_Count_Id;

            // Both buttons start hidden on every request; BindData_New is what turns them back on
            // when its results allow it.
            bfUpAll = 0;
            btnUploadAll.Visible = false;
            btnDLAll.Visible = false;
            // The client-side confirm returns false when the user cancels, which stops the
            // postback, so btnUploadAll_Click runs only after a Yes.
            btnUploadAll.Attributes.Add("onclick", "javascript:return confirm('Press Button Yes to Confirm?');");
            #region Check Session
            // Any missing session key makes ToString throw and the catch sends the user to
            // Default.aspx; only level "3" with type "P" may stay on the page.
            try
            {
                String strTmp = Session["USNAME"].ToString();
                if ((Session["LEVELS"].ToString() == "3") && (Session["TYPES"].ToString() == "P"))
                {
                    //Have Session
                }
                else { Response.Redirect("Default.aspx"); }
            }
            catch { Response.Redirect("Default.aspx"); }
            #endregion End Check Session

            #region Function Start Program
            // Any exception while filling the header, such as a missing DC value or session key,
            // lands in the catch below and redirects to Default.aspx.
            try
            {
                lblMRPName.Text = Session["USNAME"].ToString();
                // The raw DC value is stored before padding, so this session key keeps what was in
                // the query string.
                Session["refresh_plan_upload"] = Request["DC"];
                string strDC = Request["DC"];
                // DC shorter than five characters is left-padded with zeros, e.g. "123" gets two
                // zeros and becomes "00123"; five or more characters are kept as they are. A
                // missing DC leaves strDC null and Length throws into the catch.
                if (strDC.Length < 5)
                {
                    string strtmp = "";
                    for (int i = 0; i < (5 - strDC.Length); i++)
                    {
                        strtmp = strtmp + "0";
                    }
                    strDC = strtmp + strDC;
                }
                // HtmlEncode is applied because the value comes straight from the query string and
                // is written into the page.
                lblItem.Text = HttpUtility.HtmlEncode(strDC);
                Session["selectItem"] = strDC;
                // selectItem is the padded, trimmed DC value; BindData_New, both handlers and the
                // download filename all read this key as the item filter.
                Session["selectItem"] = Session["selectItem"].ToString().Trim();

                // The page only works after PagePlanUpload_item has been set to "1" in session;
                // any other value redirects.
                if (Session["PagePlanUpload_item"] == "1")
                {
                    // numSANo says how many session pairs exist: valeSA{i}_0 is compared with
                    // selectSA and valeSA{i}_1 supplies the company label, e.g. for i = 2 the keys
                    // are valeSA2_0 and valeSA2_1. The first match wins through the break; with no
                    // match lblCompany is left untouched.
                    myint_Count_Id = Convert.ToInt32(Session["numSANo"]);
                    for (int i = 0; i < myint_Count_Id; i++)
                    {
                        if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + i.ToString() + "_0"].ToString()) == 0)
                        {
                            lblCompany.Text = Session["valeSA" + i.ToString() + "_1"].ToString();
                            Session["lblCompany"] = lblCompany.Text;
                            break;
                        }
                    }
                    lblMRP.Text = Session["SearchMRP"].ToString().Trim();
                    lblPlant.Text = Session["SearchPlant"].ToString().Trim();
                    lblVender.Text = Session["id_vender"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();

                    // Maps the event code to its label: FA, F1 and F2 have their own names and
                    // every other value is shown as Vender Firm. The same codes choose the queries
                    // in BindData_New and btnDLAll_Click.
                    if (Session["event_f"] == "FA")
                        lblEvent.Text = "Release";
                    else if (Session["event_f"] == "F1")
                        lblEvent.Text = "MP Forecast";
                    else if (Session["event_f"] == "F2")
                        lblEvent.Text = "MP Firm";
                    else lblEvent.Text = "Vender Firm";


                    // dateStr and dateStp are shown as stored; BindData_New reorders them by
                    // character position, so they must be dd-MM-yyyy text.
                    lblDateFrm.Text = Session["dateStr"].ToString().Trim();
                    lblDateTo.Text = Session["dateStp"].ToString().Trim();
                    // Binds the grid now; on a postback this runs before any button handler, which
                    // is why the upload handler binds again after changing data.
                    BindData_New();

                    // Copies the header values into the bf_ session keys and sets BackofUpSeq to
                    // "1" on every successful load.
                    Session["BackofUpSeq"] = "1";
                    Session["bf_Company"] = lblCompany.Text;
                    Session["bf_MRP"] = lblMRP.Text;
                    Session["bf_Plant"] = lblPlant.Text;
                    Session["bf_Vender"] = lblVender.Text;
                    Session["bf_SA"] = lblSANo.Text;
                    Session["bf_dStr"] = lblDateFrm.Text;
                    Session["bf_dStp"] = lblDateTo.Text;
                    Session["bf_Event"] = Session["event_f"].ToString();
                }
                else
                {
                    Response.Redirect("Default.aspx");
                }

                // A "0" here is the flag left by the previous request's upload when it did not
                // reach a successful update; it is set back to "1" before alerting, so the alert
                // shows only once.
                if (Session["CheckMP_Confirm"] == "0")
                {
                    Session["CheckMP_Confirm"] = "1";
                    ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
                }
            }
            catch { Response.Redirect("Default.aspx"); }
            #endregion End Function Start Program
        }

        /// <summary>
        /// Registers a client alert that runs when the page loads in the browser.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            // Single quotes are escaped so the text stays inside the JavaScript string, e.g. it's
            // becomes it\'s. The script is registered under the key MessageBox for the page type,
            // and ClientScriptManager ignores a second registration with the same type and key in
            // one request.
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }

        #region Function UploadAll
        protected void btnUploadAll_Click(object sender, EventArgs e)
        {
            // Set to "0" before anything else, so every path that does not reach one of the
            // success assignments leaves the failure flag for the next Page_Load.
            Session["CheckMP_Confirm"] = "0";

            // All database and mail work is inside this try; any failure sets the flag and
            // redirects.
            try
            {
                // Turns DD-MM-YYYY into YYYY-MM-DD by position: Substring(6) takes the year,
                // Substring(3, 2) the month and Substring(0, 2) the day, so the day must sit at
                // 0-1, the month at 3-4 and the year from 6 onward. BindData_New and
                // btnDLAll_Click use the same conversion.
                string myReq_DateF = Session["dateStr"].ToString().Trim().Substring(6) + "-";
                myReq_DateF += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
                myReq_DateF += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string myReq_DateT = Session["dateStp"].ToString().Trim().Substring(6) + "-";
                myReq_DateT += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
                myReq_DateT += Session["dateStp"].ToString().Trim().Substring(0, 2);

                // Send EMail To MPGR
                objConn = new SqlConnection(obj_new.str_con());
                // This connection serves the log lookup, the user lookup and the log insert; the
                // update below opens its own connection.
                objConn.Open();
                // Day and month are not zero-padded, so day 5 of month 3 gives "5-3-" followed by
                // the year. The lookup and the insert both use this same string, so they stay
                // consistent with each other.
                string dat_day = System.DateTime.Now.Day.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Year.ToString();
                // A log row for this user, vendor, send day and date range means the manager mail
                // for this range already went out today.
                string _command = "Select indexes From dbo.tb_planing_logsendmail WHERE id_user = @id_user AND id_vender = @id_vender AND datesend = @datesend AND datefrom = @datefrom AND dateto = @dateto";
                SqlCommand objCmd = new SqlCommand(_command, objConn);
                objCmd.Parameters.AddWithValue("@id_user", Session["ULogin"].ToString());
                objCmd.Parameters.AddWithValue("@id_vender", Session["id_vender"].ToString());
                objCmd.Parameters.AddWithValue("@datesend", dat_day);
                objCmd.Parameters.AddWithValue("@datefrom", Session["dateStr"].ToString());
                objCmd.Parameters.AddWithValue("@dateto", Session["dateStp"].ToString());
                SqlDataReader read_data = objCmd.ExecuteReader();
                // Only the number of rows collected matters; the stored index values are not read
                // again here.
                ArrayList check_log = new ArrayList();
                while (read_data.Read())
                {
                    check_log.Add(read_data[0]);
                }
                // The reader must be closed before any other command runs on this connection.
                read_data.Close();

                // First release today for this range: mail the manager, and only when the mail call
                // returns non-zero record the send and mark the lines.
                if (check_log.Count == 0)
                {
                    // The log insert is prepared here but executed only after the mail call
                    // reports success.
                    string cmd1 = "INSERT INTO dbo.tb_planing_logsendmail (id_user,id_vender,datesend,datefrom,dateto) VALUES (@id_user,@id_vender,@datesend,@datefrom,@dateto)";
                    SqlDataAdapter ad = new SqlDataAdapter();
                    ad.InsertCommand = new SqlCommand(cmd1, objConn);
                    ad.InsertCommand.Parameters.AddWithValue("@id_user", Session["ULogin"].ToString());
                    ad.InsertCommand.Parameters.AddWithValue("@id_vender", Session["id_vender"].ToString());
                    ad.InsertCommand.Parameters.AddWithValue("@datesend", dat_day);
                    ad.InsertCommand.Parameters.AddWithValue("@datefrom", Session["dateStr"].ToString());
                    ad.InsertCommand.Parameters.AddWithValue("@dateto", Session["dateStp"].ToString());

                    // Reads tb_useracess rows whose vender_id equals the session id_user and
                    // copies name and email into session; the mail call below is given the session
                    // UEmail address instead.
                    string _cmd1 = "Select user_name,email_new From dbo.tb_useracess WHERE vender_id = @vender_id";
                    SqlCommand objCmd2 = new SqlCommand(_cmd1, objConn);
                    objCmd2.Parameters.AddWithValue("@vender_id", Convert.ToString(Session["id_user"]));
                    SqlDataReader read_data1 = objCmd2.ExecuteReader();
                    // If several rows match, the last row read wins. The reader is closed so the
                    // send can be logged on this connection after the mail.
                    while (read_data1.Read())
                    {
                        Session["name_user"] = read_data1[0].ToString();
                        // The email is stored as the raw reader value, not as a string.
                        Session["email_user"] = read_data1[1];
                    }
                    read_data1.Close();

                    // Builds the token for the approval request: a fixed prefix, the event code,
                    // the trimmed login, the vendor id left-padded with zeros to ten characters,
                    // the plant and dateStr-dateStp, joined by underscores. For example, vendor
                    // "12345" contributes "0000012345". The token is appended as the DC value at
                    // the end of detail_mail.
                    string myText_Head_Email = "mgrtest_" + Session["event_f"] + "_";
                    myText_Head_Email += Session["ULogin"].ToString().Trim() + "_";
                    // The padding loop adds one zero per missing character; an id of ten or more
                    // characters is used unchanged.
                    if (Session["id_vender"].ToString().Length < 10) { for (int i = Session["id_vender"].ToString().Length; i < 10; i++) { myText_Head_Email += "0"; } };
                    myText_Head_Email += Session["id_vender"].ToString() + "_";
                    myText_Head_Email += Session["SearchPlant"] + "_";
                    myText_Head_Email += Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString();

                    string type_ev = "";
                    // F1 is described as Forecast in the mail text; every other event code is
                    // described as Firm.
                    if (Session["event_f"].ToString() == "F1") type_ev = "Forecast"; else type_ev = "Firm";

                    string sub_mail = "ของ Vender ID:" + Session["id_vender"].ToString() + " Plant:" + Session["SearchPlant"].ToString() + " " + Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString();
                    string detail_mail = "โปรดอนุมัติรายการ " + type_ev + " ของ Vender ID:" + Session["id_vender"] + "   " + Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString() + "\n \r\n" + "http://edi-portal.example/pageLogIn_MNGR.aspx?DC=" + myText_Head_Email;

                    // The mail goes to the session UEmail address with all spaces removed; its
                    // integer result decides whether the send is logged and the lines are marked.
                    int reS = obj_new.SendMailForecastTo_MGRMP(Session["ULogin"].ToString().Trim(), Session["event_f"].ToString(), sub_mail, Session["UEmail"].ToString().Replace(" ", ""), detail_mail);
                    // A zero result from the mail call leaves the send unlogged (a retry mails
                    // again), the lines unmarked and CheckMP_Confirm at "0", so the next
                    // Page_Load shows the failure alert.
                    if (reS != 0)
                    {
                        // Logging the send here means a second click on the same day for the same
                        // range takes the else branch and marks lines without mailing again.
                        ad.InsertCommand.ExecuteNonQuery();
                        #region Update Planing

                        // With an empty SearchMRP no lines are updated and CheckMP_Confirm stays
                        // "0", so the next load shows the failure alert even though the mail was
                        // sent and logged.
                        if (Session["SearchMRP"].ToString() != "")
                        {
                            objConn = new SqlConnection(obj_new.str_con());
                            objConn.Open();
                            // Sets F1Upload = 1 on active lines (WorkOn = 1) for this vendor,
                            // MRPControl, SANo and item in the range whose StatusAck holds F1 or
                            // F0 and no W. The FA query in BindData_New leaves out F1Upload = 1,
                            // so these lines drop off the grid after the re-bind.
                            string sql_up = @"UPDATE dbo.tb_planing_plan SET F1Upload = 1 WHERE Vender = @vender AND WorkOn = 1 AND (Date BETWEEN @dateF AND @dateT) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND MRPControl = @mrp AND SANo = @sano AND Item = @item ";
                            SqlDataAdapter da = new SqlDataAdapter();

                            // The update runs through an adapter's UpdateCommand executed
                            // directly, so no DataTable is involved.
                            da.UpdateCommand = new SqlCommand(sql_up, objConn);
                            da.UpdateCommand.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                            da.UpdateCommand.Parameters.AddWithValue("@dateF", myReq_DateF);
                            da.UpdateCommand.Parameters.AddWithValue("@dateT", myReq_DateT);
                            da.UpdateCommand.Parameters.AddWithValue("@mrp", Session["SearchMRP"].ToString());
                            da.UpdateCommand.Parameters.AddWithValue("@sano", Session["selectSA"].ToString());
                            da.UpdateCommand.Parameters.AddWithValue("@item", Convert.ToString(Session["selectItem"]));
                            da.UpdateCommand.ExecuteNonQuery();

                            // Success flag; this is only reached after the update statement ran
                            // without throwing.
                            Session["CheckMP_Confirm"] = "1";
                        }
                        #endregion End Update Planing
                    }
                }
                else
                {
                    #region Update Planing
                    // A send was already logged today for this range, so the matching lines are
                    // marked again without a second mail; the same empty-SearchMRP rule applies.
                    if (Session["SearchMRP"].ToString() != "")
                    {

                        objConn = new SqlConnection(obj_new.str_con());
                        objConn.Open();
                        // Same statement and filters as the update in the first branch.
                        string sql_up = @"UPDATE dbo.tb_planing_plan SET F1Upload = 1 WHERE Vender = @vender AND WorkOn = 1 AND (Date BETWEEN @dateF AND @dateT) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND MRPControl = @mrp AND SANo = @sano AND Item = @item ";
                        SqlDataAdapter da = new SqlDataAdapter();

                        da.UpdateCommand = new SqlCommand(sql_up, objConn);
                        da.UpdateCommand.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                        da.UpdateCommand.Parameters.AddWithValue("@dateF", myReq_DateF);
                        da.UpdateCommand.Parameters.AddWithValue("@dateT", myReq_DateT);
                        da.UpdateCommand.Parameters.AddWithValue("@mrp", Session["SearchMRP"].ToString());
                        da.UpdateCommand.Parameters.AddWithValue("@sano", Session["selectSA"].ToString());
                        da.UpdateCommand.Parameters.AddWithValue("@item", Convert.ToString(Session["selectItem"]));
                        da.UpdateCommand.ExecuteNonQuery();

                        Session["CheckMP_Confirm"] = "1";
                    }
                    #endregion End Update Planing
                }
            }
            catch
            {
                // Failure flag for the next Page_Load; Response.Redirect ends the request, so the
                // re-bind below runs only when the try block completed.
                Session["CheckMP_Confirm"] = "0";
                Response.Redirect("Default.aspx");
            }
            // Page_Load bound the grid before this handler ran; binding again shows the lines
            // after the update.
            BindData_New();
        }
        #endregion
        #region DownloadAll

        /// <summary>
        /// Writes the current selection to an xlsx attachment instead of rendering the page.
        /// </summary>
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            // Same DD-MM-YYYY to YYYY-MM-DD reordering as in BindData_New; the results are used
            // both as query parameters and in the filename.
            string myReq_DateF = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            myReq_DateF += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            myReq_DateF += Session["dateStr"].ToString().Trim().Substring(0, 2);
            string myReq_DateT = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            myReq_DateT += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            myReq_DateT += Session["dateStp"].ToString().Trim().Substring(0, 2);

            string strConnString = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {
                string sql_I = "";
                // Uses the same event branches as BindData_New, with aliases such as FileNo,
                // Reschedule and RescheduleStatus that become the worksheet headers. The F1 query
                // keeps F1 and F0 lines, F2 takes Status_ exactly F2 and the last branch takes
                // exactly F2*; unlike the grid's F1, F2 and vendor-firm queries, none of them add
                // FC rows, so cancelled lines shown on screen are not in the file.
                if (Session["event_f"] == "FA")
                {
                    sql_I = @"SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Vender = @vender";
                    sql_I += " AND SANo = @sano AND Item = @item";
                    sql_I += " AND WorkOn = 1 AND (Date BETWEEN @dateF AND @dateT) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%')";
                    // FA leaves out lines marked W, FC, F1* or F0* and lines already flagged
                    // F1Upload = 1, which matches the FA grid.
                    sql_I += " AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND (F1Upload IS NULL OR F1Upload <> 1) AND MRPControl = @mrp AND Plant = @plant";
                    // GROUP BY over every selected column collapses rows that are identical in all
                    // of them.
                    sql_I += " GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,MRPControl,MRPName";
                    sql_I += " ORDER BY Item,Date,Sequence";
                }
                else if (Session["event_f"] == "F1")
                {
                    sql_I = @"SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Vender = @vender";
                    sql_I += " AND SANo = @sano AND Item = @item";
                    sql_I += " AND WorkOn = 1 AND (Date BETWEEN @dateF AND @dateT) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%')";
                    sql_I += " AND NOT (StatusAck Like '%W%') AND MRPControl = @mrp AND Plant = @plant";
                    sql_I += " GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,MRPControl,MRPName";
                    sql_I += " ORDER BY Item,Date,Sequence";
                } 
                else if (Session["event_f"] == "F2")
                {
                    sql_I = @"SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_
                            FROM dbo.tb_planing_status
                            WHERE VenderID_ = @vender
                            AND SANo_ = @sano AND Item_ = @item AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateF AND @dateT)
                            AND Status_ = 'F2' AND NOT (Status_ Like '%W%') AND MRP_Control_ = @mrp AND Plant_ = @plant
                            GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_
                            ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                }
                else
                {
                    // The vendor-firm export adds the Vender_Firm_Time_, Vender_Firm_Date_ and
                    // Vender_Firm_Qty_ columns to the F2 column set.
                    sql_I = @"SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_
                            FROM dbo.tb_planing_status
                            WHERE VenderID_ = @vender
                            AND SANo_ = @sano AND Item_ = @item AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateF AND @dateT)
                            AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND MRP_Control_ = @mrp AND Plant_ = @plant
                            GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_
                            ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                }


                using (SqlCommand _comm = new SqlCommand(sql_I))
                {
                    // Parameter values mirror BindData_New; SearchMRP goes through
                    // Convert.ToString, so a null session value becomes an empty string rather
                    // than an exception.
                    _comm.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                    _comm.Parameters.AddWithValue("@sano", Session["selectSA"].ToString());
                    _comm.Parameters.AddWithValue("@item", Session["selectItem"].ToString());
                    _comm.Parameters.AddWithValue("@dateF", myReq_DateF);
                    _comm.Parameters.AddWithValue("@dateT", myReq_DateT);
                    _comm.Parameters.AddWithValue("@mrp", Convert.ToString(Session["SearchMRP"]));
                    _comm.Parameters.AddWithValue("@plant", Session["SearchPlant"].ToString());
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        // The connection is never opened here; SqlDataAdapter.Fill opens a closed
                        // connection itself and closes it again when done.
                        _comm.Connection = con;
                        sda.SelectCommand = _comm;
                        using (DataTable dt = new DataTable())
                        {
                            sda.Fill(dt);
                            using (ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook())
                            {
                                // ClosedXML writes the DataTable to a sheet named Sheet1 with the
                                // column names as the header row.
                                wb.Worksheets.Add(dt, "Sheet1");
                                // Clearing the buffered output leaves only the workbook in the
                                // response.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                // The filename is SAS_Plan_ plus the event kind, the SA, the item
                                // and the two YYYY-MM-DD dates joined by _to_.
                                if (Session["event_f"] == "FA") Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Release_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + myReq_DateF + "_to_" + myReq_DateT + ".xlsx");
                                else if (Session["event_f"] == "F1") Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Forecast_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + myReq_DateF + "_to_" + myReq_DateT + ".xlsx");
                                else if (Session["event_f"] == "F2") Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Firm_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + myReq_DateF + "_to_" + myReq_DateT + ".xlsx");
                                else Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + myReq_DateF + "_to_" + myReq_DateT + ".xlsx");
                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    // The workbook is saved to memory first and then copied to the
                                    // output stream in one write.
                                    wb.SaveAs(MyMemoryStream);
                                    MyMemoryStream.WriteTo(Response.OutputStream);
                                    Response.Flush();
                                    // Response.End stops page processing, so no page HTML is
                                    // appended after the file bytes.
                                    Response.End();
                                }
                            }
                        }
                    }
                }
            }
        }
        // End DownloadAll
        #endregion

        public void BindData_New()
        {
            // Every bind sets Revise_mrp to "1" and clears ShowBtnUpAll in session before
            // querying.
            Session["Revise_mrp"] = "1";
            Session["ShowBtnUpAll"] = "";
            // Reset before binding, so only what happens during this DataBind can raise it.
            bfUpAll = 0;

            string myText_Command = "";
            // Same position-based date reordering as in the handlers; a dateStr shorter than
            // expected makes Substring throw.
            string myReq_DateF = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            myReq_DateF += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            myReq_DateF += Session["dateStr"].ToString().Trim().Substring(0, 2);
            string myReq_DateT = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            myReq_DateT += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            myReq_DateT += Session["dateStp"].ToString().Trim().Substring(0, 2);

            // The connection must stay open while DataBind reads the reader; it is closed after
            // binding.
            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
            // FA lists F1/F0 lines that are not marked FC, W, F1* or F0* and not yet flagged
            // F1Upload = 1. F1 lists F1, F0 and FC lines whatever their upload flag. F2 and the
            // final branch read the status table for Status_ F2 or F2* respectively, plus any FC
            // rows. W rows are excluded in every branch.
            if (Session["event_f"] == "FA")
            {
                #region SQL_String
                myText_Command = @"SELECT indexes,SANo,Item,Sequence,Date,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Vender = @vender";
                myText_Command += " AND SANo = @sano AND Item = @item";
                myText_Command += " AND WorkOn = 1 AND (Date BETWEEN @dateF AND @dateT) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%')";
                myText_Command += " AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND (F1Upload IS NULL OR F1Upload <> 1) AND MRPControl = @mrp AND Plant = @plant";
                // Grouping by every selected column removes rows that are exact duplicates.
                myText_Command += " GROUP BY indexes,SANo,Item,Sequence,Date,ArticleMat,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,UnForecast,Location,F0,CKD,CKDUpload,F0Upload,ReschedDate,ExmStr";
                myText_Command += " ORDER BY Item,Date,Sequence";
                #endregion End SQL_String
            }
            else if (Session["event_f"] == "F1")
            {
                #region SQL_String
                myText_Command = @"SELECT indexes,SANo,Item,Sequence,Date,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Vender = @vender";
                myText_Command += " AND SANo = @sano AND Item = @item";
                myText_Command += " AND WorkOn = 1 AND (Date BETWEEN @dateF AND @dateT) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FC%')";
                myText_Command += " AND NOT (StatusAck Like '%W%') AND MRPControl = @mrp AND Plant = @plant";
                myText_Command += " GROUP BY indexes,SANo,Item,Sequence,Date,ArticleMat,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,UnForecast,Location,F0,CKD,CKDUpload,F0Upload,ReschedDate,ExmStr";
                myText_Command += " ORDER BY Item,Date,Sequence";

                #endregion End SQL_String
            }
            else if (Session["event_f"] == "F2")
            {
                #region SQL_String
                myText_Command = @"SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_
                FROM dbo.tb_planing_status
                WHERE VenderID_ = @vender
                AND SANo_ = @sano AND Item_ = @item AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateF AND @dateT)
                AND (Status_ = 'F2' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @mrp AND Plant_ = @plant
                GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_
                ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                #endregion End SQL_String
            }
            else
            {
                #region SQL_String
                myText_Command = @"SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_
                FROM dbo.tb_planing_status
                WHERE VenderID_ = @vender
                AND SANo_ = @sano AND Item_ = @item AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateF AND @dateT)
                AND (Status_ = 'F2*' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @mrp AND Plant_ = @plant
                GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_
                ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                #endregion End SQL_String
            }
            // Each branch uses the same seven parameter names, so one set of parameter values
            // serves all four queries.
            objCmd = new SqlCommand(myText_Command, objConn);
            objCmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@sano", Session["selectSA"].ToString());
            objCmd.Parameters.AddWithValue("@item", Session["selectItem"].ToString());
            objCmd.Parameters.AddWithValue("@dateF", myReq_DateF);
            objCmd.Parameters.AddWithValue("@dateT", myReq_DateT);
            objCmd.Parameters.AddWithValue("@mrp", Convert.ToString(Session["SearchMRP"]));
            objCmd.Parameters.AddWithValue("@plant", Session["SearchPlant"].ToString());
            // The repeater reads the forward-only reader once during DataBind; afterwards
            // Items.Count holds the number of rows that were bound.
            SqlDataReader read_data = objCmd.ExecuteReader();
            myRepeater.DataSource = read_data;
            myRepeater.DataBind();
            read_data.Close();
            // Closing the reader and then the connection after DataBind releases both before the
            // helpers' results are rendered.
            read_data = null;
            objConn.Close();

            // The result label is built from the bound item count, so it shows 0 when nothing
            // matched.
            lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";

            // Upload-all is offered only for the FA event and only when bfUpAll was raised while
            // the rows were binding.
            if (bfUpAll > 0)
            {
                if (Session["event_f"] == "FA")
                    btnUploadAll.Visible = true;
                else
                    btnUploadAll.Visible = false;
            }
            else
            {
                btnUploadAll.Visible = false;
            }
            // Download is offered whenever at least one row was bound, for every event code.
            if (myRepeater.Items.Count > 0)
            {
                btnDLAll.Visible = true;
            }
            else
            {
                btnDLAll.Visible = false;
            }
        }

        #region Calendar
        /// <summary>
        /// Splits text at its first two hyphens: flag 0 returns what follows the second, flag 1
        /// what lies between them, and any other flag what precedes the first, each trimmed. For
        /// DD-MM-YYYY that gives the year, the month and the day; text without two hyphens does not
        /// give these parts.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string ret = "";
            int ps1 = dat.IndexOf("-", 0);
            int ps2 = dat.IndexOf("-", (ps1 + 1));

            if (flag == 0)
                ret = dat.Substring(ps2 + 1).Trim();
            else if (flag == 1)
                ret = dat.Substring(ps1 + 1, ps2 - (ps1 + 1)).Trim();
            else
                ret = dat.Substring(0, ps1).Trim();
            return ret;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy strings by position and returns 0 when the from date is later
        /// and 1 when it is earlier or the same. Subtracting 48 turns a digit character into its
        /// value, e.g. '7' - 48 = 7, so year digits 1,2,3,4 give 1*1000 + 2*100 + 3*10 + 4 = 1234.
        /// The year at 6-9 is compared first, then the month at 3-4, then the day at 0-1; both
        /// strings need at least ten characters.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int result = 1;
            int int_value_frm = 0;
            int int_value_to = 0;
            int_value_frm = (((((txtFrm[6] - 48) * 1000) + ((txtFrm[7] - 48) * 100)) + ((txtFrm[8] - 48) * 10)) + (txtFrm[9] - 48));
            int_value_to = (((((txtTo[6] - 48) * 1000) + ((txtTo[7] - 48) * 100)) + ((txtTo[8] - 48) * 10)) + (txtTo[9] - 48));
            if (int_value_frm > int_value_to)
            {
                result = 0;
            }
            else if (int_value_frm < int_value_to)
            {
                result = 1;
            }
            else
            {
                int_value_frm = ((txtFrm[3] - 48) * 10) + (txtFrm[4] - 48);
                int_value_to = ((txtTo[3] - 48) * 10) + (txtTo[4] - 48);
                if (int_value_frm > int_value_to)
                {
                    result = 0;
                }
                else if (int_value_frm < int_value_to)
                {
                    result = 1;
                }
                else
                {
                    int_value_frm = ((txtFrm[0] - 48) * 10) + (txtFrm[1] - 48);
                    int_value_to = ((txtTo[0] - 48) * 10) + (txtTo[1] - 48);
                    if (int_value_frm > int_value_to)
                    {
                        result = 0;
                    }
                    else if (int_value_frm < int_value_to)
                    {
                        result = 1;
                    }
                }
            }
            return result;
        }
        #endregion End Calendar

        /// <summary>
        /// Returns "hidden" when the row's modify flag is "0" and "button" otherwise. Plan rows
        /// read StatusModify; for status rows that name makes Eval throw and Status_Modify_ is read
        /// instead. A row with neither column throws out of the catch.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            string Buttonstyle = "button";
            try
            {
                string tmpStr = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify")); // Modify
                if (tmpStr == "0")
                {
                    Buttonstyle = "hidden";
                }
            }
            catch
            {
                string tmpStr = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_")); // Modify_
                if (tmpStr == "0")
                {
                    Buttonstyle = "hidden";
                }
            }
            return Buttonstyle;
        }

        /// <summary>
        /// Returns "hidden" for every event except F2, and for F2 rows whose Status_ contains FC;
        /// otherwise "button".
        /// </summary>
        protected static string Button_CheckQtyLk(string eventx, object dataItem)
        {
            string Buttonstyle = "button";

            if (eventx != "F2")
            {
                Buttonstyle = "hidden";
            }
            else
            {
                string tmpStr = Convert.ToString(DataBinder.Eval(dataItem, "Status_"));
                if (tmpStr.Contains("FC"))
                {
                    Buttonstyle = "hidden";
                }
            }

            return Buttonstyle;
        }

        /// <summary>
        /// Returns "button" for plan rows whose StatusAck holds exactly one of F1 or F0, no F1*,
        /// and whose F1Upload has no "1". For example, "F1" with an empty F1Upload shows the
        /// button, while "F1F0", or F1Upload "1", hides it. Status rows make Eval throw and the
        /// empty catch keeps "hidden".
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            string Buttonstyle = "hidden";

            try
            {
                string StatusAck = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim(); // F1 or F0
                string F1Up = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                if ((!StatusAck.Contains("F0")) && (StatusAck.Contains("F1")) && (!StatusAck.Contains("F1*")) && (!F1Up.Contains("1")))
                {
                    Buttonstyle = "button";
                }
                else if ((!StatusAck.Contains("F1")) && (StatusAck.Contains("F0")) && (!StatusAck.Contains("F1*")) && (!F1Up.Contains("1")))
                {
                    Buttonstyle = "button";
                }
            }
            catch
            {

            }

            return Buttonstyle;
        }

        /// <summary>
        /// Plan rows get "button" when StatusAck holds F1 or F0 and no FC. Status rows fall to the
        /// catch and get "button" when Status_ holds F2 and no FC; everything else stays "hidden".
        /// </summary>
        protected static string Button_CancelFirm(object dataItem)
        {
            string Buttonstyle = "hidden";
            try
            {
                string StatusAck = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim(); // F1 FC F1*

                if ((StatusAck.Contains("F1") || StatusAck.Contains("F1*")) && (!StatusAck.Contains("FC")))
                {
                    Buttonstyle = "button";
                }
                if ((StatusAck.Contains("F0") || StatusAck.Contains("F1*")) && (!StatusAck.Contains("FC")))
                {
                    Buttonstyle = "button";
                }
            }
            catch
            {
                string StatusAck = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim(); // F2 FC F2*
                if ((StatusAck.Contains("F2") || StatusAck.Contains("F2*")) && (!StatusAck.Contains("FC")))
                {
                    Buttonstyle = "button";
                }
            }
            return Buttonstyle;
        }

        /// <summary>
        /// Each test below assigns ShowText, so the last matching test wins. For example, plan
        /// StatusAck "F1FCMP" with an empty F1Upload first gets "Wait MP Release" and then "MP
        /// Cancel". Upload flags count as set when their text contains "1".
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            string ShowText = "";
            try
            {
                string StatusAck = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim(); // F1 or F0
                string F1Up = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                string F2Up = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();
                string F0Txt = Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
                string F0Up = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();
                string CKDTxt = Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
                string CKDUp = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();
                // First pass: rows without the CKD flag get the plain wait, cancel and OK texts;
                // CKD rows get (CKD) texts driven by CKDUpload and F1Upload.
                if (!CKDTxt.Contains("1"))
                {
                    if ((!StatusAck.Contains("F1")) && (StatusAck.Contains("F0")) && (!StatusAck.Contains("F1*")) && (!F1Up.Contains("1")))
                    {
                        ShowText = "Wait MP Release";
                    }
                    if ((!StatusAck.Contains("F1")) && (StatusAck.Contains("F0")) && (!StatusAck.Contains("F1*")) && F1Up.Contains("1"))
                    {
                        ShowText = "Wait MNGRMP Approve";
                    }

                    if ((StatusAck.Contains("F1*")) && (F2Up.Contains("1")))
                    {
                        ShowText = "Wait MP Firm(SAP)";
                    }

                    if ((!StatusAck.Contains("F0")) && (StatusAck.Contains("F1")) && (!StatusAck.Contains("F1*")) && (!F1Up.Contains("1")))
                    {
                        ShowText = "Wait MP Release";
                    }
                    if ((!StatusAck.Contains("F0")) && (StatusAck.Contains("F1")) && (!StatusAck.Contains("F1*")) && F1Up.Contains("1"))
                    {
                        ShowText = "Wait MNGRMP Approve";
                    }

                    if ((!StatusAck.Contains("F0")) && (StatusAck.Contains("F1*")) && (F2Up.Contains("1")))
                    {
                        ShowText = "Wait MP Firm(SAP)";
                    }

                    if ((StatusAck.Contains("F2")) && (!StatusAck.Contains("F2*")))
                    {
                        ShowText = "Wait Vender Confirm";
                    }
                    if (StatusAck.Contains("FCMP"))
                    {
                        ShowText = "MP Cancel";
                    }

                    if (StatusAck.Contains("FCMG"))
                    {
                        ShowText = "MNGRMP Cancel";
                    }
                    if (StatusAck.Contains("F2*"))
                    {
                        ShowText = "OK";
                    }

                    // The (F0) prefix added here is overwritten by the second pass below, which
                    // rewrites F0 rows with its own (F0) texts.
                    if (F0Txt.Contains("1"))
                    {
                        ShowText = "(F0) " + ShowText;
                    }
                }
                else
                {
                    if ((!CKDUp.Contains("1")) && (!F1Up.Contains("1")))
                    {
                        ShowText = "(CKD) Wait MP Release";
                    }
                    if ((!CKDUp.Contains("1")) && (F1Up.Contains("1")))
                    {
                        ShowText = "(CKD) Wait MNGRMP Approve";
                    }
                    if ((CKDUp.Contains("1")) && (F1Up.Contains("1")) && (!StatusAck.Contains("F1*")))
                    {
                        ShowText = "(CKD) Wait Buyer Approve";
                    }
                    if ((CKDUp.Contains("1")) && (F1Up.Contains("1")) && (StatusAck.Contains("F1*")))
                    {
                        ShowText = "(CKD) Wait MP Firm(SAP)";
                    }

                    if ((StatusAck.Contains("F2")) && (!StatusAck.Contains("F2*")))
                    {
                        ShowText = "(CKD) Wait Vender Confirm";
                    }
                    if (StatusAck.Contains("FCMP"))
                    {
                        ShowText = "(CKD) MP Cancel";
                    }

                    if (StatusAck.Contains("FCMG"))
                    {
                        ShowText = "(CKD) MNGRMP Cancel";
                    }

                    if (StatusAck.Contains("F2*"))
                    {
                        ShowText = "(CKD) OK";
                    }

                    if (StatusAck.Contains("F1*"))
                    {
                        ShowText = "(CKD) Wait MP Firm(SAP)";
                    }
                }

                // Second pass: when neither F0 nor CKD holds "1", it repeats the plain rules and
                // gives the same text. When F0 holds "1", it replaces the text with (F0) texts, so
                // F0 wins over CKD when both are set; CKD alone keeps the first pass's text.
                if ((!F0Txt.Contains("1")) && (!CKDTxt.Contains("1")))
                {
                    if ((!StatusAck.Contains("F1")) && (StatusAck.Contains("F0")) && (!StatusAck.Contains("F1*")) && (!F1Up.Contains("1")))
                    {
                        ShowText = "Wait MP Release";
                    }
                    if ((!StatusAck.Contains("F1")) && (StatusAck.Contains("F0")) && (!StatusAck.Contains("F1*")) && F1Up.Contains("1"))
                    {
                        ShowText = "Wait MNGRMP Approve";
                    }

                    if ((StatusAck.Contains("F1*")) && (F2Up.Contains("1")))
                    {
                        ShowText = "Wait MP Firm(SAP)";
                    }

                    if ((!StatusAck.Contains("F0")) && (StatusAck.Contains("F1")) && (!StatusAck.Contains("F1*")) && (!F1Up.Contains("1")))
                    {
                        ShowText = "Wait MP Release";
                    }
                    if ((!StatusAck.Contains("F0")) && (StatusAck.Contains("F1")) && (!StatusAck.Contains("F1*")) && F1Up.Contains("1"))
                    {
                        ShowText = "Wait MNGRMP Approve";
                    }

                    if ((!StatusAck.Contains("F0")) && (StatusAck.Contains("F1*")) && (F2Up.Contains("1")))
                    {
                        ShowText = "Wait MP Firm(SAP)";
                    }

                    if ((StatusAck.Contains("F2")) && (!StatusAck.Contains("F2*")))
                    {
                        ShowText = "Wait Vender Confirm";
                    }
                    if (StatusAck.Contains("FCMP"))
                    {
                        ShowText = "MP Cancel";
                    }

                    if (StatusAck.Contains("FCMG"))
                    {
                        ShowText = "MNGRMP Cancel";
                    }
                    if (StatusAck.Contains("F2*"))
                    {
                        ShowText = "OK";
                    }

                    if (F0Txt.Contains("1"))
                    {
                        ShowText = "(F0) " + ShowText;
                    }
                }
                else
                {
                    if (F0Txt.Contains("1"))
                    {
                        if ((!F0Up.Contains("1")) && (!F1Up.Contains("1")))
                        {
                            ShowText = "(F0) Wait MP Release";
                        }
                        if ((!F0Up.Contains("1")) && (F1Up.Contains("1")))
                        {
                            ShowText = "(F0) Wait MNGRMP Approve";
                        }
                        // F0Upload and F1Upload both set splits on F0*: without it the line waits
                        // for buyer approval, with it the later firm text is shown.
                        if ((F0Up.Contains("1")) && (F1Up.Contains("1")) && (!StatusAck.Contains("F0*")))
                        {
                            ShowText = "(F0) Wait Buyer Approve";
                        }
                        if ((F0Up.Contains("1")) && (F1Up.Contains("1")) && (StatusAck.Contains("F0*")))
                        {
                            ShowText = "(F0) Wait MP Firm(SAP)";
                        }

                        if ((StatusAck.Contains("F2")) && (!StatusAck.Contains("F2*")))
                        {
                            ShowText = "(F0) Wait Vender Confirm";
                        }
                        if (StatusAck.Contains("FCMP"))
                        {
                            ShowText = "(F0) MP Cancel";
                        }

                        if (StatusAck.Contains("FCMG"))
                        {
                            ShowText = "(F0) MNGRMP Cancel";
                        }

                        if (StatusAck.Contains("F2*"))
                        {
                            ShowText = "(F0) OK";
                        }

                        if (StatusAck.Contains("F0*"))
                        {
                            ShowText = "(F0) Wait MP Firm(SAP)";
                        }
                    }
                }
            }
            catch
            {
                // Status-table rows: F2 and F2* are matched exactly, while FCMP and FCVD are
                // substrings. A status row with none of these keeps an empty text apart from its
                // prefixes.
                string StatusAck = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                string CKDTxt = Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();
                string F0Txt = Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                if ((StatusAck == "F2"))
                {
                    ShowText = "Wait Vender Confirm";
                }
                if (StatusAck.Contains("FCMP"))
                {
                    ShowText = "MP Cancel";
                }
                if (StatusAck.Contains("FCVD"))
                {
                    ShowText = "Vender Cancel";
                }

                if (StatusAck == "F2*")
                {
                    ShowText = "OK";
                }

                // Prefixes are applied in this order, so a row with all three flags reads "(CKD)
                // (F0) (Not App.) OK".
                string UnForcast = Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();
                if (UnForcast.Contains("1"))
                {
                    ShowText = "(Not App.) " + ShowText;
                }

                if (F0Txt.Contains("1"))
                {
                    ShowText = "(F0) " + ShowText;
                }
                if (CKDTxt.Contains("1"))
                {
                    ShowText = "(CKD) " + ShowText;
                }
            }
            return ShowText;
        }

        /// <summary>
        /// func 1-19 picks one display column, and any other value returns an empty string.
        /// Plan-table names are tried first; any exception inside the try, including Eval of a
        /// missing column, reruns the same func against the status-table names in the catch.
        /// </summary>
        protected static string Text_CheckColumn(int func, string eventF, object dataItem)
        {
            string columeText = "";
            try
            {
                switch (func)
                {
                    case 1:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3:
                        string tmpy = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        // Expects yyyy-MM-dd text: the last two characters give the day,
                        // characters 5-6 the month and the first four the year, producing
                        // dd-MM-yyyy.
                        columeText = tmpy.Substring(tmpy.Length - 2) + "-" + tmpy.Substring(5, 2) + "-" + tmpy.Substring(0, 4);
                        break;
                    case 4:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    case 5:
                        // Adds thousands separators to the integer part and keeps the decimal part
                        // as it is, e.g. "1234567.50" becomes "1,234,567.50".
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
                        string tmp1 = "";
                        if (columeText.IndexOf(".", 0) != -1)
                        {
                            tmp1 = columeText.Substring(0, columeText.IndexOf(".", 0));
                        }
                        else
                        {
                            tmp1 = columeText;
                        }
                        int i = 0;
                        char[] n = tmp1.ToCharArray();
                        string x = "";
                        // Walks the integer part from its last digit and adds a comma after every
                        // third digit except after the first digit. For 1234567 this builds
                        // "765,432,1", which the next loop reverses to "1,234,567".
                        for (int k = (tmp1.Length - 1); k >= 0; k--)
                        {
                            i++;
                            x = x + n[k].ToString();
                            if (k != 0 && i % 3 == 0)
                            {
                                x = x + ",";
                            }
                        }
                        tmp1 = "";
                        for (int k = (x.Length - 1); k >= 0; k--)
                        {
                            tmp1 = tmp1 + x[k].ToString();
                        }

                        // The decimal point and everything after it are re-attached unchanged.
                        if (columeText.IndexOf(".", 0) == -1)
                        {
                            columeText = tmp1;
                        }
                        else
                        {
                            columeText = tmp1 + columeText.Substring(columeText.IndexOf(".", 0));
                        }
                        break;
                    case 6:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                        break;
                    case 10:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 11:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 12:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    case 13:
                        // Cases 13-16 return an empty string unless eventF matches, and they read
                        // status-table columns even in this plan-table switch.
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            columeText = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if (eventF == "F2*")
                        {
                            columeText = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        string tmpy1 = "";
                        if (eventF == "F2*")
                        {
                            tmpy1 = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            columeText = tmpy1.Substring(tmpy1.Length - 2) + "-" + tmpy1.Substring(5, 2) + "-" + tmpy1.Substring(0, 4);
                        }
                        break;
                    case 16:
                        if (eventF == "F2*")
                        {
                            // Same thousands grouping as case 5, applied to the vendor firm
                            // quantity.
                            columeText = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            string tmp = "";
                            if (columeText.IndexOf(".", 0) != -1)
                            {
                                tmp = columeText.Substring(0, columeText.IndexOf(".", 0));
                            }
                            else
                            {
                                tmp = columeText;
                            }
                            int i1 = 0;
                            char[] n1 = tmp.ToCharArray();
                            string x1 = "";

                            for (int k = (tmp.Length - 1); k >= 0; k--)
                            {
                                i1++;
                                x1 = x1 + n1[k].ToString();
                                if (k != 0 && i1 % 3 == 0)
                                {
                                    x1 = x1 + ",";
                                }
                            }
                            tmp = "";
                            for (int k = (x1.Length - 1); k >= 0; k--)
                            {
                                tmp = tmp + x1[k].ToString();
                            }
                            if (columeText.IndexOf(".", 0) == -1)
                            {
                                columeText = tmp;
                            }
                            else
                            {
                                columeText = tmp + columeText.Substring(columeText.IndexOf(".", 0));
                            }
                        }
                        break;
                    case 17:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 18:
                        string tdd = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                        // An empty reschedule date gives empty text instead of reaching Substring
                        // on a short string.
                        if (!String.IsNullOrEmpty(tdd))
                            columeText = tdd.Substring(tdd.Length - 2) + "-" + tdd.Substring(5, 2) + "-" + tdd.Substring(0, 4);
                        break;
                    case 19:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // Status-table fallback: the same func numbers mapped to the underscore-suffixed
                // column names.
                switch (func)
                {
                    case 1:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3:
                        // MRP_Firm_Date_ takes the place of Date and goes through the same
                        // yyyy-MM-dd to dd-MM-yyyy reordering.
                        string tmpy = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        columeText = tmpy.Substring(tmpy.Length - 2) + "-" + tmpy.Substring(5, 2) + "-" + tmpy.Substring(0, 4);
                        break;
                    case 4:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5:
                        // Same grouping and decimal handling as the plan-table case 5, applied to
                        // MRP_Firm_Qty_.
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                        string tmp1 = "";
                        if (columeText.IndexOf(".", 0) != -1)
                        {
                            tmp1 = columeText.Substring(0, columeText.IndexOf(".", 0));
                        }
                        else
                        {
                            tmp1 = columeText;
                        }
                        int i = 0;
                        char[] n = tmp1.ToCharArray();
                        string x = "";

                        for (int k = (tmp1.Length - 1); k >= 0; k--)
                        {
                            i++;
                            x = x + n[k].ToString();
                            if ((k != 0) && ((i % 3) == 0))
                            {
                                x = x + ",";
                            }
                        }
                        tmp1 = "";
                        for (int k = (x.Length - 1); k >= 0; k--)
                        {
                            tmp1 = tmp1 + x[k].ToString();
                        }

                        if (columeText.IndexOf(".", 0) == -1)
                        {
                            columeText = tmp1;
                        }
                        else
                        {
                            columeText = tmp1 + columeText.Substring(columeText.IndexOf(".", 0));
                        }
                        break;
                    case 6:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 9:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                    case 10:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 11:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 12:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 13:
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            columeText = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if (eventF == "F2*")
                        {
                            columeText = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        string tmpy1 = "";
                        if (eventF == "F2*")
                        {
                            tmpy1 = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            // Here an empty vendor firm date is guarded and yields empty text.
                            if (!String.IsNullOrEmpty(tmpy1))
                                columeText = tmpy1.Substring(tmpy1.Length - 2) + "-" + tmpy1.Substring(5, 2) + "-" + tmpy1.Substring(0, 4);
                        }
                        break;
                    case 16:
                        if (eventF == "F2*")
                        {
                            columeText = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            string tmp = "";
                            if (columeText.IndexOf(".", 0) != -1)
                            {
                                tmp = columeText.Substring(0, columeText.IndexOf(".", 0));
                            }
                            else
                            {
                                tmp = columeText;
                            }
                            int i1 = 0;
                            char[] n1 = tmp.ToCharArray();
                            string x1 = "";

                            for (int k = (tmp.Length - 1); k >= 0; k--)
                            {
                                i1++;
                                x1 = x1 + n1[k].ToString();
                                if (k != 0 && i1 % 3 == 0)
                                {
                                    x1 = x1 + ",";
                                }
                            }
                            tmp = "";
                            for (int k = (x1.Length - 1); k >= 0; k--)
                            {
                                tmp = tmp + x1[k].ToString();
                            }
                            if (columeText.IndexOf(".", 0) == -1)
                            {
                                columeText = tmp;
                            }
                            else
                            {
                                columeText = tmp + columeText.Substring(columeText.IndexOf(".", 0));
                            }

                        }
                        break;
                    case 17:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 18:
                        string tdd = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                        if (!String.IsNullOrEmpty(tdd))
                            columeText = tdd.Substring(tdd.Length - 2) + "-" + tdd.Substring(5, 2) + "-" + tdd.Substring(0, 4);
                        break;
                    case 19:
                        columeText = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                    default:
                        break;
                }
            }
            return columeText;
        }

        /// <summary>
        /// Returns "RV" whatever the row holds.
        /// </summary>
        protected static string Text_CheckModify(object dataItem)
        {
            return "RV";
        }

        protected static string Text_CheckQtyLk(string eventx, object dataItem)
        {
            // Returns "Un" only for the F2 event when QtyLk_ is exactly "1"; every other case
            // gives "LK".
            string ShowText = "LK";

            if (eventx == "F2")
            {
                string tmpStr = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();
                if (tmpStr == "1")
                {
                    ShowText = "Un";
                }
            }

            return ShowText;
        }

        protected static string Text_CheckBtnUpload(string dat)
        {
            // Turns a style result from the Button_* helpers into a flag: "button" gives "1" and
            // anything else, including "hidden", gives "0".
            string Buttonstyle = "0";
            if (dat == "button")
            {
                Buttonstyle = "1";
            }
            return Buttonstyle;
        }

        #region ID
        /// <summary>
        /// Row id from indexes, or from indexes_ for status-table rows.
        /// </summary>
        protected static string ID_indexes(object dataItem)
        {
            string IDText = "";
            try
            {
                IDText = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                IDText = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }
            return IDText;
        }

        /// <summary>
        /// Index and plant are joined without a separator, e.g. index "15" with plant "AB" gives
        /// "15AB".
        /// </summary>
        protected static string ID_indexes_plant(object dataItem)
        {
            string IDText = "";
            try
            {
                IDText = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                IDText += Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
            }
            catch
            {
                IDText = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                IDText += Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
            }
            return IDText;
        }
        #endregion End ID

        /// <summary>
        /// Plan rows stay black only when StatusAck holds F1 or F0, so cancelled (FCMP/FCMG) rows
        /// are red. Status rows are black unless cancelled (FC).
        /// </summary>
        protected static string Text_Color(object dataItem)
        {
            // Starts red. Plan rows turn black through the summary rule above, and status rows
            // whose Status_ has no FC turn black.
            string Status = "red";

            string YesNo = "";
            try
            {
                YesNo = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                if (YesNo.Contains("F1")
                    || YesNo.Contains("F0"))
                {
                    Status = "black";
                }
            }
            catch
            {
                YesNo = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if (!YesNo.Contains("FC"))
                {
                    Status = "black";
                }
            }
            return Status;
        }

        #endregion End Function
    }
}
