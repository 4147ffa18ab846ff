/*
 * Shows one of three plan reports (MP Forecast, MP Firm, Vender Firm) for the logged-in user's
 * vendor code over a chosen date range, and admits only users whose session LEVELS is "0" and
 * TYPES is "P". Page_Load resets this page's session keys when arriving from another flow, fills
 * the report-type list and sets default dates. btnSearch_Click pads the vendor code, validates the
 * range and stores dates, vendor and report type in session. Report_Show reads those session
 * values, runs a parameterized query through one of the GetData_ methods and binds the typed data
 * set to ReportViewer1. Session is the shared state, so btnSearch_Click must write those keys
 * before Report_Show reads them, and all dates travel as dd-MM-yyyy text read at fixed character
 * positions.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;



using Microsoft.Reporting.WebForms;

namespace edicenter
{
    public partial class report_plan_vender : System.Web.UI.Page
    {
        Function obj_new = new Function();
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();

        public ArrayList valueTB = new ArrayList();
        public ArrayList valueSH = new ArrayList();
        public int cntTB = 0;
        public string flagFunc = "";
        public int bfUpAll = 0;

        /// <summary>
        /// Today as dd-MM-yyyy, taken when the page object is created on each request; Substring(2)
        /// keeps "-MM-yyyy" so a "01" prefix gives the first of the current month.
        /// </summary>
        string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// Filled only by btnSearch_Click for the current request and handed on through
        /// Session["id_vender"].
        /// </summary>
        string VenderID = "";

        /// <summary>
        /// Runs on every request, postbacks included, so anything set here (hidden calendars,
        /// read-only vendor box) overrides the previous response.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bfUpAll = 0;

            // Calendars start hidden on each load; the image buttons and month-navigation handlers
            // reshow them only for the response they run in.
            Calendar.Visible = false;
            Calendar2.Visible = false;
            txtVender.ReadOnly = true;
            txtVender.BackColor = System.Drawing.Color.LightGray;

            try
            {
                // A flow marker other than "main" or this page means the user came from elsewhere,
                // so this page's session keys are reset; setting the marker next keeps later
                // postbacks from resetting again. ClearToPage also sets swPlanOrder to "1", which
                // drives the first-display branch below.
                if (Session["session_flow"] != "main" && Session["session_flow"] != "report_plan_vender")
                    ClearToPage();

                Session["session_flow"] = "report_plan_vender";

                // First display after a reset: the flag is flipped to "0" at once so the three
                // list items are added only once and not on every postback.
                if (Session["swPlanOrder"] == "1")
                {
                    Session["swPlanOrder"] = "0";
                    Session["PagePlanUpload"] = "1"; // 1 vender

                    ddlF.Items.Add("MP Forecast");
                    ddlF.Items.Add("MP Firm");
                    ddlF.Items.Add("Vender Firm");

                    // A missing ULogin throws here, and the catch below sends the user to
                    // Default.aspx.
                    txtVender.Text = Session["ULogin"].ToString();

                    // Right after the items are added the first entry (MP Forecast) is selected,
                    // so forecast default dates are filled in.
                    if (ddlF.SelectedIndex == 0)
                    {
                        txtSearchDate.Text = "01" + DateSearch.Substring(2);

                        /////////////condition start
                        int monthFM = 0;
                        int yearFM = 0;

                        // The forecast end month is the start month plus 7, wrapped into the next
                        // year: months 6 to 11 map to 1 to 6 and 12 maps to 7, each with year + 1,
                        // while months 1 to 5 just add 7. Example: start month 3 gives month 10 of
                        // the same year; start month 8 gives month 3 of the next year.
                        if (Convert.ToInt16(txtSearchDate.Text.Substring(3, 2)) > 5)
                        {
                            monthFM = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2));
                            yearFM = Convert.ToInt16(txtSearchDate.Text.Substring(6)) + 1;

                            if (monthFM == 6) monthFM = 1;
                            else if (monthFM == 7) monthFM = 2;
                            else if (monthFM == 8) monthFM = 3;
                            else if (monthFM == 9) monthFM = 4;
                            else if (monthFM == 10) monthFM = 5;
                            else if (monthFM == 11) monthFM = 6;
                            else monthFM = 7;
                        }
                        else
                        {
                            monthFM = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2)) + 7;
                            yearFM = Convert.ToInt16(txtSearchDate.Text.Substring(6));
                        }

                        // Last day of the end month, so the window covers eight whole months;
                        // month 2 yields 28 or 29 depending on yearFM.
                        int day = System.DateTime.DaysInMonth(yearFM, monthFM);
                        string strMonth = monthFM.ToString();

                        // Zero-padding keeps the text in dd-MM-yyyy so the fixed Substring
                        // positions used later still line up.
                        if (monthFM < 10)
                        {
                            strMonth = "0" + monthFM.ToString();
                        }

                        txtSearchDateLast.Text = day.ToString() + "-" + strMonth + "-" + yearFM.ToString();
                        /////////////condition end
                    }
                }
                else
                {
                    // The list has no selected value when it has no items, so the same setup as
                    // the first-display branch is repeated.
                    if (string.IsNullOrEmpty(ddlF.Text))
                    {
                        Session["swPlanOrder"] = "0";
                        Session["PagePlanUpload"] = "1"; // 1 vender

                        ddlF.Items.Add("MP Forecast");
                        ddlF.Items.Add("MP Firm");
                        ddlF.Items.Add("Vender Firm");

                        txtVender.Text = Session["ULogin"].ToString();

                        if (ddlF.SelectedIndex == 0)
                        {
                            txtSearchDate.Text = "01" + DateSearch.Substring(2);

                            /////////////condition start
                            int monthFM = 0;
                            int yearFM = 0;

                            if (Convert.ToInt16(txtSearchDate.Text.Substring(3, 2)) > 5)
                            {
                                monthFM = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2));
                                yearFM = Convert.ToInt16(txtSearchDate.Text.Substring(6)) + 1;

                                if (monthFM == 6) monthFM = 1;
                                else if (monthFM == 7) monthFM = 2;
                                else if (monthFM == 8) monthFM = 3;
                                else if (monthFM == 9) monthFM = 4;
                                else if (monthFM == 10) monthFM = 5;
                                else if (monthFM == 11) monthFM = 6;
                                else monthFM = 7;
                            }
                            else
                            {
                                monthFM = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2)) + 7;
                                yearFM = Convert.ToInt16(txtSearchDate.Text.Substring(6));
                            }

                            int day = System.DateTime.DaysInMonth(yearFM, monthFM);
                            string strMonth = monthFM.ToString();

                            if (monthFM < 10)
                            {
                                strMonth = "0" + monthFM.ToString();
                            }

                            txtSearchDateLast.Text = day.ToString() + "-" + strMonth + "-" + yearFM.ToString();
                            /////////////condition end
                        }
                    }

                }
            }
            catch (Exception)
            {
                // Any failure in the setup above (missing session value, unparsable date text)
                // ends on the start page.
                Response.Redirect("Default.aspx");
            }      

            // A "0" here shows the failure alert once and resets the flag to "1" so the alert is
            // not repeated on the next load.
            if (Session["CheckMP_Confirm"] == "0")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", Page);
            }

            // USNAME is read only so that a missing value throws and lands in the catch; this
            // check runs after the setup above, so setup runs even for users who are then
            // redirected.
            try //check permission
            {
                string aa = Session["USNAME"].ToString();
                if (Session["LEVELS"].ToString() == "0" && Session["TYPES"].ToString() == "P")
                {
                    //pass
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
        /// Resets the session keys this page's workflow uses. VENDER must be present or ToString
        /// throws, which Page_Load's catch turns into a redirect.
        /// </summary>
        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";

            Session["CheckMP_Confirm"] = "1";

            Session["id_user"] = Session["VENDER"].ToString();

            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";
            // These three keys keep any non-empty value already set; they must exist in session,
            // since ToString on a missing key throws.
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
        /// The vendor box is always reloaded from ULogin, so the search runs for the logged-in user
        /// whatever the box shows.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            txtVender.Text = Session["ULogin"].ToString();

            // The raw dates are stored first; the forecast branch overwrites dateStr again after
            // snapping it to day 01.
            Session["dateStr"] = txtSearchDate.Text;
            Session["dateStp"] = txtSearchDateLast.Text;

            // Left-pads the code with zeros to ten characters: "12345" becomes "0000012345"; codes
            // of ten or more characters pass unchanged.
            if (txtVender.Text.Trim().Length < 10)
            {
                int cntchar = 10 - txtVender.Text.Trim().Length;
                string addstr = "";
                for (int i = 0; i < cntchar; i++)
                {
                    addstr += "0";
                }
                VenderID = addstr + txtVender.Text.Trim();
            }
            else
                VenderID = txtVender.Text.Trim();

            Session["id_vender"] = VenderID;

            // The list index picks the code Report_Show branches on: 0 is F1, 1 is F2, anything
            // else F2*.
            if (ddlF.SelectedIndex == 0)
            {
                Session["event_f"] = "F1";
            }
            else if (ddlF.SelectedIndex == 1)
            {
                Session["event_f"] = "F2";
            }
            else
            {
                Session["event_f"] = "F2*";
            }

            //////// check time
            int cchk = CheckCalandar_FromTxtbox(txtSearchDate.Text, txtSearchDateLast.Text);
            
            if (cchk == 0)
            {
                ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", Page);
            }
            else
            {
                if (txtVender.Text != "")
                {
                    if (ddlF.SelectedIndex == 0)
                    {
                        // Forecast loads are fixed to one window: the end date must equal the last
                        // day of start month + 7 exactly. Example: a start of 01-03-Y requires an
                        // end of 31-10-Y; any other end clears the report and shows a message.
                        txtSearchDate.Text = "01" + txtSearchDate.Text.Substring(2);
                        Session["dateStr"] = txtSearchDate.Text;

                        /////////////condition start
                        int monthFM = 0;
                        int yearFM = 0;

                        if (Convert.ToInt16(txtSearchDate.Text.Substring(3, 2)) > 5)
                        {
                            monthFM = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2));
                            yearFM = Convert.ToInt16(txtSearchDate.Text.Substring(6)) + 1;

                            if (monthFM == 6) monthFM = 1;
                            else if (monthFM == 7) monthFM = 2;
                            else if (monthFM == 8) monthFM = 3;
                            else if (monthFM == 9) monthFM = 4;
                            else if (monthFM == 10) monthFM = 5;
                            else if (monthFM == 11) monthFM = 6;
                            else monthFM = 7;
                        }
                        else
                        {
                            monthFM = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2)) + 7;
                            yearFM = Convert.ToInt16(txtSearchDate.Text.Substring(6));
                        }

                        int day = System.DateTime.DaysInMonth(yearFM, monthFM);
                        string strMonth = monthFM.ToString();

                        if (monthFM < 10)
                        {
                            strMonth = "0" + monthFM.ToString();
                        }

                        string fmdate = day.ToString() + "-" + strMonth + "-" + yearFM.ToString();
                        /////////////condition end

                        if (fmdate == txtSearchDateLast.Text)
                        {
                            Report_Show();
                        }
                        else
                        {
                            ClearReport();
                            ShowMessage("อนุญาตให้โหลด Forecast วันแรกของเดือนปัจจุบันบวกอีก 7 เดือนล่วงหน้า", Page);                            
                        }
                    }
                    else if (ddlF.SelectedIndex == 1)
                    {
                        // MP Firm requires start and end to share month (characters 3-4) and year
                        // (6-9); the days may differ.
                        if (txtSearchDate.Text.Substring(3, 2) != txtSearchDateLast.Text.Substring(3, 2) ||
                            txtSearchDate.Text.Substring(6, 4) != txtSearchDateLast.Text.Substring(6, 4))
                        {
                            ClearReport();
                            ShowMessage("อนุญาตให้เลือกโหลด MP Firm โดยต้องไม่เลือกโหลดข้ามเดือนกัน", Page);                            
                        }
                        else
                        {
                            Report_Show();
                        }
                    }
                    else //(ddlF.SelectedIndex == 2)
                    {
                        // Vender Firm has the same single-month rule as MP Firm.
                        if (txtSearchDate.Text.Substring(3, 2) != txtSearchDateLast.Text.Substring(3, 2) ||
                            txtSearchDate.Text.Substring(6, 4) != txtSearchDateLast.Text.Substring(6, 4))
                        {
                            ClearReport();
                            ShowMessage("อนุญาตให้เลือกโหลด Vender Firm โดยต้องไม่เลือกโหลดข้ามเดือนกัน", Page);
                        }
                        else
                        {
                            Report_Show();
                        }
                    }
                }
                else
                {
                    ClearReport();
                    ShowMessage("ตอนนี้อยู่ในช่วงทดสอบระบบ คุณต้องใส่รหัส Vender แต่เมื่อระบบเปิดใช้งานสมบูรณ์จะระบุ MPR และ Plant จากข้อมูลของ ID ที่ LogIn จากนั้นทำการค้นหา Vender", Page);
                }                
            }
        }

        /// <summary>
        /// Turns the dd-MM-yyyy session dates into yyyy-MM-dd text for the query parameters:
        /// "05-03-Y" becomes "Y-03-05". dateStr, dateStp, id_vender and event_f must already be set
        /// by btnSearch_Click.
        /// </summary>
        private void Report_Show()
        {
            string dofr;
            string doto;

            dofr = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            dofr += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            dofr += Session["dateStr"].ToString().Trim().Substring(0, 2);

            doto = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            doto += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            doto += Session["dateStp"].ToString().Trim().Substring(0, 2);

            string vender = Session["id_vender"].ToString().Trim();

            ReportViewer1.Visible = true;            
            string query = "";            
            // Dropping the old data sources first keeps a previous report type's data from staying
            // bound when the path changes.
            ReportViewer1.LocalReport.DataSources.Clear();

            if (Session["event_f"] == "F1")
            {
                this.ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                this.ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/ForecastReport.rdlc");
                // Forecast rows from tb_planing_plan for this vendor with WorkOn = 1 and Date in
                // the inclusive BETWEEN range, whose StatusAck contains F1 but neither FC nor W;
                // No is a running row number.
                query = "SELECT ROW_NUMBER() OVER (ORDER BY Vender) AS No,"
                        + "Company,Vender,SANo,Item,Sequence,Plant,Qty,ArticleMat,MatNo,Description,Date,Unit,MRPControl,MRPName "
                        + "FROM dbo.tb_planing_plan "
                        + "WHERE Vender = @Vender AND WorkOn = 1 AND (Date BETWEEN @DateFrom"
                        + " AND @DateTo) AND StatusAck Like '%F1%' AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') ORDER BY Vender,SANo,Item,Sequence,Date";

                DataSetForecast dsForecast = GetData_Forecast(query, vender, dofr, doto);
                // The name given to ReportDataSource must match the data set name the .rdlc file
                // defines, or the report cannot bind its data.
                ReportDataSource reportDataSource = new ReportDataSource("DataSetForecast", dsForecast.Tables[0]);
                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(reportDataSource);  
            }
            else if (Session["event_f"] == "F2")
            {
                this.ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                this.ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/FirmReport.rdlc");
                // MP Firm rows from tb_planing_status with Status_ exactly 'F2', filtered on
                // MRP_Firm_Date_ within the range.
                query = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,Company_,VenderID_,SANo_,Item_,Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status " 
                      + "WHERE VenderID_ = @Vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom"
                      + " AND @DateTo) AND Status_ = 'F2' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%F2*%') AND NOT (Status_ Like '%W%') ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

                DataSetFirm dsFirm = GetData_Firm(query, vender, dofr, doto);
                ReportDataSource reportDataSource = new ReportDataSource("DataSetFirm", dsFirm.Tables[0]);
                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(reportDataSource);  
            }
            else //(Session["event_f"] == "F2*")
            {
                this.ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                this.ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/VenderFirmReport.rdlc");
                // Vender Firm rows with Status_ exactly 'F2*'; they carry the vendor's firm time,
                // date and quantity beside the MRP firm columns, yet the range still filters on
                // MRP_Firm_Date_.
                query = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,"
                        + "Company_,VenderID_,SANo_,Item_,Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ "
                        + "FROM dbo.tb_planing_status " 
                        + "WHERE VenderID_ = @Vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom"
                        + " AND @DateTo) AND Status_ = 'F2*' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

                DataSetVenderFirm dsVFirm = GetData_VenderFirm(query, vender, dofr, doto);
                ReportDataSource reportDataSource = new ReportDataSource("DataSetVenderFirm", dsVFirm.Tables[0]);
                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(reportDataSource);  
            }
        }

        /// <summary>
        /// Vendor and dates go in as SqlParameters, not into the SQL text; AddWithValue types them
        /// from the C# strings, so the dates reach the server as text. Fill opens and closes the
        /// closed connection itself.
        /// </summary>
        private DataSetForecast GetData_Forecast(string query, string vender, string dateFrom, string dateTo)
        {
            string strConnString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.AddWithValue("@Vender", vender);
            cmd.Parameters.AddWithValue("@DateFrom", dateFrom);
            cmd.Parameters.AddWithValue("@DateTo", dateTo);
            using (SqlConnection con = new SqlConnection(strConnString))
            {
                using (SqlDataAdapter sda = new SqlDataAdapter())
                {
                    cmd.Connection = con;
                    sda.SelectCommand = cmd;
                    using (DataSetForecast dsForecast = new DataSetForecast())
                    {
                        // Report_Show reads Tables[0], so the table filled here has to be the
                        // first table of the typed set.
                        sda.Fill(dsForecast, "DataTableForecast");
                        return dsForecast;
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as GetData_Forecast, filling DataTableFirm of DataSetFirm.
        /// </summary>
        private DataSetFirm GetData_Firm(string query, string vender, string dateFrom, string dateTo)
        {
            string strConnString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.AddWithValue("@Vender", vender);
            cmd.Parameters.AddWithValue("@DateFrom", dateFrom);
            cmd.Parameters.AddWithValue("@DateTo", dateTo);
            using (SqlConnection con = new SqlConnection(strConnString))
            {
                using (SqlDataAdapter sda = new SqlDataAdapter())
                {
                    cmd.Connection = con;
                    sda.SelectCommand = cmd;
                    using (DataSetFirm dsFirm = new DataSetFirm())
                    {
                        sda.Fill(dsFirm, "DataTableFirm");
                        return dsFirm;
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as GetData_Forecast, filling DataTableVFirm of DataSetVenderFirm.
        /// </summary>
        private DataSetVenderFirm GetData_VenderFirm(string query, string vender, string dateFrom, string dateTo)
        {
            string strConnString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.AddWithValue("@Vender", vender);
            cmd.Parameters.AddWithValue("@DateFrom", dateFrom);
            cmd.Parameters.AddWithValue("@DateTo", dateTo);
            using (SqlConnection con = new SqlConnection(strConnString))
            {
                using (SqlDataAdapter sda = new SqlDataAdapter())
                {
                    cmd.Connection = con;
                    sda.SelectCommand = cmd;
                    using (DataSetVenderFirm dsVFirm = new DataSetVenderFirm())
                    {
                        sda.Fill(dsVFirm, "DataTableVFirm");
                        return dsVFirm;
                    }
                }
            }
        }
        
        /// <summary>
        /// Emits a JavaScript alert that runs when the response loads. Every call uses the key
        /// "MessageBox" on the page type, and ClientScript emits only the first script registered
        /// under a given type and key, so one alert appears per response.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(),
            "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// A picked start date is written back as dd-MM-yyyy; in forecast mode it is snapped to day
        /// 01, to match the rule btnSearch_Click enforces.
        /// </summary>
        protected void Calendar_SelectionChanged(object sender, EventArgs e)
        {
            txtSearchDate.Text = Calendar.SelectedDate.ToString("dd-MM-yyyy");

            if (ddlF.SelectedIndex == 0)
                txtSearchDate.Text = "01" + txtSearchDate.Text.Substring(2);
        }

        /// <summary>
        /// In forecast mode the picked end date is replaced by the computed last day of start month
        /// + 7 (same wrap as in Page_Load), so the end picker only changes the range in the two
        /// Firm modes. txtSearchDate must already hold dd-MM-yyyy text here.
        /// </summary>
        protected void Calendar2_SelectionChanged(object sender, EventArgs e)
        {
            txtSearchDateLast.Text = Calendar2.SelectedDate.ToString("dd-MM-yyyy");
            if (ddlF.SelectedIndex == 0)
            {
                /////////////condition start
                int monthFM = 0;
                int yearFM = 0;

                if (Convert.ToInt16(txtSearchDate.Text.Substring(3, 2)) > 5)
                {
                    monthFM = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2));
                    yearFM = Convert.ToInt16(txtSearchDate.Text.Substring(6)) + 1;

                    if (monthFM == 6) monthFM = 1;
                    else if (monthFM == 7) monthFM = 2;
                    else if (monthFM == 8) monthFM = 3;
                    else if (monthFM == 9) monthFM = 4;
                    else if (monthFM == 10) monthFM = 5;
                    else if (monthFM == 11) monthFM = 6;
                    else monthFM = 7;
                }
                else
                {
                    monthFM = Convert.ToInt16(txtSearchDate.Text.Substring(3, 2)) + 7;
                    yearFM = Convert.ToInt16(txtSearchDate.Text.Substring(6));
                }

                int day = System.DateTime.DaysInMonth(yearFM, monthFM);
                string strMonth = monthFM.ToString();

                if (monthFM < 10)
                {
                    strMonth = "0" + monthFM.ToString();
                }

                txtSearchDateLast.Text = day.ToString() + "-" + strMonth + "-" + yearFM.ToString();
                /////////////condition end
            }
        }

        /// <summary>
        /// Month navigation is a postback and Page_Load hides the calendar again, so it is reshown
        /// to stay open while paging through months.
        /// </summary>
        protected void Calendar_VisibleMonthChanged(object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
        {
            Calendar.Visible = true;
        }

        protected void Calendar2_VisibleMonthChanged(object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
        {
            Calendar2.Visible = true;
        }

        protected void imgCalendar_Click(object sender, ImageClickEventArgs e)
        {
            Calendar.Visible = true;
        }

        protected void imgCalendar2_Click(object sender, ImageClickEventArgs e)
        {
            Calendar2.Visible = true;
        }

        /// <summary>
        /// Hides the viewer and unbinds its data so a report from an earlier search is not left
        /// showing after a failed check.
        /// </summary>
        private void ClearReport()
        {
            ReportViewer1.Visible = false;
            ReportViewer1.LocalReport.DataSources.Clear();
        }

        /// <summary>
        /// Splits text at its first two hyphens, reading it as yyyy-MM-dd: flag 0 gives the part
        /// after the second hyphen (day), 1 the middle part (month), any other value the part
        /// before the first (year). Example: "Y-03-05" with flag 1 gives "03".
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string chkDate = "";
            int charI = dat.IndexOf("-", 0);
            int charI2 = dat.IndexOf("-", charI + 1);

            if (flag == 0) //day
                chkDate = dat.Substring(charI2 + 1).Trim();
            else if (flag == 1) //month
                chkDate = dat.Substring(charI + 1, charI2 - (charI + 1)).Trim();
            else //year                
                chkDate = dat.Substring(0, charI).Trim();

            return chkDate;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy texts by year, then month, then day. Returns 1 when the start is
        /// earlier or equal and 0 only when it is later.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int chk = 1;
            int nMFrom = 0, nMTo = 0;

            // Convert.ToInt16 on a char yields its character code, not its digit: '0' is 48. Each
            // digit then carries the same +48 offset, so the weighted sum is 48 × 1111 = 53328
            // plus the numeric year; the constant cancels when two such sums are compared, so the
            // order still follows the real years.
            nMFrom = Convert.ToInt16(txtFrm[6]) * 1000 + Convert.ToInt16(txtFrm[7]) * 100 + Convert.ToInt16(txtFrm[8]) * 10 + Convert.ToInt16(txtFrm[9]);
            nMTo = Convert.ToInt16(txtTo[6]) * 1000 + Convert.ToInt16(txtTo[7]) * 100 + Convert.ToInt16(txtTo[8]) * 10 + Convert.ToInt16(txtTo[9]);

            if (nMFrom > nMTo)
                chk = 0;
            else if (nMFrom < nMTo)
                chk = 1;
            else   //same year, next check month
            {
                // Same character-code trick for the two month digits, with an offset of 48 × 11 =
                // 528 that cancels as well.
                nMFrom = Convert.ToInt16(txtFrm[3]) * 10 + Convert.ToInt16(txtFrm[4]);
                nMTo = Convert.ToInt16(txtTo[3]) * 10 + Convert.ToInt16(txtTo[4]);

                if (nMFrom > nMTo)
                    chk = 0;
                else if (nMFrom < nMTo)
                    chk = 1;
                else  //same month, next check day
                {
                    nMFrom = Convert.ToInt16(txtFrm[0]) * 10 + Convert.ToInt16(txtFrm[1]);
                    nMTo = Convert.ToInt16(txtTo[0]) * 10 + Convert.ToInt16(txtTo[1]);

                    if (nMFrom > nMTo)
                        chk = 0;
                    else if (nMFrom < nMTo)
                        chk = 1;
                }
            }

            return chk;
        }

        /// <summary>
        /// Compares a dd-MM-yyyy text with today's year and month, ignoring the day: returns 1 when
        /// the text's month is the current month or later, 0 when it is earlier.
        /// </summary>
        private int CheckSysDate_FromTxtbox(string txtFrm)
        {
            string strDate = System.DateTime.Now.ToString("dd-MM-yyyy");
            int pass = 1;
            int nMFrm = 0, nMTo = 0;

            // Weighted character codes as in CheckCalandar_FromTxtbox; the constant offset cancels
            // between the two sums.
            nMFrm = Convert.ToInt16(txtFrm[6]) * 1000 + Convert.ToInt16(txtFrm[7]) * 100 + Convert.ToInt16(txtFrm[8]) * 10 + Convert.ToInt16(txtFrm[9]);
            nMTo = Convert.ToInt16(strDate[6]) * 1000 + Convert.ToInt16(strDate[7]) * 100 + Convert.ToInt16(strDate[8]) * 10 + Convert.ToInt16(strDate[9]);

            if (nMFrm > nMTo)
                pass = 1;
            else if (nMFrm < nMTo)
                pass = 0;
            else
            {
                nMFrm = Convert.ToInt16(txtFrm[3]) * 10 + Convert.ToInt16(txtFrm[4]);
                nMTo = Convert.ToInt16(strDate[3]) * 10 + Convert.ToInt16(strDate[4]);

                if (nMFrm >= nMTo)
                    pass = 1;
                else if (nMFrm < nMTo)
                    pass = 0;
            }             

            return pass;
        }

        /// <summary>
        /// Adds thousands separators to the integer part and keeps any fraction unchanged:
        /// "1234567.50" becomes "1,234,567.50".
        /// </summary>
        protected static string Text_Qty(string data)
        {
            string dat = "";
            // Only the part before the first "." gets separators; the fraction is appended again
            // at the end.
            if (data.IndexOf(".", 0) != -1)
            {
                dat = data.Substring(0, data.IndexOf(".", 0));
            }
            else
            {
                dat = data;
            }
            int i = 0;
            char[] dd = dat.ToCharArray();
            string results = "";
            // Walks the digits from the right, appending a comma after every third one unless it
            // is the leftmost. Example: "1234567" builds "765,432,1".
            for (int k = dat.Length - 1; k >= 0; k--)
            {
                i = i + 1;
                results += dd[k].ToString();

                if (k != 0 && ((i % 3) == 0))//เช็คการใส่ลูกน้ำเเละไม่เกิน 3
                {
                    results += ",";
                }
            }
            dat = "";
            // Reversing the built text restores reading order: "765,432,1" becomes "1,234,567".
            for (int l = results.Length - 1; l >= 0; l--)
            {
                dat += results[l].ToString();
            }
            //รวม จุด (.)
            if (data.IndexOf(".", 0) != -1)
            {
                // Reattaches the original fraction, dot included, from the unmodified input.
                data = dat + data.Substring(data.IndexOf(".", 0));
            }
            else
            {
                data = dat;

            }
            return data;
        }
    }
}
