/*
 * Lets a user whose session has LEVELS "2" and TYPES "P" search planning rows and approve every
 * open forecast row of a search at once. The search is by plant, an optional vender, a date range
 * and one of four modes in ddlF. Page_Load restores a search from session keys, and
 * btnSearch_Click checks the date range; both end in BindData_New, which queries tb_planing_plan
 * or tb_planing_status, groups the rows by SANo and binds one repeater entry per group.
 * btnApproveAll_Click selects the approvable rows again and calls a remote RFC function for each;
 * on success it writes the new StatusAck, mails the contact for each new set and logs the mail
 * through InsertLogSend, then rebinds. Session keys carry the search between requests and pages:
 * dateStr and dateStp as "dd-MM-yyyy", event_f as the mode code, and id_plant and id_vender. A
 * search must therefore run before approve-all can read them.
 */
using System;
using System.Data.SqlClient;
using Function_Class;
using System.Net.Mail;
using System.Collections;
using SAP.Middleware.Connector;

namespace edicenter
{
    public partial class plan_buyer_home : System.Web.UI.Page
    {
        /// <summary>
        /// Helper object used three ways in this page: str_con gives the connection string,
        /// SAPConnect fills the RFC settings, and send_mailToPC sends mail and returns an int that
        /// the approve code checks for 1.
        /// </summary>
        Function obj_new = new Function();

        /// <summary>
        /// Shared connection field. BindData_New, btnApproveAll_Click and InsertLogSend each
        /// replace it with a new open connection. Because InsertLogSend closes and reopens it, the
        /// approve loop keeps working on whichever connection was opened last.
        /// </summary>
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();

        /// <summary>
        /// Flat list of groups, 10 fields each, built by BindData_New from the 11-column rows with
        /// Item left out. The fields are index, SANo, Vender, Company, summed Qty, summed amount
        /// (or "Unknown"), status, F0 upload, CKD upload and Price; group i starts at i * 10.
        /// </summary>
        public ArrayList valueTB = new ArrayList();
        /// <summary>
        /// Holds only the first field of each valueTB group, in the same order. It is the
        /// repeater's data source, so repeater item i matches valueTB group i and the session keys
        /// valeSA{i}_*.
        /// </summary>
        public ArrayList valueSH = new ArrayList();
        public int cntTB = 0;
        public string flagFunc = "";
        public int bfUpAll = 0;
        /// <summary>
        /// Today's date as "dd-MM-yyyy", taken when the page object is built for the request;
        /// Page_Load uses it to default the search to the current month.
        /// </summary>
        private string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");

        /// <summary>
        /// RFC destination settings, filled by obj_new.SAPConnect once per approve-all click before
        /// any row is sent.
        /// </summary>
        private RfcConfigParameters rfc = new RfcConfigParameters();
 
        protected void Page_Load(object sender, EventArgs e)
        {
            // Both calendars start hidden on every request; the image buttons and the month-change
            // handlers make them visible again for that response only.
            bfUpAll = 0;
            Calendar.Visible = false;
            Calendar2.Visible = false;

            // The browser asks for confirmation before approve-all posts back; a negative answer
            // cancels the postback.
            btnApproveAll.Attributes.Add("onclick", "javascript:return confirm('Press Button Yes to Confirm?');");

            try
            {
                // Arriving from a page outside the listed flow resets this page's session keys
                // through ClearToPage. That call also sets swPlanOrder to "1", so the first-entry
                // branch below runs.
                if ((Session["session_flow"] != "main") && (Session["session_flow"] != "plan_buyer_home") && (Session["session_flow"] != "plan_buyer_item") && (Session["session_flow"] != "plan_buyer_seq") && (Session["session_flow"] != "plan_pc_label") && (Session["session_flow"] != "plan_pc_label_seq"))
                {
                    ClearToPage();
                }

                // Marks this page as the current step, so the next request, including its own
                // postbacks, skips the reset above.
                Session["session_flow"] = "plan_buyer_home";

                // swPlanOrder "1" means the first request after a reset. It is set to "0" at once,
                // so later requests take the else branch, which only rebuilds the form when the
                // mode list is empty.
                if (Session["swPlanOrder"] == "1")
                {
                    Session["swPlanOrder"] = "0";
                    Session["PageApproveUpload"] = "1";

                    // Unless BackofAppItem is "1", the form is filled fresh. With "1", the last
                    // saved search (vender, plant, mode and dates from session) is restored and
                    // run again.
                    if (Session["BackofAppItem"] != "1")
                    {
                        try
                        {
                            // pc_login "1" fills plant, vender and dates from the pc_* keys and
                            // runs the search at once through autoBindData. The flag is consumed
                            // first, so only this request takes this path.
                            if (Session["pc_login"] == "1")
                            {
                                Session["pc_login"] = "0";

                                // The order of these four items fixes the index mapping used
                                // throughout the page: index 0 is "FA", 1 is "F1", 2 is "F2" and 3
                                // is "F2*" in event_f.
                                ddlF.Items.Add("Approve");
                                ddlF.Items.Add("MP Forecast");
                                ddlF.Items.Add("MP Firm");
                                ddlF.Items.Add("Vender Firm");

                                // Approve-all stays hidden until BindData_New finds rows in mode
                                // "FA".
                                btnApproveAll.Visible = false;

                                txtPlant.Text = Session["pc_plant"].ToString();
                                txtVender.Text = Session["pc_vender"].ToString();

                                // pc_dateFrm and pc_dateTo are eight characters in day, month,
                                // year order. Dashes go in after the second and fourth characters
                                // to give the "dd-MM-yyyy" form every other method parses. A
                                // missing key or a shorter value throws and lands in the catch
                                // below.
                                string dateFrm = Session["pc_dateFrm"].ToString();
                                string dateTo = Session["pc_dateTo"].ToString();
                                txtSearchDate.Text = dateFrm.Substring(0, 2) + "-" + dateFrm.Substring(2, 2) + "-" + dateFrm.Substring(4);
                                txtSearchDateLast.Text = dateTo.Substring(0, 2) + "-" + dateTo.Substring(2, 2) + "-" + dateTo.Substring(4);

                                autoBindData();
                            }
                            else
                            {
                                ddlF.Items.Add("Approve");
                                ddlF.Items.Add("MP Forecast");
                                ddlF.Items.Add("MP Firm");
                                ddlF.Items.Add("Vender Firm");

                                btnApproveAll.Visible = false;

                                // For modes 0 and 1 the default range is the whole current month:
                                // the day of today's date is replaced with 01, and the end is the
                                // last day of that month.
                                if ((ddlF.SelectedIndex == 0) || (ddlF.SelectedIndex == 1))
                                {
                                    txtSearchDate.Text = "01" + DateSearch.Substring(2);
                                    int mm = 0;
                                    int yy = 0;
                                    // In "dd-MM-yyyy" the month sits at offset 3 for two
                                    // characters and the year runs from offset 6 on; every date
                                    // routine in this page relies on that layout.
                                    mm = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2));
                                    yy = Convert.ToInt16(txtSearchDate.Text.Substring(6));
                                    // DaysInMonth gives the last day, for example 28 or 29 for
                                    // month 2 depending on the year, 30 for month 4 and 31 for
                                    // month 5. The month is padded back to two digits so the
                                    // result stays in "dd-MM-yyyy" form.
                                    int cntDate = System.DateTime.DaysInMonth(yy, mm);
                                    string mm_1 = mm.ToString();
                                    if (mm < 10)
                                    {
                                        mm_1 = "0" + mm.ToString();
                                    }
                                    txtSearchDateLast.Text = cntDate.ToString() + "-" + mm_1 + "-" + yy.ToString();
                                }
                            }
                        }
                        catch
                        {

                            ddlF.Items.Add("Approve");
                            ddlF.Items.Add("MP Forecast");
                            ddlF.Items.Add("MP Firm");
                            ddlF.Items.Add("Vender Firm");

                            btnApproveAll.Visible = false;

                            if ((ddlF.SelectedIndex == 0) || (ddlF.SelectedIndex == 1))
                            {
                                txtSearchDate.Text = "01" + DateSearch.Substring(2);
                                int mm = 0;
                                int yy = 0;
                                mm = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2));
                                yy = Convert.ToInt16(txtSearchDate.Text.Substring(6));
                                int cntDate = System.DateTime.DaysInMonth(yy, mm);
                                string mm_1 = mm.ToString();
                                if (mm < 10)
                                {
                                    mm_1 = "0" + mm.ToString();
                                }
                                txtSearchDateLast.Text = cntDate.ToString() + "-" + mm_1 + "-" + yy.ToString();
                            }
                        }

                    }
                    else
                    {
                        // Cleared so the restore runs only once; the next request goes through the
                        // normal path.
                        Session["BackofAppItem"] = "0";

                        ddlF.Items.Add("Approve");
                        ddlF.Items.Add("MP Forecast");
                        ddlF.Items.Add("MP Firm");
                        ddlF.Items.Add("Vender Firm");

                        // mgr_Vender is "0" when the last search had a blank vender box, because
                        // btnSearch_Click and autoBindData store it that way. The box is then left
                        // empty rather than showing 0.
                        if (Session["mgr_Vender"] == "0")
                        {
                            txtVender.Text = "";
                        }
                        else
                        {
                            txtVender.Text = Session["mgr_Vender"].ToString();
                            Session["id_vender"] = Session["mgr_Vender"].ToString();
                        }

                        txtPlant.Text = Session["id_plant"].ToString();

                        // Maps the stored mode code back to the list index. Any other value,
                        // including "F2*" and the empty string that ClearToPage stores, selects
                        // index 3.
                        if (Session["event_f"] == "FA")
                        {
                            ddlF.SelectedIndex = 0;
                        }
                        else if (Session["event_f"] == "F1")
                        {
                            ddlF.SelectedIndex = 1;
                        }
                        else if (Session["event_f"] == "F2")
                        {
                            ddlF.SelectedIndex = 2;
                        }
                        else
                        {
                            ddlF.SelectedIndex = 3;
                        }
                        // dateStr and dateStp were stored by the last search, so they already have
                        // the "dd-MM-yyyy" form BindData_New parses.
                        txtSearchDate.Text = Session["dateStr"].ToString();
                        txtSearchDateLast.Text = Session["dateStp"].ToString();

                        BindData_New();
                    }
                }
                else
                {
                    // An empty ddlF.Text means the list has no selected value, so the list is
                    // rebuilt and the saved search rerun. Otherwise the controls keep their posted
                    // state and the clicked button's handler does the work.
                    if (String.IsNullOrEmpty(ddlF.Text))
                    {
                        ddlF.Items.Add("Approve");
                        ddlF.Items.Add("MP Forecast");
                        ddlF.Items.Add("MP Firm");
                        ddlF.Items.Add("Vender Firm");

                        if (Session["mgr_Vender"] == "0")
                        {
                            txtVender.Text = "";
                        }
                        else
                        {
                            txtVender.Text = Session["mgr_Vender"].ToString();
                            Session["id_vender"] = Session["mgr_Vender"].ToString();
                        }

                        txtPlant.Text = Session["id_plant"].ToString();

                        if (Session["event_f"] == "FA")
                        {
                            ddlF.SelectedIndex = 0;
                        }
                        else if (Session["event_f"] == "F1")
                        {
                            ddlF.SelectedIndex = 1;
                        }
                        else if (Session["event_f"] == "F2")
                        {
                            ddlF.SelectedIndex = 2;
                        }
                        else
                        {
                            ddlF.SelectedIndex = 3;
                        }
                        txtSearchDate.Text = Session["dateStr"].ToString();
                        txtSearchDateLast.Text = Session["dateStp"].ToString();

                        BindData_New();
                    }
                }
            }
            catch
            {
                // Any exception during setup, including a missing session key read with ToString,
                // sends the user to Default.aspx.
                Response.Redirect("Default.aspx");
            }

            // btnApproveAll_Click sets CheckMP_Confirm to "0" when it finds nothing to approve.
            // The next load of this page shows the message once and resets the flag.
            if (Session["CheckMP_Confirm"] == "0")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }
            // pageLogInMNGR "1" overwrites the search boxes with the choose_* values once. The
            // flag and four choose_* keys are then cleared, while choose_dateStr and
            // choose_dateStp are left as they are. This runs after the branches above, so its
            // values end up in the boxes, but the session search keys those branches filled are
            // not changed.
            if (Session["pageLogInMNGR"] == "1")
            {
                Session["pageLogInMNGR"] = "0";
                txtPlant.Text = Session["choose_plant"].ToString();
                txtVender.Text = Session["choose_venderid"].ToString();

                txtSearchDate.Text = Session["choose_dateStr"].ToString();
                txtSearchDateLast.Text = Session["choose_dateStp"].ToString();

                Session["choose_user_name"] = "";
                Session["choose_f"] = "";
                Session["choose_venderid"] = "";
                Session["choose_plant"] = "";
            }

            // The access check runs last. A missing USNAME, LEVELS or TYPES key throws and
            // redirects, and only LEVELS "2" with TYPES "P" stays on the page.
            try
            {
                string testsession = Session["USNAME"].ToString();
                if ((Session["LEVELS"].ToString() == "2") && (Session["TYPES"].ToString() == "P"))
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
        }

        /// <summary>
        /// Resets the session keys this page and its sibling pages read to their start values. It
        /// reads VENDER, SearchMRP, SearchPlant and id_plant with ToString, so each must already be
        /// in session; a missing one throws, and Page_Load's catch then redirects.
        /// </summary>
        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";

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
        /// Registers the alert under the fixed key "MessageBox". ASP.NET keeps only the first
        /// startup script registered with the same type and key in a request, so a second message
        /// in the same request is not shown.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// In modes 0 and 1 a picked start date is moved to day 01, since those modes search whole
        /// months only.
        /// </summary>
        protected void Calendar_SelectionChanged(object sender, EventArgs e)
        {
            txtSearchDate.Text = Calendar.SelectedDate.ToString("dd-MM-yyyy");
            if ((ddlF.SelectedIndex == 0) || (ddlF.SelectedIndex == 1)) txtSearchDate.Text = "01" + txtSearchDate.Text.Substring(2);
        }

        /// <summary>
        /// In modes 0 and 1 the picked end date is moved to the last day of its month. Any day of
        /// month 4 becomes day 30, and month 2 becomes 28 or 29 depending on the year.
        /// </summary>
        protected void Calendar2_SelectionChanged(object sender, EventArgs e)
        {
            txtSearchDateLast.Text = Calendar2.SelectedDate.ToString("dd-MM-yyyy");

            if ((ddlF.SelectedIndex == 0) || (ddlF.SelectedIndex == 1))
            {
                int mm = 0;
                int yy = 0;
                mm = Convert.ToInt16(txtSearchDateLast.Text.Substring(3, 2));
                yy = Convert.ToInt16(txtSearchDateLast.Text.Substring(6));
                int cntDate = System.DateTime.DaysInMonth(yy, mm);
                string mm_1 = mm.ToString();
                if (mm < 10)
                {
                    mm_1 = "0" + mm.ToString();
                }
                txtSearchDateLast.Text = cntDate.ToString() + "-" + mm_1 + "-" + yy.ToString();
            }
        }

        /// <summary>
        /// Changing the visible month posts back and Page_Load hides the calendar, so these
        /// handlers show it again; the two image buttons do the same on click.
        /// </summary>
        protected void Calendar_VisibleMonthChanged(object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
        {
            Calendar.Visible = true;
        }

        protected void Calendar2_VisibleMonthChanged(object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
        {
            Calendar2.Visible = true;
        }

        protected void imgCalendar_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            Calendar.Visible = true;
        }

        protected void imgCalendar2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            Calendar2.Visible = true;
        }

        /// <summary>
        /// The search is written to session before any check. BindData_New, which reads the dates
        /// from session, as well as approve-all and later page loads, all use these values even
        /// when the checks below reject them.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            // A blank vender box is stored as "0", the value Page_Load reads as no vender.
            if (!String.IsNullOrEmpty(txtVender.Text.Trim())) Session["mgr_Vender"] = txtVender.Text; else Session["mgr_Vender"] = "0";

            Session["dateStr"] = txtSearchDate.Text;
            Session["dateStp"] = txtSearchDateLast.Text;

            if (ddlF.SelectedIndex == 0)
            {
                Session["event_f"] = "FA";
            }
            else if (ddlF.SelectedIndex == 1)
            {
                Session["event_f"] = "F1";
            }
            else if (ddlF.SelectedIndex == 2)
            {
                Session["event_f"] = "F2";
            }
            else
            {
                Session["event_f"] = "F2*";
            }

            // Returns 0 when the start date is after the end date. Both boxes must hold
            // "dd-MM-yyyy" with a four-digit year at offset 6, or the parsing throws out of this
            // handler.
            int flagCalendar = CheckCalandar_FromTxtbox(txtSearchDate.Text, txtSearchDateLast.Text);

            if (flagCalendar == 0)
            {
                ClearRepeater();
                ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
            }
            else
            {
                // A plant is required for every mode; without it BindData_New builds no query
                // text.
                if (txtPlant.Text != "")
                {
                    if ((ddlF.SelectedIndex == 0) || (ddlF.SelectedIndex == 1))
                    {
                        // CheckSysDate_FromTxtbox compares the given start with the end box, the
                        // same order test as above.
                        int flagCalendarSys = CheckSysDate_FromTxtbox(txtSearchDate.Text);

                        if (flagCalendarSys == 0)
                        {
                            ClearRepeater();
                            ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
                        }
                        else
                        {
                            // Modes 0 and 1 accept only whole months: the start day must be "01"
                            // and the end day must equal the day count of the end month. For an
                            // end in month 4 the end day must be 30, so 29 is rejected. Start and
                            // end may lie in different months, such as the first of month 1 to the
                            // last of month 3.
                            int mm = 0;
                            int yy = 0;
                            mm = Convert.ToInt16(txtSearchDateLast.Text.Substring(3, 2));
                            yy = Convert.ToInt16(txtSearchDateLast.Text.Substring(6));
                            int cntDate = System.DateTime.DaysInMonth(yy, mm);
                            string mm_1 = mm.ToString();
                            if (mm < 10)
                            {
                                mm_1 = "0" + mm.ToString();
                            }
                            string cntDate_1 = cntDate.ToString();

                            if ((txtSearchDate.Text.Substring(0, 2) == "01") && (txtSearchDateLast.Text.Substring(0, 2) == cntDate_1))
                                BindData_New();
                            else
                            {
                                ClearRepeater();
                                ShowMessage("อนุญาตให้โหลด Approve หรือ Forecast เต็มเดือน", this.Page);
                            }
                        }
                    }
                    else if (ddlF.SelectedIndex == 2)
                    {
                        int flagCalendarSys = CheckSysDate_FromTxtbox(txtSearchDate.Text);

                        if (flagCalendarSys == 0)
                        {
                            ClearRepeater();
                            ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
                        }
                        else
                        {
                            BindData_New();
                        }
                    }
                    else
                    {
                        int flagCalendarSys = CheckSysDate_FromTxtbox(txtSearchDate.Text);

                        if (flagCalendarSys == 0)
                        {
                            ClearRepeater();
                            ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
                        }
                        else
                        {
                            BindData_New();
                        }

                    }
                }
                else
                {
                    // Without a plant the list is cleared and a prompt is shown.
                    ClearRepeater();
                    ShowMessage("กรุณาใส่ข้อมูลที่ต้องการค้นหา", this.Page);
                }

            }
        }

        /// <summary>
        /// Same steps and checks as btnSearch_Click, run from Page_Load on the pc_login path with
        /// the boxes already filled from session. A change to the rules in one of the two methods
        /// does not reach the other.
        /// </summary>
        private void autoBindData()
        {
            // Saved first, as in the search handler, so BindData_New reads these dates from
            // session.
            if (!String.IsNullOrEmpty(txtVender.Text.Trim())) Session["mgr_Vender"] = txtVender.Text; else Session["mgr_Vender"] = "0";

            Session["dateStr"] = txtSearchDate.Text;
            Session["dateStp"] = txtSearchDateLast.Text;

            if (ddlF.SelectedIndex == 0)
            {
                Session["event_f"] = "FA";
            }
            else if (ddlF.SelectedIndex == 1)
            {
                Session["event_f"] = "F1";
            }
            else if (ddlF.SelectedIndex == 2)
            {
                Session["event_f"] = "F2";
            }
            else
            {
                Session["event_f"] = "F2*";
            }

            int flagCalendar = CheckCalandar_FromTxtbox(txtSearchDate.Text, txtSearchDateLast.Text);

            if (flagCalendar == 0)
            {
                ClearRepeater();
                ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
            }
            else
            {
                if (txtPlant.Text != "")
                {
                    // Whole-month rule for modes 0 and 1, as in btnSearch_Click.
                    if ((ddlF.SelectedIndex == 0) || (ddlF.SelectedIndex == 1))
                    {
                        int flagCalendarSys = CheckSysDate_FromTxtbox(txtSearchDate.Text);

                        if (flagCalendarSys == 0)
                        {
                            ClearRepeater();
                            ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
                        }
                        else
                        {
                            int mm = 0;
                            int yy = 0;
                            mm = Convert.ToInt16(txtSearchDateLast.Text.Substring(3, 2));
                            yy = Convert.ToInt16(txtSearchDateLast.Text.Substring(6));
                            int cntDate = System.DateTime.DaysInMonth(yy, mm);
                            string mm_1 = mm.ToString();
                            if (mm < 10)
                            {
                                mm_1 = "0" + mm.ToString();
                            }
                            string cntDate_1 = cntDate.ToString();

                            // A start day of "01" passes together with an end day of 31 in a
                            // 31-day month; an end day of 30 in that month fails.
                            if ((txtSearchDate.Text.Substring(0, 2) == "01") && (txtSearchDateLast.Text.Substring(0, 2) == cntDate_1))
                                BindData_New();
                            else
                            {
                                ClearRepeater();
                                ShowMessage("อนุญาตให้โหลด Approve หรือ Forecast เต็มเดือน", this.Page);
                            }
                        }
                    }
                    else if (ddlF.SelectedIndex == 2)
                    {
                        // Mode 2 needs only the start not to be after the end.
                        int flagCalendarSys = CheckSysDate_FromTxtbox(txtSearchDate.Text);

                        if (flagCalendarSys == 0)
                        {
                            ClearRepeater();
                            ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
                        }
                        else
                        {
                            BindData_New();
                        }
                    }
                    else
                    {
                        int flagCalendarSys = CheckSysDate_FromTxtbox(txtSearchDate.Text);

                        if (flagCalendarSys == 0)
                        {
                            ClearRepeater();
                            ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
                        }
                        else
                        {
                            BindData_New();
                        }

                    }
                }
                else
                {
                    ClearRepeater();
                    ShowMessage("กรุณาใส่ข้อมูลที่ต้องการค้นหา", this.Page);
                }

            }
        }

        /// <summary>
        /// Runs the search and fills the page. It reads plant and vender from the boxes and the
        /// dates and mode from session, so callers must store dateStr, dateStp and event_f first.
        /// Rows are read 11 fields each into one flat list and grouped by SANo, with totals per
        /// group. Per-group session keys are written, and one repeater entry is bound per group.
        /// </summary>
        public void BindData_New()
        {
            myRepeater.Visible = true;
            // id_plant is saved for approve-all, which filters by it.
            Session["id_plant"] = txtPlant.Text.Trim();

            // A vender shorter than 10 characters is left-padded with zeros, so "12345" becomes
            // "0000012345". A blank box stores "0", which approve-all reads as all venders.
            if (txtVender.Text != "")
            {
                if (txtVender.Text.Trim().Length < 10)
                {
                    int cntLen = 10 - txtVender.Text.Trim().Length;
                    string zeros = "";
                    for (int i = 0; i < cntLen; i++)
                    {
                        zeros += "0";
                    }
                    Session["id_vender"] = zeros + txtVender.Text.Trim();
                }
                else
                {
                    Session["id_vender"] = txtVender.Text.Trim();
                }
            }
            else
            {
                Session["id_vender"] = "0";
            }


            string s = "";
            string y1 = "";

            // Turns "dd-MM-yyyy" into "yyyy-MM-dd" for the BETWEEN filter: the year from offset 6,
            // then the month at offset 3, then the day at offset 0.
            s = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            s += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            s += Session["dateStr"].ToString().Trim().Substring(0, 2);

            y1 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            y1 += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            y1 += Session["dateStp"].ToString().Trim().Substring(0, 2);

            // A new connection is opened on each call and kept in the shared field.
            objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
            objConn.Open();
            string sql_conn = "";

            // Mode FA lists rows not yet approved. StatusAck must hold F1 or F0 without W, FC or
            // F1*, with F1Upload set, CKD or F0 set with its upload flag, and F2Upload not 1. An
            // approved row gets F1* or F0* and F2Upload 1, which this filter drops. Unlike the
            // approve-all selection, this one does not exclude F0*.
            if (Session["event_f"] == "FA")
            {
                // The two branches differ only in the vender filter. Both need a plant; with the
                // plant box empty no text is built, and ExecuteReader throws on the empty command.
                if ((txtPlant.Text != "") && (txtVender.Text == ""))
                {
                    sql_conn = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price FROM dbo.tb_planing_plan ";
                    sql_conn += "WHERE Plant = @plant ";
                    sql_conn += "AND WorkOn = 1 ";
                    sql_conn += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                    sql_conn += "AND(StatusAck Like '%F1%' OR StatusAck Like '%F0%') ";
                    sql_conn += "AND NOT (StatusAck Like '%W%') ";
                    sql_conn += "AND NOT (StatusAck Like '%FC%') ";
                    sql_conn += "AND NOT (StatusAck Like '%F1*%') AND F1Upload = 1 ";
                    sql_conn += "AND ((CKDUpload = 1 AND CKD = 1) ";
                    sql_conn += "OR (F0Upload = 1 AND F0 = 1)) ";
                    sql_conn += "AND (F2Upload IS NULL OR F2Upload <> 1) ";
                    sql_conn += "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price ";
                    sql_conn += "ORDER BY Vender,SANo,Item";
                }
                else if ((txtPlant.Text != "") && (txtVender.Text != ""))
                {
                    sql_conn = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price FROM dbo.tb_planing_plan ";
                    sql_conn += "WHERE Plant = @plant ";
                    sql_conn += "AND WorkOn = 1 ";
                    sql_conn += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                    sql_conn += "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') ";
                    sql_conn += "AND NOT (StatusAck Like '%W%') ";
                    sql_conn += "AND NOT (StatusAck Like '%FC%') ";
                    sql_conn += "AND NOT (StatusAck Like '%F1*%') AND F1Upload = 1 ";
                    sql_conn += "AND ((CKDUpload = 1 AND CKD = 1) ";
                    sql_conn += "OR (F0Upload = 1 AND F0 = 1)) ";
                    sql_conn += "AND (F2Upload IS NULL OR F2Upload <> 1) ";
                    sql_conn += "AND Vender = @vender ";
                    sql_conn += "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price ";
                    sql_conn += "ORDER BY Vender,SANo,Item";
                }

            }
            else if (Session["event_f"] == "F1")
            {
                if ((txtPlant.Text != "") && (txtVender.Text == ""))
                {
                    sql_conn = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price FROM dbo.tb_planing_plan ";
                    sql_conn += "WHERE Plant = @plant ";
                    sql_conn += "AND WorkOn = 1 ";
                    sql_conn += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                    sql_conn += "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FC%') ";
                    sql_conn += "AND NOT (StatusAck Like '%W%') ";
                    sql_conn += "AND (CKD = 1 OR F0 = 1)";
                    sql_conn += "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price ";
                    sql_conn += "ORDER BY Vender,SANo,Item";
                }
                else if ((txtPlant.Text != "") && (txtVender.Text != ""))
                {
                    sql_conn = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price FROM dbo.tb_planing_plan ";
                    sql_conn += "WHERE Plant = @plant ";
                    sql_conn += "AND WorkOn = 1 ";
                    sql_conn += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                    sql_conn += "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FC%') ";
                    sql_conn += "AND NOT (StatusAck Like '%W%') ";
                    sql_conn += "AND (CKD = 1 OR F0 = 1)";
                    sql_conn += "AND Vender = @vender ";
                    sql_conn += "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price ";
                    sql_conn += "ORDER BY Vender,SANo,Item";
                }
            }
            else if (Session["event_f"] == "F2")
            {
                if ((txtPlant.Text != "") && (txtVender.Text == ""))
                {
                    sql_conn = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ FROM dbo.tb_planing_status ";
                    sql_conn += "WHERE Plant_ = @plant ";
                    sql_conn += "AND WorkOn_ = 1 ";
                    sql_conn += "AND (MRP_Firm_Date_ BETWEEN @dateFrom AND @dateTo) ";
                    sql_conn += "AND (Status_ = 'F2' OR Status_ Like '%FC%') ";
                    sql_conn += "AND NOT (Status_ Like '%W%') ";
                    sql_conn += "AND (CKD_ = 1 OR F0_ = 1) ";
                    sql_conn += "GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ ";
                    sql_conn += "ORDER BY VenderID_,SANo_,Item_";
                }
                else if ((txtPlant.Text != "") && (txtVender.Text != ""))
                {
                    sql_conn = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ FROM dbo.tb_planing_status ";
                    sql_conn += "WHERE Plant_ = @plant ";
                    sql_conn += "AND WorkOn_ = 1 ";
                    sql_conn += "AND (MRP_Firm_Date_ BETWEEN @dateFrom AND @dateTo) ";
                    sql_conn += "AND (Status_ = 'F2' OR Status_ Like '%FC%') ";
                    sql_conn += "AND NOT (Status_ Like '%W%') ";
                    sql_conn += "AND (CKD_ = 1 OR F0_ = 1) ";
                    sql_conn += "AND VenderID_ = @vender ";
                    sql_conn += "GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ ";
                    sql_conn += "ORDER BY VenderID_,SANo_,Item_";
                }
            }
            else
            {
                if ((txtPlant.Text != "") && (txtVender.Text == ""))
                {
                    sql_conn = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ FROM dbo.tb_planing_status ";
                    sql_conn += "WHERE Plant_ = @plant ";
                    sql_conn += "AND WorkOn_ = 1 ";
                    sql_conn += "AND (MRP_Firm_Date_ BETWEEN @dateFrom AND @dateTo) ";
                    sql_conn += "AND (Status_ = 'F2*' OR Status_ Like '%FC%') ";
                    sql_conn += "AND NOT (Status_ Like '%W%') ";
                    sql_conn += "AND (CKD_ = 1 OR F0_ = 1) ";
                    sql_conn += "GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ ";
                    sql_conn += "ORDER BY VenderID_,SANo_,Item_";
                }
                else if ((txtPlant.Text != "") && (txtVender.Text != ""))
                {
                    sql_conn = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ FROM dbo.tb_planing_status ";
                    sql_conn += "WHERE Plant_ = @plant ";
                    sql_conn += "AND WorkOn_ = 1 ";
                    sql_conn += "AND (MRP_Firm_Date_ BETWEEN @dateFrom AND @dateTo) ";
                    sql_conn += "AND (Status_ = 'F2*' OR Status_ Like '%FC%') ";
                    sql_conn += "AND NOT (Status_ Like '%W%') ";
                    sql_conn += "AND (CKD_ = 1 OR F0_ = 1) ";
                    sql_conn += "AND VenderID_ = @vender ";
                    sql_conn += "GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ ";
                    sql_conn += "ORDER BY VenderID_,SANo_,Item_";
                }
            }

            // The vender parameter is added for every query; the texts without a vender filter
            // just do not refer to it.
            SqlCommand objCmd = new SqlCommand(sql_conn, objConn);
            objCmd.Parameters.AddWithValue("@plant", Session["id_plant"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@dateFrom", s);
            objCmd.Parameters.AddWithValue("@dateTo", y1);
            objCmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString());
            SqlDataReader dr_conn = objCmd.ExecuteReader();
            ArrayList ss = new ArrayList();

            // Raw values are kept, so a NULL column stays DBNull, whose ToString gives "" in the
            // checks below.
            while (dr_conn.Read())
            {
                ss.Add(dr_conn[0]);
                ss.Add(dr_conn[1]);
                ss.Add(dr_conn[2]);
                ss.Add(dr_conn[3]);
                ss.Add(dr_conn[4]);
                ss.Add(dr_conn[5]);
                ss.Add(dr_conn[6]);
                ss.Add(dr_conn[7]);
                ss.Add(dr_conn[8]);
                ss.Add(dr_conn[9]);
                ss.Add(dr_conn[10]);
            }
            dr_conn.Close();
            objConn.Close();
            // From here the flat list is read in 11-field rows: 0 index, 1 SANo, 2 Vender, 3
            // Company, 4 Qty, 5 MatNo, 6 status, 7 Item, 8 F0 upload, 9 CKD upload, 10 Price.
            if (ss.Count > 0)
            {
                // Approve-all is offered only for mode FA with at least one row.
                if (Session["event_f"] == "FA")
                {
                        btnApproveAll.Visible = true;
                }
                else
                {
                        btnApproveAll.Visible = false;
                }

                cntTB = 0;
                valueTB.Clear();

                int cntArr = ss.Count / 11;
                int cntR = 0;
                // The first row seeds both the list of seen SANo values and the first group of
                // valueTB. Item at +7 is the one field left out, which gives the 10-field group.
                string cntG_1 = ss[cntR + 1].ToString().Trim();
                ArrayList cntCom = new ArrayList();

                cntCom.Add(ss[cntR + 1].ToString().Trim());

                valueTB.Add(ss[cntR].ToString().Trim());
                valueTB.Add(ss[cntR + 1].ToString().Trim());
                valueTB.Add(ss[cntR + 2].ToString().Trim());
                valueTB.Add(ss[cntR + 3].ToString().Trim());
                valueTB.Add(ss[cntR + 4].ToString().Trim());
                valueTB.Add(ss[cntR + 5].ToString().Trim());
                valueTB.Add(ss[cntR + 6].ToString().Trim());
                valueTB.Add(ss[cntR + 8].ToString().Trim());
                valueTB.Add(ss[cntR + 9].ToString().Trim());
                valueTB.Add(ss[cntR + 10].ToString().Trim());

                // A new group is added only when SANo differs from the previous row and has not
                // been seen before. The result is one group per distinct SANo in first-seen order,
                // carrying the first row's fields. Grouping uses SANo alone, so rows of two
                // venders with the same SANo share one group.
                for (int i = 0; i < cntArr; i++)
                {
                    if (String.Compare(cntG_1, ss[cntR + 1].ToString().Trim()) != 0)
                    {
                        int cntN_1 = 1;
                        for (int n = 0; n < cntCom.Count; n++)
                        {
                            if (String.Compare(ss[cntR + 1].ToString().Trim(), cntCom[n].ToString().Trim()) == 0)
                            {
                                cntN_1 = 0;
                                break;
                            }
                        }
                        if (cntN_1 != 0)
                        {
                            cntCom.Add(ss[cntR + 1].ToString().Trim());

                            valueTB.Add(ss[cntR + 0].ToString().Trim());
                            valueTB.Add(ss[cntR + 1].ToString().Trim());
                            valueTB.Add(ss[cntR + 2].ToString().Trim());
                            valueTB.Add(ss[cntR + 3].ToString().Trim());
                            valueTB.Add(ss[cntR + 4].ToString().Trim());
                            valueTB.Add(ss[cntR + 5].ToString().Trim());
                            valueTB.Add(ss[cntR + 6].ToString().Trim());
                            valueTB.Add(ss[cntR + 8].ToString().Trim());
                            valueTB.Add(ss[cntR + 9].ToString().Trim());
                            valueTB.Add(ss[cntR + 10].ToString().Trim());
                        }
                        cntG_1 = ss[cntR + 1].ToString().Trim();
                    }
                    cntR += 11;
                }

                cntR = 0;
                // Replaces MatNo at +5 of each row with Price × Qty; price 2.5 and qty 40 give
                // "100", and an empty price gives "". valueTB was filled before this step, so its
                // slot 5 still holds MatNo until the sums below overwrite it. A non-numeric price
                // or qty throws.
                for (int i = 0; i < cntArr; i++)
                {
                    if (!String.IsNullOrEmpty(ss[cntR + 10].ToString().Trim()))
                    {
                        double x1 = Convert.ToDouble(ss[cntR + 10].ToString().Trim());
                        double x2 = Convert.ToDouble(ss[cntR + 4].ToString().Trim());
                        ss[cntR + 5] = Convert.ToString(x1 * x2);
                    }
                    else
                    {
                        ss[cntR + 5] = "";
                    }

                    cntR += 11;
                }

                cntR = 0;
                double sum = 0;
                double sum2 = 0;

                // repl and repl2 point at the Qty and amount slots (4 and 5) of the current group
                // in valueTB and move on by 10 per group. For each group, every row with the same
                // SANo adds to the sums: rows with qty 10 and 5 at price 2 give "15" and "30". One
                // row without a price sets "Unknown", and the check keeps it that way for the rest
                // of the group.
                int repl = 4;
                int repl2 = 5;
                int a = 0;
                int b = 0;
                for (int n = 0; n < cntCom.Count; n++)
                {
                    for (int i = 0; i < cntArr; i++)
                    {
                        if (String.Compare(cntCom[n].ToString().Trim(), ss[cntR + 1].ToString().Trim()) == 0)
                        {
                            sum += Convert.ToDouble(ss[cntR + 4].ToString().Trim());
                            valueTB[repl] = sum.ToString();

                            if (!String.IsNullOrEmpty(ss[cntR + 5].ToString().Trim()) && valueTB[repl2].ToString() != "Unknown")
                            {
                                sum2 += Convert.ToDouble(ss[cntR + 5].ToString().Trim());
                                valueTB[repl2] = sum2.ToString();
                            }
                            else
                            {
                                valueTB[repl2] = "Unknown";
                            }
                        }
                        cntR += 11;
                    }
                    sum = 0;
                    sum2 = 0;
                    cntR = 0;
                    repl += 10;
                    repl2 += 10;
                }

                a = 0;
                // numSANo and valeSA{i}_0, _1 and _2 (the SANo, Company and Vender of group i) are
                // left in session for other code to read. Keys from a larger earlier result are
                // not removed, so numSANo is the bound to read by.
                Session["numSANo"] = valueTB.Count / 10;

                for (int i = 0; i < (valueTB.Count / 10); i++)
                {
                    Session["valeSA" + i.ToString() + "_0"] = valueTB[a + 1].ToString().Trim();
                    Session["valeSA" + i.ToString() + "_1"] = valueTB[a + 3].ToString().Trim();
                    Session["valeSA" + i.ToString() + "_2"] = valueTB[a + 2].ToString().Trim();
                    a += 10;
                }

                valueSH.Clear();
                b = 0;
                // valueSH gets the first field of each group, so its entries match the groups one
                // to one; the result label counts the bound repeater items, which equals the
                // number of groups.
                for (int i = 0; i < (valueTB.Count / 10); i++)
                {
                    valueSH.Add(valueTB[b]);
                    b += 10;
                }
                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();
                lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";
            }
            else
            {
                btnApproveAll.Visible = false;
                lblResultSearch.Text = "พบ 0 ข้อมูล";
                cntTB = 0;
                valueTB.Clear();
                valueSH.Clear();
                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();
            }

        }
        /// <summary>
        /// Splits a string at its first two dashes. Flag 0 returns the part after the second dash,
        /// flag 1 the part between them, and any other value the part before the first. For
        /// "dd-MM-yyyy" that gives year, month and day.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string S1 = "";

            int s = dat.IndexOf("-", 0);
            int e = dat.IndexOf("-", s + 1);

            if (flag == 0)
                S1 = dat.Substring(e + 1).Trim();
            else if (flag == 1)
                S1 = dat.Substring(s + 1, e - (s + 1)).Trim();
            else
                S1 = dat.Substring(0, s).Trim();

            return S1;
        }

        /// <summary>
        /// Compares the given date with the end box field by field: the year (four digits at offset
        /// 6), then the month, then the day. It returns 0 only when the given date is later, and
        /// equal dates give 1. For day 15 of month 3 against day 1 of month 4 in the same year, the
        /// months decide: 3 &lt; 4 gives 1.
        /// </summary>
        private int CheckSysDate_FromTxtbox(string txtFrm)
        {
            string txtTo = txtSearchDateLast.Text;
            int flag = 1;
            int LenFrm = 0;
            int LenTo = 0;

            LenFrm = Convert.ToInt32(txtFrm.Substring(6, 4));
            LenTo = Convert.ToInt32(txtTo.Substring(6, 4));
            if (LenFrm > LenTo)
            {
                flag = 0;
            }
            else if (LenFrm < LenTo)
            {
                flag = 1;
            }
            else
            {
                LenFrm = Convert.ToInt32(txtFrm.Substring(3, 2));
                LenTo = Convert.ToInt32(txtTo.Substring(3, 2));
                if (LenFrm > LenTo)
                {
                    flag = 0;
                }
                else if (LenFrm < LenTo)
                {
                    flag = 1;
                }
                else
                {
                    LenFrm = Convert.ToInt32(txtFrm.Substring(0, 2));
                    LenTo = Convert.ToInt32(txtTo.Substring(0, 2));
                    if (LenFrm > LenTo)
                    {
                        flag = 0;
                    }
                    else
                    {
                        flag = 1;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Same comparison as CheckSysDate_FromTxtbox, but with both dates passed in. Each string
        /// must have at least 10 characters with digits at the positions read, or Substring or
        /// Convert throws.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int flag = 1;
            int LenFrm = 0;
            int LenTo = 0;

            LenFrm = Convert.ToInt32(txtFrm.Substring(6, 4));
            LenTo = Convert.ToInt32(txtTo.Substring(6, 4));
            if (LenFrm > LenTo)
            {
                flag = 0;
            }
            else if (LenFrm < LenTo)
            {
                flag = 1;
            }
            else
            {
                LenFrm = Convert.ToInt32(txtFrm.Substring(3, 2));
                LenTo = Convert.ToInt32(txtTo.Substring(3, 2));
                if (LenFrm > LenTo)
                {
                    flag = 0;
                }
                else if (LenFrm < LenTo)
                {
                    flag = 1;
                }
                else
                {
                    LenFrm = Convert.ToInt32(txtFrm.Substring(0, 2));
                    LenTo = Convert.ToInt32(txtTo.Substring(0, 2));
                    if (LenFrm > LenTo)
                    {
                        flag = 0;
                    }
                    else
                    {
                        flag = 1;
                    }
                }
            }

            return flag;
        }

        /// <summary>
        /// Hides the repeater and clears the lists without rebinding; BindData_New makes the
        /// repeater visible again. Approve-all is hidden as well.
        /// </summary>
        private void ClearRepeater()
        {
            btnApproveAll.Visible = false;
            lblResultSearch.Text = "";
            cntTB = 0;
            valueTB.Clear();
            valueSH.Clear();
            myRepeater.Visible = false;
        }

        /// <summary>
        /// Adds thousands separators by hand and keeps any decimal part as given. For "1234567.5"
        /// the integer part "1234567" is copied backwards with a comma after every third digit
        /// ("765,432,1"), reversed to "1,234,567", and ".5" is added back. The i != 0 check stops a
        /// leading comma, so "123456" gives "123,456". Empty or "Unknown" input returns "Unknown".
        /// </summary>
        protected static string Text_Qty(string data)
        {
            string S2 = "";
            if ((data != "Unknown") && (data != ""))
            {
                if (data.IndexOf(".", 0) != -1)
                {
                    S2 = data.Substring(0, data.IndexOf(".", 0));
                }
                else
                {
                    S2 = data;
                }

                int a = 0;
                char[] c = S2.ToCharArray();
                string x1 = "";

                for (int i = S2.Length - 1; i >= 0; i--)
                {
                    a++;
                    x1 += c[i].ToString();
                    if (i != 0)
                    {
                        if (a % 3 == 0)
                        {
                            x1 += ",";
                        }
                    }
                }
                S2 = "";
                for (int i = x1.Length - 1; i >= 0; i--)
                {
                    S2 += x1[i].ToString();
                }

                if (data.IndexOf(".", 0) == -1)
                {
                    data = S2;
                }
                else
                {
                    data = S2 + data.Substring(data.IndexOf(".", 0));
                }
            }
            else
            {
                data = "Unknown";
            }
            return data;
        }

        /// <summary>
        /// In mode FA a status containing F1* or F2 shows "Approved"; in every other case, and in
        /// every other mode, the text is empty.
        /// </summary>
        protected static string Text_StatusApprove(string ss, string data)
        {
            string S1 = "";

            if (ss == "FA")
            {
                if ((data.Contains("F1*")) || (data.Contains("F2"))) S1 = "Approved";
            }
            return S1;
        }

        /// <summary>
        /// Returns "button" only in mode FA, for a status with F1 but neither F1* nor F2, or with
        /// F0 but neither F0* nor F2; otherwise it returns "hidden". So "F1" gives "button" and
        /// "F1*" gives "hidden".
        /// </summary>
        protected static string Type_StatusApprove(string ss, string data)
        {
            string S1 = "hidden";

            if (ss == "FA")
            {
                if ((data.Contains("F1")) && (!data.Contains("F1*")) && (!data.Contains("F2"))) S1 = "button";
                else if ((data.Contains("F0")) && (!data.Contains("F0*")) && (!data.Contains("F2"))) S1 = "button";
            }
            return S1;
        }

        /// <summary>
        /// Returns "button" for modes F2 and F2*, and "hidden" for FA, F1 and anything else.
        /// </summary>
        protected static string Type_StatusShip(string ss)
        {
            string S1 = "hidden";
            if (ss == "F2" || ss == "F2*")
            {
                S1 = "button";
            }
            return S1;
        }

        /// <summary>
        /// These six parameters must match the names in the approve UPDATE text. idx is the start
        /// of an 11-field row in the approve SELECT order.
        /// </summary>
        /// <summary>The filters of the approve-all selection. An approve UPDATE that appends them changes only the rows that selection took.</summary>
        private const string SelectedRows = "AND Plant = @plant AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND F1Upload = 1 AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) AND (F2Upload IS NULL OR F2Upload <> 1) ";

        /// <summary>
        /// AddWithValue infers each type from the .NET value, so all seven values go in as strings.
        /// The dates arrive as "yyyy-MM-dd" text, and Plant comes from the row itself rather than
        /// from the box.
        /// </summary>
        private static void AddApproveParameters(SqlCommand cmd, string status, ArrayList row, int idx, string dateFrom, string dateTo)
        {
            cmd.Parameters.AddWithValue("@status", status);
            cmd.Parameters.AddWithValue("@vender", row[idx + 6].ToString().Trim());
            cmd.Parameters.AddWithValue("@sa", row[idx + 2].ToString().Trim());
            cmd.Parameters.AddWithValue("@item", row[idx + 3].ToString().Trim());
            cmd.Parameters.AddWithValue("@dateFrom", dateFrom);
            cmd.Parameters.AddWithValue("@dateTo", dateTo);
            cmd.Parameters.AddWithValue("@plant", row[idx + 9].ToString().Trim());
        }

        /// <summary>
        /// Approves every open FA row of the stored search, reading dateStr and dateStp from
        /// session, so a search must have run first. Each row goes to the remote function, and only
        /// the reply "Update Acknowledge Complete" leads to the database update. The first
        /// successful row of each vender, SANo, MRPControl and Plant set also triggers a mail and a
        /// log entry.
        /// </summary>
        protected void btnApproveAll_Click(object sender, EventArgs e)
        {
            string s1 = "";
            string s2 = "";

            // Same "dd-MM-yyyy" to "yyyy-MM-dd" conversion as in BindData_New.
            s1 = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            s1 += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            s1 += Session["dateStr"].ToString().Trim().Substring(0, 2);

            s2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            s2 += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            s2 += Session["dateStp"].ToString().Trim().Substring(0, 2);

            string s = "";
            objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
            objConn.Open();
            // id_vender "0" comes from a blank vender box in BindData_New and selects the query
            // without a vender filter. The remaining filters are the ones in SelectedRows, which
            // the later updates append, so an update touches only rows this selection could take.
            if (Session["id_vender"] != "0")
            {
                // Columns by offset: 0 Date, 1 StatusAck, 2 SANo, 3 Item, 4 CKD, 5 F0, 6 Vender, 7
                // MRPControl, 8 MRPName, 9 Plant, 10 Company. Each is stored as a trimmed string.
                s = "SELECT Date,StatusAck,SANo,Item,CKD,F0,Vender,MRPControl,MRPName,Plant,Company FROM dbo.tb_planing_plan ";
                s += "WHERE Plant = @plant ";
                s += "AND Vender = @vender ";
                s += "AND WorkOn = 1 ";
                s += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                s += "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') ";
                s += "AND NOT (StatusAck Like '%W%') ";
                s += "AND NOT (StatusAck Like '%FC%') ";
                s += "AND NOT (StatusAck Like '%F1*%') ";
                s += "AND NOT (StatusAck Like '%F0*%')  ";
                s += "AND F1Upload = 1 ";
                s += "AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) ";
                s += "AND (F2Upload IS NULL OR F2Upload <> 1) ";
                s += "ORDER BY Item";
            }
            else
            {
                s = "SELECT Date,StatusAck,SANo,Item,CKD,F0,Vender,MRPControl,MRPName,Plant,Company FROM dbo.tb_planing_plan ";
                s += "WHERE Plant = @plant ";
                s += "AND WorkOn = 1 ";
                s += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                s += "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') ";
                s += "AND NOT (StatusAck Like '%W%') ";
                s += "AND NOT (StatusAck Like '%FC%') ";
                s += "AND NOT (StatusAck Like '%F1*%') ";
                s += "AND NOT (StatusAck Like '%F0*%')  ";
                s += "AND F1Upload = 1 ";
                s += "AND ((CKDUpload = 1 AND CKD = 1) OR (F0Upload = 1 AND F0 = 1)) ";
                s += "AND (F2Upload IS NULL OR F2Upload <> 1) ";
                s += "ORDER BY Item";
            }

            SqlCommand objCmd = new SqlCommand(s, objConn);
            objCmd.Parameters.AddWithValue("@plant", Session["id_plant"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@vender", Convert.ToString(Session["id_vender"]));
            objCmd.Parameters.AddWithValue("@dateFrom", s1);
            objCmd.Parameters.AddWithValue("@dateTo", s2);
            SqlDataReader dr_conn = objCmd.ExecuteReader();
            ArrayList ss = new ArrayList();

            while (dr_conn.Read())
            {
                ss.Add(dr_conn[0].ToString().Trim());
                ss.Add(dr_conn[1].ToString().Trim());
                ss.Add(dr_conn[2].ToString().Trim());
                ss.Add(dr_conn[3].ToString().Trim());
                ss.Add(dr_conn[4].ToString().Trim());
                ss.Add(dr_conn[5].ToString().Trim());
                ss.Add(dr_conn[6].ToString().Trim());
                ss.Add(dr_conn[7].ToString().Trim());
                ss.Add(dr_conn[8].ToString().Trim());
                ss.Add(dr_conn[9].ToString().Trim());
                ss.Add(dr_conn[10].ToString().Trim());
            }
            // The reader is closed but the connection stays open; the updates use it until the
            // mail lookup replaces it.
            dr_conn.Close();

            if (ss.Count > 0)
            {
                int cntX = 0;
                // The RFC settings are loaded once; a destination and a function are taken anew
                // for each row below.
                rfc = obj_new.SAPConnect(rfc);
                ArrayList lstApp = new ArrayList();

                // ULogin and USNAME go into the mail title and the log; a missing key throws here,
                // before any row is sent.
                string nUser = Session["ULogin"].ToString();
                string nNAME = Session["USNAME"].ToString();

                for (int i = 0; i < ss.Count / 11; i++)
                {
                    // The Date text is split at its first two dashes: the part before the first
                    // dash becomes YEAR, and the part between the two becomes MONTH for the remote
                    // call.
                    int cntByear = ss[cntX].ToString().Trim().IndexOf("-", 0);
                    int cntEyear = ss[cntX].ToString().Trim().IndexOf("-", cntByear + 1);
                    string byear = ss[cntX].ToString().Trim().Trim().Substring(0, cntByear);
                    string mnth = ss[cntX].ToString().Trim().Trim().Substring(cntByear + 1, cntEyear - (cntByear + 1));
                    // StatusAck must be at least nine characters long. Characters 0 to 3 and 5 to
                    // 8 are read as two YYMM blocks with one character between them, each with the
                    // two-digit year at 0 to 1 and the month at 2 to 3.
                    string datFrm = ss[cntX + 1].ToString().Trim().Substring(0, 4);
                    string datTo = ss[cntX + 1].ToString().Trim().Substring(5, 4);
                    string tmpFrmM = datFrm.Substring(2, 2);
                    string tmpToM = datTo.Substring(2, 2);
                    string tmpFrmY = datFrm.Substring(0, 2);
                    string tmpToY = datTo.Substring(0, 2);

                    // This value is overwritten further down before it is used. The year offset
                    // actually comes from the month sum numMonth.
                    int numChkM = Convert.ToInt16(tmpToY) - Convert.ToInt16(tmpFrmY);

                    // The first block of the new status is the current year and month, not the one
                    // stored in the row; in month 3 it ends "03$".
                    string sysMONTH = System.DateTime.Now.Month.ToString();
                    if (sysMONTH.Length == 1)
                    {
                        sysMONTH = "0" + sysMONTH;
                    }
                    string sysYEAR = System.DateTime.Now.Year.ToString().Substring(2, 2) + sysMONTH + "$";
                    string newMonth = "";
                    // The month gap between the two YYMM blocks is added to the current month. If
                    // the gap is 1 and the current month is 3, numMonth is 4 and newMonth is "04". A
                    // negative gap, as from December to January, counts 12 months on.
                    int newChkM = Convert.ToInt16(tmpToM) - Convert.ToInt16(tmpFrmM);
                    if (newChkM < 0) newChkM += 12;
                    int numMonth = Convert.ToInt16(DateTime.Now.Month.ToString()) + newChkM;

                    // numMonth ranges from 1 to 23. Up to 12 it is the month itself, padded to two
                    // digits. 13 to 23 wrap to 1 to 11, so current month 11 with a gap of 3 gives
                    // 14 and newMonth "02".
                    if (numMonth <= 9)
                    {
                        newMonth = "0" + numMonth.ToString();
                    }
                    else if (numMonth >= 10 && numMonth <= 12)
                    {
                        newMonth = (numMonth).ToString();
                    }
                    else
                    {
                        if (numMonth % 12 == 0) newMonth = (numMonth).ToString(); else newMonth = System.Convert.ToString((numMonth) % 12);
                    }
                    if (newMonth.Length == 1)
                    {
                        newMonth = "0" + newMonth;
                    }

                    // The year of the second block is the current year plus 1 when numMonth passed
                    // December, and the current year otherwise. The years stored in StatusAck are
                    // not used here.
                    if (numMonth <= 12) numChkM = 0; else numChkM = 1;

                    // In the example above, numMonth 14 adds 1 to the current two-digit year for
                    // the second block.
                    int sysYear = Convert.ToInt16((System.DateTime.Now.Year.ToString()).Substring(2, 2)) + numChkM;
                    string newYear = sysYear.ToString();

                    // When the F0 text contains "1" the F0*W suffix is used, otherwise F1*W. The
                    // full status reads "YYMM$YYMM$F1*W" or the F0 form, and the remote call gets
                    // it whole.
                    if (ss[cntX + 5].ToString().Contains("1"))
                        sysYEAR += newYear + newMonth + "$F0*W";
                    else
                        sysYEAR += newYear + newMonth + "$F1*W";

                    // An exception from the destination, the function or Invoke is not caught in
                    // this method. It ends the loop, and rows already updated keep their new
                    // status.
                    RfcDestination rfcdest = RfcDestinationManager.GetDestination(rfc);
                    IRfcFunction newFunction = rfcdest.Repository.CreateFunction("ZMMI009_8");

                    newFunction.SetValue("INSERT_OR_UPDATE", "U");
                    newFunction.SetValue("SA_NO", ss[cntX + 2].ToString().Trim());
                    newFunction.SetValue("SA_ITEM", ss[cntX + 3].ToString().Trim());

                    newFunction.SetValue("STATUS", sysYEAR);
                    newFunction.SetValue("VERSION", "1");
                    newFunction.SetValue("MONTH", mnth);
                    newFunction.SetValue("YEAR", byear);

                    newFunction.Invoke(rfcdest);

                    // The reply is the text of the function's first field after its first "=";
                    // with no "=" the whole text is compared.
                    int n1 = newFunction[0].ToString().Trim().IndexOf("=", 0);
                    string sMsg = newFunction[0].ToString().Trim().Substring(n1 + 1);

                    // Only this exact reply goes on to the database; any other reply leaves the
                    // row as it was.
                    if (String.Compare(sMsg, "Update Acknowledge Complete") == 0)
                    {
                        // lstApp holds six fields per notified set: Vender, SANo, MRPControl,
                        // Plant, MRPName and the first address. A row whose first four fields
                        // match an entry only gets the update. Setting y to lstApp.Count ends the
                        // search at the first match, so one mail goes out per set per click.
                        if (lstApp.Count > 0)
                        {
                            int cntC = 1;
                            int jj = 0;
                            for (int y = 0; y < lstApp.Count / 6; y++)
                            {
                                if ((String.Compare(lstApp[jj].ToString(), ss[cntX + 6].ToString()) == 0) &&
                                    (String.Compare(lstApp[jj + 1].ToString(), ss[cntX + 2].ToString()) == 0) &&
                                    (String.Compare(lstApp[jj + 2].ToString(), ss[cntX + 7].ToString()) == 0) &&
                                    (String.Compare(lstApp[jj + 3].ToString(), ss[cntX + 9].ToString()) == 0)
                                    )
                                {
                                    cntC = 0;
                                    y = lstApp.Count;
                                }
                                jj += 6;
                            }
                            if (cntC == 1)
                            {
                                lstApp.Add(ss[cntX + 6].ToString());
                                lstApp.Add(ss[cntX + 2].ToString());
                                lstApp.Add(ss[cntX + 7].ToString());
                                lstApp.Add(ss[cntX + 9].ToString());
                                lstApp.Add(ss[cntX + 8].ToString());

                                // The account name looked up for mail is MRPControl, "P" and Plant
                                // joined together; InsertLogSend later stores it as mrp_user.
                                string user1 = ss[cntX + 7].ToString() + "P" + ss[cntX + 9].ToString();
                                // The connection is closed and reopened before the lookup; the
                                // update below runs on this new connection.
                                objConn.Close();
                                objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                                objConn.Open();

                                string s_conn = "SELECT email_new FROM tb_useracess WHERE user_name = @user_name ";
                                SqlCommand objCmd_mail = new SqlCommand(s_conn, objConn);
                                objCmd_mail.Parameters.AddWithValue("@user_name", user1);
                                SqlDataReader dr_mail = objCmd_mail.ExecuteReader();
                                ArrayList s4 = new ArrayList();
                                while (dr_mail.Read())
                                {
                                    s4.Add(dr_mail[0].ToString().Trim());
                                }
                                dr_mail.Close();

                                // Only the first address is stored in lstApp, but the whole list
                                // s4 is passed to the mail call. If the account has no row, s4 is
                                // empty and an empty address is stored.
                                lstApp.Add(s4.Count > 0 ? s4[0].ToString() : "");

                                int cntC1 = 0;

                                // The title names the vender, the SANo, the search range, and the
                                // approving user's name and login.
                                string mail_title3 = "ฝ่ายจัดซื้ออนุมัติแล้ว รายการ Forecast : Vender ID:" + ss[cntX + 6].ToString() + " SA No:" + ss[cntX + 2].ToString() + " " + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + " by " + nNAME + " : " + nUser;

                                string mail_detail3 = "เรียน ฝ่ายวางแผนวัตถุดิบและการผลิต";
                                mail_detail3 += "\r\n" + "Forecast อนุมัติแล้ว";
                                // Company at +10 is the third line of the body.
                                mail_detail3 += "\r\n" + ss[cntX + 10].ToString();
                                mail_detail3 += "\r\n" + "Vender ID:" + ss[cntX + 6].ToString();
                                mail_detail3 += "\r\n" + "SA No:" + ss[cntX + 2].ToString();
                                mail_detail3 += "\r\n" + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim();
                                // The last line of the body carries a DC value made of Vender,
                                // Plant and both search dates with dashes removed, joined by
                                // underscores.
                                mail_detail3 += "\r\n" + "คลิกลิ๊งเพื่อดูรายการ" + " http://portal.example/page_login_mp.aspx?DC=" + ss[cntX + 6].ToString() + "_" + ss[cntX + 9].ToString() + "_" + Session["dateStr"].ToString().Trim().Replace("-", "") + "_" + Session["dateStp"].ToString().Trim().Replace("-", "");
                                // In this branch the update runs whatever send_mailToPC returns;
                                // only a return of 1 also writes the log entry.
                                cntC1 = obj_new.send_mailToPC("noreply@portal.example", s4, mail_detail3, mail_title3);

                                {
                                    string SQL_COLLECT_3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status ";
                                    SQL_COLLECT_3 += "WHERE Vender = @vender ";
                                    SQL_COLLECT_3 += "AND SANo = @sa AND Item = @item ";
                                    SQL_COLLECT_3 += "AND WorkOn = 1 ";
                                    SQL_COLLECT_3 += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                                    SQL_COLLECT_3 += SelectedRows;

                                    System.Data.SqlClient.SqlDataAdapter objDelData_3 = new System.Data.SqlClient.SqlDataAdapter();
                                    objDelData_3.UpdateCommand = new System.Data.SqlClient.SqlCommand(SQL_COLLECT_3, objConn);
                                    // The SQL parameters come from the same 11-field row as the
                                    // RFC call: vender at +6, SANo at +2, Item at +3, Plant at +9.
                                    // The dates are the yyyy-MM-dd forms s1 and s2. Only the rows the
                                    // selection took are updated, so a cancelled line keeps its status.
                                    AddApproveParameters(objDelData_3.UpdateCommand, sysYEAR.Substring(0, sysYEAR.Length - 1), ss, cntX, s1, s2);
                                    objDelData_3.UpdateCommand.ExecuteNonQuery();

                                    if (cntC1 == 1)
                                    this.InsertLogSend(s4, ss[cntX + 6].ToString().Trim(), ss[cntX + 2].ToString().Trim(),
                                                  Session["dateStr"].ToString().Trim(), Session["dateStp"].ToString().Trim(), user1);

                                    // Set to "1" so the next page load shows no failure message.
                                    Session["CheckMP_Confirm"] = "1";
                                }
                            }
                            else
                            {
                                // This set was already mailed in this click, so only the status
                                // update runs.
                                string SQL_COLLECT_3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status ";
                                SQL_COLLECT_3 += "WHERE Vender = @vender ";
                                SQL_COLLECT_3 += "AND SANo = @sa AND Item = @item ";
                                SQL_COLLECT_3 += "AND WorkOn = 1 ";
                                SQL_COLLECT_3 += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                                SQL_COLLECT_3 += SelectedRows;

                                System.Data.SqlClient.SqlDataAdapter objDelData_3 = new System.Data.SqlClient.SqlDataAdapter();
                                objDelData_3.UpdateCommand = new System.Data.SqlClient.SqlCommand(SQL_COLLECT_3, objConn);
                                // The status written to the database is the one sent to the remote
                                // function minus its last character, so "…$F1*W" is stored as
                                // "…$F1*". F1* or F0* together with F2Upload 1 keeps the row out
                                // of later approve-all and FA selections, so it is not approved
                                // twice.
                                AddApproveParameters(objDelData_3.UpdateCommand, sysYEAR.Substring(0, sysYEAR.Length - 1), ss, cntX, s1, s2);
                                objDelData_3.UpdateCommand.ExecuteNonQuery();
                                Session["CheckMP_Confirm"] = "1";
                            }
                        }
                        else
                        {
                            // The first successful row always starts the list, so no duplicate
                            // check is needed; the steps are otherwise the same as for a new set
                            // above.
                            lstApp.Add(ss[cntX + 6].ToString());
                            lstApp.Add(ss[cntX + 2].ToString());
                            lstApp.Add(ss[cntX + 7].ToString());
                            lstApp.Add(ss[cntX + 9].ToString());
                            lstApp.Add(ss[cntX + 8].ToString());

                            string user1 = ss[cntX + 7].ToString() + "P" + ss[cntX + 9].ToString();
                            objConn.Close();
                            objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                            objConn.Open();

                            string s_conn = "SELECT email_new FROM tb_useracess WHERE user_name = @user_name ";
                            SqlCommand objCmd_mail = new SqlCommand(s_conn, objConn);
                            objCmd_mail.Parameters.AddWithValue("@user_name", user1);
                            SqlDataReader dr_mail = objCmd_mail.ExecuteReader();
                            ArrayList s4 = new ArrayList();
                            while (dr_mail.Read())
                            {
                                s4.Add(dr_mail[0].ToString().Trim());
                            }
                            dr_mail.Close();

                            lstApp.Add(s4.Count > 0 ? s4[0].ToString() : "");

                            int cntC1 = 0;

                            string mail_title3 = "ฝ่ายจัดซื้ออนุมัติแล้ว รายการ Forecast : Vender ID:" + ss[cntX + 6].ToString() + " SA No:" + ss[cntX + 2].ToString() + " " + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + " by " + nNAME + " : " + nUser;

                            string mail_detail3 = "เรียน ฝ่ายวางแผนวัตถุดิบและการผลิต";
                            mail_detail3 += "\r\n" + "Forecast อนุมัติแล้ว";
                            mail_detail3 += "\r\n" + ss[cntX + 10].ToString();
                            mail_detail3 += "\r\n" + "Vender ID:" + ss[cntX + 6].ToString();
                            mail_detail3 += "\r\n" + "SA No:" + ss[cntX + 2].ToString();
                            mail_detail3 += "\r\n" + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim();
                            mail_detail3 += "\r\n" + "คลิกลิ๊งเพื่อดูรายการ" + " http://portal.example/page_login_mp.aspx?DC=" + ss[cntX + 6].ToString() + "_" + ss[cntX + 9].ToString() + "_" + Session["dateStr"].ToString().Trim().Replace("-", "") + "_" + Session["dateStp"].ToString().Trim().Replace("-", "");
                            cntC1 = obj_new.send_mailToPC("noreply@portal.example", s4, mail_detail3, mail_title3);

                            // Both branches run the same update; only this one writes the log
                            // entry, and only when the mail call returned 1.
                            if (cntC1 == 1)
                            {
                                string SQL_COLLECT_3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status ";
                                SQL_COLLECT_3 += "WHERE Vender = @vender ";
                                SQL_COLLECT_3 += "AND SANo = @sa AND Item = @item ";
                                SQL_COLLECT_3 += "AND WorkOn = 1 ";
                                SQL_COLLECT_3 += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                                SQL_COLLECT_3 += SelectedRows;

                                System.Data.SqlClient.SqlDataAdapter objDelData_3 = new System.Data.SqlClient.SqlDataAdapter();
                                objDelData_3.UpdateCommand = new System.Data.SqlClient.SqlCommand(SQL_COLLECT_3, objConn);
                                AddApproveParameters(objDelData_3.UpdateCommand, sysYEAR.Substring(0, sysYEAR.Length - 1), ss, cntX, s1, s2);
                                objDelData_3.UpdateCommand.ExecuteNonQuery();

                                this.InsertLogSend(s4, ss[cntX + 6].ToString().Trim(), ss[cntX + 2].ToString().Trim(),
                                               Session["dateStr"].ToString().Trim(), Session["dateStp"].ToString().Trim(), user1);

                                Session["CheckMP_Confirm"] = "1";
                            }
                            else
                            {
                                string SQL_COLLECT_3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status ";
                                SQL_COLLECT_3 += "WHERE Vender = @vender ";
                                SQL_COLLECT_3 += "AND SANo = @sa AND Item = @item ";
                                SQL_COLLECT_3 += "AND WorkOn = 1 ";
                                SQL_COLLECT_3 += "AND (Date BETWEEN @dateFrom AND @dateTo) ";
                                SQL_COLLECT_3 += SelectedRows;

                                System.Data.SqlClient.SqlDataAdapter objDelData_3 = new System.Data.SqlClient.SqlDataAdapter();
                                objDelData_3.UpdateCommand = new System.Data.SqlClient.SqlCommand(SQL_COLLECT_3, objConn);
                                AddApproveParameters(objDelData_3.UpdateCommand, sysYEAR.Substring(0, sysYEAR.Length - 1), ss, cntX, s1, s2);
                                objDelData_3.UpdateCommand.ExecuteNonQuery();
                                Session["CheckMP_Confirm"] = "1";
                            }
                        }
                    }
                    else
                    {
                        // A row with any other reply is skipped. cntX is advanced here because
                        // continue jumps past the advance at the end of the loop.
                        cntX += 11;
                        continue;

                        if (lstApp.Count > 0)
                        {
                            int cntC = 1;
                            int jj = 0;
                            for (int y = 0; y < lstApp.Count / 6; y++)
                            {
                                if ((String.Compare(lstApp[jj].ToString(), ss[cntX + 6].ToString()) == 0) &&
                                    (String.Compare(lstApp[jj + 1].ToString(), ss[cntX + 2].ToString()) == 0) &&
                                    (String.Compare(lstApp[jj + 2].ToString(), ss[cntX + 7].ToString()) == 0) &&
                                    (String.Compare(lstApp[jj + 3].ToString(), ss[cntX + 9].ToString()) == 0)
                                    )
                                {
                                    cntC = 0;
                                    y = lstApp.Count;
                                }
                                jj += 6;
                            }
                            if (cntC == 1)
                            {
                                lstApp.Add(ss[cntX + 6].ToString());
                                lstApp.Add(ss[cntX + 2].ToString());
                                lstApp.Add(ss[cntX + 7].ToString());
                                lstApp.Add(ss[cntX + 9].ToString());
                                lstApp.Add(ss[cntX + 8].ToString());

                                string user1 = ss[cntX + 7].ToString() + "P" + ss[cntX + 9].ToString();
                                objConn.Close();
                                objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                                objConn.Open();

                                string s_conn = "SELECT email_new FROM tb_useracess WHERE user_name = @user_name ";
                                SqlCommand objCmd_mail = new SqlCommand(s_conn, objConn);
                                objCmd_mail.Parameters.AddWithValue("@user_name", user1);
                                SqlDataReader dr_mail = objCmd_mail.ExecuteReader();
                                ArrayList s4 = new ArrayList();
                                while (dr_mail.Read())
                                {
                                    s4.Add(dr_mail[0].ToString().Trim());
                                }
                                dr_mail.Close();

                                lstApp.Add(s4[0].ToString());

                                int cntC1 = 0;

                                string mail_title3 = "ฝ่ายจัดซื้ออนุมัติแล้ว รายการ Forecast : Vender ID:" + ss[cntX + 6].ToString() + " SA No:" + ss[cntX + 2].ToString() + " " + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + " by " + nNAME + " : " + nUser;

                                string mail_detail3 = "เรียน ฝ่ายวางแผนวัตถุดิบและการผลิต";
                                mail_detail3 += "\r\n" + "Forecast อนุมัติแล้ว";
                                mail_detail3 += "\r\n" + ss[cntX + 10].ToString();
                                mail_detail3 += "\r\n" + "Vender ID:" + ss[cntX + 6].ToString();
                                mail_detail3 += "\r\n" + "SA No:" + ss[cntX + 2].ToString();
                                mail_detail3 += "\r\n" + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim();
                                mail_detail3 += "\r\n" + "คลิกลิ๊งเพื่อดูรายการ" + " http://portal.example/page_login_mp.aspx?DC=" + ss[cntX + 6].ToString() + "_" + ss[cntX + 9].ToString() + "_" + Session["dateStr"].ToString().Trim().Replace("-", "") + "_" + Session["dateStp"].ToString().Trim().Replace("-", "");
                                cntC1 = obj_new.send_mailToPC("noreply@portal.example", s4, mail_detail3, mail_title3);

                                if (cntC1 == 1)
                                {
                                    string SQL_COLLECT_3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status ";
                                    SQL_COLLECT_3 += "WHERE Vender = @vender ";
                                    SQL_COLLECT_3 += "AND SANo = @sa AND Item = @item ";
                                    SQL_COLLECT_3 += "AND WorkOn = 1 ";
                                    SQL_COLLECT_3 += "AND (Date BETWEEN @dateFrom AND @dateTo) ";

                                    System.Data.SqlClient.SqlDataAdapter objDelData_3 = new System.Data.SqlClient.SqlDataAdapter();
                                    objDelData_3.UpdateCommand = new System.Data.SqlClient.SqlCommand(SQL_COLLECT_3, objConn);
                                    AddApproveParameters(objDelData_3.UpdateCommand, sysYEAR.Substring(0, sysYEAR.Length - 1), ss, cntX, s1, s2);
                                    objDelData_3.UpdateCommand.ExecuteNonQuery();

                                    this.InsertLogSend(s4, ss[cntX + 6].ToString().Trim(), ss[cntX + 2].ToString().Trim(),
                                                  Session["dateStr"].ToString().Trim(), Session["dateStp"].ToString().Trim(), user1);

                                    Session["CheckMP_Confirm"] = "1";
                                }
                            }
                            else
                            {
                                string SQL_COLLECT_3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status ";
                                SQL_COLLECT_3 += "WHERE Vender = @vender ";
                                SQL_COLLECT_3 += "AND SANo = @sa AND Item = @item ";
                                SQL_COLLECT_3 += "AND WorkOn = 1 ";
                                SQL_COLLECT_3 += "AND (Date BETWEEN @dateFrom AND @dateTo) ";

                                System.Data.SqlClient.SqlDataAdapter objDelData_3 = new System.Data.SqlClient.SqlDataAdapter();
                                objDelData_3.UpdateCommand = new System.Data.SqlClient.SqlCommand(SQL_COLLECT_3, objConn);
                                AddApproveParameters(objDelData_3.UpdateCommand, sysYEAR.Substring(0, sysYEAR.Length - 1), ss, cntX, s1, s2);
                                objDelData_3.UpdateCommand.ExecuteNonQuery();
                                Session["CheckMP_Confirm"] = "1";
                            }
                        }
                        else
                        {
                            lstApp.Add(ss[cntX + 6].ToString());
                            lstApp.Add(ss[cntX + 2].ToString());
                            lstApp.Add(ss[cntX + 7].ToString());
                            lstApp.Add(ss[cntX + 9].ToString());
                            lstApp.Add(ss[cntX + 8].ToString());

                            string user1 = ss[cntX + 7].ToString() + "P" + ss[cntX + 9].ToString();
                            objConn.Close();
                            objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                            objConn.Open();

                            string s_conn = "SELECT email_new FROM tb_useracess WHERE user_name = @user_name ";
                            SqlCommand objCmd_mail = new SqlCommand(s_conn, objConn);
                            objCmd_mail.Parameters.AddWithValue("@user_name", user1);
                            SqlDataReader dr_mail = objCmd_mail.ExecuteReader();
                            ArrayList s4 = new ArrayList();
                            while (dr_mail.Read())
                            {
                                s4.Add(dr_mail[0].ToString().Trim());
                            }
                            dr_mail.Close();

                            lstApp.Add(s4[0].ToString());

                            int cntC1 = 0;

                            string mail_title3 = "ฝ่ายจัดซื้ออนุมัติแล้ว รายการ Forecast : Vender ID:" + ss[cntX + 6].ToString() + " SA No:" + ss[cntX + 2].ToString() + " " + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + " by " + nNAME + " : " + nUser;

                            string mail_detail3 = "เรียน ฝ่ายวางแผนวัตถุดิบและการผลิต";
                            mail_detail3 += "\r\n" + "Forecast อนุมัติแล้ว";
                            mail_detail3 += "\r\n" + ss[cntX + 10].ToString();
                            mail_detail3 += "\r\n" + "Vender ID:" + ss[cntX + 6].ToString();
                            mail_detail3 += "\r\n" + "SA No:" + ss[cntX + 2].ToString();
                            mail_detail3 += "\r\n" + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim();
                            mail_detail3 += "\r\n" + "คลิกลิ๊งเพื่อดูรายการ" + " http://portal.example/page_login_mp.aspx?DC=" + ss[cntX + 6].ToString() + "_" + ss[cntX + 9].ToString() + "_" + Session["dateStr"].ToString().Trim().Replace("-", "") + "_" + Session["dateStp"].ToString().Trim().Replace("-", "");
                            cntC1 = obj_new.send_mailToPC("noreply@portal.example", s4, mail_detail3, mail_title3);

                            if (cntC1 == 1)
                            {
                                string SQL_COLLECT_3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status ";
                                SQL_COLLECT_3 += "WHERE Vender = @vender ";
                                SQL_COLLECT_3 += "AND SANo = @sa AND Item = @item ";
                                SQL_COLLECT_3 += "AND WorkOn = 1 ";
                                SQL_COLLECT_3 += "AND (Date BETWEEN @dateFrom AND @dateTo) ";

                                System.Data.SqlClient.SqlDataAdapter objDelData_3 = new System.Data.SqlClient.SqlDataAdapter();
                                objDelData_3.UpdateCommand = new System.Data.SqlClient.SqlCommand(SQL_COLLECT_3, objConn);
                                AddApproveParameters(objDelData_3.UpdateCommand, sysYEAR.Substring(0, sysYEAR.Length - 1), ss, cntX, s1, s2);
                                objDelData_3.UpdateCommand.ExecuteNonQuery();

                                this.InsertLogSend(s4, ss[cntX + 6].ToString().Trim(), ss[cntX + 2].ToString().Trim(),
                                             Session["dateStr"].ToString().Trim(), Session["dateStp"].ToString().Trim(), user1);

                                Session["CheckMP_Confirm"] = "1";
                            }
                            else
                            {
                                string SQL_COLLECT_3 = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = @status ";
                                SQL_COLLECT_3 += "WHERE Vender = @vender ";
                                SQL_COLLECT_3 += "AND SANo = @sa AND Item = @item ";
                                SQL_COLLECT_3 += "AND WorkOn = 1 ";
                                SQL_COLLECT_3 += "AND (Date BETWEEN @dateFrom AND @dateTo) ";

                                System.Data.SqlClient.SqlDataAdapter objDelData_3 = new System.Data.SqlClient.SqlDataAdapter();
                                objDelData_3.UpdateCommand = new System.Data.SqlClient.SqlCommand(SQL_COLLECT_3, objConn);
                                AddApproveParameters(objDelData_3.UpdateCommand, sysYEAR.Substring(0, sysYEAR.Length - 1), ss, cntX, s1, s2);
                                objDelData_3.UpdateCommand.ExecuteNonQuery();
                                Session["CheckMP_Confirm"] = "1";
                            }
                        }
                    }
                    // Moves on to the next 11-field row.
                    cntX += 11;
                }
                // The list is rebuilt from the same boxes and session dates. Approved rows now
                // fail the FA filter, so a group drops out once none of its rows is left open.
                objConn.Close();
                BindData_New();
            }
            else
            {
                // With nothing to approve, the flag makes the next load of this page show the
                // failure message, and the user is sent to Default.aspx.
                Session["CheckMP_Confirm"] = "0";
                objConn.Close();
                Response.Redirect("Default.aspx");
            }
        }

        /// <summary>
        /// Writes one row to tb_mrp_sendmail_mp for a sent mail. The addresses are joined with a
        /// space after each, so two addresses give "a b " with a trailing space. The plant
        /// parameter receives the account name from the caller and is stored as mrp_user. The
        /// method closes and reopens the shared connection, which the caller keeps using
        /// afterwards.
        /// </summary>
        private void InsertLogSend(ArrayList lstMail, string vender, string sa, string dateF, string dateT, string plant)
        {
            string Mail = "";

            for (int i = 0; i < lstMail.Count; i++)
            {
                Mail = Mail + lstMail[i].ToString().Trim() + " ";
            }

            string LdateF = dateF;
            string LdateT = dateT;
            // The time column always gets "All" from this page.
            string LTIME = "All";

            try
            {
                objConn.Close();
                objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                objConn.Open();

                string SQL_ADD_VDR = "INSERT INTO tb_mrp_sendmail_mp (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate,pc_user_approve) ";
                // workdate is filled by GETDATE() on the database server, not by the web server's
                // clock.
                SQL_ADD_VDR += "VALUES (@vender,@dateFrm,@dateTo,@time,@mrp_user,@eventF,@sa_no,@mail,GETDATE(),@pc_user_approve)";
                System.Data.SqlClient.SqlDataAdapter objAddData_Vdr = new System.Data.SqlClient.SqlDataAdapter();
                objAddData_Vdr.InsertCommand = new System.Data.SqlClient.SqlCommand(SQL_ADD_VDR, objConn);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@vender", vender);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@dateFrm", LdateF);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@dateTo", LdateT);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@time", LTIME);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@mrp_user", plant);
                // eventF is the mode code that the last search stored in session.
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@sa_no", sa);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@mail", Mail);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@pc_user_approve", Session["ULogin"].ToString().Trim());
                objAddData_Vdr.InsertCommand.ExecuteNonQuery();
            }
            catch
            {
                // When the first insert throws for any reason, a fresh connection is opened and
                // the row is written again with the literal 'Overmail' in place of the address
                // list. An error in this second insert goes to the caller.
                objConn.Close();
                objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                objConn.Open();

                string SQL_ADD_VDR = "INSERT INTO tb_mrp_sendmail_mp (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate,pc_user_approve) ";
                SQL_ADD_VDR += "VALUES (@vender,@dateFrm,@dateTo,@time,@mrp_user,@eventF,@sa_no,'Overmail',GETDATE(),@pc_user_approve)";
                System.Data.SqlClient.SqlDataAdapter objAddData_Vdr = new System.Data.SqlClient.SqlDataAdapter();
                objAddData_Vdr.InsertCommand = new System.Data.SqlClient.SqlCommand(SQL_ADD_VDR, objConn);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@vender", vender);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@dateFrm", LdateF);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@dateTo", LdateT);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@time", LTIME);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@mrp_user", plant);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@sa_no", sa);
                objAddData_Vdr.InsertCommand.Parameters.AddWithValue("@pc_user_approve", Session["ULogin"].ToString().Trim());
                objAddData_Vdr.InsertCommand.ExecuteNonQuery();
            }
        }
    }
}
