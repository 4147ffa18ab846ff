/*
 * Lists planning rows for one plant, and optionally one vendor, over a date range in four modes
 * (approval, forecast and two firm views), and approves all pending rows in one step. Session keys
 * carry the filter between requests. Page_Load restores or resets those keys and checks the user's
 * level and type, and btnSearch_Click validates the dates and stores the filter before calling
 * BindData_New. BindData_New reads the filter back from Session, queries SQL Server, groups the
 * rows by SA number with summed quantity and value, and binds one repeater item per group.
 * btnApproveAll_Click re-reads the pending rows and, for each one, either mails the level 2 users
 * and sets an upload flag or calls an SAP RFC function and marks the row approved, then rebinds.
 */
using SAP.Middleware.Connector;
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace edicenter
{
    public partial class plan_approve_home : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies the connection string through str_con, the SAP settings through SAPConnect and
        /// the mail sending through send_mailToPC, all used below.
        /// </summary>
        Function obj_new = new Function();
        /// <summary>
        /// Shared connection that BindData_New, btnApproveAll_Click and InsertLogSend each replace
        /// with a new one. InsertLogSend closes and reopens it in the middle of the approve loop,
        /// so commands built after a log write run on the newer connection.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();

        /// <summary>
        /// Flat list of group records, ten fields per distinct SA number: index, SA number, vendor,
        /// company, summed quantity, summed value or Unknown, status, F0 upload, CKD upload and
        /// price. Group n starts at position n*10.
        /// </summary>
        public ArrayList valueTB = new ArrayList();
        /// <summary>
        /// Holds only field 0 of each valueTB group and is what the repeater binds to, so the
        /// repeater item count equals the number of SA groups.
        /// </summary>
        public ArrayList valueSH = new ArrayList();
        /// <summary>
        /// Page fields like these start over on every request, unlike the Session keys that carry
        /// the filter from one request to the next.
        /// </summary>
        public int cntTB = 0;
        public string flagFunc = "";
        public int bfUpAll = 0;

        /// <summary>
        /// Today's date as dd-MM-yyyy text, taken when the page object is built; Page_Load slices
        /// it to default the range to the current month.
        /// </summary>
        private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");

        /// <summary>
        /// SAP connection settings, filled by obj_new.SAPConnect only when btnApproveAll_Click
        /// finds pending rows, then used to get the RFC destination for each row.
        /// </summary>
        RfcConfigParameters rfc = new RfcConfigParameters();

        
        /// <summary>
        /// Runs on every request, first load and postback alike, before the click handlers. Each of
        /// its two try blocks sends the user to Default.aspx on any exception, for example a
        /// missing Session key whose ToString throws.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bfUpAll = 0;

            // Both calendars are hidden on every request; the image clicks and month-change
            // handlers show them again for that one response only.
            Calendar.Visible = false;
            Calendar2.Visible = false;

            // The plant box is filled from Session and cannot be edited, so the plant always comes
            // from id_plant or choose_plant.
            txtPlant.ReadOnly = true;
            txtPlant.BackColor = System.Drawing.Color.LightGray;

            // The browser asks for confirmation before posting back Approve All; a false return
            // from confirm stops the postback.
            btnApproveAll.Attributes.Add("onclick", "javascript:return confirm('Press Button Yes to Confirm?');");

            try
            {
                // Arriving from any page outside this listed flow resets the page's Session keys
                // through ClearToPage, which also sets swPlanOrder to "1" so the branch below
                // runs.
                if (Session["session_flow"] != "main" && Session["session_flow"] != "approve_home" && Session["session_flow"] != "approve_item" && Session["session_flow"] != "approve_seq" && Session["session_flow"] != "plan_mgr_label" && Session["session_flow"] != "plan_mgr_label_seq")
                {
                    ClearToPage();
                }

                // Marks this page as the current step, so a later load of this page keeps the
                // stored filter instead of resetting it.
                Session["session_flow"] = "approve_home";
                
                // swPlanOrder is "1" right after a reset; setting it back to "0" makes this branch
                // run once per reset.
                if (Session["swPlanOrder"] == "1")
                {
                    Session["swPlanOrder"] = "0";
                    Session["PageApproveUpload"] = "1";

                    // A BackofAppItem of "1" restores the last search from Session and binds it at
                    // once; the key is cleared first so the restore happens once.
                    if (Session["BackofAppItem"] == "1")
                    {                 

                        Session["BackofAppItem"] = "0";

                        // Items are added only on the first request; on a postback the list comes
                        // back from view state with its four entries.
                        if (!IsPostBack)
                        {
                            ddlF.Items.Add("Approve");
                            ddlF.Items.Add("MP Forecast");
                            ddlF.Items.Add("MP Firm");
                            ddlF.Items.Add("Vender Firm");
                        }

                        // mgr_Vender holds "0" for no vendor filter, as btnSearch_Click stores it;
                        // any other value is copied back to the vendor box and to id_vender.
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

                        // Maps the stored mode code back to a list position: FA to 0, F1 to 1, F2
                        // to 2, and anything else, including F2* and an empty code, to 3.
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

                        // dateStr and dateStp are the dd-MM-yyyy texts btnSearch_Click stored;
                        // BindData_New reads them from Session again, so they must be set before
                        // it runs.
                        txtSearchDate.Text = Session["dateStr"].ToString();
                        txtSearchDateLast.Text = Session["dateStp"].ToString();                        

                        BindData_New();
                    }
                    else
                    {
                        // Fresh start: the four modes are added, the vendor filter is cleared and
                        // Approve All stays hidden until a search in Approve mode finds rows.
                        ddlF.Items.Add("Approve");
                        ddlF.Items.Add("MP Forecast");
                        ddlF.Items.Add("MP Firm");
                        ddlF.Items.Add("Vender Firm");

                        txtVender.Text = "";
                        txtPlant.Text = Session["id_plant"].ToString();
                        btnApproveAll.Visible = false;

                        // For Approve and MP Forecast the range defaults to the whole current
                        // month, the only kind of range btnSearch_Click accepts for these two
                        // modes.
                        if (ddlF.SelectedIndex == 0 || ddlF.SelectedIndex == 1)
                        {
                            // Example: DateSearch "15-11-2024" gives start "01-11-2024"; month 11
                            // of 2024 has 30 days, so the end becomes "30-11-2024". For February
                            // 2024 the end is "29-02-2024".
                            txtSearchDate.Text = "01" + DateSearch.Substring(2);

                            int firstMonth = 0;
                            int firstYear = 0;
                            firstMonth = System.Convert.ToInt16(txtSearchDate.Text.Substring(3, 2));
                            firstYear = System.Convert.ToInt16(txtSearchDate.Text.Substring(6));
                            int monthDays = System.DateTime.DaysInMonth(firstYear, firstMonth);
                            string firstMm = firstMonth.ToString();
                            // Pads the month to two digits so the end text keeps the dd-MM-yyyy
                            // positions that later Substring calls rely on; the day needs no pad
                            // because every month has at least 28 days.
                            if (firstMonth < 10)
                            {
                                firstMm = "0" + firstMonth;
                            }
                            txtSearchDateLast.Text = monthDays.ToString() + "-" + firstMm + "-" + firstYear.ToString();
                        }
                    }
                }
                else
                {
                    // An empty ddlF.Text means the list has no items yet, as on a first request
                    // while the flow is kept; on postbacks the list is restored, this block is
                    // skipped and the click handler decides what to bind.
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
                Response.Redirect("Default.aspx");
            }
            // A failed Approve All sets CheckMP_Confirm to "0"; the alert shows once on the next
            // load of this page and the flag returns to "1".
            if (Session["CheckMP_Confirm"] == "0")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }

            // Fills the filter boxes from the choose_ keys and then clears four of them so the
            // fill happens once; choose_dateStr and choose_dateStp keep their values.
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

            // USNAME must exist, or its ToString throws and the catch redirects, and the user
            // needs LEVELS "1" together with TYPES "P"; any other pair is sent to Default.aspx.
            try
            {
                String test = Session["USNAME"].ToString();
                if (Session["LEVELS"].ToString() == "1" && Session["TYPES"].ToString() == "P")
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
        /// Resets the Session keys of this page's flow to a fresh state. VENDER, SearchMRP,
        /// SearchPlant and id_plant must exist, since ToString on a missing key throws and
        /// Page_Load then redirects; the three search keys keep any non-empty value.
        /// </summary>
        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";
            // The user id is copied from VENDER, while the vendor filter id_vender starts empty.
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";

            Session["selectSA"] = "";
            Session["selectItem"] = "";
            if (String.IsNullOrEmpty(Session["SearchMRP"].ToString())) Session["SearchMRP"] = "";
            if (String.IsNullOrEmpty(Session["SearchPlant"].ToString())) Session["SearchPlant"] = "";
            if (String.IsNullOrEmpty(Session["id_plant"].ToString())) Session["id_plant"] = "";

            Session["dateStr"] = "";
            Session["dateStp"] = "";
            Session["event_f"] = "";
            Session["BackofUpItem"] = "0";
            // BackofAppItem "0" together with swPlanOrder "1" sends Page_Load to its fresh-start
            // branch instead of the restore.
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
        /// Queues a browser alert that runs when the page loads. Apostrophes become a typographic
        /// apostrophe so the text cannot close the JavaScript string early: "it's" shows as "it’s".
        /// The script key is fixed, so ClientScript ignores a second call for the same page type
        /// during one request.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(
                      MyPage.GetType(), "MessageBox",
                      "alert('" + MessageText.Replace("'", "’") + "');", true);
        }

        

        /// <summary>
        /// Writes the picked date as dd-MM-yyyy; in Approve and MP Forecast modes the day is forced
        /// to 01, so picking 17-03-2025 gives 01-03-2025.
        /// </summary>
        protected void Calendar_SelectionChanged(object sender, EventArgs e)
        {
            txtSearchDate.Text = Calendar.SelectedDate.ToString("dd-MM-yyyy");
            
            if (ddlF.SelectedIndex == 0 || ddlF.SelectedIndex == 1)
                txtSearchDate.Text = "01" + txtSearchDate.Text.Substring(2);
        }

        /// <summary>
        /// In Approve and MP Forecast modes the picked end date moves to the last day of its month:
        /// 12-02-2023 becomes 28-02-2023 and 05-04-2024 becomes 30-04-2024. Other modes keep the
        /// picked day.
        /// </summary>
        protected void Calendar2_SelectionChanged(object sender, EventArgs e)
        {
            txtSearchDateLast.Text = Calendar2.SelectedDate.ToString("dd-MM-yyyy");

            if (ddlF.SelectedIndex == 0 || ddlF.SelectedIndex == 1)
            {
                int lastMonth = 0;
                int lastYear = 0;
                // The month is read from chars 3-4 and the year from char 6 on, matching the
                // dd-MM-yyyy text written just above.
                lastMonth = System.Convert.ToInt16(txtSearchDateLast.Text.Substring(3, 2));
                lastYear = System.Convert.ToInt16(txtSearchDateLast.Text.Substring(6));
                int lastDay = System.DateTime.DaysInMonth(lastYear, lastMonth);
                string lastMm = lastMonth.ToString();
                if (lastMonth < 10)
                {
                    lastMm = "0" + lastMonth;
                }
                txtSearchDateLast.Text = ((lastDay).ToString() + "-" + lastMm + "-" + lastYear.ToString());
            }

        }

        /// <summary>
        /// Month navigation posts back and Page_Load hides the calendar, so it is shown again here
        /// to stay open.
        /// </summary>
        protected void Calendar_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {
            Calendar.Visible = true;
        }

        /// <summary>
        /// Keeps the end-date calendar open across month navigation, the same way as the start-date
        /// one.
        /// </summary>
        protected void Calendar2_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {
            Calendar2.Visible = true;
        }

        /// <summary>
        /// Opens the start-date calendar for this response only; Page_Load hides it again on the
        /// next postback.
        /// </summary>
        protected void imgCalendar_Click(object sender, ImageClickEventArgs e)
        {
            Calendar.Visible = true;

        }

        /// <summary>
        /// Opens the end-date calendar for this response only.
        /// </summary>
        protected void imgCalendar2_Click(object sender, ImageClickEventArgs e)
        {
            Calendar2.Visible = true;
        }

        /// <summary>
        /// Saves the filter to Session before any check, so even a rejected search is what
        /// Page_Load restores later. It then checks the date order and the per-mode rules and calls
        /// BindData_New only when they pass; each failure clears the repeater before showing an
        /// alert.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {

            // A blank vendor is stored as "0", the value Page_Load treats as no vendor.
            if (!String.IsNullOrEmpty(txtVender.Text.Trim()))
                Session["mgr_Vender"] = txtVender.Text;
            else
                Session["mgr_Vender"] = "0";

            Session["dateStr"] = txtSearchDate.Text;
            Session["dateStp"] = txtSearchDateLast.Text;
            // Mode codes: Approve FA, MP Forecast F1, MP Firm F2, Vender Firm F2*. BindData_New
            // picks its query by this code.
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

            // Gets 0 when the start date is after the end date, comparing year, then month, then
            // day.
            int chkCalandar = CheckCalandar_FromTxtbox(txtSearchDate.Text, txtSearchDateLast.Text);
            if (chkCalandar == 0)
            {
                ClearRepeater();
                ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
            }
            else
            {
                // With no plant there is no search; the list is cleared without a message.
                if (txtPlant.Text != "")
                {
                    // Approve and MP Forecast accept only whole months: the start day must be 01
                    // and the end day must equal the days in the end month. 01-11-2024 to
                    // 30-11-2024 passes, 01-11-2024 to 29-11-2024 fails, and 01-10-2024 to
                    // 30-11-2024 passes as two whole months.
                    if (ddlF.SelectedIndex == 0 || ddlF.SelectedIndex == 1)
                    {
                        int dateCheck = CheckSysDate_FromTxtbox(txtSearchDate.Text);
                        if (dateCheck == 0)
                        {
                            ClearRepeater();
                            ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
                        }
                        else
                        {

                            int lastMonth = 0;
                            int lastYear = 0;
                            lastMonth = System.Convert.ToInt16(txtSearchDateLast.Text.Substring(3, 2));
                            lastYear = System.Convert.ToInt16(txtSearchDateLast.Text.Substring(6));
                            int lastDay = System.DateTime.DaysInMonth(lastYear, lastMonth);
                            string lastMm = lastMonth.ToString();
                            if (lastMonth < 10)
                            {
                                lastMm = "0" + lastMonth;
                            }
                            // lastCh has no leading zero, but a month always has at least 28 days,
                            // so comparing it with the two-char day text works.
                            string lastCh = lastDay.ToString();

                            if (txtSearchDate.Text.Substring(0, 2) == "01" && txtSearchDateLast.Text.Substring(0, 2) == lastCh)
                                BindData_New();
                            else
                            {
                                ClearRepeater();
                                ShowMessage("อนุญาตให้โหลด Approve หรือ Forecast เต็มเดือน", this.Page);
                            }
                                
                        }
                    }
                    else if (ddlF.SelectedIndex == 2) // MP firm
                    {
                        // MP Firm and Vender Firm take any day range once the order check passes.
                        int dateCheck = CheckSysDate_FromTxtbox(txtSearchDate.Text);
                        if (dateCheck == 0)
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
                        int dateCheck = CheckSysDate_FromTxtbox(txtSearchDate.Text);
                        if (dateCheck == 0)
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
                } 
            }
           
        }

        /// <summary>
        /// Called from Page_Load, btnSearch_Click and btnApproveAll_Click. It writes id_plant and
        /// id_vender to Session from the boxes, and those Session values, not the boxes, feed the
        /// query parameters; the vendor box only chooses between the two queries of each mode. The
        /// rows read are grouped by SA number and one repeater item is bound per group.
        /// </summary>
        public void BindData_New()
        {
            myRepeater.Visible = true;
            Session["id_plant"] = txtPlant.Text.Trim();
            
            if (txtVender.Text != "")
            {
                // Vendor ids are left-padded with zeros to ten characters: "12345" becomes
                // "0000012345", and ten or more characters are kept. A blank vendor becomes "0",
                // which still goes into @Vender though the no-vendor queries do not use it.
                if (txtVender.Text.Trim().Length < 10)
                {
                    int cntx = 10 - txtVender.Text.Trim().Length;
                    string zx = "";
                    for (int x = 0; x < cntx; x++)
                    {
                        zx += "0";
                    }
                    Session["id_vender"] = zx + txtVender.Text.Trim();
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

            // Turns the stored dd-MM-yyyy texts into yyyy-MM-dd for the BETWEEN bounds:
            // "01-11-2024" becomes "2024-11-01". The slicing uses fixed positions, so the stored
            // text must keep that layout.
            string dfSearch = (Session["dateStr"].ToString().Trim().Substring(6) + "-");
            dfSearch += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            dfSearch += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string dlSearch = (Session["dateStp"].ToString().Trim().Substring(6) + "-");
            dlSearch += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            dlSearch += Session["dateStp"].ToString().Trim().Substring(0, 2);


            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            // All eight queries return eleven columns in matching roles and order, so the reading
            // and grouping below work by position for both tables; GROUP BY on every selected
            // column folds exact duplicate rows into one.
            string qstrSel_P = "";
            if (Session["event_f"] == "FA")
            {
                // Approve mode lists rows still waiting: a status holding F1 or F0 but not W, FC,
                // F1* or F0*, with F1Upload set and none of CKDUpload, F0Upload or F2Upload at 1.
                // In SQL Server LIKE the * is a plain character, so '%F1%' also matches F1*, which
                // is why F1* is excluded separately. btnApproveAll_Click selects with the same
                // conditions.
                if (txtPlant.Text != "" && txtVender.Text == "")
                {                    
                    qstrSel_P = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price " +
                                "FROM dbo.tb_planing_plan " +
                                "WHERE Plant = @Plant " +
                                    "AND WorkOn = 1 " +
                                    "AND (Date BETWEEN @DateFrom AND @DateTo) " +
                                    "AND(StatusAck Like '%F1%' OR StatusAck Like '%F0%') " +
                                    "AND NOT (StatusAck Like '%W%') " +
                                    "AND NOT (StatusAck Like '%FC%') " +
                                    "AND NOT (StatusAck Like '%F1*%') " +
                                    "AND NOT (StatusAck Like '%F0*%') " +
                                    "AND F1Upload = 1 " +
                                    "AND (CKDUpload IS NULL OR CKDUpload <> 1) " +
                                    "AND (F0Upload IS NULL OR F0Upload <> 1) " +
                                    "AND (F2Upload IS NULL OR F2Upload <> 1) " + 
                                "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price " +
                                "ORDER BY Vender,SANo,Item";
                }
                else if (txtPlant.Text != "" && txtVender.Text != "")
                {
                    qstrSel_P = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price " +
                                "FROM dbo.tb_planing_plan " +
                                "WHERE Plant = @Plant " +
                                    "AND WorkOn = 1 " +
                                    "AND (Date BETWEEN @DateFrom AND @DateTo) " +
                                    "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') " +
                                    "AND NOT (StatusAck Like '%W%') " +
                                    "AND NOT (StatusAck Like '%FC%') " +
                                    "AND NOT (StatusAck Like '%F1*%') " +
                                    "AND NOT (StatusAck Like '%F0*%') " +
                                    "AND F1Upload = 1 " +
                                    "AND (CKDUpload IS NULL OR CKDUpload <> 1) " +
                                    "AND (F0Upload IS NULL OR F0Upload <> 1) " +
                                    "AND (F2Upload IS NULL OR F2Upload <> 1) " +
                                    "AND Vender = @Vender " +
                                "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price " + 
                                "ORDER BY Vender,SANo,Item";
                }
            }
            else if (Session["event_f"] == "F1")
            {
                if (txtPlant.Text != "" && txtVender.Text == "")
                {
                    // MP Forecast lists any status holding F1, F0 or FC, without W, whatever the
                    // upload flags.
                    qstrSel_P = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price " +
                                "FROM dbo.tb_planing_plan " +
                                "WHERE Plant = @Plant " +
                                    "AND WorkOn = 1 " +
                                    "AND (Date BETWEEN @DateFrom AND @DateTo) " +
                                    "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FC%') " +
                                    "AND NOT (StatusAck Like '%W%') " +
                                "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price " +
                                "ORDER BY Vender,SANo,Item";
                }
                else if (txtPlant.Text != "" && txtVender.Text != "")
                {
                    qstrSel_P = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price " +
                                "FROM dbo.tb_planing_plan " +
                                "WHERE Plant = @Plant " +
                                    "AND WorkOn = 1 " +
                                    "AND (Date BETWEEN @DateFrom AND @DateTo) " +
                                    "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FC%') " +
                                    "AND NOT (StatusAck Like '%W%') " +
                                    "AND Vender = @Vender " +
                                "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price " +
                                "ORDER BY Vender,SANo,Item";
                }
            }
            else if (Session["event_f"] == "F2") //MP Firm
            {
                if (txtPlant.Text != "" && txtVender.Text == "")
                {
                    // MP Firm reads the status table by MRP_Firm_Date_, taking rows whose status
                    // is exactly F2 or holds FC, without W.
                    qstrSel_P = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ " +
                                "FROM dbo.tb_planing_status " +
                                "WHERE Plant_ = @Plant " +
                                    "AND WorkOn_ = 1 " +
                                    "AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) " +
                                    "AND (Status_ = 'F2' OR Status_ Like '%FC%') " +
                                    "AND NOT (Status_ Like '%W%') " +
                                "GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ " +
                                "ORDER BY VenderID_,SANo_,Item_";
                }
                else if (txtPlant.Text != "" && txtVender.Text != "")
                {
                    qstrSel_P = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ " +
                                "FROM dbo.tb_planing_status " +
                                "WHERE Plant_ = @Plant " +
                                    "AND WorkOn_ = 1 " +
                                    "AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) " +
                                    "AND (Status_ = 'F2' OR Status_ Like '%FC%') " +
                                    "AND NOT (Status_ Like '%W%') " +
                                    "AND VenderID_ = @Vender " +
                                "GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ " +
                                "ORDER BY VenderID_,SANo_,Item_";
                }
            }
            else // Vendor firm
            {
                if (txtPlant.Text != "" && txtVender.Text == "")
                {
                    // Vender Firm matches MP Firm except that the exact status is F2*.
                    qstrSel_P = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ " +
                                "FROM dbo.tb_planing_status " +
                                "WHERE Plant_ = @Plant " +
                                    "AND WorkOn_ = 1 " +
                                    "AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) " +
                                    "AND (Status_ = 'F2*' OR Status_ Like '%FC%') " +
                                    "AND NOT (Status_ Like '%W%') " +
                                "GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ " +
                                "ORDER BY VenderID_,SANo_,Item_";
                }
                else if (txtPlant.Text != "" && txtVender.Text != "")
                {
                    qstrSel_P = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ " +
                                "FROM dbo.tb_planing_status " +
                                "WHERE Plant_ = @Plant " +
                                    "AND WorkOn_ = 1 " +
                                    "AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) " +
                                    "AND (Status_ = 'F2*' OR Status_ Like '%FC%') " +
                                    "AND NOT (Status_ Like '%W%') " +
                                    "AND VenderID_ = @Vender " +
                                "GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ " +
                                "ORDER BY VenderID_,SANo_,Item_";
                }
            }

            SqlCommand myCommand = new SqlCommand(qstrSel_P, objConn);
            myCommand.Parameters.AddWithValue("@Plant", Session["id_plant"].ToString().Trim());
            myCommand.Parameters.AddWithValue("@DateFrom", dfSearch);
            myCommand.Parameters.AddWithValue("@DateTo", dlSearch);
            myCommand.Parameters.AddWithValue("@Vender", Session["id_vender"].ToString());
            SqlDataReader myReader = myCommand.ExecuteReader();
            ArrayList test_arr = new ArrayList();

            // Each row is appended as eleven values in column order, so field c of row r sits at
            // r*11 + c in test_arr.
            while (myReader.Read())
            {
                test_arr.Add(myReader[0]);
                test_arr.Add(myReader[1]);
                test_arr.Add(myReader[2]);                
                test_arr.Add(myReader[3]);
                test_arr.Add(myReader[4]);
                test_arr.Add(myReader[5]);
                test_arr.Add(myReader[6]);
                test_arr.Add(myReader[7]);
                test_arr.Add(myReader[8]);
                test_arr.Add(myReader[9]);
                test_arr.Add(myReader[10]);
            }
            myReader.Close();
            objConn.Close();

            // Approve All is offered only in Approve mode and only when rows were found.
            if (test_arr.Count > 0)
            {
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

                // loopCntx is the row count. The first row always opens group 0, and chkOld keeps
                // the SA numbers already grouped in the same order as the groups in valueTB.
                int loopCntx = (test_arr.Count / 11);
                int count_k = 0;

                string oldStatus = test_arr[count_k + 1].ToString().Trim();
                ArrayList chkOld = new ArrayList();
                chkOld.Add(test_arr[count_k + 1].ToString().Trim());

                // Field 5 of a group first holds the row's material number and is replaced later
                // with the summed value or Unknown, since each group has at least one matching
                // row. Column 7, Item, is skipped, so the later fields shift down by one.
                valueTB.Add(test_arr[count_k].ToString().Trim());
                valueTB.Add(test_arr[count_k + 1].ToString().Trim());
                valueTB.Add(test_arr[count_k + 2].ToString().Trim());
                valueTB.Add(test_arr[count_k + 3].ToString().Trim()); // 3 company
                valueTB.Add(test_arr[count_k + 4].ToString().Trim());//qty = 4
                valueTB.Add(test_arr[count_k + 5].ToString().Trim());//value = 5
                valueTB.Add(test_arr[count_k + 6].ToString().Trim());//status = 6
                valueTB.Add(test_arr[count_k + 8].ToString().Trim());//0upload = 7
                valueTB.Add(test_arr[count_k + 9].ToString().Trim());//ckd = 8
                valueTB.Add(test_arr[count_k + 10].ToString().Trim());//price = 9

                // Opens a new group when a row's SA number differs from the previous row's and has
                // not been seen before. Example: SA numbers A, A, B, A give groups A and B; the
                // last A is already known and adds nothing. Each group keeps the other fields of
                // its first row.
                for (int i = 0; i < loopCntx; i++)
                {
                    if (String.Compare(oldStatus , test_arr[count_k + 1].ToString().Trim()) != 0)
                    {
                        int chkOC = 1;
                        for (int chkx = 0; chkx < chkOld.Count; chkx++)
                        {
                            if (String.Compare(test_arr[count_k + 1].ToString().Trim(), chkOld[chkx].ToString().Trim()) == 0)
                            {
                                chkOC = 0;
                                break;
                            }
                        }
                        if (chkOC != 0)
                        {
                            chkOld.Add(test_arr[count_k + 1].ToString().Trim());
                            valueTB.Add(test_arr[count_k].ToString().Trim());
                            valueTB.Add(test_arr[count_k + 1].ToString().Trim());
                            valueTB.Add(test_arr[count_k + 2].ToString().Trim());
                            valueTB.Add(test_arr[count_k + 3].ToString().Trim());
                            valueTB.Add(test_arr[count_k + 4].ToString().Trim());
                            valueTB.Add(test_arr[count_k + 5].ToString().Trim());
                            valueTB.Add(test_arr[count_k + 6].ToString().Trim());
                            valueTB.Add(test_arr[count_k + 8].ToString().Trim());
                            valueTB.Add(test_arr[count_k + 9].ToString().Trim());
                            valueTB.Add(test_arr[count_k + 10].ToString().Trim());
                        }
                        oldStatus = test_arr[count_k + 1].ToString().Trim();
                    }
                    count_k += 11;
                }

                count_k = 0;


                for (int p = 0; p < loopCntx; p++)
                {
                    if (!String.IsNullOrEmpty(test_arr[count_k + 10].ToString().Trim()))
                    {
                        double tmp_p = System.Convert.ToDouble(test_arr[count_k + 10].ToString().Trim());
                        double tmp_q = System.Convert.ToDouble(test_arr[count_k + 4].ToString().Trim());
                        test_arr[count_k + 5] = System.Convert.ToString(tmp_p * tmp_q);
                    }
                    else
                    {
                        test_arr[count_k + 5] = "";
                    }
                    
                    count_k += 11;

                }

                // For each group, sums quantity and value over all rows with the group's SA number
                // into fields 4 and 5, stepping ten fields per group. Example: rows of group A
                // with quantities 5 and 3 and values 10 and 6 leave "8" and "16".
                count_k = 0;
                double x_qty = 0;
                double x_value = 0;
                int x_qty_col = 4;
                int x_value_col = 5;
                for (int pp = 0; pp < chkOld.Count; pp++)
                {
                    for (int p = 0; p < loopCntx; p++)
                    {
                        if (String.Compare(chkOld[pp].ToString().Trim(), test_arr[count_k + 1].ToString().Trim()) == 0)
                        {
                            x_qty += System.Convert.ToDouble(test_arr[count_k + 4].ToString().Trim());
                            valueTB[x_qty_col] = x_qty.ToString(); 
                            if(!String.IsNullOrEmpty(test_arr[count_k + 5].ToString().Trim()))
                            {
                                x_value += System.Convert.ToDouble(test_arr[count_k + 5].ToString().Trim());
                                if (valueTB[x_value_col].ToString() != "Unknown") valueTB[x_value_col] = x_value.ToString(); 
                            }
                            else
                            {
                                // Once any row of a group has no price, the group shows "Unknown",
                                // whatever the order of its rows.
                                valueTB[x_value_col] = "Unknown"; 
                            }                            
                        }                       
                        count_k += 11;
                    }
                    x_qty = 0;
                    x_value = 0;
                    count_k = 0;

                    x_qty_col += 10;
                    x_value_col += 10;
                }


                int s_base = 0;

                // The number of groups and, per group, the SA number (_0), company (_1) and vendor
                // (_2) are kept in Session under keys such as valeSA0_0, since page fields do not
                // outlive the request.
                Session["numSANo"] = valueTB.Count / 10;

                for (int sx = 0; sx < (valueTB.Count / 10); sx++)
                {
                    Session["valeSA" + sx.ToString() + "_0"] = valueTB[s_base+1].ToString().Trim();
                    Session["valeSA" + sx.ToString() + "_1"] = valueTB[s_base + 3].ToString().Trim();
                    Session["valeSA" + sx.ToString() + "_2"] = valueTB[s_base + 2].ToString().Trim();

                    s_base += 10;
                }






                // valueSH gets each group's index field, from positions 0, 10, 20 and so on.
                valueSH.Clear();

                int count_n = 0;
                for (int m = 0; m < (valueTB.Count / 10); m++)
                {
                    valueSH.Add(valueTB[count_n]);
                    count_n += 10;
                }

                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();
                // The count shown is the number of groups, not the number of rows read.
                lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";
            }
            else
            {
                // With no rows, Approve All is hidden, the lists are emptied and the repeater is
                // bound to the empty list so old items disappear.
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
        /// Splits a text at its first two dashes: flag 0 returns the part after the second dash,
        /// flag 1 the part between them, and any other flag the part before the first. For
        /// "05-11-2024", flag 0 gives "2024", flag 1 "11" and flag 2 "05".
        /// </summary>
        string DecodeCalendar(int flag, String dat)
        {
            String strCalendar = "";
            int split1 = dat.IndexOf("-", 0);
            int split2 = dat.IndexOf("-", split1 + 1);

            if (flag == 0) strCalendar = dat.Substring(split2 + 1).Trim();
            else if (flag == 1) strCalendar = dat.Substring(split1 + 1, (split2 - (split1 + 1))).Trim();
            else strCalendar = dat.Substring(0, split1).Trim();

            return strCalendar;
        }

        /// <summary>
        /// Returns 0 when the given start text is after the date in the end-date box and 1
        /// otherwise, comparing year, then month, then day at fixed positions of dd-MM-yyyy text;
        /// equal dates give 1. Example: 15-03-2024 against 10-03-2024 gives 0, and 15-03-2024
        /// against 01-04-2024 gives 1. Non-digit text at those positions makes Convert.ToInt32
        /// throw.
        /// </summary>
        private int CheckSysDate_FromTxtbox(string txtFrm)
        {
            string txtTo = txtSearchDateLast.Text;
            int chk = 1;
            int from_compare = 0, to_compare = 0;

            from_compare = System.Convert.ToInt32(txtFrm.Substring(6, 4));
            to_compare = System.Convert.ToInt32(txtTo.Substring(6, 4));
            if (from_compare > to_compare)  // yyyy 
            {
                chk = 0;
            }
            else if(from_compare < to_compare)
            {
                chk = 1;
            }
            else   // same year
            {
                from_compare = System.Convert.ToInt32(txtFrm.Substring(3, 2));
                to_compare = System.Convert.ToInt32(txtTo.Substring(3, 2));
                if (from_compare > to_compare)  // mm
                {
                    chk = 0;
                }
                else if (from_compare < to_compare)
                {
                    chk = 1;
                }
                else   // same month
                {
                    from_compare = System.Convert.ToInt32(txtFrm.Substring(0, 2));
                    to_compare = System.Convert.ToInt32(txtTo.Substring(0, 2));
                    if (from_compare > to_compare)  // dd
                    {
                        chk = 0;
                    }
                    else
                    {
                        chk = 1;
                    }
                }
            }

            return chk;
        }

        /// <summary>
        /// Gives 0 when the start is later than the end and 1 otherwise, by the same year, month,
        /// day order. Year and month of the end come from the end-date box and the day from txtTo;
        /// btnSearch_Click passes that box's text as txtTo, so all three come from the same date.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm,string txtTo)
        {
            string txtFrm_new = txtSearchDateLast.Text;
            int chk = 1;
            int from_compare = 0, to_compare = 0;

            from_compare = System.Convert.ToInt32(txtFrm.Substring(6, 4));
            to_compare = System.Convert.ToInt32(txtFrm_new.Substring(6, 4));
            if (from_compare > to_compare)  // yyyy 
            {
                chk = 0;
            }
            else if (from_compare < to_compare)
            {
                chk = 1;
            }
            else   // same year
            {
                from_compare = System.Convert.ToInt32(txtFrm.Substring(3, 2));
                to_compare = System.Convert.ToInt32(txtFrm_new.Substring(3, 2));
                if (from_compare > to_compare)  // mm
                {
                    chk = 0;
                }
                else if (from_compare < to_compare)
                {
                    chk = 1;
                }
                else   // same month
                {
                    from_compare = System.Convert.ToInt32(txtFrm.Substring(0, 2));
                    to_compare = System.Convert.ToInt32(txtTo.Substring(0, 2));
                    if (from_compare > to_compare)  // dd
                    {
                        chk = 0;
                    }
                    else
                    {
                        chk = 1;
                    }
                }
            }



            return chk;
        }

        /// <summary>
        /// Hides the results and empties the group lists without rebinding; BindData_New makes the
        /// repeater visible again on its next run.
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
        /// Adds thousands commas to the whole part and keeps any fractional part as it is:
        /// "1234567.5" becomes "1,234,567.5" and "999" stays "999". Empty text and "Unknown" both
        /// return "Unknown".
        /// </summary>
        protected static string Text_Qty(string data)
        {
            String tmpQty = "";

            if (data != "Unknown" && data != "")
            {
                if (data.IndexOf(".", 0) != -1)
                {
                    tmpQty = data.Substring(0, data.IndexOf(".", 0));
                }
                else
                {
                    tmpQty = data;
                }

                int counter = 0;
                char[] charTmpQty = tmpQty.ToCharArray();
                string textStr = "";

                // Builds the digits in reverse with a comma after every third one, except after
                // the leftmost digit, then reverses again: "1234567" gives "765,432,1" and then
                // "1,234,567".
                for (int i = tmpQty.Length - 1; i >= 0; i--)
                {
                    counter++;
                    textStr += charTmpQty[i].ToString();
                    if (i != 0 && counter % 3 == 0) textStr += ",";
                }

                tmpQty = "";
                for (int i = textStr.Length - 1; i >= 0; i--)
                {
                    tmpQty += textStr[i].ToString();
                }

                if (data.IndexOf(".", 0) != -1)
                {
                    data = tmpQty + data.Substring(data.IndexOf(".", 0));
                }
                else
                {
                    data = tmpQty;
                }
            }
            else
            {
                data = "Unknown";
            }

            return data;

        }

        /// <summary>
        /// In Approve mode returns "Approved" when the status holds F1* or F2, otherwise empty
        /// text; other modes get empty text.
        /// </summary>
        protected static string Text_StatusApprove(string sessionPage, string data)
        {
            string T_CB = "";
            if (sessionPage == "FA")
            {
                if (data.Contains("F1*") || data.Contains("F2")) T_CB = "Approved";
            }
            return T_CB;
        }

        /// <summary>
        /// Returns "button" in Approve mode for a status still awaiting approval and "hidden"
        /// otherwise. F1 counts only without F1* and F2, because "F1*" contains "F1"; F0 and F0*
        /// work the same way. Example: "2411$2501$F1" gives button and "2411$2501$F1*" gives
        /// hidden.
        /// </summary>
        protected static string Type_StatusApprove(string sessionPage, string data)
        {
            string T_CB = "hidden";
            if (sessionPage == "FA")
            {
                if (data.Contains("F1") && !data.Contains("F1*") && !data.Contains("F2"))
                    T_CB = "button";
                else if (data.Contains("F0") && !data.Contains("F0*") && !data.Contains("F2"))
                    T_CB = "button";
            }

            return T_CB;
        }

        /// <summary>
        /// Returns "button" only for the two firm modes, F2 and F2*, and "hidden" for the rest.
        /// </summary>
        protected static string Type_StatusShip(string sessionPage)
        {
            string T_CB = "hidden";
            if (sessionPage == "F2" || sessionPage == "F2*")
            {
                T_CB = "button";
            }

            return T_CB;
        }

        /// <summary>
        /// Re-reads the pending Approve-mode rows of the stored range and handles them one by one.
        /// A row whose CKD or F0 column holds a 1 takes the mail path: the level 2 users are mailed
        /// once per SA number and CKDUpload or F0Upload is set. Any other row goes to the SAP
        /// function and is marked approved on a complete reply. Afterwards the list is rebound;
        /// with no pending rows the failure is flagged and the user redirected.
        /// </summary>
        protected void btnApproveAll_Click(object sender, EventArgs e)
        {
            // Same dd-MM-yyyy to yyyy-MM-dd conversion as in BindData_New, read from the Session
            // dates of the last search.
            string dfSearch = (Session["dateStr"].ToString().Trim().Substring(6) + "-");
            dfSearch += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            dfSearch += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string dlSearch = (Session["dateStp"].ToString().Trim().Substring(6) + "-");
            dlSearch += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            dlSearch += Session["dateStp"].ToString().Trim().Substring(0, 2);

            string qstrSel_P = "";


            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
            // An id_vender of "0", which BindData_New sets for a blank vendor, picks the query
            // without the vendor condition; the other conditions match BindData_New's Approve-mode
            // query, so the rows acted on are the rows listed.
            if (!(Session["id_vender"] == "0"))
            {
                qstrSel_P = "SELECT Date,StatusAck,SANo,Item,CKD,F0,Vender,Company " +
                            "FROM dbo.tb_planing_plan " +
                            "WHERE Plant = @Plant " +
                                "AND Vender = @Vender " +
                                "AND WorkOn = 1 " +
                                "AND (Date BETWEEN @DateFrom AND @DateTo) " +
                                "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') " +
                                "AND NOT (StatusAck Like '%W%') " +
                                "AND NOT (StatusAck Like '%FC%') " +
                                "AND NOT (StatusAck Like '%F1*%') " +
                                "AND NOT (StatusAck Like '%F0*%') " + 
                                "AND F1Upload = 1 " +
                                "AND (CKDUpload IS NULL OR CKDUpload <> 1) " +
                                "AND (F0Upload IS NULL OR F0Upload <> 1) " +
                                "AND (F2Upload IS NULL OR F2Upload <> 1) " +
                            "ORDER BY Item";
            }
            else
            {
                qstrSel_P = "SELECT Date,StatusAck,SANo,Item,CKD,F0,Vender,Company " +
                            "FROM dbo.tb_planing_plan " +
                            "WHERE Plant = @Plant " +
                                "AND WorkOn = 1 " +
                                "AND (Date BETWEEN @DateFrom AND @DateTo) " +
                                "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') " +
                                "AND NOT (StatusAck Like '%W%') " +
                                "AND NOT (StatusAck Like '%FC%') " +
                                "AND NOT (StatusAck Like '%F1*%') " +
                                "AND NOT (StatusAck Like '%F0*%') " + 
                                "AND F1Upload = 1 " +
                                "AND (CKDUpload IS NULL OR CKDUpload <> 1) " +
                                "AND (F0Upload IS NULL OR F0Upload <> 1) " +
                                "AND (F2Upload IS NULL OR F2Upload <> 1) " +
                            "ORDER BY Item";
            }

            SqlCommand myCommand = new SqlCommand(qstrSel_P, objConn);
            myCommand.Parameters.AddWithValue("@Plant", Session["id_plant"].ToString().Trim());
            myCommand.Parameters.AddWithValue("@Vender", Session["id_vender"].ToString());
            myCommand.Parameters.AddWithValue("@DateFrom", dfSearch);
            myCommand.Parameters.AddWithValue("@DateTo", dlSearch);
            SqlDataReader myReader = myCommand.ExecuteReader();
            ArrayList test_arr = new ArrayList();

            // Rows are read as trimmed text, eight values each: date, status, SA number, item,
            // CKD, F0, vendor and company, so field c of row r sits at r*8 + c.
            while (myReader.Read())
            {
                test_arr.Add(myReader[0].ToString().Trim());
                test_arr.Add(myReader[1].ToString().Trim());
                test_arr.Add(myReader[2].ToString().Trim());
                test_arr.Add(myReader[3].ToString().Trim());
                test_arr.Add(myReader[4].ToString().Trim());//CKD
                test_arr.Add(myReader[5].ToString().Trim());//F0
                test_arr.Add(myReader[6].ToString().Trim());//vender
                test_arr.Add(myReader[7].ToString().Trim());//company
            }
            myReader.Close();


            if (test_arr.Count > 0)
            {
                int test_i = 0;
                // SAP settings are fetched once per click, before the loop, and only when there is
                // something to approve.
                rfc = obj_new.SAPConnect(rfc);

                // The recipients are the emails of all level_type '2' users; this query runs on
                // the same open connection once the first reader is closed.
                string query = ("SELECT email_new FROM tb_useracess WHERE level_type = '2' ");
                SqlCommand myCommand2 = new SqlCommand(query, objConn);
                SqlDataReader myReader2 = myCommand2.ExecuteReader();
                ArrayList test_arr_inside = new ArrayList();

                while (myReader2.Read())
                {
                    test_arr_inside.Add(myReader2[0].ToString().Trim());
                }
                myReader2.Close();

                ArrayList lstMail = new ArrayList();
                ArrayList chkMail = new ArrayList();

                // Drops duplicate entries while keeping first-seen order: ["a", "b", "a"] gives
                // ["a", "b"]. Setting z1 to the count ends the inner loop early.
                for (int x1 = 0; x1 < test_arr_inside.Count; x1++)
                {
                    if (lstMail.Count > 0)
                    {
                        int zx = 1;
                        for (int z1 = 0; z1 < lstMail.Count; z1++)
                        {
                            if (String.Compare(lstMail[z1].ToString().Trim(), test_arr_inside[x1].ToString().Trim()) == 0)
                            {
                                zx = 0;
                                z1 = lstMail.Count;
                            }
                        }
                        if (zx == 1) lstMail.Add(test_arr_inside[x1]);
                    }
                    else lstMail.Add(test_arr_inside[x1]);
                }

                // test_arr.Count / 8 is the row count; test_i moves eight fields per row.
                for (int i = 0; i < (test_arr.Count / 8); i++)
                {
                    // Splits the row's Date text at its first two dashes: the part before the
                    // first dash goes to the SAP YEAR field and the part between to MONTH. A text
                    // starting "2024-11-01" gives YEAR "2024" and MONTH "11".
                    int chkD1 = test_arr[test_i].ToString().Trim().IndexOf("-", 0);
                    int idD1 = test_arr[test_i].ToString().Trim().IndexOf("-", chkD1 + 1);
                    string tyd1 = test_arr[test_i].ToString().Trim().Trim().Substring(0, chkD1);
                    string tmd1 = test_arr[test_i].ToString().Trim().Trim().Substring(chkD1 + 1, idD1 - (chkD1 + 1));


                    // Reads two four-character blocks of the status, chars 0-3 and 5-8, each as yy
                    // then mm. For "2411$2501$F1" the blocks are "2411" and "2501", giving months
                    // "11" and "01" and years "24" and "25". A status shorter than nine characters
                    // throws here.
                    string t1t1 = test_arr[test_i + 1].ToString().Trim().Substring(0, 4);
                    string t2t1 = test_arr[test_i + 1].ToString().Trim().Substring(5, 4);
                    string m1t1 = t1t1.Substring(2, 2);
                    string m2t1 = t2t1.Substring(2, 2);
                    string y1t1 = t1t1.Substring(0, 2);
                    string y2t1 = t2t1.Substring(0, 2);



                    int ym1 = (System.Convert.ToInt16(y2t1) - System.Convert.ToInt16(y1t1));
                    // _now starts as the current two-digit year and two-digit month plus a dollar
                    // sign: November 2024 gives "2411$".
                    string cMNnow = System.DateTime.Now.Month.ToString();
                    if (cMNnow.Length == 1)
                    {
                        cMNnow = "0" + cMNnow;
                    }
                    string _now = System.DateTime.Now.Year.ToString().Substring(2, 2) + cMNnow + "$";
                    string mnth = "";

                    // mm1 is the month distance between the two 4-digit yymm blocks at the start
                    // of StatusAck, read as chars 0-3 and 5-8. It is added to the current month to
                    // get the target month. A negative distance, as from 12 to 01, counts 12 more.
                    int mm1 = (System.Convert.ToInt16(m2t1) - System.Convert.ToInt16(m1t1));
                    if (mm1 < 0) mm1 += 12;
                    int mm12 = (System.Convert.ToInt16(System.DateTime.Now.Month.ToString()) + mm1);
                    // Turns mm12 into two-digit month text, wrapping past December: 3 gives "03",
                    // 11 gives "11", and 13 gives "1", padded below to "01". mm12 is at most 23,
                    // the current month plus a gap of at most 11.
                    if (mm12 <= 9)
                    {
                        mnth = "0" + mm12.ToString();
                    }
                    else if (mm12 > 9 && mm12 <= 12)
                    {
                        mnth = mm12.ToString();
                    }
                    else 
                    {
                        if(mm12 % 12 == 0)   // check date cross year
                        mnth = mm12.ToString();
                        else mnth = Convert.ToString(mm12 % 12);
                    }



                    if (mnth.Length == 1)
                    {
                        mnth = "0" + mnth;
                    }

                    int co = 0;
                    // The year part of the target is the next year when mm12 passed December. For
                    // example, in November 2024 with a gap of 2, yy1 is "25". The year difference
                    // ym1 from the status is not used here.
                    if (mm12 > 12) co = 1;
                    else co = 0;

                    // Two-digit current year plus co. In March 2025 with a gap of 1, mm12 is 4, co
                    // is 0 and yy1 is "25".
                    int tt1 = System.Convert.ToInt16(System.DateTime.Now.Year.ToString().Substring(2, 2)) + co;
                    string yy1 = tt1.ToString();

                    // The suffix is $F0*W when the F0 column holds a 1 and $F1*W otherwise. Only
                    // the SAP branch below uses _now, and it runs only when neither CKD nor F0
                    // holds a 1, so there the status always ends in $F1*W, as in "2411$2501$F1*W".
                    if (test_arr[test_i + 5].ToString().Contains("1"))
                        _now += yy1 + mnth + "$F0*W";
                    else
                        _now += yy1 + mnth + "$F1*W";

                    // A 1 in CKD or F0 sends the row down the mail path instead of to SAP; F0 is
                    // checked first, so a row with both is handled as F0.
                    if (test_arr[test_i + 4].ToString().Contains("1") || test_arr[test_i + 5].ToString().Contains("1"))
                    {
                        if (test_arr[test_i + 5].ToString().Contains("1"))//F0
                        {
                            int result1 = 0;

                            // chkMail holds the SA numbers already mailed during this click and is
                            // shared by the F0 and CKD paths, so each SA number is mailed once
                            // however many items it has. A later item of an already mailed SA
                            // number only gets its flag set.
                            if (chkMail.Count > 0)
                            {
                                int chk1 = 1;
                                for (int ix = 0; ix < chkMail.Count; ix++)
                                {
                                    if (String.Compare(test_arr[test_i + 2].ToString(), chkMail[ix].ToString().Trim()) == 0)
                                    {
                                        chk1 = 0;
                                        ix = chkMail.Count;
                                    }
                                }
                                if (chk1 == 1)
                                {
                                    chkMail.Add(test_arr[test_i + 2].ToString());
                                    // Subject and body name the vendor, SA number, company and
                                    // date range; the body ends with a login page whose DC value
                                    // joins vendor, plant and both dates without dashes, e.g.
                                    // "0000012345_P1_01112024_30112024".
                                    string _subject = "โปรดอนุมัติรายการ Forecast : Vender ID:" + test_arr[test_i + 6].ToString() + " SA No:" + test_arr[test_i + 2].ToString() + " " + txtSearchDate.Text.Trim() + " to " + txtSearchDateLast.Text.Trim() + " by Plant:" + txtPlant.Text.Trim();
                                    string _body = "เรียน ฝ่ายจัดซื้อ\r\n" +
                                                    "Forecast รอการอนุมัติ\r\n" +
                                                    test_arr[test_i + 7].ToString() + "\r\n" +
                                                    "Vender ID:" + test_arr[test_i + 6].ToString() + "\r\n" +
                                                    "SA No:" + test_arr[test_i + 2].ToString() + "\r\n" +
                                                    txtSearchDate.Text.Trim() + " to " + txtSearchDateLast.Text.Trim() + "\r\n" +
                                                    "คลิกลิ๊งเพื่อทำรายการ http://edi.example/page_login_pc.aspx?DC=" +
                                                    test_arr[test_i + 6].ToString() + "_" + txtPlant.Text.Trim() + "_" + txtSearchDate.Text.Trim().Replace("-", "") + "_" + txtSearchDateLast.Text.Trim().Replace("-", "");

                                    // send_mailToPC is given the whole lstMail list; only a result
                                    // of 1 leads to the flag update and the log row, otherwise
                                    // nothing is written for this item.
                                    result1 = obj_new.send_mailToPC("noreply@edi.example", lstMail, _body, _subject);

                                    if (result1 == 1)
                                    {
                                        // Sets F0Upload for this vendor, SA number and item within
                                        // the range, which takes the row out of the pending set,
                                        // since that set needs F0Upload not to be 1.
                                        string q_InsertF2 = "UPDATE dbo.tb_planing_plan";
                                        q_InsertF2 += " SET F0Upload = 1";
                                        q_InsertF2 += " WHERE Vender = @Vender";
                                        q_InsertF2 += " AND SANo = @SANo";
                                        q_InsertF2 += " AND Item = @Item";
                                        q_InsertF2 += " AND WorkOn = 1 ";
                                        q_InsertF2 += " AND (Date BETWEEN @DateFrom AND @DateTo) ";

                                        SqlDataAdapter cmdF2 = new SqlDataAdapter();
                                        cmdF2.UpdateCommand = new SqlCommand(q_InsertF2, objConn);
                                        AddItemParameters(cmdF2.UpdateCommand, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim(), test_arr[test_i + 3].ToString().Trim(), dfSearch, dlSearch);
                                        cmdF2.UpdateCommand.ExecuteNonQuery();

                                        //  save log
                                        InsertLogSend(lstMail, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim());

                                        // Marks the click as successful for Page_Load's alert
                                        // check.
                                        Session["CheckMP_Confirm"] = "1";
                                    }
                                }
                                else
                                {
                                    // An item whose SA number was already mailed gets the same
                                    // F0Upload update with no mail and no log row.
                                    string q_InsertF2 = "UPDATE dbo.tb_planing_plan";
                                    q_InsertF2 += " SET F0Upload = 1";
                                    q_InsertF2 += " WHERE Vender = @Vender";
                                    q_InsertF2 += " AND SANo = @SANo";
                                    q_InsertF2 += " AND Item = @Item";
                                    q_InsertF2 += " AND WorkOn = 1 ";
                                    q_InsertF2 += " AND (Date BETWEEN @DateFrom AND @DateTo) ";

                                    SqlDataAdapter cmdF2 = new SqlDataAdapter();
                                    cmdF2.UpdateCommand = new SqlCommand(q_InsertF2, objConn);
                                    AddItemParameters(cmdF2.UpdateCommand, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim(), test_arr[test_i + 3].ToString().Trim(), dfSearch, dlSearch);
                                    cmdF2.UpdateCommand.ExecuteNonQuery();
                                    Session["CheckMP_Confirm"] = "1";
                                }
                            }
                            else
                            {
                                // The SA number is recorded before sending, so later items of it
                                // skip the mail whatever this send returns.
                                chkMail.Add(test_arr[test_i + 2].ToString());
                                string _subject = "โปรดอนุมัติรายการ Forecast : Vender ID:" + test_arr[test_i + 6].ToString() + " SA No:" + test_arr[test_i + 2].ToString() + " " + txtSearchDate.Text.Trim() + " to " + txtSearchDateLast.Text.Trim() + " by Plant:" + txtPlant.Text.Trim();
                                string _body = "เรียน ฝ่ายจัดซื้อ\r\n" +
                                                "Forecast รอการอนุมัติ\r\n" +
                                                test_arr[test_i + 7].ToString() + "\r\n" +
                                                "Vender ID:" + test_arr[test_i + 6].ToString() + "\r\n" +
                                                "SA No:" + test_arr[test_i + 2].ToString() + "\r\n" +
                                                txtSearchDate.Text.Trim() + " to " + txtSearchDateLast.Text.Trim() + "\r\n" +
                                                "คลิกลิ๊งเพื่อทำรายการ http://edi.example/page_login_pc.aspx?DC=" +
                                                test_arr[test_i + 6].ToString() + "_" + txtPlant.Text.Trim() + "_" + txtSearchDate.Text.Trim().Replace("-", "") + "_" + txtSearchDateLast.Text.Trim().Replace("-", "");

                                result1 = obj_new.send_mailToPC("noreply@edi.example", lstMail, _body, _subject);

                                if (result1 == 1)
                                {
                                    string q_InsertF2 = "UPDATE dbo.tb_planing_plan";
                                    q_InsertF2 += " SET F0Upload = 1";
                                    q_InsertF2 += " WHERE Vender = @Vender";
                                    q_InsertF2 += " AND SANo = @SANo";
                                    q_InsertF2 += " AND Item = @Item";
                                    q_InsertF2 += " AND WorkOn = 1 ";
                                    q_InsertF2 += " AND (Date BETWEEN @DateFrom AND @DateTo) ";

                                    SqlDataAdapter cmdF2 = new SqlDataAdapter();
                                    cmdF2.UpdateCommand = new SqlCommand(q_InsertF2, objConn);
                                    AddItemParameters(cmdF2.UpdateCommand, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim(), test_arr[test_i + 3].ToString().Trim(), dfSearch, dlSearch);
                                    cmdF2.UpdateCommand.ExecuteNonQuery();

                                    //  save log                        
                                    InsertLogSend(lstMail, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim());

                                    Session["CheckMP_Confirm"] = "1";
                                }
                                else
                                {
                                    // When the send did not return 1, this branch still sets
                                    // F0Upload, without a log row.
                                    string q_InsertF2 = "UPDATE dbo.tb_planing_plan";
                                    q_InsertF2 += " SET F0Upload = 1";
                                    q_InsertF2 += " WHERE Vender = @Vender";
                                    q_InsertF2 += " AND SANo = @SANo";
                                    q_InsertF2 += " AND Item = @Item";
                                    q_InsertF2 += " AND WorkOn = 1 ";
                                    q_InsertF2 += " AND (Date BETWEEN @DateFrom AND @DateTo) ";

                                    SqlDataAdapter cmdF2 = new SqlDataAdapter();
                                    cmdF2.UpdateCommand = new SqlCommand(q_InsertF2, objConn);
                                    AddItemParameters(cmdF2.UpdateCommand, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim(), test_arr[test_i + 3].ToString().Trim(), dfSearch, dlSearch);
                                    cmdF2.UpdateCommand.ExecuteNonQuery();

                                    Session["CheckMP_Confirm"] = "1";
                                }
                            }
                        }
                        else
                        {
                            // CKD path: the same mail-once-per-SA logic as the F0 path, but it
                            // sets CKDUpload, which the pending conditions also need not to be 1.
                            int result1 = 0;

                            if (chkMail.Count > 0)
                            {
                                int chk1 = 1;
                                for (int ix = 0; ix < chkMail.Count; ix++)
                                {
                                    if (String.Compare(test_arr[test_i + 2].ToString(), chkMail[ix].ToString().Trim()) == 0)
                                    {
                                        chk1 = 0;
                                        ix = chkMail.Count;
                                    }
                                }
                                if (chk1 == 1)
                                {
                                    chkMail.Add(test_arr[test_i + 2].ToString());
                                    string _subject = "โปรดอนุมัติรายการ Forecast : Vender ID:" + test_arr[test_i + 6].ToString() + " SA No:" + test_arr[test_i + 2].ToString() + " " + txtSearchDate.Text.Trim() + " to " + txtSearchDateLast.Text.Trim() + " by Plant:" + txtPlant.Text.Trim();
                                    string _body = "เรียน ฝ่ายจัดซื้อ\r\n" +
                                                    "Forecast รอการอนุมัติ\r\n" +
                                                    test_arr[test_i + 7].ToString() + "\r\n" +
                                                    "Vender ID:" + test_arr[test_i + 6].ToString() + "\r\n" +
                                                    "SA No:" + test_arr[test_i + 2].ToString() + "\r\n" +
                                                    txtSearchDate.Text.Trim() + " to " + txtSearchDateLast.Text.Trim() + "\r\n" +
                                                    "คลิกลิ๊งเพื่อทำรายการ http://edi.example/page_login_pc.aspx?DC=" +
                                                    test_arr[test_i + 6].ToString() + "_" + txtPlant.Text.Trim() + "_" + txtSearchDate.Text.Trim().Replace("-", "") + "_" + txtSearchDateLast.Text.Trim().Replace("-", "");

                                    result1 = obj_new.send_mailToPC("noreply@edi.example", lstMail, _body, _subject);

                                    // A send that does not return 1 writes nothing for this item.
                                    if (result1 == 1)
                                    {                                        

                                        string q_InsertF2 = "UPDATE dbo.tb_planing_plan";
                                        q_InsertF2 += " SET CKDUpload = 1";
                                        q_InsertF2 += " WHERE Vender = @Vender";
                                        q_InsertF2 += " AND SANo = @SANo";
                                        q_InsertF2 += " AND Item = @Item";
                                        q_InsertF2 += " AND WorkOn = 1 ";
                                        q_InsertF2 += " AND (Date BETWEEN @DateFrom AND @DateTo) ";

                                        SqlDataAdapter cmdF2 = new SqlDataAdapter();
                                        cmdF2.UpdateCommand = new SqlCommand(q_InsertF2, objConn);
                                        AddItemParameters(cmdF2.UpdateCommand, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim(), test_arr[test_i + 3].ToString().Trim(), dfSearch, dlSearch);
                                        cmdF2.UpdateCommand.ExecuteNonQuery();

                                        //  save log  
                                        InsertLogSend(lstMail, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim());

                                        Session["CheckMP_Confirm"] = "1";
                                    }



                                }
                                else
                                {
                                    // An already mailed SA number gets CKDUpload set without mail
                                    // or log.
                                    string q_InsertF2 = "UPDATE dbo.tb_planing_plan";
                                    q_InsertF2 += " SET CKDUpload = 1";
                                    q_InsertF2 += " WHERE Vender = @Vender";
                                    q_InsertF2 += " AND SANo = @SANo";
                                    q_InsertF2 += " AND Item = @Item";
                                    q_InsertF2 += " AND WorkOn = 1 ";
                                    q_InsertF2 += " AND (Date BETWEEN @DateFrom AND @DateTo) ";

                                    SqlDataAdapter cmdF2 = new SqlDataAdapter();
                                    cmdF2.UpdateCommand = new SqlCommand(q_InsertF2, objConn);
                                    AddItemParameters(cmdF2.UpdateCommand, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim(), test_arr[test_i + 3].ToString().Trim(), dfSearch, dlSearch);
                                    cmdF2.UpdateCommand.ExecuteNonQuery();
                                    Session["CheckMP_Confirm"] = "1";
                                }
                            }
                            else
                            {
                                // First mail of the click on the CKD path: the SA number is
                                // recorded before the send.
                                chkMail.Add(test_arr[test_i + 2].ToString());
                                string _subject = "โปรดอนุมัติรายการ Forecast : Vender ID:" + test_arr[test_i + 6].ToString() + " SA No:" + test_arr[test_i + 2].ToString() + " " + txtSearchDate.Text.Trim() + " to " + txtSearchDateLast.Text.Trim() + " by Plant:" + txtPlant.Text.Trim();
                                string _body = "เรียน ฝ่ายจัดซื้อ\r\n" +
                                                "Forecast รอการอนุมัติ\r\n" +
                                                test_arr[test_i + 7].ToString() + "\r\n" +
                                                "Vender ID:" + test_arr[test_i + 6].ToString() + "\r\n" +
                                                "SA No:" + test_arr[test_i + 2].ToString() + "\r\n" +
                                                txtSearchDate.Text.Trim() + " to " + txtSearchDateLast.Text.Trim() + "\r\n" +
                                                "คลิกลิ๊งเพื่อทำรายการ http://edi.example/page_login_pc.aspx?DC=" +
                                                test_arr[test_i + 6].ToString() + "_" + txtPlant.Text.Trim() + "_" + txtSearchDate.Text.Trim().Replace("-", "") + "_" + txtSearchDateLast.Text.Trim().Replace("-", "");

                                result1 = obj_new.send_mailToPC("noreply@edi.example", lstMail, _body, _subject);

                                if (result1 == 1)
                                {
                                    

                                    string q_InsertF2 = "UPDATE dbo.tb_planing_plan";
                                    q_InsertF2 += " SET CKDUpload = 1";
                                    q_InsertF2 += " WHERE Vender = @Vender";
                                    q_InsertF2 += " AND SANo = @SANo";
                                    q_InsertF2 += " AND Item = @Item";
                                    q_InsertF2 += " AND WorkOn = 1 ";
                                    q_InsertF2 += " AND (Date BETWEEN @DateFrom AND @DateTo) ";

                                    SqlDataAdapter cmdF2 = new SqlDataAdapter();
                                    cmdF2.UpdateCommand = new SqlCommand(q_InsertF2, objConn);
                                    AddItemParameters(cmdF2.UpdateCommand, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim(), test_arr[test_i + 3].ToString().Trim(), dfSearch, dlSearch);
                                    cmdF2.UpdateCommand.ExecuteNonQuery();

                                    //  save log                        
                                    InsertLogSend(lstMail, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim());

                                    Session["CheckMP_Confirm"] = "1";
                                }
                                else
                                {
                                    // When the send did not return 1, this branch still sets
                                    // CKDUpload, without a log row.
                                    string q_InsertF2 = "UPDATE dbo.tb_planing_plan";
                                    q_InsertF2 += " SET CKDUpload = 1";
                                    q_InsertF2 += " WHERE Vender = @Vender";
                                    q_InsertF2 += " AND SANo = @SANo";
                                    q_InsertF2 += " AND Item = @Item";
                                    q_InsertF2 += " AND WorkOn = 1 ";
                                    q_InsertF2 += " AND (Date BETWEEN @DateFrom AND @DateTo) ";

                                    SqlDataAdapter cmdF2 = new SqlDataAdapter();
                                    cmdF2.UpdateCommand = new SqlCommand(q_InsertF2, objConn);
                                    AddItemParameters(cmdF2.UpdateCommand, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim(), test_arr[test_i + 3].ToString().Trim(), dfSearch, dlSearch);
                                    cmdF2.UpdateCommand.ExecuteNonQuery();

                                    Session["CheckMP_Confirm"] = "1";
                                }
                            }
                        }
                    }
                    else
                    {
                        // SAP path: ZMMI009_8 gets U for INSERT_OR_UPDATE, the SA number and item,
                        // the new status _now, VERSION 1, and the MONTH and YEAR split from the
                        // row's date. GetDestination is called per row with the settings fetched
                        // before the loop.
                        RfcDestination rfcDest2 = RfcDestinationManager.GetDestination(rfc);
                        IRfcFunction RfcFunction2 = rfcDest2.Repository.CreateFunction("ZMMI009_8");
                        RfcFunction2.SetValue("INSERT_OR_UPDATE", "U");
                        RfcFunction2.SetValue("SA_NO", test_arr[test_i + 2].ToString().Trim());
                        RfcFunction2.SetValue("SA_ITEM", test_arr[test_i + 3].ToString().Trim());
                        RfcFunction2.SetValue("STATUS", _now);
                        RfcFunction2.SetValue("VERSION", "1");
                        RfcFunction2.SetValue("MONTH", tmd1);
                        RfcFunction2.SetValue("YEAR", tyd1);
                        RfcFunction2.Invoke(rfcDest2);

                        // Takes the text after the first = in the first parameter's string form
                        // and compares it with the completion text exactly, case and spacing
                        // included.
                        int k1 = RfcFunction2[0].ToString().Trim().IndexOf("=", 0);
                        string checkSAP = RfcFunction2[0].ToString().Trim().Substring(k1 + 1);
                        if (String.Compare(checkSAP, "Update Acknowledge Complete") == 0)
                        {
                            // Only the completion text approves: F2Upload = 1, Version '1' and the
                            // new StatusAck take the row out of the pending set. Any other reply
                            // leaves it pending. Only the rows the selection took are updated, so a cancelled line
                            // keeps its status.
                            string q_InsertF2 = "UPDATE dbo.tb_planing_plan";
                            q_InsertF2 += " SET Version='1',F2Upload = 1,StatusAck = @StatusAck";
                            q_InsertF2 += " WHERE Vender = @Vender";
                            q_InsertF2 += " AND SANo = @SANo";
                            q_InsertF2 += " AND Item = @Item";
                            q_InsertF2 += " AND WorkOn = 1 ";
                            q_InsertF2 += " AND (Date BETWEEN @DateFrom AND @DateTo) ";
                            q_InsertF2 += " AND Plant = @Plant AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND F1Upload = 1 AND (CKDUpload IS NULL OR CKDUpload <> 1) AND (F0Upload IS NULL OR F0Upload <> 1) AND (F2Upload IS NULL OR F2Upload <> 1) ";

                            SqlDataAdapter cmdF2 = new SqlDataAdapter();
                            cmdF2.UpdateCommand = new SqlCommand(q_InsertF2, objConn);
                            // The stored status is _now without its last character, the W:
                            // "2411$2501$F1*W" is saved as "2411$2501$F1*", which the pending
                            // conditions exclude through F1*.
                            cmdF2.UpdateCommand.Parameters.AddWithValue("@StatusAck", _now.Substring(0, _now.Length - 1));
                            cmdF2.UpdateCommand.Parameters.AddWithValue("@Plant", Session["id_plant"].ToString().Trim());
                            AddItemParameters(cmdF2.UpdateCommand, test_arr[test_i + 6].ToString().Trim(), test_arr[test_i + 2].ToString().Trim(), test_arr[test_i + 3].ToString().Trim(), dfSearch, dlSearch);
                            cmdF2.UpdateCommand.ExecuteNonQuery();



                            Session["CheckMP_Confirm"] = "1";
                        }
                    }

                    test_i += 8;
                }

                // Closes the connection, which may be the one InsertLogSend opened, and rebinds so
                // handled rows drop out of the list.
                objConn.Close();
                BindData_New();
            }
            else
            {
                // With no pending rows the failure flag makes Page_Load show its alert on a later
                // load of this page, and the user goes to Default.aspx.
                Session["CheckMP_Confirm"] = "0";
                objConn.Close();
                Response.Redirect("Default.aspx");
            }
        }

        private static void AddItemParameters(SqlCommand command, string vender, string sa, string item, string dateFrom, string dateTo)
        {
            command.Parameters.AddWithValue("@Vender", vender);
            command.Parameters.AddWithValue("@SANo", sa);
            command.Parameters.AddWithValue("@Item", item);
            command.Parameters.AddWithValue("@DateFrom", dateFrom);
            command.Parameters.AddWithValue("@DateTo", dateTo);
        }

       
        /// <summary>
        /// Writes one log row for a mailed SA number: vendor, the two date boxes, "All" as time,
        /// the plant box as mrp_user, the mode code from Session, the SA number, the recipient list
        /// and the server time. It closes the shared objConn and opens a new one first, so the
        /// caller's later commands use that new connection.
        /// </summary>
        private void InsertLogSend(System.Collections.ArrayList lstMail,string vender,string sa)
        {
            string _mail = "";
            // Joins the recipients with a space after each one, the last included: ["a", "b"]
            // gives "a b ".
            for (int m = 0; m < lstMail.Count; m++)
            {
                _mail = _mail + lstMail[m].ToString().Trim() + " ";
            }
            
            string fr = txtSearchDate.Text.Trim();
            string to = txtSearchDateLast.Text.Trim();
            string time = "All"; 

            try
            {
                objConn.Close();
                objConn = new SqlConnection(obj_new.str_con());
                objConn.Open();

                string sqlIns = "INSERT INTO tb_mrp_sendmail_pc (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate) VALUES (" +
                                "@vender_id,@dateFrm,@dateTo,@time,@mrp_user,@eventF,@sa_no,@mail,GETDATE())";

                SqlDataAdapter myCommand = new SqlDataAdapter();
                myCommand.InsertCommand = new SqlCommand(sqlIns, objConn);
                myCommand.InsertCommand.Parameters.AddWithValue("@vender_id", vender);
                myCommand.InsertCommand.Parameters.AddWithValue("@dateFrm", fr);
                myCommand.InsertCommand.Parameters.AddWithValue("@dateTo", to);
                myCommand.InsertCommand.Parameters.AddWithValue("@time", time);
                myCommand.InsertCommand.Parameters.AddWithValue("@mrp_user", txtPlant.Text.Trim());
                myCommand.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                myCommand.InsertCommand.Parameters.AddWithValue("@sa_no", sa);
                myCommand.InsertCommand.Parameters.AddWithValue("@mail", _mail);
                myCommand.InsertCommand.ExecuteNonQuery();
            }
            catch
            {
                // If the first insert fails for any reason, the row is written again with the
                // fixed text Overmail in place of the recipient list; an exception here is not
                // caught and goes up to btnApproveAll_Click.
                objConn.Close();
                objConn = new SqlConnection(obj_new.str_con());
                objConn.Open();

                string sqlIns = "INSERT INTO tb_mrp_sendmail_pc (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate) VALUES (" +
                                "@vender_id,@dateFrm,@dateTo,@time,@mrp_user,@eventF,@sa_no,'Overmail',GETDATE())";

                SqlDataAdapter myCommand = new SqlDataAdapter();
                myCommand.InsertCommand = new SqlCommand(sqlIns, objConn);
                myCommand.InsertCommand.Parameters.AddWithValue("@vender_id", vender);
                myCommand.InsertCommand.Parameters.AddWithValue("@dateFrm", fr);
                myCommand.InsertCommand.Parameters.AddWithValue("@dateTo", to);
                myCommand.InsertCommand.Parameters.AddWithValue("@time", time);
                myCommand.InsertCommand.Parameters.AddWithValue("@mrp_user", txtPlant.Text.Trim());
                myCommand.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                myCommand.InsertCommand.Parameters.AddWithValue("@sa_no", sa);
                myCommand.InsertCommand.ExecuteNonQuery();
            }


        }

        
    }
}
