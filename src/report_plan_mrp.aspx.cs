/*
 * Lets a planning user choose a plan type (forecast, MP firm or vendor firm), an MRP controller, a
 * plant, an optional vendor and a dd-MM-yyyy date range, then shows the matching planning rows in
 * a local ReportViewer report. Page_Load builds the date range from the posted _dateFrm/_dateTo
 * fields, resets session state when the user arrives from another page, fills the type list on the
 * first visit and checks the user's level and type session keys. btnSearch_Click validates the
 * input and the date rules, stores the search in Session, and calls Report_Show or
 * Report_ShowForStore. Those methods read the stored values back, build SQL parameters through
 * SearchParameters and load a typed DataSet through one of the GetData methods. tdatefrm and
 * tdateto are set only in Page_Load, so the click handler depends on Page_Load having run earlier
 * in the same request.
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

namespace edicenter
{
    public partial class report_plan_mrp : System.Web.UI.Page
    {
        Function obj_new = new Function();
        System.Data.SqlClient.SqlConnection objConn = new System.Data.SqlClient.SqlConnection();
        System.Data.SqlClient.SqlCommand objCmd = new System.Data.SqlClient.SqlCommand();

        public ArrayList valueTB = new ArrayList();
        public ArrayList valueSH = new ArrayList();
        public int cntTB = 0;
        public String flagFunc = "";
        public int bfUpAll = 0;
        /// <summary>
        /// Today's date as dd-MM-yyyy, taken when the page instance is built for each request; its
        /// month and year seed the default forecast window on a first visit.
        /// </summary>
        String DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// Ten-character vendor code that btnSearch_Click builds by left-padding the typed value
        /// with zeros; it stays empty when no vendor is entered.
        /// </summary>
        String VenderID = "";

        /// <summary>
        /// Search start date in dd-MM-yyyy form. It is not kept between requests, so Page_Load must
        /// rebuild it from the posted form field or from today's date before any click handler
        /// reads it.
        /// </summary>
        protected string tdatefrm { get; set; }

        /// <summary>
        /// Search end date in dd-MM-yyyy form, rebuilt on every request like tdatefrm; for
        /// forecasts it is overwritten with the last day of the computed end month.
        /// </summary>
        protected string tdateto { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The server-side date pickers are hidden on every request; the dates come from the
            // posted _dateFrm and _dateTo fields instead.
            txtSearchDate.Visible = false; imgCalendar.Visible = false; Calendar.Visible = false;
            txtSearchDateLast.Visible = false; imgCalendar2.Visible = false; Calendar2.Visible = false;
            bfUpAll = 0;

            Calendar.Visible = false;
            Calendar2.Visible = false;

            // Both posted dates must be present; otherwise tdatefrm and tdateto stay null here and
            // may be filled by the first-visit branch below.
            if (!string.IsNullOrEmpty(Request.Form["_dateFrm"]) && !string.IsNullOrEmpty(Request.Form["_dateTo"]))
            {
                tdatefrm = Request.Form["_dateFrm"].ToString();
                tdateto = Request.Form["_dateTo"].ToString();
                // For the forecast type (index 0) the start day is forced to 01 and the month and
                // year are kept, so "15-03-yyyy" becomes "01-03-yyyy".
                if (ddlF.SelectedIndex == 0) tdatefrm = "01" + tdatefrm.Substring(2);
                // เพิ่ม Condition ให้วันสุดท้าย เริ่มต้นที่เดือนปัจจุบัน and ไม่ เกิน 7 เดือน
                if (ddlF.SelectedIndex == 0)
                {
                    int msub = 0;
                    int msub2 = 0;

                    // The end month is the start month plus 7, wrapped into the next year: months
                    // 1 to 5 give 8 to 12 in the same year, and months 6 to 12 give 1 to 7 of the
                    // following year. Start month 3 ends in month 10 of the same year; start month
                    // 9 ends in month 4 of the next year.
                    if (Convert.ToInt16(tdatefrm.Substring(3, 2)) <= 5)
                    {
                        msub = Convert.ToInt16(tdatefrm.Substring(3, 2)) + 7;
                        msub2 = Convert.ToInt16(tdatefrm.Substring(6));
                    }
                    else
                    {
                        msub = Convert.ToInt16(tdatefrm.Substring(3, 2));
                        msub2 = Convert.ToInt16(tdatefrm.Substring(6)) + 1;
                        // This chain maps months 6 to 11 to 1 to 6, and its final else catches
                        // month 12, giving 7.
                        if (msub == 6) { msub = 1; }
                        else if (msub == 7) { msub = 2; }
                        else if (msub == 8) { msub = 3; }
                        else if (msub == 9) { msub = 4; }
                        else if (msub == 10) { msub = 5; }
                        else if (msub == 11) { msub = 6; }
                        else { msub = 7; }
                    }

                    // The end day is the length of the end month, so month 4 yields 30 and month 2
                    // yields 28 or 29 depending on msub2. The month is zero-padded to keep the
                    // dd-MM-yyyy shape that later Substring calls rely on.
                    int eday = DateTime.DaysInMonth(msub2, msub);
                    String edast = msub.ToString();
                    if (msub < 10) { edast = "0" + msub.ToString(); }

                    tdateto = eday.ToString() + "-" + edast + "-" + msub2.ToString();
                }
            }

            try
            {
                // Arriving from any page other than the main page or this page resets the session
                // search state before anything else runs.
                if (Session["session_flow"] != "main" && Session["session_flow"] != "report_plan_mrp")
                    ClearToPage();

                // The flow marker is set after the check, so postbacks of this page keep their
                // session state instead of being reset.
                Session["session_flow"] = "report_plan_mrp";

                // swPlanOrder is "1" after ClearToPage, which marks the first load of this page;
                // the flag is cleared so the type list is filled only once.
                if (Session["swPlanOrder"] == "1")
                {
                    Session["swPlanOrder"] = "0";

                    Session["PagePlanUpload"] = "1";

                    // Items are added in a fixed order, and every branch in this class identifies
                    // the type by SelectedIndex: 0 is forecast, 1 is MP firm and 2 is vendor firm.
                    ddlF.Items.Add("MP Forecast");
                    ddlF.Items.Add("MP Firm");
                    ddlF.Items.Add("Vender Firm");
                    txtVender.Text = "";
                    // A freshly filled DropDownList reports index 0, so the first visit always
                    // seeds the default forecast window from the current month.
                    if (ddlF.SelectedIndex == 0)
                    {
                        // Same window rule as for posted dates, but it starts from the first day
                        // of the current month.
                        tdatefrm = "01" + DateSearch.Substring(2);
                        int msub = 0;
                        int msub2 = 0;

                        if (Convert.ToInt16(tdatefrm.Substring(3, 2)) <= 5)
                        {
                            msub = Convert.ToInt16(tdatefrm.Substring(3, 2)) + 7;
                            msub2 = Convert.ToInt16(tdatefrm.Substring(6));
                        }
                        else
                        {
                            msub = Convert.ToInt16(tdatefrm.Substring(3, 2));
                            msub2 = Convert.ToInt16(tdatefrm.Substring(6)) + 1;
                            if (msub == 6) { msub = 1; }
                            else if (msub == 7) { msub = 2; }
                            else if (msub == 8) { msub = 3; }
                            else if (msub == 9) { msub = 4; }
                            else if (msub == 10) { msub = 5; }
                            else if (msub == 11) { msub = 6; }
                            else { msub = 7; }
                        }

                        int eday = DateTime.DaysInMonth(msub2, msub);
                        String edast = msub.ToString();
                        if (msub < 10) { edast = "0" + msub.ToString(); }

                        tdateto = eday.ToString() + "-" + edast + "-" + msub2.ToString();
                    }
                }
                else
                {
                    // An empty type list means the items are missing on this pass, so the list is
                    // refilled and the default forecast window is seeded again.
                    if (String.IsNullOrEmpty(ddlF.Text))
                    {
                        Session["swPlanOrder"] = "0";

                        Session["PagePlanUpload"] = "1";

                        ddlF.Items.Add("MP Forecast");
                        ddlF.Items.Add("MP Firm");
                        ddlF.Items.Add("Vender Firm");
                        txtVender.Text = "";
                        if (ddlF.SelectedIndex == 0)
                        {
                            tdatefrm = "01" + DateSearch.Substring(2);
                            int msub = 0;
                            int msub2 = 0;

                            if (Convert.ToInt16(tdatefrm.Substring(3, 2)) <= 5)
                            {
                                msub = Convert.ToInt16(tdatefrm.Substring(3, 2)) + 7;
                                msub2 = Convert.ToInt16(tdatefrm.Substring(6));
                            }
                            else
                            {
                                msub = Convert.ToInt16(tdatefrm.Substring(3, 2));
                                msub2 = Convert.ToInt16(tdatefrm.Substring(6)) + 1;
                                if (msub == 6) { msub = 1; }
                                else if (msub == 7) { msub = 2; }
                                else if (msub == 8) { msub = 3; }
                                else if (msub == 9) { msub = 4; }
                                else if (msub == 10) { msub = 5; }
                                else if (msub == 11) { msub = 6; }
                                else { msub = 7; }
                            }

                            int eday = DateTime.DaysInMonth(msub2, msub);
                            String edast = msub.ToString();
                            if (msub < 10) { edast = "0" + msub.ToString(); }

                            tdateto = eday.ToString() + "-" + edast + "-" + msub2.ToString();
                        }
                    }
                }
            }
            catch
            {
                // Any failure while setting up session state, such as a missing session key or a
                // malformed date string, sends the user back to the start page.
                Response.Redirect("Default.aspx");
            }

            // A CheckMP_Confirm value of "0" signals a failed action; the failure alert is shown
            // once and the flag is set back to "1".
            if (Session["CheckMP_Confirm"] == "0")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }

            try
            {
                // Reading USNAME throws when the user has no session, and the catch below turns
                // that into a redirect.
                string strSession = Session["USNAME"].ToString();
                // Only users whose TYPES is "P" and whose LEVELS is 1, 2 or 3 may stay on the
                // page; every other combination is redirected.
                if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P") { }
                else if (Session["LEVELS"].ToString() == "2" && Session["TYPES"].ToString() == "P") { }
                else if (Session["LEVELS"].ToString() == "1" && Session["TYPES"].ToString() == "P") { }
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
        /// Resets the session keys this page and its reports share to their starting values, and
        /// sets swPlanOrder to "1" so Page_Load treats the next pass as a first visit.
        /// </summary>
        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";

            Session["CheckMP_Confirm"] = "1";
            // VENDER must already be in Session; if it is missing, ToString throws and the catch
            // in Page_Load redirects to Default.aspx.
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";
            // Earlier MRP, plant and plant-id searches are kept when they hold text. These keys
            // must exist, because ToString on a missing key throws.
            if (String.IsNullOrEmpty(Session["SearchMRP"].ToString())) Session["SearchMRP"] = "";
            if (String.IsNullOrEmpty(Session["SearchPlant"].ToString())) Session["SearchPlant"] = "";
            if (String.IsNullOrEmpty(Session["id_plant"].ToString())) Session["id_plant"] = "";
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
        /// Validates the search form and shows the chosen report. The steps run in this order:
        /// store the dates, normalise the vendor code, record the type code, check the date format
        /// and order, then apply the per-type date rules and the MRP and plant requirements. Every
        /// rejection clears the report and shows an alert.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            // Report_Show and Report_ShowForStore read the range back from these session keys, not
            // from the properties.
            Session["dateStr"] = tdatefrm;
            Session["dateStp"] = tdateto;

            int count = 0;
            if (txtVender.Text.Trim().Length > 0)
            {
                // Vendor codes shorter than 10 characters are left-padded with zeros, so "12345"
                // becomes "0000012345"; longer input is used as typed after trimming. An empty box
                // leaves the search open to all vendors.
                if (txtVender.Text.Trim().Length < 10)
                {
                    int cn = 10 - (txtVender.Text.Trim().Length);
                    String prefix = "";
                    for (int i = 0; i < cn; i++)
                    {
                        prefix += "0";
                    }
                    VenderID = prefix + txtVender.Text.Trim();
                }
                else
                {
                    VenderID = txtVender.Text.Trim();
                }
            }
            else
            {
                VenderID = "";
            }

            Session["id_vender_search"] = VenderID;

            Session["id_vender"] = VenderID;
            // Type codes stored for Report_Show: F1 for forecast, F2 for MP firm and F2* for
            // vendor firm.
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

            // Both dates must be at least 10 characters long (dd-MM-yyyy), because
            // CheckCalandar_FromTxtbox and the Substring calls below index up to position 9.
            if ((tdatefrm ?? "").Length < 10 || (tdateto ?? "").Length < 10)
            {
                ClearReport();
                ShowMessage("โปรดใส่ข้อมูลวันเดือนปีให้ถูกต้อง", this.Page);
                return;
            }

            // Returns 0 only when the start date is later than the end date; equal dates pass.
            count = CheckCalandar_FromTxtbox(tdatefrm, tdateto);

            if (count == 0)
            {
                ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
            }
            else
            {
                // When both the MRP controller and the plant are given, all three report types are
                // allowed.
                if (txtMrpControl.Text != "" && txtPlant.Text != "")
                {
                    if (ddlF.SelectedIndex == 0) // Forecast
                    {
                        // Recomputes the allowed forecast end from the start month (plus 7 months,
                        // last day) and shows the report only when the requested end matches it
                        // exactly.
                        tdatefrm = "01" + tdatefrm.Substring(2);

                        int msub = 0;
                        int msub2 = 0;

                        if (Convert.ToInt16(tdatefrm.Substring(3, 2)) <= 5)
                        {
                            msub = Convert.ToInt16(tdatefrm.Substring(3, 2)) + 7;
                            msub2 = Convert.ToInt16(tdatefrm.Substring(6));
                        }
                        else
                        {
                            msub = Convert.ToInt16(tdatefrm.Substring(3, 2));
                            msub2 = Convert.ToInt16(tdatefrm.Substring(6)) + 1;
                            if (msub == 6) { msub = 1; }
                            else if (msub == 7) { msub = 2; }
                            else if (msub == 8) { msub = 3; }
                            else if (msub == 9) { msub = 4; }
                            else if (msub == 10) { msub = 5; }
                            else if (msub == 11) { msub = 6; }
                            else { msub = 7; }
                        }

                        int eday = DateTime.DaysInMonth(msub2, msub);
                        String edast = msub.ToString();
                        if (msub < 10) { edast = "0" + msub.ToString(); }

                        string combine = eday.ToString() + "-" + edast + "-" + msub2.ToString();

                        // For forecasts Page_Load already rebuilt tdateto with this same rule, so
                        // a request whose dates came through Page_Load reaches Report_Show here.
                        if (combine == tdateto)
                        {
                            Report_Show();
                        }
                        else
                        {
                            ClearReport();
                            ShowMessage("อนุญาตให้โหลด Forecast วันแรกของเดือนปัจจุบันบวกอีก 7 เดือนล่วงหน้า", this.Page);
                        }
                    }
                    else if (ddlF.SelectedIndex == 1) // MP Firm
                    {
                        // Firm reports must start and end in the same month and year; the day
                        // parts may differ.
                        if (tdatefrm.Substring(3, 2) != tdateto.Substring(3, 2) || tdatefrm.Substring(6, 4) != tdateto.Substring(6, 4))
                        {
                            ClearReport();
                            ShowMessage("อนุญาตให้เลือกโหลด MP Firm โดยต้องไม่เลือกโหลดข้ามเดือนกัน", this.Page);
                        }
                        else
                        {
                            Report_Show();
                        }
                    }
                    else // Vender Firm
                    {
                        if (tdatefrm.Substring(3, 2) != tdateto.Substring(3, 2) || tdatefrm.Substring(6, 4) != tdateto.Substring(6, 4))
                        {
                            ClearReport();
                            ShowMessage("อนุญาตให้เลือกโหลด Vender Firm โดยต้องไม่เลือกโหลดข้ามเดือนกัน", this.Page);
                        }
                        else
                        {
                            Report_Show();
                        }
                    }
                }
                else if (txtPlant.Text != "")
                {
                    if (ddlF.SelectedIndex == 1) // MP Firm
                    {
                        if (tdatefrm.Substring(3, 2) != tdateto.Substring(3, 2) || tdatefrm.Substring(6, 4) != tdateto.Substring(6, 4))
                        {
                            ClearReport();
                            ShowMessage("อนุญาตให้เลือกโหลด MP Firm โดยต้องไม่เลือกโหลดข้ามเดือนกัน", this.Page);
                        }
                        else
                        {
                            Report_ShowForStore();
                        }
                    }
                    else
                    {
                        ClearReport();
                        ShowMessage("คุณต้องเลือกเฉพาะ MP Firm", this.Page);
                    }
                }
                else
                {
                    // Without a plant the search is refused, whatever the MRP controller box
                    // holds.
                    ClearReport();
                    ShowMessage("คุณต้องใส่รหัส MRP และ Plant", this.Page);
                }
            }
        }

        /// <summary>
        /// Loads one of three local report definitions and fills it from SQL. The event_f code
        /// chooses the table and report: F1 reads tb_planing_plan into ForecastReport, while F2 and
        /// F2* read tb_planing_status into FirmReport or VenderFirmReport. A non-empty
        /// id_vender_search adds a vendor filter. The final branch handles F2* without a vendor and
        /// any other code.
        /// </summary>
        private void Report_Show()
        {
            Session["SearchMRP"] = txtMrpControl.Text.Trim();
            Session["SearchPlant"] = txtPlant.Text.Trim();

            // Converts the stored dd-MM-yyyy strings to yyyy-MM-dd for the date parameters, so
            // "31-10-yyyy" becomes "yyyy-10-31".
            string go_date = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            go_date += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            go_date += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string lt_date = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            lt_date += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            lt_date += Session["dateStp"].ToString().Trim().Substring(0, 2);

            ReportViewer1.Visible = true;
            String strSQL = "";
            ReportViewer1.LocalReport.DataSources.Clear();
            // Forecast rows for one vendor: tb_planing_plan rows with WorkOn = 1 whose StatusAck
            // contains F1 but neither FC nor W, inside the date range, for the MRP controller and
            // plant.
            if (Session["event_f"] == "F1" && !String.IsNullOrEmpty(Session["id_vender_search"].ToString()))
            {
                ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/ForecastReport.rdlc");
                strSQL = "SELECT ROW_NUMBER() OVER (ORDER BY Vender) AS No,Company,Vender,SANo,Item,Sequence,Plant,Qty,ArticleMat,MatNo,Description,Date,Unit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Vender = @Vender AND WorkOn = 1 AND (Date BETWEEN @DateFrom AND @DateTo) AND StatusAck Like '%F1%' AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') AND MRPControl = @MRPControl AND Plant = @Plant ORDER BY Vender,SANo,Item,Sequence,Date";

                DataSetForecast dataset = GetData_Forecast(strSQL, SearchParameters(go_date, lt_date));
                // The data source name must match the dataset name defined in ForecastReport.rdlc,
                // or the report cannot bind the rows.
                Microsoft.Reporting.WebForms.ReportDataSource datasource = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetForecast", dataset.Tables[0]);

                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(datasource);
            }
            else if (Session["event_f"] == "F1" && String.IsNullOrEmpty(Session["id_vender_search"].ToString()))
            {
                ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/ForecastReport.rdlc");
                strSQL = "SELECT ROW_NUMBER() OVER (ORDER BY Vender) AS No,Company,Vender,SANo,Item,Sequence,Plant,Qty,ArticleMat,MatNo,Description,Date,Unit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE WorkOn = 1 AND (Date BETWEEN @DateFrom AND @DateTo) AND StatusAck Like '%F1%' AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') AND MRPControl = @MRPControl AND Plant = @Plant ORDER BY Vender,SANo,Item,Sequence,Date";

                DataSetForecast dataset = GetData_Forecast(strSQL, SearchParameters(go_date, lt_date));
                Microsoft.Reporting.WebForms.ReportDataSource datasource = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetForecast", dataset.Tables[0]);

                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(datasource);
            }
            else if (Session["event_f"] == "F2" && !String.IsNullOrEmpty(Session["id_vender_search"].ToString()))
            {
                ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/FirmReport.rdlc");
                strSQL = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,Company_,VenderID_,SANo_,Item_,Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @Vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND Status_ = 'F2' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%F2*%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

                DataSetFirm dataset = GetData_Firm(strSQL, SearchParameters(go_date, lt_date));
                Microsoft.Reporting.WebForms.ReportDataSource datasource = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetFirm", dataset.Tables[0]);

                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(datasource);
            }
            else if (Session["event_f"] == "F2" && String.IsNullOrEmpty(Session["id_vender_search"].ToString()))
            {
                ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/FirmReport.rdlc");
                strSQL = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,Company_,VenderID_,SANo_,Item_,Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND Status_ = 'F2' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%F2*%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

                DataSetFirm dataset = GetData_Firm(strSQL, SearchParameters(go_date, lt_date));
                Microsoft.Reporting.WebForms.ReportDataSource datasource = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetFirm", dataset.Tables[0]);

                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(datasource);
            }
            else if (Session["event_f"] == "F2*" && !String.IsNullOrEmpty(Session["id_vender_search"].ToString()))
            {
                ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/VenderFirmReport.rdlc");
                strSQL = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,Company_,VenderID_,SANo_,Item_,Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @Vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND Status_ = 'F2*' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

                DataSetVenderFirm dataset = GetData_VenderFirm(strSQL, SearchParameters(go_date, lt_date));
                Microsoft.Reporting.WebForms.ReportDataSource datasource = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetVenderFirm", dataset.Tables[0]);

                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(datasource);
            }
            else
            {
                ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/VenderFirmReport.rdlc");
                strSQL = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,Company_,VenderID_,SANo_,Item_,Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND Status_ = 'F2*' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

                DataSetVenderFirm dataset = GetData_VenderFirm(strSQL, SearchParameters(go_date, lt_date));
                Microsoft.Reporting.WebForms.ReportDataSource datasource = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetVenderFirm", dataset.Tables[0]);

                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(datasource);
            }
        }

        /// <summary>
        /// Plant-wide MP firm report. It uses the same query as the F2 branch of Report_Show but
        /// drops the vendor and MRP controller filters, so firm rows of every vendor for the plant
        /// in the range are listed.
        /// </summary>
        private void Report_ShowForStore()
        {
            Session["SearchMRP"] = txtMrpControl.Text.Trim();
            Session["SearchPlant"] = txtPlant.Text.Trim();

            string go_date = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            go_date += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            go_date += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string lt_date = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            lt_date += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            lt_date += Session["dateStp"].ToString().Trim().Substring(0, 2);

            ReportViewer1.Visible = true;
            String strSQL = "";
            ReportViewer1.LocalReport.DataSources.Clear();

            ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
            ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/FirmReport.rdlc");
            strSQL = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,Company_,VenderID_,SANo_,Item_,Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND Status_ = 'F2' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%F2*%') AND NOT (Status_ Like '%W%') AND Plant_ = @Plant ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

            DataSetFirm dataset = GetData_Firm(strSQL, SearchParameters(go_date, lt_date));
            Microsoft.Reporting.WebForms.ReportDataSource datasource = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetFirm", dataset.Tables[0]);

            ReportViewer1.LocalReport.DataSources.Clear();
            ReportViewer1.LocalReport.DataSources.Add(datasource);
        }

        private System.Data.SqlClient.SqlParameter[] SearchParameters(string go_date, string lt_date)
        {
            return new System.Data.SqlClient.SqlParameter[]
            {
                new System.Data.SqlClient.SqlParameter("@Vender", Convert.ToString(Session["id_vender_search"]).Trim()),
                new System.Data.SqlClient.SqlParameter("@DateFrom", go_date),
                new System.Data.SqlClient.SqlParameter("@DateTo", lt_date),
                new System.Data.SqlClient.SqlParameter("@MRPControl", Convert.ToString(Session["SearchMRP"])),
                new System.Data.SqlClient.SqlParameter("@Plant", Convert.ToString(Session["SearchPlant"]))
            };
        }

        /// <summary>
        /// Runs the query with the DBConnection connection string and fills the DataTableForecast
        /// table of the typed forecast DataSet; SqlDataAdapter.Fill opens and closes the connection
        /// itself. Callers read Tables[0], so that table must be the first one in the DataSet.
        /// </summary>
        DataSetForecast GetData_Forecast(string query, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            string strConnString = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query);
            cmd.Parameters.AddRange(parameters);
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(strConnString))
            {
                using (System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter())
                {
                    cmd.Connection = con;
                    sda.SelectCommand = cmd;
                    using (DataSetForecast dsVendors = new DataSetForecast())
                    {
                        sda.Fill(dsVendors, "DataTableForecast");
                        return dsVendors;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as GetData_Forecast, but it fills DataTableFirm of the typed firm DataSet.
        /// </summary>
        DataSetFirm GetData_Firm(string query, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            string strConnString = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query);
            cmd.Parameters.AddRange(parameters);
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(strConnString))
            {
                using (System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter())
                {
                    cmd.Connection = con;
                    sda.SelectCommand = cmd;
                    using (DataSetFirm dsVendors = new DataSetFirm())
                    {
                        sda.Fill(dsVendors, "DataTableFirm");
                        return dsVendors;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern again, filling DataTableVFirm of the typed vendor-firm DataSet.
        /// </summary>
        DataSetVenderFirm GetData_VenderFirm(string query, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            string strConnString = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(query);
            cmd.Parameters.AddRange(parameters);
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(strConnString))
            {
                using (System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter())
                {
                    cmd.Connection = con;
                    sda.SelectCommand = cmd;
                    using (DataSetVenderFirm dsVendors = new DataSetVenderFirm())
                    {
                        sda.Fill(dsVendors, "DataTableVFirm");
                        return dsVendors;
                    }
                }
            }
        }

        /// <summary>
        /// Queues a browser alert that runs when the page loads. Because the key "MessageBox" is
        /// fixed, only the first message registered in a request is shown.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\'") + "');", true);
        }

        /// <summary>
        /// Has no body; the calendars are hidden on every Page_Load, so their selections never feed
        /// the search dates.
        /// </summary>
        protected void Calendar_SelectionChanged(object sender, EventArgs e)
        {

        }

        protected void Calendar2_SelectionChanged(object sender, EventArgs e)
        {

        }

        protected void Calendar_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {

        }

        protected void Calendar2_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {

        }

        protected void imgCalendar_Click(object sender, ImageClickEventArgs e)
        {

        }

        protected void imgCalendar2_Click(object sender, ImageClickEventArgs e)
        {

        }

        /// <summary>
        /// Hides the viewer and detaches its data so that a rejected search shows no rows from an
        /// earlier search.
        /// </summary>
        private void ClearReport()
        {
            ReportViewer1.Visible = false;

            ReportViewer1.LocalReport.DataSources.Clear();
        }

        /// <summary>
        /// Splits a dash-separated date on its first two dashes. Flag 0 returns the text after the
        /// second dash, flag 1 the text between the two dashes, and any other flag the text before
        /// the first dash. Parts can be any width, so single-digit days and months work too.
        /// </summary>
        string DecodeCalendar(int flag, string dat)
        {
            string str_Cut = "";

            int pos1 = dat.IndexOf("-", 0); int pos2 = dat.IndexOf("-", pos1 + 1);

            if (flag == 0) str_Cut = dat.Substring(pos2 + 1).Trim(); // year
            else if (flag == 1) str_Cut = dat.Substring(pos1 + 1, pos2 - (pos1 + 1)).Trim(); // month
            else str_Cut = dat.Substring(0, pos1).Trim(); // day

            return str_Cut;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy strings by year, then month, then day, using character codes
        /// weighted by place value. Each digit's code is its value plus 48, and the same constant
        /// offset appears on both sides, so the order matches the numeric one. Returns 0 when the
        /// start is later and 1 otherwise; for example, month 03 against month 11 in the same year
        /// gives 1.
        /// </summary>
        int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int ret = 1;

            int intFrm = 0; int intTo = 0;

            intFrm = (((int)txtFrm[6]) * 1000) + (((int)txtFrm[7]) * 100) + (((int)txtFrm[8]) * 10) + ((int)txtFrm[9]);
            intTo = (((int)txtTo[6]) * 1000) + (((int)txtTo[7]) * 100) + (((int)txtTo[8]) * 10) + ((int)txtTo[9]);
            if (intFrm > intTo)
            {
                ret = 0;
            }
            else if (intFrm < intTo)
            {
                ret = 1;
            }
            else
            {
                // Years are equal, so the month decides next, then the day; if all three parts
                // match, ret stays 1.
                intFrm = (((int)txtFrm[3]) * 10) + ((int)txtFrm[4]);
                intTo = (((int)txtTo[3]) * 10) + ((int)txtTo[4]);
                if (intFrm > intTo)
                {
                    ret = 0;
                }
                else if (intFrm < intTo)
                {
                    ret = 1;
                }
                else
                {
                    intFrm = (((int)txtFrm[0]) * 10) + ((int)txtFrm[1]);
                    intTo = (((int)txtTo[0]) * 10) + ((int)txtTo[1]);
                    if (intFrm > intTo)
                    {
                        ret = 0;
                    }
                    else if (intFrm < intTo)
                    {
                        ret = 1;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Checks whether a dd-MM-yyyy string falls in the current month or later. A later year
        /// returns 1 and an earlier year returns 0; within the same year the month decides, and the
        /// day is ignored.
        /// </summary>
        int CheckSysDate_FromTxtbox(string txtFrm)
        {
            string sysDate = DateTime.Now.ToString("dd-MM-yyyy");
            int ret = 1;

            int intFrm = 0; int intTo = 0;

            intFrm = (((int)txtFrm[6]) * 1000) + (((int)txtFrm[7]) * 100) + (((int)txtFrm[8]) * 10) + ((int)txtFrm[9]);
            intTo = (((int)sysDate[6]) * 1000) + (((int)sysDate[7]) * 100) + (((int)sysDate[8]) * 10) + ((int)sysDate[9]);
            if (intFrm > intTo)
            {
                ret = 1;
            }
            else if (intFrm < intTo)
            {
                ret = 0;
            }
            else
            {
                intFrm = (((int)txtFrm[3]) * 10) + ((int)txtFrm[4]);
                intTo = (((int)sysDate[3]) * 10) + ((int)sysDate[4]);
                // Same year: the current month or any later month returns 1.
                if (intFrm >= intTo)
                {
                    ret = 1;
                }
                else if (intFrm < intTo)
                {
                    ret = 0;
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds thousands separators to the integer part of a numeric string and keeps any
        /// fractional part unchanged. The integer digits are reversed with a comma after every
        /// third digit, then reversed back, so "1234567.50" becomes "1,234,567.50" and "999" stays
        /// "999".
        /// </summary>
        protected static string Text_Qty(string data)
        {
            string final = "";

            if (data.IndexOf(".", 0) != -1)
            {
                final = data.Substring(0, data.IndexOf(".", 0));
            }
            else
            {
                final = data;
            }
            int ii = 0;
            char[] ch = final.ToCharArray();
            String tmpdate = "";
            for (Int32 c = final.Length - 1; c >= 0; c--)
            {

                ii = ii + 1;
                tmpdate = tmpdate + ch[c].ToString();
                // No comma is added after the leftmost digit, which stops integer parts whose
                // length is a multiple of three from starting with a comma.
                if (c != 0)
                    if ((ii % 3) == 0) { tmpdate = tmpdate + ","; }
            }

            final = "";
            for (Int32 c = tmpdate.Length - 1; c >= 0; c--)
            {
                final = final + tmpdate[c].ToString();
            }

            if (data.IndexOf(".", 0) != -1)
            {
                data = final + data.Substring(data.IndexOf(".", 0));
            }
            else
            {
                data = final;
            }
            return data;
        }
    }
}
