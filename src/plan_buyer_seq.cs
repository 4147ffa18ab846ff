/*
 * Lists the planning rows of one SA item for a vendor, plant and date range kept in session state,
 * lets a user with LEVELS "2" and TYPES "P" approve the FA rows at once through an SAP RFC call,
 * and exports the listed rows to an Excel workbook. Page_Load pads the item number from the DC
 * query value, fills the header labels from session keys and calls BindData_New, which picks one
 * of eight queries by event_f and by whether id_vender is empty. btnApproveAll_Click reads one
 * matching row, builds a status text from its StatusAck and today's date, and sends it to
 * ZMMI009_8. Only after an "Update Acknowledge Complete" reply and a successful mail does it
 * update the rows, log the mail through InsertLogSend and rebind. The static helpers each take one
 * bound row and read it with DataBinder.Eval, first under tb_planing_plan column names and, when
 * that lookup throws, under the underscore-suffixed tb_planing_status names, because FA and F1
 * bind plan rows while other events bind status rows.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using SAP.Middleware.Connector;
using System.IO;
using System.Collections;
using ClosedXML.Excel;

namespace edicenter {
    /// <summary>
    /// Page state lives mostly in Session: the SA, item, vendor, plant, event code and the
    /// dd-MM-yyyy date range are read from it on every request, while the instance fields below
    /// last for one request only, since Web Forms builds a new page object each time.
    /// </summary>
    public class plan_buyer_seq : System.Web.UI.Page {
        /// <summary>
        /// The protected control fields are filled by the page framework from controls with the
        /// same IDs; the labels from lblCompany to lblDateTo form the header that Page_Load fills.
        /// </summary>
        protected Label lblCompany;
        protected Label Label20;
        protected Label lblMGName;
        protected Label Label22;
        protected Label lblPlant;
        protected Label lblVenderID;
        protected Label lblVender;
        protected Label Label23;
        protected Label lblSANo;
        protected Label Label13;
        protected Label lblItem;
        protected Label lblEvent;
        protected Label lblDateFrm;
        protected Label lblTo;
        protected Label lblDateTo;
        protected Label lblResultSearch;
        /// <summary>
        /// btnDLAll is shown only when the repeater has rows, and btnApproveAll only in FA mode
        /// with bfUpAll above zero; both are decided at the end of BindData_New.
        /// </summary>
        protected Button btnDLAll;
        protected Button btnApproveAll;
        /// <summary>
        /// myRepeater is bound straight to a SqlDataReader, so its Items count after DataBind is
        /// the only record of how many rows were listed.
        /// </summary>
        protected Repeater myRepeater;

        /// <summary>
        /// Helper object that supplies the connection string (str_con), the SAP connection
        /// parameters (SAPConnect) and the mail sending (send_mailToPC).
        /// </summary>
        Function obj_new = new Function();

        /// <summary>
        /// btnApproveAll_Click, InsertLogSend and BindData_New each assign a fresh SqlConnection
        /// here before opening it, so this field holds whichever connection the last of them
        /// created.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        /// <summary>
        /// Reassigned by BindData_New to its select command on every bind.
        /// </summary>
        SqlCommand objCmd = new SqlCommand();

        ArrayList dataSA = new ArrayList();
       
        public string flagFunc = "";
        /// <summary>
        /// Set to 0 in Page_Load and again at the start of BindData_New; BindData_New reads it
        /// after DataBind to decide whether the approve button appears.
        /// </summary>
        public int bfUpAll = 0;

        string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");

        /// <summary>
        /// Filled by obj_new.SAPConnect in btnApproveAll_Click and handed to
        /// RfcDestinationManager.GetDestination for the ZMMI009_8 call.
        /// </summary>
        RfcConfigParameters rfc = new RfcConfigParameters();

       
        
        /// <summary>
        /// Runs on every request, postbacks included, so a click on either button is handled after
        /// the header has been filled and the repeater bound again. Any exception in the main
        /// block, a missing session key included, sends the user to Default.aspx.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e) {
            // btnApproveAll starts hidden on every request; only BindData_New can make it visible
            // again.
            bfUpAll = 0;
            btnApproveAll.Visible = false;
            // The confirm dialog returns false when the user cancels, which stops the postback so
            // btnApproveAll_Click never runs.
            btnApproveAll.Attributes.Add("onclick", "javascript:return confirm('Press Button Yes to Confirm?');");

            // The raw DC value is kept under refresh_plan_approve before it is padded.
            Session["refresh_plan_approve"] = (string)Request["DC"];
            string pr_no = Request["DC"];

            // Item numbers shorter than five characters are left-padded with zeros, so DC=123
            // becomes 00123 and DC=7 becomes 00007; values of five or more characters pass
            // unchanged.
            if (pr_no.Length < 5) {
                string gen = "";
                for (int i = 0; i < (5 - pr_no.Length); i++) {
                    gen = gen + "0";
                }

                pr_no = gen + pr_no;
            }
            
            // The label shows the padded value HTML-encoded, since it comes straight from the
            // query string.
            lblItem.Text = HttpUtility.HtmlEncode(pr_no);

            // selectItem is the item key for every query, the RFC call, the update and the export
            // file name, so it must hold the padded form.
            Session["selectItem"] = pr_no;
            Session["selectItem"] = Session["selectItem"].ToString().Trim();

            try {
                // session_flow is set to this page's name on each load.
                Session["session_flow"] = "plan_buyer_seq";
                // The header is filled only when PageApproveUpload_item holds "1"; otherwise the
                // user is sent to Default.aspx.
                if (Session["PageApproveUpload_item"] == "1") {
                    // numSANo gives how many valeSA{j}_0 / valeSA{j}_1 pairs are in session. The
                    // loop looks for the pair whose _0 value equals selectSA and shows its _1
                    // value as the company: with numSANo 3 and a match at j = 1, lblCompany gets
                    // valeSA1_1. Without a match the label keeps its markup text.
                    int cnt_SA = Convert.ToInt32(Session["numSANo"]);

                    for (int j = 0; j < cnt_SA; j++) {
                        if (String.Compare(Session["selectSA"].ToString(), Session["valeSA" + j.ToString() + "_0"].ToString()) == 0) {
                            lblCompany.Text = Session["valeSA" + j.ToString() + "_1"].ToString();
                            break;
                        }
                    }
                                                            
                    // USNAME is shown as the name and id_vender as the vendor; an empty id_vender
                    // later makes BindData_New and the export filter by plant alone.
                    lblMGName.Text = Session["USNAME"].ToString().Trim();
                    lblVender.Text = Session["id_vender"].ToString().Trim();
                    
                    lblSANo.Text = Session["selectSA"].ToString();

                    // The event code picks the label text: FA, F1 and F2 each have their own, and
                    // any other value shows Vender Firm. BindData_New and btnDLAll_Click1 choose
                    // their queries with the same comparisons.
                    if (Session["event_f"] == "FA") {
                        lblEvent.Text = "Approve";
                    }
                    else if (Session["event_f"] == "F1") {
                        lblEvent.Text = "MP Forecast";
                    }
                    else if (Session["event_f"] == "F2") {
                        lblEvent.Text = "MP Firm";
                    }
                    else {
                        lblEvent.Text = "Vender Firm";
                    }

                    // dateStr and dateStp stay as dd-MM-yyyy text in session; each query method
                    // rearranges them to yyyy-MM-dd itself.
                    lblPlant.Text = Session["id_plant"].ToString();
                    lblDateFrm.Text = Session["dateStr"].ToString().Trim();
                    lblDateTo.Text = Session["dateStp"].ToString().Trim();

                    // BindData_New runs before the bf_ keys are written, so those keys copy the
                    // header exactly as shown, company match included.
                    BindData_New();

                    // BackofAppSeq and the bf_ keys store the current header in session under
                    // separate names.
                    Session["BackofAppSeq"] = "1";

                    Session["bf_Company"] = lblCompany.Text;
                    Session["bf_Plant"] = lblPlant.Text;
                    Session["bf_Vender"] = lblVender.Text;
                    Session["bf_SA"] = lblSANo.Text;
                    Session["bf_dStr"] = lblDateFrm.Text;
                    Session["bf_dStp"] = lblDateTo.Text;
                    Session["bf_Event"] = Session["event_f"].ToString();
                }
                else {
                    Response.Redirect("Default.aspx");
                }

            }
            catch {
                Response.Redirect("Default.aspx");
            }

            // CheckMP_Confirm is set to "0" by btnApproveAll_Click when no approvable row is
            // found; the next load of this page shows the Thai failure alert once and sets the
            // flag back to "1" so it does not repeat.
            if (Session["CheckMP_Confirm"] == "0") {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }
            
            //------------------------------------------------------------------
            try {
                // Only users whose LEVELS is "2" and TYPES is "P" stay on the page; anyone else,
                // or a session without these keys, is redirected to Default.aspx. This check runs
                // after the data has already been bound.
                string pc_mp = Session["USNAME"].ToString();
                if ((Session["LEVELS"].ToString() == "2") && (Session["TYPES"].ToString() == "P")) {
                    // Empty statement: the allowed case needs no action.
                    ;
                }
                else {
                    Response.Redirect("Default.aspx");
                }

            }
            catch {
                Response.Redirect("Default.aspx");
            }             
        }

        //----------------------------------------------------------------------------------
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage) {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox",
            "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        //----------------------------------------------------------------------------------
        protected void btnApproveAll_Click(object sender, EventArgs e) {
            // dateStr in dd-MM-yyyy form is rearranged to yyyy-MM-dd for the BETWEEN filter, so
            // "15-07-2025" becomes "2025-07-15". Substring(6) takes everything after the second
            // dash, and dateStp is treated the same way.
            string dStrA = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            dStrA += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            dStrA += Session["dateStr"].ToString().Trim().Substring(0, 2);
            
            string dStpA = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            dStpA += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            dStpA += Session["dateStp"].ToString().Trim().Substring(0, 2);

            string sql = "";

            // This connection stays open through the RFC call and is replaced before the mail
            // lookup.
            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
                
            // The WHERE clause is BindData_New's FA filter with the vendor always applied:
            // StatusAck holds F1 or F0 but none of W, FC or F1*, F1Upload is 1, the row is an
            // uploaded CKD or F0 row, and F2Upload is not 1. Because of TOP(1), one row's Date,
            // StatusAck and F0 decide the status sent for the whole set.
            sql = "SELECT TOP(1) Date,StatusAck,CKD,F0,MRPControl,MRPName,Plant,Company FROM dbo.tb_planing_plan WHERE Vender = @vender AND SANo = @sa AND Item = @item AND Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND F1Upload = 1 AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) AND (F2Upload IS NULL OR F2Upload <> 1) ORDER BY Item";

            // The vendor, SA and plant are trimmed here; selectItem was already trimmed when
            // Page_Load stored it.
            SqlCommand cmd = new SqlCommand(sql, objConn);
            cmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
            cmd.Parameters.AddWithValue("@sa", Session["selectSA"].ToString().Trim());
            cmd.Parameters.AddWithValue("@item", Session["selectItem"].ToString());
            cmd.Parameters.AddWithValue("@plant", Session["id_plant"].ToString().Trim());
            cmd.Parameters.AddWithValue("@dStr", dStrA);
            cmd.Parameters.AddWithValue("@dStp", dStpA);
            SqlDataReader reader = cmd.ExecuteReader();

            // lstData is a flat list; with TOP(1) it holds either the eight strings in the column
            // order below or nothing.
            ArrayList lstData = new ArrayList();

            while (reader.Read()) {
                lstData.Add(reader[0].ToString().Trim());       //0 "Date"
                lstData.Add(reader[1].ToString().Trim());       //1 "StatusAck"
                lstData.Add(reader[2].ToString().Trim());       //2 "CKD"
                lstData.Add(reader[3].ToString().Trim());       //3 "F0"
                lstData.Add(reader[4].ToString().Trim());       //4 "MRPControl"
                lstData.Add(reader[5].ToString().Trim());       //5 "MRPName"
                lstData.Add(reader[6].ToString().Trim());       //6 "Plant"
                lstData.Add(reader[7].ToString().Trim());       //7 "Company"

            }

            reader.Close(); 

            // An empty lstData means no row can be approved, and the else branch at the end sets
            // CheckMP_Confirm to "0" and redirects.
            if (lstData.Count > 0) {
                // SAP connection parameters are only prepared once a row to approve exists.
                rfc = obj_new.SAPConnect(rfc);

                // ULogin and USNAME name the approver at the end of the mail subject text.
                string sIndex = Session["ULogin"].ToString();
                string sName = Session["USNAME"].ToString();

                // The row's Date text is split at its first two dashes: for "2025-07-01", posChkA
                // is 4 and posChkB is 7, so sYear is "2025" and sMonth "07". These become the RFC
                // YEAR and MONTH values.
                int posChkA = lstData[0].ToString().Trim().IndexOf("-", 0);
                int posChkB = lstData[0].ToString().Trim().IndexOf("-", posChkA + 1);
                
                string sYear = lstData[0].ToString().Trim().Trim().Substring(0, posChkA);
                string sMonth = lstData[0].ToString().Trim().Trim().Substring(posChkA + 1, (posChkB - (posChkA + 1)));
            
                // StatusAck must have at least nine characters: the four from index 0 and the four
                // from index 5 are read, and each is split into characters 0-1 and 2-3. For
                // "0725$0825$F1", dateFrm is "0725" and dateTo "0825", giving months "07" and "08"
                // and years "25" and "25".
                string dateFrm = lstData[1].ToString().Trim().Substring(0, 4);               
                string dateTo = lstData[1].ToString().Trim().Substring(5, 4);

                string dateYearFrm = dateFrm.Substring(2, 2);
                string dateYearTo = dateTo.Substring(2, 2);

                string dateMonthFrm = dateFrm.Substring(0, 2);
                string dateMonthTo = dateTo.Substring(0, 2);

                int calMonth = Convert.ToInt16(dateMonthTo) - Convert.ToInt16(dateMonthFrm);

                // calCurM is the current month padded to two digits, "07" in July, and it ends the
                // first part of the status text.
                string calCurM = System.DateTime.Now.Month.ToString();
                if (calCurM.Length == 1) {
                    calCurM = "0" + calCurM;
                }

                // The status sent to the ERP is built in pieces: "yyMM$" for today, then "yy" and
                // "MM" for the target period, then "$F0*W" or "$F1*W". Worked example: on
                // 2025-07-15, with a StatusAck whose two MMyy halves share a year (chk = 0),
                // calCurY is "07", calMonth becomes 0 because cur_1 does not pass 12, cal_2 is "25",
                // and for a non-F0 row the result is "2507$2507$F1*W".
                string up_all = System.DateTime.Now.Year.ToString().Substring(2, 2) + calCurM + "$";

                string calCurY = "";
                
                // chk is the year difference between the two MMyy halves of StatusAck. It is added
                // to the current month. For example, in month 11 with chk 1, cur_1 is 12 and
                // calCurY is "12". A negative difference, as from 12 to 01, counts 12 more.
                int chk = Convert.ToInt16(dateYearTo) - Convert.ToInt16(dateYearFrm);
                if (chk < 0) chk += 12;
                // cur_1 is today's month shifted by chk; a result of 13 or more is wrapped into
                // the next year below.
                int cur_1 = Convert.ToInt16(System.DateTime.Now.Month.ToString()) + chk;
                // Sums up to 9 are padded to two digits here, and 10 to 12 are kept as they are.
                if (cur_1 <= 9) {
                    calCurY = "0" + cur_1.ToString();
                }
                else if ((cur_1 > 9) && (cur_1 <= 12)) {
                    calCurY = cur_1.ToString();
                }
                else {
                    //auto calculate next year
                    if ((cur_1 % 12) == 0)
                        calCurY = cur_1.ToString();
                    else
                        calCurY = Convert.ToString(cur_1 % 12);
                }

                // In December with chk 1, cur_1 is 13 and 13 % 12 leaves "1", which this padding
                // turns into "01"; the same sum of 13 then moves the year part ahead by one below.
                if (calCurY.Length == 1) {
                    calCurY = "0" + calCurY;
                }

                // This reassigns calMonth. The month difference worked out above is discarded, and
                // only the month sum decides whether the year part moves ahead by one: past
                // December adds 1, otherwise 0.
                if (cur_1 > 12)
                    calMonth = 1;
                else
                    calMonth = 0;


                // cal_1 is the two-digit current year plus calMonth: in December 2025 with chk 1
                // it is 26, so up_all becomes "2512$2601$F1*W" for a row whose F0 does not contain
                // "1".
                int cal_1 = Convert.ToInt16(System.DateTime.Now.Year.ToString().Substring(2, 2)) + calMonth;
                string cal_2 = cal_1.ToString();

                // lstData[3] is the F0 column of the row: a value containing "1" ends the status
                // with $F0*W, any other value with $F1*W.
                if (lstData[3].ToString().Trim().Contains("1"))
                    up_all = up_all + cal_2 + calCurY + "$F0*W";
                else
                    up_all = up_all + cal_2 + calCurY + "$F1*W";

                #region SAP1
                // The destination is built from the rfc parameters, and ZMMI009_8 is called in
                // update mode "U" with the SA, the item, the built status, version "1" and the
                // month and year taken from the row's Date.
                RfcDestination DEST = RfcDestinationManager.GetDestination(rfc);
                IRfcFunction func_V2 = DEST.Repository.CreateFunction("ZMMI009_8");     //Function Upload Acknowledge
                func_V2.SetValue("INSERT_OR_UPDATE", "U");
                func_V2.SetValue("SA_NO", Session["selectSA"].ToString().Trim());
                func_V2.SetValue("SA_ITEM", Session["selectItem"].ToString().Trim());
                func_V2.SetValue("STATUS", up_all);
                func_V2.SetValue("VERSION", "1");
                func_V2.SetValue("MONTH", sMonth);
                func_V2.SetValue("YEAR", sYear);
                // Invoke waits for the ERP reply; if it throws, the rows in tb_planing_plan stay
                // as they are, because the update only runs after a successful reply and mail.
                func_V2.Invoke(DEST);

                // Parameter 0 of the function is read as the reply, and the text after its first
                // '=' is kept; without an '=', IndexOf gives -1 and the whole text is kept.
                int chk_access1 = func_V2[0].ToString().Trim().IndexOf("=", 0);
                string flag2_0 = func_V2[0].ToString().Trim().Substring(chk_access1 + 1);

                // Only an exact match with "Update Acknowledge Complete" takes this branch. Any
                // other text leaves the rows untouched and sends no mail.
                if (String.Compare(flag2_0, "Update Acknowledge Complete") == 0) {
                    // mP_A joins the MRPControl value, "P" and the plant, so "A01" at plant "1100"
                    // gives "A01P1100". It is the user name whose email_new addresses receive the
                    // mail, and InsertLogSend stores it as mrp_user.
                    string mP_A = lstData[4].ToString() + "P" + lblPlant.Text.Trim();
                    // The connection opened before the RFC call is closed, and a new one is opened
                    // for the mail lookup and the update that follow.
                    objConn.Close();
                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();

                    string sqlM = "SELECT email_new FROM tb_useracess WHERE user_name = @userName ";
                    SqlCommand cmdM = new SqlCommand(sqlM, objConn);
                    // user_name must equal mP_A exactly; no matching row leaves lstMail empty, and
                    // the empty list is still passed to the mail helper.
                    cmdM.Parameters.AddWithValue("@userName", mP_A);
                    SqlDataReader readerM = cmdM.ExecuteReader();

                    ArrayList lstMail = new ArrayList();

                    while (readerM.Read()) {
                        lstMail.Add(readerM[0].ToString().Trim());       //0 "email_new"
                    }

                    readerM.Close(); 

                    //--------------------------------------------
                    
                    int chk_result1 = 0;
                    // comMsg1 and msg are built from the header labels, so they carry the same
                    // company, vendor, SA and date range shown on the page. The link's DC value
                    // joins vendor, plant and both dates with dashes removed, for example
                    // 1000_1100_01072025_31072025.
                    string comMsg1 = "ฝ่ายจัดซื้ออนุมัติแล้ว รายการ Forecast : Vender ID:" + lblVender.Text.Trim() + " SA No:" + lblSANo.Text.Trim() + " " + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + " by " + sName + " : " + sIndex;

                    string msg = "เรียน ฝ่ายวางแผนวัตถุดิบและการผลิต\r\n";
                    msg += "Forecast อนุมัติแล้ว\r\n";
                    msg += lblCompany.Text.Trim() + "\r\n";
                    msg += "Vender ID:" + lblVender.Text.Trim() + "\r\n";
                    msg += "SA No:" + lblSANo.Text.Trim() + "\r\n";
                    msg += Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + "\r\n";
                    msg += "คลิกลิ๊งเพื่อดูรายการ http://supplier-portal.example/page_login_mp.aspx?DC=" + lblVender.Text.Trim() + "_" + lblPlant.Text.Trim() + "_" + Session["dateStr"].ToString().Trim().Replace("-", "") + "_" + Session["dateStp"].ToString().Trim().Replace("-", "");
                    
                    // send_mailToPC gets the sender, the recipient list, the body and comMsg1;
                    // only a return of 1 goes on to the update, so after any other result the rows
                    // stay approvable and nothing is logged.
                    chk_result1 = obj_new.send_mailToPC("noreply@supplier-portal.example", lstMail, msg, comMsg1);

                    if (chk_result1 == 1) {
                        // The rows are matched by vendor, SA, item, WorkOn, the date range and the
                        // filters of the selection above, so a cancelled line keeps its status.
                        // Version is set to '1', and F2Upload = 1 takes the rows out of every FA
                        // selection.
                        string sql3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status WHERE  Vender = @vender AND SANo = @sa AND Item = @item AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND Plant = @plant AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND F1Upload = 1 AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) AND (F2Upload IS NULL OR F2Upload <> 1) ";                        
                        SqlDataAdapter dsX1 = new SqlDataAdapter();
                        dsX1.UpdateCommand = new SqlCommand(sql3, objConn);
                        // The stored StatusAck is the ERP status with its final character dropped,
                        // so "2507$2507$F1*W" is saved as "2507$2507$F1*". The saved value
                        // contains "F1*" and F2Upload becomes 1, so the FA queries never list
                        // these rows again.
                        dsX1.UpdateCommand.Parameters.AddWithValue("@status", up_all.Substring(0, (up_all.Length - 1)));
                        // These are the same vendor, SA, item, date range and plant values as the
                        // select, so the update reaches every row that matches the FA filter, not
                        // only the TOP(1) row read earlier.
                        dsX1.UpdateCommand.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                        dsX1.UpdateCommand.Parameters.AddWithValue("@sa", Session["selectSA"].ToString().Trim());
                        dsX1.UpdateCommand.Parameters.AddWithValue("@item", Session["selectItem"].ToString().Trim());
                        dsX1.UpdateCommand.Parameters.AddWithValue("@dStr", dStrA);
                        dsX1.UpdateCommand.Parameters.AddWithValue("@dStp", dStpA);
                        dsX1.UpdateCommand.Parameters.AddWithValue("@plant", Session["id_plant"].ToString().Trim());
                        // ExecuteNonQuery runs the update directly; the adapter only holds the
                        // command.
                        dsX1.UpdateCommand.ExecuteNonQuery();
                        // The connection is closed before InsertLogSend and BindData_New, each of
                        // which opens its own.
                        objConn.Close();

                        // The dates are logged in their dd-MM-yyyy session form, not the
                        // yyyy-MM-dd form used in the queries, and mP_A is passed as the last
                        // argument.
                        InsertLogSend(lstMail, lblVender.Text.Trim(), lblSANo.Text.Trim(), Session["dateStr"].ToString(), Session["dateStp"].ToString(), mP_A);
                        // CheckMP_Confirm "1" keeps the failure alert from appearing on the next
                        // load.
                        Session["CheckMP_Confirm"] = "1";
                        // Rebinding shows the list after the update; the approved rows now fail
                        // the FA filter and drop out of it.
                        BindData_New();
                    }
                }
                else {
                    return;

                    string mP_A = lstData[4].ToString() + "P" + lblPlant.Text.Trim();
                    objConn.Close();
                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();

                    string sqlM = "SELECT email_new FROM tb_useracess WHERE user_name = @userName ";
                    SqlCommand cmdM = new SqlCommand(sqlM, objConn);
                    cmdM.Parameters.AddWithValue("@userName", mP_A);
                    SqlDataReader readerM = cmdM.ExecuteReader();

                    ArrayList lstMail = new ArrayList();

                    while (readerM.Read()) {
                        lstMail.Add(readerM[0].ToString().Trim());       //0 "email_new"
                    }

                    readerM.Close(); 

                    //--------------------------------------------
                    
                    int chk_result1 = 0;
                    string comMsg1 = "ฝ่ายจัดซื้ออนุมัติแล้ว รายการ Forecast : Vender ID:" + lblVender.Text.Trim() + " SA No:" + lblSANo.Text.Trim() + " " + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + " by " + sName + " : " + sIndex;

                    string msg = "เรียน ฝ่ายวางแผนวัตถุดิบและการผลิต\r\n";
                    msg += "Forecast อนุมัติแล้ว\r\n";
                    msg += lblCompany.Text.Trim() + "\r\n"; ;
                    msg += "Vender ID:" + lblVender.Text.Trim() + "\r\n";
                    msg += "SA No:" + lblSANo.Text.Trim() + "\r\n";
                    msg += Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + "\r\n";
                    msg += "คลิกลิ๊งเพื่อดูรายการ http://supplier-portal.example/page_login_mp.aspx?DC=" + lblVender.Text.Trim() + "_" + lblPlant.Text.Trim() + "_" + Session["dateStr"].ToString().Trim().Replace("-", "") + "_" + Session["dateStp"].ToString().Trim().Replace("-", "");
                    
                    chk_result1 = obj_new.send_mailToPC("noreply@supplier-portal.example", lstMail, msg, comMsg1);

                    if (chk_result1 == 1) {
                        string sql3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status WHERE  Vender = @vender AND SANo = @sa AND Item = @item AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND Plant = @plant AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND F1Upload = 1 AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) AND (F2Upload IS NULL OR F2Upload <> 1) ";                        
                        SqlDataAdapter dsX1 = new SqlDataAdapter();
                        dsX1.UpdateCommand = new SqlCommand(sql3, objConn);
                        dsX1.UpdateCommand.Parameters.AddWithValue("@status", up_all.Substring(0, (up_all.Length - 1)));
                        dsX1.UpdateCommand.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                        dsX1.UpdateCommand.Parameters.AddWithValue("@sa", Session["selectSA"].ToString().Trim());
                        dsX1.UpdateCommand.Parameters.AddWithValue("@item", Session["selectItem"].ToString().Trim());
                        dsX1.UpdateCommand.Parameters.AddWithValue("@dStr", dStrA);
                        dsX1.UpdateCommand.Parameters.AddWithValue("@dStp", dStpA);
                        dsX1.UpdateCommand.Parameters.AddWithValue("@plant", Session["id_plant"].ToString().Trim());
                        dsX1.UpdateCommand.ExecuteNonQuery();
                        objConn.Close();

                        InsertLogSend(lstMail, lblVender.Text.Trim(), lblSANo.Text.Trim(), Session["dateStr"].ToString(), Session["dateStp"].ToString(), mP_A);
                        Session["CheckMP_Confirm"] = "1";
                        BindData_New();
                    }
                }


                #endregion
                
            }
            else {
                // The flag "0" makes the next load of this page show the failure alert before the
                // user is redirected.
                Session["CheckMP_Confirm"] = "0";
                objConn.Close();
                Response.Redirect("Default.aspx");
            }

        }

        /// <summary>
        /// Writes one row to tb_mrp_sendmail_mp for a sent approval mail: vendor, SA, the dates as
        /// passed, the user name given as plant into mrp_user, event_f, the recipients, the
        /// approver's ULogin and the server time from GETDATE(). The time column always gets "All".
        /// </summary>
        private void InsertLogSend(ArrayList lstMail, string vender, string sa, string dateF, string dateT, string plant) {
            string validEmail = "";

            // Each address is trimmed and followed by one space, so addresses x and y give "x y "
            // with a trailing space; an empty list gives an empty string.
            for (int i = 0; i < lstMail.Count; i++) {
                validEmail = validEmail + lstMail[i].ToString().Trim() + " ";
            }

            string dStr = dateF;
            string dStp = dateT;
            string t = "All";
       
            // If the insert throws for any reason, the catch inserts the same row again with the
            // literal Overmail in the mail column in place of the address list; an exception
            // inside the catch is not handled here.
            try {
                objConn = new SqlConnection(obj_new.str_con());
                objConn.Open();

                string sql1 = "INSERT INTO tb_mrp_sendmail_mp (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate,pc_user_approve) VALUES (@vender,@dateFrm,@dateTo,@time,@mrpUser,@eventF,@sa,@mail,GETDATE(),@pcUser)";
                SqlDataAdapter dsX3 = new SqlDataAdapter();
                dsX3.InsertCommand = new SqlCommand(sql1, objConn);
                dsX3.InsertCommand.Parameters.AddWithValue("@vender", vender);
                dsX3.InsertCommand.Parameters.AddWithValue("@dateFrm", dStr);
                dsX3.InsertCommand.Parameters.AddWithValue("@dateTo", dStp);
                dsX3.InsertCommand.Parameters.AddWithValue("@time", t);
                dsX3.InsertCommand.Parameters.AddWithValue("@mrpUser", plant);
                dsX3.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                dsX3.InsertCommand.Parameters.AddWithValue("@sa", sa);
                dsX3.InsertCommand.Parameters.AddWithValue("@mail", validEmail);
                // pc_user_approve takes the trimmed ULogin of the current user.
                dsX3.InsertCommand.Parameters.AddWithValue("@pcUser", Session["ULogin"].ToString().Trim());
                dsX3.InsertCommand.ExecuteNonQuery();
                objConn.Close();

            }
            catch {
                // The catch builds a new connection and command and leaves out the @mail
                // parameter, since its SQL text no longer uses it.
                objConn = new SqlConnection(obj_new.str_con());
                objConn.Open();

                string sql1 = "INSERT INTO tb_mrp_sendmail_mp (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate,pc_user_approve) VALUES (@vender,@dateFrm,@dateTo,@time,@mrpUser,@eventF,@sa,'Overmail',GETDATE(),@pcUser)";
                SqlDataAdapter dsX3 = new SqlDataAdapter();
                dsX3.InsertCommand = new SqlCommand(sql1, objConn);
                dsX3.InsertCommand.Parameters.AddWithValue("@vender", vender);
                dsX3.InsertCommand.Parameters.AddWithValue("@dateFrm", dStr);
                dsX3.InsertCommand.Parameters.AddWithValue("@dateTo", dStp);
                dsX3.InsertCommand.Parameters.AddWithValue("@time", t);
                dsX3.InsertCommand.Parameters.AddWithValue("@mrpUser", plant);
                dsX3.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                dsX3.InsertCommand.Parameters.AddWithValue("@sa", sa);
                dsX3.InsertCommand.Parameters.AddWithValue("@pcUser", Session["ULogin"].ToString().Trim());
                dsX3.InsertCommand.ExecuteNonQuery();
                objConn.Close();
            }

        }

        //----------------------------------------------------------------------------------
        public void BindData_New() {
            // Three session flags are reset on every bind, and bfUpAll is zeroed so that only
            // changes made during this DataBind decide the approve button.
            Session["Revise_mgr"] = "1";
            Session["ShowPageMGCancel"] = "1";
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;

            // The same dd-MM-yyyy to yyyy-MM-dd rearrangement as in btnApproveAll_Click, so
            // "01-07-2025" to "31-07-2025" filters dates between "2025-07-01" and "2025-07-31".
            string dStrA = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            dStrA += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            dStrA += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string dStpA = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            dStpA += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            dStpA += Session["dateStp"].ToString().Trim().Substring(0, 2);

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            string sql = "";

            // FA lists only rows still waiting for approval, using the same StatusAck, F1Upload,
            // CKD/F0 upload and F2Upload filter as btnApproveAll_Click, so the list and the
            // approve action cover the same rows when a vendor is set.
            if (Session["event_f"] == "FA") {
                if (Session["id_vender"] == "") {
                    // With no vendor chosen, rows of every vendor at the plant are listed.
                    sql = "SELECT indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%')AND SANo = @sa AND Item = @item AND F1Upload = 1 AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) AND (F2Upload IS NULL OR F2Upload <> 1) GROUP BY indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr ORDER BY SANo,Item,Date,Sequence";
                }
                else {
                    sql = "SELECT indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Vender = @vender AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%')AND Plant = @plantId AND SANo = @sa AND Item = @item AND F1Upload = 1 AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) AND (F2Upload IS NULL OR F2Upload <> 1) GROUP BY indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr ORDER BY SANo,Item,Date,Sequence";
                }

            }
            else if (Session["event_f"] == "F1") {
                // F1 lists every CKD or F0 row whose StatusAck holds F1, F0 or one of the FCMP,
                // FCMG and FCVD codes, and leaves out only W rows; rows already approved, whose
                // StatusAck contains F1*, still appear here.
                if (Session["id_vender"] == "") {
                    sql = "SELECT indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FCMP%' OR StatusAck Like '%FCMG%' OR StatusAck Like '%FCVD%') AND NOT (StatusAck Like '%W%') AND SANo = @sa AND Item = @item AND (CKD = 1 OR F0 = 1) GROUP BY indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr ORDER BY SANo,Item,Date,Sequence";
                }
                else {
                    sql = "SELECT indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Vender = @vender AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FCMP%' OR StatusAck Like '%FCMG%' OR StatusAck Like '%FCVD%') AND NOT (StatusAck Like '%W%') AND Plant = @plantId AND SANo = @sa AND Item = @item AND (CKD = 1 OR F0 = 1) GROUP BY indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr ORDER BY SANo,Item,Date,Sequence";
                }
            }
            else if (Session["event_f"] == "F2") {
                // F2 reads status rows whose Status_ is exactly F2 or one of the three cancel
                // codes; any other event reads the same table with F2* in place of F2.
                if (Session["id_vender"] == "") {
                    sql = "SELECT indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,F0_Upload_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dStr AND @dStp) AND (Status_ = 'F2' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND SANo_ = @sa AND Item_ = @item AND (CKD_ = 1 OR F0_ = 1) GROUP BY indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,F0_Upload_,ReschedDate_,ExmStr_ ORDER BY SANo_,Item_,MRP_Firm_Date_,Sequence_";
                }
                else {
                    sql = "SELECT indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,F0_Upload_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dStr AND @dStp) AND (Status_ = 'F2' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND Plant_ = @plantId AND SANo_ = @sa AND Item_ = @item AND (CKD_ = 1 OR F0_ = 1) GROUP BY indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,F0_Upload_,ReschedDate_,ExmStr_ ORDER BY SANo_,Item_,MRP_Firm_Date_,Sequence_";
                }

            }
            else {
                if (Session["id_vender"] == "") {
                    sql = "SELECT indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,F0_Upload_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dStr AND @dStp) AND (Status_ = 'F2*' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND SANo_ = @sa AND Item_ = @item AND (CKD_ = 1 OR F0_ = 1) GROUP BY indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,F0_Upload_,ReschedDate_,ExmStr_ ORDER BY SANo_,Item_,MRP_Firm_Date_,Sequence_";
                }
                else {
                    sql = "SELECT indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,F0_Upload_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dStr AND @dStp) AND (Status_ = 'F2*' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND Plant_ = @plantId AND SANo_ = @sa AND Item_ = @item AND (CKD_ = 1 OR F0_ = 1) GROUP BY indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,F0_Upload_,ReschedDate_,ExmStr_ ORDER BY SANo_,Item_,MRP_Firm_Date_,Sequence_";
                }

            }

            // All seven parameters are added whichever text was chosen; @plant is trimmed and
            // @plantId is not, so the vendor queries compare the plant exactly as stored in
            // session.
            objCmd = new SqlCommand(sql, objConn);
            objCmd.Parameters.AddWithValue("@plant", Convert.ToString(Session["id_plant"]).Trim());
            objCmd.Parameters.AddWithValue("@plantId", Convert.ToString(Session["id_plant"]));
            objCmd.Parameters.AddWithValue("@vender", Convert.ToString(Session["id_vender"]).Trim());
            objCmd.Parameters.AddWithValue("@sa", Convert.ToString(Session["selectSA"]));
            objCmd.Parameters.AddWithValue("@item", Convert.ToString(Session["selectItem"]));
            objCmd.Parameters.AddWithValue("@dStr", dStrA);
            objCmd.Parameters.AddWithValue("@dStp", dStpA);
            SqlDataReader reader = objCmd.ExecuteReader();

            // The repeater reads the rows straight from the open reader during DataBind, so the
            // reader and connection can only be closed afterwards.
            myRepeater.DataSource = reader;
            myRepeater.DataBind();

            reader.Close();
            reader = null;
            objConn.Close();

            // The result label puts the repeater's item count between Thai words.
            lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";

            // The approve button needs FA mode and a bfUpAll raised during binding; every other
            // event hides it.
            if (Session["event_f"] == "FA") {
                if (bfUpAll > 0) {
                    btnApproveAll.Visible = true;
                }
                else {
                    btnApproveAll.Visible = false;
                }
            }
            else {
                btnApproveAll.Visible = false;
            }

            // The export button appears only when at least one row was listed.
            if (myRepeater.Items.Count > 0) {
                btnDLAll.Visible = true;
            }
            else {
                btnDLAll.Visible = false;
            }
        }

        /// <summary>
        /// Returns one dash-separated part of a date text: flag 0 gives the part after the second
        /// dash, 1 the part between the dashes, and any other value the part before the first dash.
        /// For "15-07-2025" these are "2025", "07" and "15", each trimmed.
        /// </summary>
        private string DecodeCalendar(int flag, string dat) {
            string strD = "";

            int posChkA = dat.IndexOf("-", 0);
            int posChkB = dat.IndexOf("-", posChkA + 1);

            if (flag == 0)
                strD = dat.Substring(posChkB + 1).Trim();
            else if (flag == 1)
                strD = dat.Substring(posChkA + 1, (posChkB - (posChkA + 1))).Trim();
            else
                strD = dat.Substring(0, posChkA).Trim();

            return strD;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy texts of at least ten characters and returns 0 when the first is
        /// later, 1 when it is earlier or equal. Year characters 6-9 are weighted 1000, 100, 10 and
        /// 1; since every digit's character code is its value plus the same 48, the weighted code
        /// sums order like the numbers. "31-12-2025" against "01-01-2026" returns 1 at the year
        /// step.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo) {
            int retV = 1;

            int intYearFrm = 0;
            int intYearTo = 0;

            intYearFrm = ((int)txtFrm[6]) * 1000 + ((int)txtFrm[7]) * 100 + ((int)txtFrm[8]) * 10 + ((int)txtFrm[9]);
            intYearTo = ((int)txtTo[6]) * 1000 + ((int)txtTo[7]) * 100 + ((int)txtTo[8]) * 10 + ((int)txtTo[9]);

            if (intYearFrm > intYearTo) {
                retV = 0;
            }
            else if (intYearFrm < intYearTo) {
                retV = 1;
            }
            else {
                // Month characters 3-4 are compared only when the years match, then day characters
                // 0-1 when the months match too; equal dates keep retV at 1.
                intYearFrm = ((int)txtFrm[3]) * 10 + ((int)txtFrm[4]);
                intYearTo = ((int)txtTo[3]) * 10 + ((int)txtTo[4]);

                if (intYearFrm > intYearTo) {
                    retV = 0;
                }
                else if (intYearFrm < intYearTo) {
                    retV = 1;
                }
                else {
                    intYearFrm = ((int)txtFrm[0]) * 10 + ((int)txtFrm[1]);
                    intYearTo = ((int)txtTo[0]) * 10 + ((int)txtTo[1]);

                    if (intYearFrm > intYearTo) {
                        retV = 0;
                    }
                    else if (intYearFrm < intYearTo) {
                        retV = 1;
                    }
                }
            }

            return retV;
        }

        //---------------------------------------------------------------
        protected static string Button_CheckModify(object dataItem) {
            string CheckDat = "button";
            
            try {
                string dataChk = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));

                if (dataChk == "0") {
                    CheckDat = "hidden";
                }
            }
            catch {
                string dataChk = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));

                if (dataChk == "0") {
                    CheckDat = "hidden";
                }
            }
            
            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string Button_CheckQtyLk(string eventx, object dataItem) {
            string CheckDat = "button";

            if (eventx != "F2") {
                CheckDat = "hidden";
            }
            else {
                string dataChk = Convert.ToString(DataBinder.Eval(dataItem, "Status_"));
                if (dataChk.Contains("FC")) {
                    CheckDat = "hidden";
                }
            }

            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string Button_CheckVenderFirm(object dataItem) {
            string CheckDat = "hidden";

            try {
                string chkStr = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string chkUp = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();

                if ((!chkStr.Contains("F0")) && (chkStr.Contains("F1")) && (!chkStr.Contains("F1*")) && (chkUp.Contains("1"))) {
                    CheckDat = "button";
                }
                else if ((!chkStr.Contains("F1")) && (chkStr.Contains("F0")) && (!chkStr.Contains("F1*")) && (chkUp.Contains("1"))) {
                    CheckDat = "button";
                }
            }
            catch { }

            return CheckDat;
        }

        /// <summary>
        /// In FA and F1 mode the button shows when StatusAck contains F1 or F0 and no FC, so a row
        /// cancelled with any FC code stays hidden; other events hide it without reading the row.
        /// Only FA and F1 bind plan rows, which carry StatusAck.
        /// </summary>
        protected static string Button_CancelFirm(string e,  object dataItem)
        {
            string CheckDat = "hidden";
       
            if (e == "FA" || e == "F1") {

                string chkStr = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();

                if ((chkStr.Contains("F1") || chkStr.Contains("F1*")) && !(chkStr.Contains("FC"))) {
                    CheckDat = "button";
                }
                else if ((chkStr.Contains("F0") || chkStr.Contains("F1*")) && !(chkStr.Contains("FC"))) {
                    CheckDat = "button";
                }

            }
 
            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string Text_CheckVenderFirm(object dataItem) {
            string CheckDat = "";

            try {
                string chkStr = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string chkUpF1 = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                string chkUpF2 = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();
                string chkMPF0 = Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
                string chkMPF0Up = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();
                string chkMPCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
                string chkMPCKDUp = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();


                // Rows without CKD: the else-if chain picks one waiting text from F0 and F1 in
                // StatusAck and from the F1Upload and F2Upload flags; the cancel and F2* checks
                // below then override it in order, and an F0 row gets the (F0) prefix last.
                if (chkMPCKD.Contains("1") == false) {

                    if ((!chkStr.Contains("F1")) && (chkStr.Contains("F0")) && (!chkStr.Contains("F1*")) && (!(chkUpF1.Contains("1")))) {
                        CheckDat = "Wait MP Release";
                    }
                    else if ((!chkStr.Contains("F1")) && (chkStr.Contains("F0")) && (!chkStr.Contains("F1*")) && (chkUpF1.Contains("1"))) {
                        CheckDat = "Wait MNGRMP Approve";
                    }
                    else if ((chkStr.Contains("F1*")) && (chkUpF2.Contains("1"))) {
                        // An approved row lands here, since btnApproveAll_Click writes a StatusAck
                        // such as "2507$2507$F1*" together with F2Upload 1.
                        CheckDat = "Wait MP Firm(SAP)";
                    }
                    else if ((!chkStr.Contains("F0")) && (chkStr.Contains("F1")) && (!chkStr.Contains("F1*")) && (!(chkUpF1.Contains("1")))) {
                        CheckDat = "Wait MP Release";
                    }
                    else if ((!chkStr.Contains("F0")) && (chkStr.Contains("F1")) && (!chkStr.Contains("F1*")) && (chkUpF1.Contains("1"))) {
                        CheckDat = "Wait MNGRMP Approve";
                    }
                    else if ((!chkStr.Contains("F0")) && (chkStr.Contains("F1*")) && (chkUpF2.Contains("1"))) {
                        CheckDat = "Wait MP Firm(SAP)";
                    }
                    else if ((chkStr.Contains("F2")) && (!chkStr.Contains("F2*"))) {
                        CheckDat = "Wait Vender Confirm";
                    }

                    // These checks override the chain one after another, FCMP, then FCMG, then
                    // F2*, so a StatusAck containing both FCMG and F2* shows OK.
                    if ((chkStr.Contains("FCMP"))) {
                        CheckDat = "MP Cancel";
                    }

                    if ((chkStr.Contains("FCMG"))) {
                        CheckDat = "MNGRMP Cancel";
                    }
     
                    if ((chkStr.Contains("F2*"))) {
                        CheckDat = "OK";                        
                    }

                    // The prefix is added after every override, giving for example "(F0) OK" for
                    // an F0 row with F2*.
                    if (chkMPF0.Contains("1")) {
                        CheckDat = "(F0) " + CheckDat;
                    }
                }
                else {

                    // CKD rows: without CKDUpload the text depends on F1Upload alone; with both
                    // uploads the presence of F1* separates Wait Buyer Approve from Wait MP
                    // Firm(SAP). CKDUpload "1", F1Upload "1" and StatusAck "0725$0825$F1" give
                    // "(CKD) Wait Buyer Approve", the state that the FA list shows.
                    if (chkMPCKDUp.Contains("1") == false && chkUpF1.Contains("1") == false) {
                        CheckDat = "(CKD) Wait MP Release";
                    }
                    else if (chkMPCKDUp.Contains("1") == false && chkUpF1.Contains("1") == true) {
                        CheckDat = "(CKD) Wait MNGRMP Approve";
                    }
                    else if ((chkMPCKDUp.Contains("1") == true) && (chkUpF1.Contains("1")) && !(chkStr.Contains("F1*"))) {
                        CheckDat = "(CKD) Wait Buyer Approve";
                    }
                    else if ((chkMPCKDUp.Contains("1") == true) && (chkUpF1.Contains("1")) && (chkStr.Contains("F1*"))) {
                        CheckDat = "(CKD) Wait MP Firm(SAP)";
                    }
                    else if ((chkStr.Contains("F2")) && (!chkStr.Contains("F2*"))) {
                        CheckDat = "(CKD) Wait Vender Confirm";
                    }

                    if ((chkStr.Contains("FCMP"))) {
                        CheckDat = "(CKD) MP Cancel";
                    }

                    if ((chkStr.Contains("FCMG"))) {
                        CheckDat = "(CKD) MNGRMP Cancel";
                    }

                    if ((chkStr.Contains("F2*"))) {
                        CheckDat = "(CKD) OK";
                    }

                    // The F1* check comes last in this block, so an approved CKD row reads "(CKD)
                    // Wait MP Firm(SAP)" whatever the earlier checks chose.
                    if ((chkStr.Contains("F1*"))) {
                        CheckDat = "(CKD) Wait MP Firm(SAP)";
                    }
                }


                // Second pass over plan rows: with neither F0 nor CKD it recomputes the same plain
                // text as the first block, with F0 set it overwrites whatever the first block
                // produced, and a CKD-only row keeps the first block's text.
                if (chkMPF0.Contains("1") == false && chkMPCKD.Contains("1") == false) {

                    if ((!chkStr.Contains("F1")) && (chkStr.Contains("F0")) && (!chkStr.Contains("F1*")) && (!(chkUpF1.Contains("1")))) {
                        CheckDat = "Wait MP Release";
                    }
                    else if ((!chkStr.Contains("F1")) && (chkStr.Contains("F0")) && (!chkStr.Contains("F1*")) && (chkUpF1.Contains("1"))) {
                        CheckDat = "Wait MNGRMP Approve";
                    }
                    else if ((chkStr.Contains("F1*")) && (chkUpF2.Contains("1"))) {
                        CheckDat = "Wait MP Firm(SAP)";
                    }
                    else if ((!chkStr.Contains("F0")) && (chkStr.Contains("F1")) && (!chkStr.Contains("F1*")) && (!(chkUpF1.Contains("1")))) {
                        CheckDat = "Wait MP Release";
                    }
                    else if ((!chkStr.Contains("F0")) && (chkStr.Contains("F1")) && (!chkStr.Contains("F1*")) && (chkUpF1.Contains("1"))) {
                        CheckDat = "Wait MNGRMP Approve";
                    }
                    else if ((!chkStr.Contains("F0")) && (chkStr.Contains("F1*")) && (chkUpF2.Contains("1"))) {
                        CheckDat = "Wait MP Firm(SAP)";
                    }
                    else if ((chkStr.Contains("F2")) && (!chkStr.Contains("F2*"))) {
                        CheckDat = "Wait Vender Confirm";
                    }

                    if ((chkStr.Contains("FCMP"))) {
                        CheckDat = "MP Cancel";
                    }

                    if ((chkStr.Contains("FCMG"))) {
                        CheckDat = "MNGRMP Cancel";
                    }

                    if ((chkStr.Contains("F2*"))) {
                        CheckDat = "OK";                        
                    }

                    if (chkMPF0.Contains("1")) {
                        CheckDat = "(F0) " + CheckDat;
                    }
                }
                else if (chkMPF0.Contains("1")) {

                    // F0 rows follow the CKD rules with F0Upload in place of CKDUpload and F0* in
                    // place of F1*. After btnApproveAll_Click writes a StatusAck ending in $F0*,
                    // the final F0* check makes the row read "(F0) Wait MP Firm(SAP)".
                    if (chkMPF0Up.Contains("1") == false && chkUpF1.Contains("1") == false) {
                        CheckDat = "(F0) Wait MP Release";
                    }
                    else if (chkMPF0Up.Contains("1") == false && chkUpF1.Contains("1") == true) {
                        CheckDat = "(F0) Wait MNGRMP Approve";
                    }
                    else if ((chkMPF0Up.Contains("1") == true) && (chkUpF1.Contains("1")) && !(chkStr.Contains("F0*"))) {
                        CheckDat = "(F0) Wait Buyer Approve";
                    }
                    else if ((chkMPF0Up.Contains("1") == true) && (chkUpF1.Contains("1")) && (chkStr.Contains("F0*"))) {
                        CheckDat = "(F0) Wait MP Firm(SAP)";
                    }
                    else if ((chkStr.Contains("F2")) && (!chkStr.Contains("F2*"))) {
                        CheckDat = "(F0) Wait Vender Confirm";
                    }

                    if ((chkStr.Contains("FCMP"))) {
                        CheckDat = "(F0) MP Cancel";
                    }

                    if ((chkStr.Contains("FCMG"))) {
                        CheckDat = "(F0) MNGRMP Cancel";
                    }

                    if ((chkStr.Contains("F2*"))) {
                        CheckDat = "(F0) OK";
                    }

                    if ((chkStr.Contains("F0*"))) {
                        CheckDat = "(F0) Wait MP Firm(SAP)";
                    }
                }    
            }
            catch {
                // Status rows have no StatusAck, so the first Eval throws and this branch reads
                // Status_, F0_ and CKD_ instead. Status_ is compared for equality with F2 and F2*,
                // and by containment with FCMP and FCVD.
                string chkStr = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                string chkMPF0 = Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                string chkMPCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();

                if ((chkStr == "F2")) {
                    CheckDat = "Wait Vender Confirm";
                }


                if ((chkStr.Contains("FCMP"))) {
                    CheckDat = "MP Cancel";
                }


                if ((chkStr.Contains("FCVD"))) {
                    CheckDat = "Vender Cancel";
                }

                if ((chkStr == "F2*")) {
                    CheckDat = "OK";
                }

                // UnForecast_ "1" adds "(Not App.) " in front, and the F0 or CKD prefix then goes
                // in front of that, F0 first: Status_ "F2*", UnForecast_ "1" and CKD_ "1" give
                // "(CKD) (Not App.) OK".
                string chkUnfor = Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();

                if (chkUnfor.Contains("1")) {
                    CheckDat = "(Not App.) " + CheckDat;
                }

                if (chkMPF0.Contains("1")) {
                    CheckDat = "(F0) " + CheckDat;
                }
                else if (chkMPCKD.Contains("1")) {
                    CheckDat = "(CKD) " + CheckDat;
                }                
            }
            
            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string Text_CheckColumn(int func, string eventF, object dataItem) {
            string CheckDat = "";

            try {
                switch (func) {
                    case 1:     //"Item"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2:     //"Sequence"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3:     //"Date"
                        // The date is rebuilt from a yyyy-MM-dd text as dd-MM-yyyy, using the last
                        // two characters, the two at index 5 and the first four: "2025-07-15"
                        // becomes "15-07-2025".
                        string chkDate = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        CheckDat = chkDate.Substring(chkDate.Length - 2) + "-" + chkDate.Substring(5, 2) + "-" + chkDate.Substring(0, 4);
                        break;
                    case 4:     //"Description"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    // Thousands separators are added by hand: the integer part is walked from its
                    // last digit, a comma follows every third digit unless it was the first one,
                    // and the reversed result is reversed back. "1234567.50" gives "765,432,1",
                    // then "1,234,567", then "1,234,567.50", with the fraction kept as stored.
                    case 5:     //"Qty"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();

                        string strPRQty = "";
                        if (CheckDat.IndexOf(".", 0) != -1) {
                            strPRQty = CheckDat.Substring(0, CheckDat.IndexOf(".", 0));
                        }
                        else {
                            strPRQty = CheckDat;
                        }

                        int calQty = 0;
                        char[] chkQty = strPRQty.ToCharArray();
                        string finishQty = "";
                        for (int k = (strPRQty.Length - 1); k >= 0; k--) {
                            calQty++;
                            finishQty = finishQty + chkQty[k];

                            if ((k != 0) && (calQty % 3 == 0)) {
                                finishQty = finishQty + ",";
                            }
                        }

                        strPRQty = "";
                        for (int k = (finishQty.Length - 1); k >= 0; k--) {
                            strPRQty = strPRQty + finishQty[k];
                        }

                        if (CheckDat.IndexOf(".", 0) != -1) {
                            CheckDat = strPRQty + CheckDat.Substring(CheckDat.IndexOf(".", 0));
                        }
                        else {
                            CheckDat = strPRQty;
                        }
                        break;
                    case 6:     //"Unit"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7:     //"Plant"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8:     //"ID"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9:     //"MatNo"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                        break;
                    case 10:    //"MRPControl"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 11:    //"MRPName"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 12:    //"ArticleMat"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    // Cases 13 to 16 read status-table columns under the same names in both
                    // branches and only for a matching eventF: 13, 15 and 16 need F2*, while 14
                    // accepts F2 or F2*; otherwise they return an empty string.
                    case 13:    //"Qty"
                        if (eventF == "F2*") {
                            CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

                            string strVendQty = "";
                            if (CheckDat.IndexOf(".", 0) != -1) {
                                strVendQty = CheckDat.Substring(0, CheckDat.IndexOf(".", 0));
                            }
                            else {
                                strVendQty = CheckDat;
                            }

                            int calVendQty = 0;
                            char[] chkVendQty = strVendQty.ToCharArray();
                            string finishVendQty = "";
                            for (int k = (strVendQty.Length - 1); k >= 0; k--) {
                                calVendQty++;
                                finishVendQty = finishVendQty + chkVendQty[k];

                                if ((k != 0) && (calVendQty % 3 == 0)) {
                                    finishVendQty = finishVendQty + ",";
                                }
                            }

                            strVendQty = "";
                            for (int k = (finishVendQty.Length - 1); k >= 0; k--) {
                                strVendQty = strVendQty + finishVendQty[k];
                            }

                            if (CheckDat.IndexOf(".", 0) != -1) {
                                CheckDat = strVendQty + CheckDat.Substring(CheckDat.IndexOf(".", 0));
                            }
                            else {
                                CheckDat = strVendQty;
                            }
                        }
                        break;
                    case 14:    //"Time"
                        if ((eventF == "F2") || (eventF == "F2*")) {
                            CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:    //"Date"                        
                        if (eventF == "F2*") {
                            string vendChkDate = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            CheckDat = vendChkDate.Substring(vendChkDate.Length - 2) + "-" + vendChkDate.Substring(5, 2) + "-" + vendChkDate.Substring(0, 4);
                        }
                        break;
                    case 16:    //"Time"
                        if (eventF == "F2*") {
                            CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 17:     //"MRPControl"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 18:     //"MRPName"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 19:     //"Location"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 20:     //"Reschedule"
                        // An empty ReschedDate returns an empty string instead of being rebuilt as
                        // a date.
                        string chkResched = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                        if (!string.IsNullOrEmpty(chkResched))
                            CheckDat = chkResched.Substring(chkResched.Length - 2) + "-" + chkResched.Substring(5, 2) + "-" + chkResched.Substring(0, 4);

                        break;
                    case 21:    //"ResStatus"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                }
            }
            catch {
                // The fallback branch for status rows: the same cases and formatting, read from
                // the underscore-suffixed columns.
                switch (func) {
                    case 1:     //"Item"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2:     //"Sequence"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3:     //"MRP_Firm_Date_"
                        string chkMrpDate = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        CheckDat = chkMrpDate.Substring(chkMrpDate.Length - 2) + "-" + chkMrpDate.Substring(5, 2) + "-" + chkMrpDate.Substring(0, 4);
                        break;
                    case 4:     //"Description_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5:     //"MRP_Firm_Qty_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();

                        string strPRQty = "";
                        if (CheckDat.IndexOf(".", 0) != -1) {
                            strPRQty = CheckDat.Substring(0, CheckDat.IndexOf(".", 0));
                        }
                        else {
                            strPRQty = CheckDat;
                        }

                        int calQty = 0;
                        char[] chkQty = strPRQty.ToCharArray();
                        string finishQty = "";
                        for (int k = (strPRQty.Length - 1); k >= 0; k--) {
                            calQty++;
                            finishQty = finishQty + chkQty[k];

                            if ((k != 0) && (calQty % 3 == 0)) {
                                finishQty = finishQty + ",";
                            }
                        }

                        strPRQty = "";
                        for (int k = (finishQty.Length - 1); k >= 0; k--) {
                            strPRQty = strPRQty + finishQty[k];
                        }

                        if (CheckDat.IndexOf(".", 0) != -1) {
                            CheckDat = strPRQty + CheckDat.Substring(CheckDat.IndexOf(".", 0));
                        }
                        else {
                            CheckDat = strPRQty;
                        }
                        
                        break;
                    case 6:     //"MRP_Firm_Unit_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7:     //"Plant_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8:     //"ID"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 9:     //"MatNo_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                    case 10:    //"MRP_Control_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 11:    //"MRP_Name_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 12:    //"ArticleMat_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 13:     //"Vender_Firm_Qty_"
                        if (eventF == "F2*") {
                            CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

                            string strVendQty = "";
                            if (CheckDat.IndexOf(".", 0) != -1) {
                                strVendQty = CheckDat.Substring(0, CheckDat.IndexOf(".", 0));
                            }
                            else {
                                strVendQty = CheckDat;
                            }

                            int calVendQty = 0;
                            char[] chkVendQty = strVendQty.ToCharArray();
                            string finishVendQty = "";
                            for (int k = (strVendQty.Length - 1); k >= 0; k--) {
                                calVendQty++;
                                finishVendQty = finishVendQty + chkVendQty[k];

                                if ((k != 0) && (calVendQty % 3 == 0)) {
                                    finishVendQty = finishVendQty + ",";
                                }
                            }

                            strVendQty = "";
                            for (int k = (finishVendQty.Length - 1); k >= 0; k--) {
                                strVendQty = strVendQty + finishVendQty[k];
                            }

                            if (CheckDat.IndexOf(".", 0) != -1) {
                                CheckDat = strVendQty + CheckDat.Substring(CheckDat.IndexOf(".", 0));
                            }
                            else {
                                CheckDat = strVendQty;
                            }
                        }
                        break;
                    case 14:    //"Time"
                        if ((eventF == "F2") || (eventF == "F2*")) {
                            CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:    //"Date"
                        if (eventF == "F2*") {
                            string vendChkDate = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            // The vendor firm date is rebuilt only when it is non-empty; an empty
                            // value leaves the cell empty.
                            if (!string.IsNullOrEmpty(vendChkDate))
                                CheckDat = vendChkDate.Substring(vendChkDate.Length - 2) + "-" + vendChkDate.Substring(5, 2) + "-" + vendChkDate.Substring(0, 4);
                        }
                        break;
                    case 16:    //"Time"
                        if (eventF == "F2*") {
                            CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 17:     //"MRP_Control_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 18:     //"MRP_Name_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 19:     //"Location_"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 20:     //"ReschedDate_"
                        string chkResched = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                        if (!string.IsNullOrEmpty(chkResched))
                            CheckDat = chkResched.Substring(chkResched.Length - 2) + "-" + chkResched.Substring(5, 2) + "-" + chkResched.Substring(0, 4);

                        break;
                    case 21:    //"ExmStr"
                        CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                }
            }

            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string Text_VenderQty(string evenF, object dataItem) {
            string CheckDat = "";

            try {

                if (evenF == "F2*") {
                    CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                }
            }
            catch {
            }

            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string Text_CheckModify(object dataItem) {
            string CheckDat = "RV";

            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string Text_CheckQtyLk(string eventx, object dataItem) {
            string CheckDat = "LK";

            if (eventx == "F2") {
                string chkStr = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();

                if (chkStr == "1") {
                    CheckDat = "Un";
                }
            }

            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string Text_CheckBtnUpload(string dat) {
            string CheckDat = "0";

            if (dat == "button") {
                CheckDat = "1";
            }

            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string ID_indexes(object dataItem) {
            string CheckDat = "";

            try {
                CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch {
                CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }

            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string ID_indexes_plant(object dataItem) {
            string CheckDat = "";
            
            try {
                CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                CheckDat = CheckDat + Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        
            }
            catch {
                CheckDat = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                CheckDat = CheckDat + Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
            }

            return CheckDat;
        }
       
        //---------------------------------------------------------------
        protected static string Text_Price(object dataItem) {
            string CheckDat = "";           

            try {
                string chkPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price")).Trim();

                if (!string.IsNullOrEmpty(chkPrice)){
                    string strPrice2 = "0";
                    string strPrice = chkPrice;
                    if (strPrice.IndexOf(".", 0) != -1) {
                        CheckDat = strPrice.Substring(0, strPrice.IndexOf(".", 0));
                        strPrice2 = strPrice.Substring(strPrice.IndexOf(".", 0) + 1);
                    }
                    else {
                       CheckDat = strPrice;
                    }

                    int calQty = 0;
                    char[] chkQty = CheckDat.ToCharArray();
                    string finishQty = "";
                    for (int k = (CheckDat.Length - 1); k >= 0; k--) {
                        calQty++;
                        finishQty = finishQty + chkQty[k];

                        if ((k != 0) && (calQty % 3 == 0)) {
                            finishQty = finishQty + ",";
                        }
                    }

                    CheckDat = "";
                    for (int k = (finishQty.Length - 1); k >= 0; k--) {
                        CheckDat = CheckDat + finishQty[k];
                    }

                    CheckDat = CheckDat + "." + strPrice2;
                }
                else {

                    // With no stored price, one RFC call per such row asks ZMMI009_9 with the
                    // row's SA, material and vendor as selection values. The GT_OUTPUT row whose
                    // field 1 equals the item supplies field 4 as the price, and any RFC failure
                    // is swallowed, leaving the cell empty.
                    string cSA = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim();
                    string cM = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                    string cV = Convert.ToString(DataBinder.Eval(dataItem, "Vender")).Trim();
                    string iPR = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();

                    try {

                        Function obj_b = new Function();

                        RfcConfigParameters rfc_b = new RfcConfigParameters();
                        rfc_b = obj_b.SAPConnect(rfc_b);

                        RfcDestination dest1 = RfcDestinationManager.GetDestination(rfc_b);
                        IRfcFunction rfc_uDoc = dest1.Repository.CreateFunction("ZMMI009_9");

                        rfc_uDoc.SetValue("SA_DOC_FROM", cSA);
                        rfc_uDoc.SetValue("SA_DOC_TO", cSA);
                        rfc_uDoc.SetValue("MATERIAL_FROM", cM);
                        rfc_uDoc.SetValue("MATERIAL_FROM", cM);
                        rfc_uDoc.SetValue("VENDOR_FROM", cV);
                        rfc_uDoc.SetValue("VENDOR_TO", cV);
                        rfc_uDoc.Invoke(dest1);

                        IRfcTable rfctable_uDoc = rfc_uDoc.GetTable("GT_OUTPUT");

                        if (rfctable_uDoc.Count > 0) {
                            for (int j = 0; j < rfctable_uDoc.Count; j++) {
                                if (rfctable_uDoc[j].GetString(1).ToString().Trim() == iPR.Trim()) {

                                    string strPrice2 = "0";
                                    string strPrice = rfctable_uDoc[j].GetString(4).ToString().Trim();
                                    if (strPrice.IndexOf(".", 0) != -1) {
                                        CheckDat = strPrice.Substring(0, strPrice.IndexOf(".", 0));
                                        strPrice2 = strPrice.Substring(strPrice.IndexOf(".", 0) + 1);
                                    }
                                    else {
                                        CheckDat = strPrice;
                                    }

                                    int calQty = 0;
                                    char[] chkQty = CheckDat.ToCharArray();
                                    string finishQty = "";
                                    for (int k = (CheckDat.Length - 1); k >= 0; k--) {
                                        calQty++;
                                        finishQty = finishQty + chkQty[k];

                                        if ((k != 0) && (calQty % 3 == 0)) {
                                            finishQty = finishQty + ",";
                                        }
                                    }

                                    CheckDat = "";
                                    for (int k = (finishQty.Length - 1); k >= 0; k--) {
                                        CheckDat = CheckDat + finishQty[k];
                                    }

                                    CheckDat = CheckDat + "." + strPrice2;
                                    // Setting j to Count ends the loop after the first matching
                                    // row, so later matches are ignored.
                                    j = rfctable_uDoc.Count;
                                }
                            }
                        }
                    }
                    catch {
                    }
                }

            }
            catch {
                // Status rows repeat the same price logic with Price_, SANo_, MatNo_, VenderID_
                // and Item_.
                string chkPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price_")).Trim();

                if (!string.IsNullOrEmpty(chkPrice)) {
                    string strPrice2 = "0";
                    string strPrice = chkPrice;
                    if (strPrice.IndexOf(".", 0) != -1) {
                        CheckDat = strPrice.Substring(0, strPrice.IndexOf(".", 0));
                        strPrice2 = strPrice.Substring(strPrice.IndexOf(".", 0) + 1);
                    }
                    else {
                        CheckDat = strPrice;
                    }

                    int calQty = 0;
                    char[] chkQty = CheckDat.ToCharArray();
                    string finishQty = "";
                    for (int k = (CheckDat.Length - 1); k >= 0; k--) {
                        calQty++;
                        finishQty = finishQty + chkQty[k];

                        if ((k != 0) && (calQty % 3 == 0)) {
                            finishQty = finishQty + ",";
                        }
                    }

                    CheckDat = "";
                    for (int k = (finishQty.Length - 1); k >= 0; k--) {
                        CheckDat = CheckDat + finishQty[k];
                    }

                    CheckDat = CheckDat + "." + strPrice2;
                }
                else {

                    string cSA = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
                    string cM = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                    string cV = Convert.ToString(DataBinder.Eval(dataItem, "VenderID_")).Trim();
                    string iPR = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();

                    try {

                        Function obj_b = new Function();

                        RfcConfigParameters rfc_b = new RfcConfigParameters();
                        rfc_b = obj_b.SAPConnect(rfc_b);

                        RfcDestination dest1 = RfcDestinationManager.GetDestination(rfc_b);
                        IRfcFunction rfc_uDoc = dest1.Repository.CreateFunction("ZMMI009_9");

                        rfc_uDoc.SetValue("SA_DOC_FROM", cSA);
                        rfc_uDoc.SetValue("SA_DOC_TO", cSA);
                        rfc_uDoc.SetValue("MATERIAL_FROM", cM);
                        rfc_uDoc.SetValue("MATERIAL_FROM", cM);
                        rfc_uDoc.SetValue("VENDOR_FROM", cV);
                        rfc_uDoc.SetValue("VENDOR_TO", cV);
                        rfc_uDoc.Invoke(dest1);

                        IRfcTable rfctable_uDoc = rfc_uDoc.GetTable("GT_OUTPUT");

                        if (rfctable_uDoc.Count > 0) {
                            for (int j = 0; j < rfctable_uDoc.Count; j++) {
                                if (rfctable_uDoc[j].GetString(1).ToString().Trim() == iPR.Trim()) {

                                    string strPrice2 = "0";
                                    string strPrice = rfctable_uDoc[j].GetString(4).ToString().Trim();
                                    if (strPrice.IndexOf(".", 0) != -1) {
                                        CheckDat = strPrice.Substring(0, strPrice.IndexOf(".", 0));
                                        strPrice2 = strPrice.Substring(strPrice.IndexOf(".", 0) + 1);
                                    }
                                    else {
                                        CheckDat = strPrice;
                                    }

                                    int calQty = 0;
                                    char[] chkQty = CheckDat.ToCharArray();
                                    string finishQty = "";
                                    for (int k = (CheckDat.Length - 1); k >= 0; k--) {
                                        calQty++;
                                        finishQty = finishQty + chkQty[k];

                                        if ((k != 0) && (calQty % 3 == 0)) {
                                            finishQty = finishQty + ",";
                                        }
                                    }

                                    CheckDat = "";
                                    for (int k = (finishQty.Length - 1); k >= 0; k--) {
                                        CheckDat = CheckDat + finishQty[k];
                                    }

                                    CheckDat = CheckDat + "." + strPrice2;
                                    j = rfctable_uDoc.Count;
                                }
                            }
                        }
                    }
                    catch {
                    }
                }
            }

            return CheckDat;
        }

        //---------------------------------------------------------------
        protected static string Text_TotalPrice(string eventF, object dataItem) {
            string CheckDat = "";

            try {
                string chkPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price")).Trim();
                string chkQty = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();

                if (!string.IsNullOrEmpty(chkPrice)){
                    double dPrice = Convert.ToDouble(chkPrice);
                    double dQty = Convert.ToDouble(chkQty);
                    string sPricex = Convert.ToString(dPrice * dQty);


                    // The text of the product is cut before its first dot, and the comma grouping
                    // below works only on the digits that remain.
                    if (sPricex.IndexOf(".", 0) != -1) {
                        CheckDat = sPricex.Substring(0, sPricex.IndexOf(".", 0));
                    }                    
                    else {
                        CheckDat = sPricex;
                    }

                    int calQty = 0;
                    char[] chkQty2 = CheckDat.ToCharArray();
                    string finishQty = "";
                    for (int k = (CheckDat.Length - 1); k >= 0; k--) {
                        calQty++;
                        finishQty = finishQty + chkQty2[k];

                        if ((k != 0) && (calQty % 3 == 0)) {
                            finishQty = finishQty + ",";
                        }
                    }

                    CheckDat = "";
                    for (int k = (finishQty.Length - 1); k >= 0; k--) {
                        CheckDat = CheckDat + finishQty[k];
                    }                    
                }
                else {

                    string cSA = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim();
                    string cM = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                    string cV = Convert.ToString(DataBinder.Eval(dataItem, "Vender")).Trim();
                    string iPR = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();

                    try {

                        Function obj_b = new Function();

                        RfcConfigParameters rfc_b = new RfcConfigParameters();
                        rfc_b = obj_b.SAPConnect(rfc_b);

                        RfcDestination dest1 = RfcDestinationManager.GetDestination(rfc_b);
                        IRfcFunction rfc_uDoc = dest1.Repository.CreateFunction("ZMMI009_9");

                        rfc_uDoc.SetValue("SA_DOC_FROM", cSA);
                        rfc_uDoc.SetValue("SA_DOC_TO", cSA);
                        rfc_uDoc.SetValue("MATERIAL_FROM", cM);
                        rfc_uDoc.SetValue("MATERIAL_FROM", cM);
                        rfc_uDoc.SetValue("VENDOR_FROM", cV);
                        rfc_uDoc.SetValue("VENDOR_TO", cV);
                        rfc_uDoc.Invoke(dest1);

                        IRfcTable rfctable_uDoc = rfc_uDoc.GetTable("GT_OUTPUT");

                        if (rfctable_uDoc.Count > 0) {
                            for (int j = 0; j < rfctable_uDoc.Count; j++) {
                                if (rfctable_uDoc[j].GetString(1).ToString().Trim() == iPR.Trim()) {
                                    double dPrice = Convert.ToDouble(rfctable_uDoc[j].GetString(4).ToString().Trim());
                                    // chkQty is the quantity read at the top of the outer try; if
                                    // it cannot be parsed, the inner catch leaves the cell empty.
                                    double dQty = Convert.ToDouble(chkQty);
                                    string sPricex = Convert.ToString(dPrice * dQty);


                                    if (sPricex.IndexOf(".", 0) != -1) {
                                        CheckDat = sPricex.Substring(0, sPricex.IndexOf(".", 0));
                                    }                                    
                                    else {
                                        CheckDat = sPricex;
                                    }

                                    int calQty = 0;
                                    char[] chkQty2 = CheckDat.ToCharArray();
                                    string finishQty = "";
                                    for (int k = (CheckDat.Length - 1); k >= 0; k--) {
                                        calQty++;
                                        finishQty = finishQty + chkQty2[k];

                                        if ((k != 0) && (calQty % 3 == 0)) {
                                            finishQty = finishQty + ",";
                                        }
                                    }

                                    CheckDat = "";
                                    for (int k = (finishQty.Length - 1); k >= 0; k--) {
                                        CheckDat = CheckDat + finishQty[k];
                                    }

                                    j = rfctable_uDoc.Count;
                                }
                            }
                        }
                    }
                    catch {
                    }
                }

            }
            catch {
                string chkPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price_")).Trim();
                string chkQty = "";

                // For status rows the quantity is the vendor's firm quantity under event F2* and
                // the MRP firm quantity otherwise; price and quantity must both be non-empty to
                // multiply directly, otherwise the RFC lookup is tried.
                if (eventF == "F2*") {
                    chkQty = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                }
                else {
                    chkQty = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                }

                if (!string.IsNullOrEmpty(chkPrice) && !string.IsNullOrEmpty(chkQty)) {
                    double dPrice = Convert.ToDouble(chkPrice);
                    double dQty = Convert.ToDouble(chkQty);
                    string sPricex = Convert.ToString(dPrice * dQty);


                    if (sPricex.IndexOf(".", 0) != -1) {
                        CheckDat = sPricex.Substring(0, sPricex.IndexOf(".", 0));
                    }
                    else {
                        CheckDat = sPricex;
                    }

                    int calQty = 0;
                    char[] chkQty2 = CheckDat.ToCharArray();
                    string finishQty = "";
                    for (int k = (CheckDat.Length - 1); k >= 0; k--) {
                        calQty++;
                        finishQty = finishQty + chkQty2[k];

                        if ((k != 0) && (calQty % 3 == 0)) {
                            finishQty = finishQty + ",";
                        }
                    }

                    CheckDat = "";
                    for (int k = (finishQty.Length - 1); k >= 0; k--) {
                        CheckDat = CheckDat + finishQty[k];
                    }
                }
                else {

                    string cSA = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
                    string cM = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                    string cV = Convert.ToString(DataBinder.Eval(dataItem, "VenderID_")).Trim();
                    string iPR = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();

                    try {

                        Function obj_b = new Function();

                        RfcConfigParameters rfc_b = new RfcConfigParameters();
                        rfc_b = obj_b.SAPConnect(rfc_b);

                        RfcDestination dest1 = RfcDestinationManager.GetDestination(rfc_b);
                        IRfcFunction rfc_uDoc = dest1.Repository.CreateFunction("ZMMI009_9");

                        rfc_uDoc.SetValue("SA_DOC_FROM", cSA);
                        rfc_uDoc.SetValue("SA_DOC_TO", cSA);
                        rfc_uDoc.SetValue("MATERIAL_FROM", cM);
                        rfc_uDoc.SetValue("MATERIAL_FROM", cM);
                        rfc_uDoc.SetValue("VENDOR_FROM", cV);
                        rfc_uDoc.SetValue("VENDOR_TO", cV);
                        rfc_uDoc.Invoke(dest1);

                        IRfcTable rfctable_uDoc = rfc_uDoc.GetTable("GT_OUTPUT");

                        if (rfctable_uDoc.Count > 0) {
                            for (int j = 0; j < rfctable_uDoc.Count; j++) {
                                if (rfctable_uDoc[j].GetString(1).ToString().Trim() == iPR.Trim()) {
                                   
                                    double dPrice = Convert.ToDouble(rfctable_uDoc[j].GetString(4).ToString().Trim());
                                    // An empty quantity makes this conversion throw inside the
                                    // inner try, so the cell stays empty even when the ERP returns
                                    // a price.
                                    double dQty = Convert.ToDouble(chkQty);
                                    string sPricex = Convert.ToString(dPrice * dQty);


                                    if (sPricex.IndexOf(".", 0) != -1) {
                                        CheckDat = sPricex.Substring(0, sPricex.IndexOf(".", 0));
                                    }
                                    else {
                                        CheckDat = sPricex;
                                    }

                                    int calQty = 0;
                                    char[] chkQty2 = CheckDat.ToCharArray();
                                    string finishQty = "";
                                    for (int k = (CheckDat.Length - 1); k >= 0; k--) {
                                        calQty++;
                                        finishQty = finishQty + chkQty2[k];

                                        if ((k != 0) && (calQty % 3 == 0)) {
                                            finishQty = finishQty + ",";
                                        }
                                    }

                                    CheckDat = "";
                                    for (int k = (finishQty.Length - 1); k >= 0; k--) {
                                        CheckDat = CheckDat + finishQty[k];
                                    }

                                    j = rfctable_uDoc.Count;
                                }
                            }
                        }
                    }
                    catch {
                    }
                }
            }

            return CheckDat;
        }

        //---------------------------------------------------------------
        protected void btnDLAll_Click1(object sender, EventArgs e) {
            // The same dd-MM-yyyy to yyyy-MM-dd rearrangement as in the other methods, so the
            // export covers the range shown in the header.
            string dStrA = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            dStrA += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            dStrA += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string dStpA = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            dStpA += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            dStpA += Session["dateStp"].ToString().Trim().Substring(0, 2);

            string connStr = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            // The using blocks dispose the connection, command, adapter, table, workbook and
            // stream even when Response.End ends the request inside them.
            using (SqlConnection connExcel = new SqlConnection(obj_new.str_con())) {
                string sql = "";

                // Each event uses the same row filter as BindData_New, so the file holds the rows
                // the page listed.
                if (Session["event_f"] == "FA") {
                    if (Session["id_vender"] == "") {
                        sql = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,Price AS PriceOfUnit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND F1Upload = 1 AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) AND (F2Upload IS NULL OR F2Upload <> 1) AND SANo = @sa AND Item = @item AND (CKD = 1 OR F0 = 1) GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,Price,MRPControl,MRPName ORDER BY Item,Date,Sequence";
                    }
                    else {
                        sql = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,Price AS PriceOfUnit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND F1Upload = 1 AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) AND (F2Upload IS NULL OR F2Upload <> 1) AND Vender = @vender AND SANo = @sa AND Item = @item AND (CKD = 1 OR F0 = 1) GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,Price,MRPControl,MRPName ORDER BY Item,Date,Sequence";
                    }
                }
                else if (Session["event_f"] == "F1") {
                    if (Session["id_vender"] == "") {
                        sql = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,Price AS PriceOfUnit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FCMP%' OR StatusAck Like '%FCMG%' OR StatusAck Like '%FCVD%') AND NOT (StatusAck Like '%W%') AND SANo = @sa AND Item = @item AND (CKD = 1 OR F0 = 1) GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,Price,MRPControl,MRPName ORDER BY Item,Date,Sequence";
                    }
                    else {
                        sql = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,Price AS PriceOfUnit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Vender = @vender AND WorkOn = 1 AND (Date BETWEEN @dStr AND @dStp) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FCMP%' OR StatusAck Like '%FCMG%' OR StatusAck Like '%FCVD%') AND NOT (StatusAck Like '%W%') AND Plant = @plantId AND SANo = @sa AND Item = @item AND (CKD = 1 OR F0 = 1) GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,Price,MRPControl,MRPName ORDER BY Item,Date,Sequence";
                    }
                }
                else if (Session["event_f"] == "F2") {
                    if (Session["id_vender"] == "") {
                        sql = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_ AS PriceOfUnit,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dStr AND @dStp) AND (Status_ = 'F2' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND SANo_ = @sa AND Item_ = @item AND (CKD_ = 1 OR F0_ = 1) GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                    }
                    else {
                        sql = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_ AS PriceOfUnit,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dStr AND @dStp) AND (Status_ = 'F2' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND Plant_ = @plantId AND SANo_ = @sa AND Item_ = @item AND (CKD_ = 1 OR F0_ = 1) GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                    }

                }
                else {
                    // The Vender Firm export also carries the vendor firm time, date and quantity
                    // columns.
                    if (Session["id_vender"] == "") {
                        sql = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_ AS PriceOfUnit,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dStr AND @dStp) AND (Status_ = 'F2*' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND SANo_ = @sa AND Item_ = @item AND (CKD_ = 1 OR F0_ = 1) GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                    }
                    else {
                        sql = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_ AS PriceOfUnit,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dStr AND @dStp) AND (Status_ = 'F2*' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND Plant_ = @plantId AND SANo_ = @sa AND Item_ = @item AND (CKD_ = 1 OR F0_ = 1) GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                    }

                }

                using (SqlCommand cmdExcell = new SqlCommand(sql)) {
                    cmdExcell.Parameters.AddWithValue("@plant", Convert.ToString(Session["id_plant"]).Trim());
                    cmdExcell.Parameters.AddWithValue("@plantId", Convert.ToString(Session["id_plant"]));
                    cmdExcell.Parameters.AddWithValue("@vender", Convert.ToString(Session["id_vender"]).Trim());
                    cmdExcell.Parameters.AddWithValue("@sa", Convert.ToString(Session["selectSA"]));
                    cmdExcell.Parameters.AddWithValue("@item", Convert.ToString(Session["selectItem"]));
                    cmdExcell.Parameters.AddWithValue("@dStr", dStrA);
                    cmdExcell.Parameters.AddWithValue("@dStp", dStpA);

                    using (SqlDataAdapter sqlDA = new SqlDataAdapter()) {
                        // The adapter opens and closes connExcel itself during Fill, since the
                        // connection is not opened here.
                        cmdExcell.Connection = connExcel;
                        sqlDA.SelectCommand = cmdExcell;

                        using (DataTable dt = new DataTable()) {
                            // Fill loads every matching row into memory before the workbook is
                            // built.
                            sqlDA.Fill(dt);

                            using (XLWorkbook wb = new XLWorkbook()) {
                                // The DataTable's column names, aliases included, become the
                                // header row of Sheet1.
                                wb.Worksheets.Add(dt, "Sheet1");
                                // Clearing the response drops anything already buffered, so the
                                // download holds only the workbook bytes.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                                // The file name joins a prefix for the event, the SA, the item and
                                // the yyyy-MM-dd range: SA "5500001234" and item "00010" for July
                                // 2025 under FA give
                                // SAS_Plan_Approve_Forecast_5500001234_00010_2025-07-01_to_2025-07-31.xlsx.
                                if (Session["event_f"] == "FA")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Approve_Forecast_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + dStrA + "_to_" + dStpA + ".xlsx");
                                else if (Session["event_f"] == "F1")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Forecast_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + dStrA + "_to_" + dStpA + ".xlsx");
                                else if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Firm_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + dStrA + "_to_" + dStpA + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + dStrA + "_to_" + dStpA + ".xlsx");

                                // The workbook is saved to memory first and then copied to the
                                // output stream; Response.End stops the page afterwards, so no
                                // page markup follows the file.
                                using (MemoryStream MyMemoryStream = new MemoryStream()) {
                                    wb.SaveAs(MyMemoryStream);
                                    MyMemoryStream.WriteTo(Response.OutputStream);
                                    Response.Flush();
                                    Response.End();
                                }
                            }
                        }
                    }

                }
            }
        }

    }
}
