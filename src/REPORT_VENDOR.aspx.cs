/*
 * Serves the vendor's own view of the completed-invoice report. The vendor code always comes from
 * the logged-in user's ULogin session value, and no MRP or plant filter applies. Page_Load resets
 * shared session keys when the user arrives from another page, fills both date boxes with today,
 * and lets only LEVELS "0" with TYPES "P" through. Calendar controls fill the date boxes.
 * btnSearch_Click validates them and pads the vendor code, then Report_Show queries
 * dbo.tb_planing_status through GetData_VenderInvoice and binds the rows to
 * VenderInvoiceReport.rdlc.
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
using System.Collections.Generic;

namespace edicenter
{
    public partial class report_invoice_vender : System.Web.UI.Page
    {
        private Function obj_new = new Function();
        SqlConnection objConn = new System.Data.SqlClient.SqlConnection();
        SqlCommand objCmd = new System.Data.SqlClient.SqlCommand();
        public ArrayList valueTB = new ArrayList();
        public ArrayList valueSH = new ArrayList();
        public int cntTB = 0;
        public string flagFunc = "";
        public int bfUpAll = 0;
        /// <summary>
        /// Today's date in dd-MM-yyyy, fixed when the page object is built for the request and used
        /// as the default for both date boxes.
        /// </summary>
        string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// Login vendor code padded to ten characters by btnSearch_Click.
        /// </summary>
        string VenderID = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            bfUpAll = 0;
            // The calendars are hidden at the start of every request. The image-button and
            // month-change handlers run after Page_Load and show one again, so a picker stays open
            // only for the request that asked for it.
            Calendar.Visible = false;
            Calendar2.Visible = false;
            // The vendor box only displays the login code; searches read Session["ULogin"], never
            // the box.
            txtVender.ReadOnly = true;
            txtVender.BackColor = System.Drawing.Color.LightGray;
            try
            {
                // Coming from a page other than main or this one resets the shared keys.
                // ClearToPage sets swPlanOrder to "1", so the defaults below run.
                if (Session["session_flow"] != "main" && Session["session_flow"] != "report_invoice_vender")
                    ClearToPage();

                Session["session_flow"] = "report_invoice_vender";

                // Runs on the first visit after a reset, and again whenever ddlF has no selection.
                // It adds the "Invoice Complete" choice, shows the login code and sets both dates
                // to today. A missing ULogin throws and ends in the redirect below.
                if (Session["swPlanOrder"] == "1")
                {
                    Session["swPlanOrder"] = "0";
                    Session["PagePlanUpload"] = "1";

                    ddlF.Items.Add("Invoice Complete");

                    txtVender.Text = Session["ULogin"].ToString();
                    txtSearchDate.Text = DateSearch;
                    txtSearchDateLast.Text = DateSearch;
                }
                else {
                    if (string.IsNullOrEmpty(ddlF.Text)) {
                        Session["swPlanOrder"] = "0";
                        Session["PagePlanUpload"] = "1";
                        ddlF.Items.Add("Invoice Complete");

                        txtVender.Text = Session["ULogin"].ToString();
                        txtSearchDate.Text = DateSearch;
                        txtSearchDateLast.Text = DateSearch;
                    }
                }
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }


            // A CheckMP_Confirm value of "0" reports a failed operation once, then the flag goes
            // back to "1".
            if (Session["CheckMP_Confirm"] == "0")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }
            try
            {
                string cc = Session["USNAME"].ToString();
                // Only LEVELS "0" with TYPES "P" may use this page. Any other pair, or a missing
                // USNAME, LEVELS or TYPES key that makes ToString throw, redirects to
                // Default.aspx.
                if (Session["LEVELS"].ToString() == "0" && Session["TYPES"].ToString() == "P")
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
        /// Resets the session keys shared with other pages and sets swPlanOrder to "1". SearchMRP,
        /// SearchPlant and id_plant keep any non-empty earlier value. VENDER and those three keys
        /// must exist, since ToString on a missing key throws and Page_Load answers with a
        /// redirect.
        /// </summary>
        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";

            Session["selectSA"] = "";
            Session["selectItem"] = "";
            if (string.IsNullOrEmpty(Session["SearchMRP"].ToString()))
                Session["SearchMRP"] = "";
            if (string.IsNullOrEmpty(Session["SearchPlant"].ToString()))
                Session["SearchPlant"] = "";
            if (string.IsNullOrEmpty(Session["id_plant"].ToString()))
                Session["id_plant"] = "";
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
        /// Validation runs in order: both dates long enough, start not after end, a login code
        /// present, then same month and year. Report_Show runs only when all of them pass. Every
        /// failure except the range-order one also hides the report.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            // Checked before anything is stored, so the later reads at fixed positions up to index
            // 9 find enough characters.
            if (txtSearchDate.Text.Length < 10 || txtSearchDateLast.Text.Length < 10)
            {
                ClearReport();
                ShowMessage("โปรดใส่ข้อมูลวันเดือนปีให้ถูกต้อง", this.Page);
                return;
            }

            Session["dateStr"] = txtSearchDate.Text;
            Session["dateStp"] = txtSearchDateLast.Text;

            int Get_Check_SDate;

            // The filter comes from the session login, and the box is rewritten with it so the
            // display matches what is searched.
            string venderLogin = Session["ULogin"].ToString().Trim();
            txtVender.Text = venderLogin;

            // Leading zeros fill the code up to ten characters, so "12345" becomes "0000012345".
            // Codes of ten or more characters are used unchanged.
            if (venderLogin.Length < 10)
            {
                int j = 10 - venderLogin.Length;
                string mv = "";

                for (int i = 0; i < j; i++)
                {
                    mv = mv + "0";
                }

                VenderID = mv + venderLogin;
            }
            else
            {
                VenderID = venderLogin;
            }

            Session["id_vender"] = VenderID;

            // Index 0 is the "Invoice Complete" entry, and event_f "F2*I" is the only value
            // Report_Show acts on.
            if (ddlF.SelectedIndex == 0)
            {
                Session["event_f"] = "F2*I";
            }

            // A result of 0 means the start date is later than the end date.
            Get_Check_SDate = CheckCalandar_FromTxtbox(txtSearchDate.Text, txtSearchDateLast.Text);

            if (Get_Check_SDate == 0)
            {
                ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
            }
            else
            {
                // An empty login code stops the search with an alert and a hidden report.
                if (venderLogin != "")
                {
                    // The search must stay within one month of one year.
                    if ((txtSearchDate.Text.Substring(3, 2) != txtSearchDateLast.Text.Substring(3, 2)) || (txtSearchDate.Text.Substring(6, 4) != txtSearchDateLast.Text.Substring(6, 4)))
                    {
                        ClearReport();
                        ShowMessage("อนุญาตให้เลือกโหลด Invoice Complete โดยต้องไม่เลือกโหลดข้ามเดือนกัน", this.Page);
                    }
                    else
                    {
                        Report_Show();
                    }
                }
                else
                {
                    ClearReport();
                    ShowMessage("ตอนนี้อยู่ในช่วงทดสอบระบบ คุณต้องใส่รหัส Vender แต่เมื่อระบบเปิดใช้งานสมบูรณ์จะระบุ MPR และ Plant จากข้อมูลของ ID ที่ LogIn จากนั้นทำการค้นหา Vender", this.Page);
                }
            }
        }

        /// <summary>
        /// Reorders both session dates from dd-MM-yyyy to yyyy-MM-dd by slicing fixed positions,
        /// then runs the completed-invoice query for the padded login vendor only. When event_f is
        /// not "F2*I", the viewer is made visible with its sources cleared and nothing new is
        /// bound.
        /// </summary>
        private void Report_Show()
        {
            string StrDateSearch = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            StrDateSearch += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            StrDateSearch += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string StpDateSearch = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            StpDateSearch += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            StpDateSearch += Session["dateStp"].ToString().Trim().Substring(0, 2);

            ReportViewer1.Visible = true;

            string selCmd = "";
            ReportViewer1.LocalReport.DataSources.Clear();

            if (Session["event_f"] == "F2*I")
            {
                ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/VenderInvoiceReport.rdlc");
                // Keeps rows with WorkOn_ = 1, Status_ exactly 'F2*', a non-null Invoice_ and an
                // MRP_Firm_Date_ inside the inclusive range, numbered by ROW_NUMBER. The vendor
                // code and both dates are passed as parameters.
                selCmd = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,Invoice_,Company_,VenderID_,SANo_,Item_";
                selCmd += ",Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_";
                selCmd += ",Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status";
                selCmd += " WHERE VenderID_ = @VenderID";
                selCmd += " AND WorkOn_ = 1";
                selCmd += " AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo)";
                selCmd += " AND Status_ = 'F2*'";
                selCmd += " AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND Invoice_ IS NOT NULL";
                selCmd += " ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

                DataSetVenderInvoice dsInvoice = GetData_VenderInvoice(selCmd,
                    new SqlParameter("@VenderID", Session["id_vender"].ToString().Trim()),
                    new SqlParameter("@DateFrom", StrDateSearch),
                    new SqlParameter("@DateTo", StpDateSearch));
                // The source name must equal the dataset name in the RDLC for the report to bind
                // these rows.
                Microsoft.Reporting.WebForms.ReportDataSource datasource_reports = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetVenderInvoice", dsInvoice.Tables[0]);
                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(datasource_reports);
            }
        }

        /// <summary>
        /// Loads the query result into the DataTableVInvoice table of a new DataSetVenderInvoice.
        /// Fill opens and closes the connection by itself, and the using blocks dispose the
        /// connection and adapter on return.
        /// </summary>
        private DataSetVenderInvoice GetData_VenderInvoice(string query, params SqlParameter[] parameters)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;

            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.AddRange(parameters);
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlDataAdapter sda = new SqlDataAdapter())
                {
                    cmd.Connection = con;
                    sda.SelectCommand = cmd;
                    using (DataSetVenderInvoice dsInvoice = new DataSetVenderInvoice())
                    {
                        sda.Fill(dsInvoice, "DataTableVInvoice");
                        return dsInvoice;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a startup alert under the fixed key "MessageBox". ASP.NET registers one script per
        /// type and key, so a second message in the same request is dropped.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// Writes the picked date in dd-MM-yyyy, the form that btnSearch_Click and Report_Show
        /// slice by position.
        /// </summary>
        protected void Calendar_SelectionChanged(object sender, EventArgs e)
        {
            txtSearchDate.Text = Calendar.SelectedDate.ToString("dd-MM-yyyy");
        }

        protected void Calendar2_SelectionChanged(object sender, EventArgs e)
        {
            txtSearchDateLast.Text = Calendar2.SelectedDate.ToString("dd-MM-yyyy");
        }

        /// <summary>
        /// Keeps the calendar shown while the user pages through months, since Page_Load hides it
        /// on each postback.
        /// </summary>
        protected void Calendar_VisibleMonthChanged(object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
        {
            Calendar.Visible = true;
        }

        protected void Calendar2_VisibleMonthChanged(object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
        {
            Calendar2.Visible = true;
        }

        /// <summary>
        /// Opens the start-date picker for this response only.
        /// </summary>
        protected void imgCalendar_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            Calendar.Visible = true;
        }

        protected void imgCalendar2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            Calendar2.Visible = true;
        }

        /// <summary>
        /// Hides the viewer and clears its sources, so no earlier result stays on screen after a
        /// refused search.
        /// </summary>
        private void ClearReport()
        {
            ReportViewer1.Visible = false;
            ReportViewer1.LocalReport.DataSources.Clear();
        }

        /// <summary>
        /// Returns the text after the second dash for flag 0, between the dashes for flag 1, and
        /// before the first dash for any other flag. For dd-MM-yyyy that gives year, month and day.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string n = "";
            int first = dat.IndexOf("-", 0);
            int last = dat.IndexOf("-", first + 1);

            if (flag == 0)
                n = dat.Substring(last + 1).Trim();
            else if (flag == 1)
                n = dat.Substring(first + 1, last - (first + 1)).Trim();
            else
                n = dat.Substring(0, first).Trim();

            return n;
        }

        /// <summary>
        /// Returns 0 when the first dd-MM-yyyy date is later than the second, and 1 when it is
        /// earlier or equal. It compares year, then month, then day. The character codes used as
        /// digits share a fixed offset, which cancels in each comparison.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int result_check = 1;
            int Datefrm = 0;
            int DateTo = 0;

            // Year digits at indexes 6–9, weighted 1000, 100, 10 and 1.
            Datefrm = ((int)txtFrm[6] * 1000) + ((int)txtFrm[7] * 100) + ((int)txtFrm[8] * 10) + ((int)txtFrm[9]);
            DateTo = ((int)txtTo[6] * 1000) + ((int)txtTo[7] * 100) + ((int)txtTo[8] * 10) + ((int)txtTo[9]);

            if (Datefrm > DateTo)
            {
                result_check = 0;
            }
            else if (Datefrm < DateTo)
            {
                result_check = 1;
            }
            else
            {
                // Same year: the month at indexes 3–4 decides.
                Datefrm = ((int)txtFrm[3] * 10) + ((int)txtFrm[4]);
                DateTo = ((int)txtTo[3] * 10) + ((int)txtTo[4]);

                if (Datefrm > DateTo)
                {
                    result_check = 0;
                }
                else if (Datefrm < DateTo)
                {
                    result_check = 1;
                }
                else
                {
                    // Same month: the day at indexes 0–1 decides, and equal days keep the result
                    // at 1.
                    Datefrm = ((int)txtFrm[0] * 10) + ((int)txtFrm[1]);
                    DateTo = ((int)txtTo[0] * 10) + ((int)txtTo[1]);

                    if (Datefrm > DateTo)
                        result_check = 0;
                    else if (Datefrm < DateTo)
                        result_check = 1;
                }
            }

            return result_check;
        }

        /// <summary>
        /// Checks a dd-MM-yyyy date against today at month granularity. It returns 1 for a later
        /// year, or for the same year with the same or a later month, and 0 for anything earlier.
        /// The day is ignored.
        /// </summary>
        private int CheckSysDate_FromTxtbox(string txtFrm)
        {
            string SysDate = System.DateTime.Now.ToString("dd-MM-yyyy");
            int result_check = 1;
            int Datefrm = 0;
            int DateTo = 0;

            Datefrm = ((int)txtFrm[6] * 1000) + ((int)txtFrm[7] * 100) + ((int)txtFrm[8] * 10) + ((int)txtFrm[9]);
            DateTo = ((int)SysDate[6] * 1000) + ((int)SysDate[7] * 100) + ((int)SysDate[8] * 10) + ((int)SysDate[9]);

            if (Datefrm > DateTo)
            {
                result_check = 1;
            }
            else if (Datefrm < DateTo)
            {
                result_check = 0;
            }
            else
            {
                Datefrm = ((int)txtFrm[3] * 10) + ((int)txtFrm[4]);
                DateTo = ((int)SysDate[3] * 10) + ((int)SysDate[4]);

                if (Datefrm >= DateTo)
                {
                    result_check = 1;
                }
                else if (Datefrm < DateTo)
                {
                    result_check = 0;
                }
            }

            return result_check;
        }

        /// <summary>
        /// Adds comma separators to the integer part of a numeric string and keeps the fraction, so
        /// "1234567.50" becomes "1,234,567.50".
        /// </summary>
        protected static string Text_Qty(string data)
        {
            string dat_frt = "";
            if (data.IndexOf(".", 0) != -1)
            {
                dat_frt = data.Substring(0, data.IndexOf(".", 0));
            }
            else
            {
                dat_frt = data;
            }

            int cunt_txt = 0;
            char[] dat_txt_ch = dat_frt.ToCharArray();
            string d_txt_ch = "";

            // Builds the digits reversed with a comma after every third one, giving "765,432,1"
            // for "1234567". The i != 0 test prevents a leading comma when the digit count is a
            // multiple of three.
            for (int i = dat_frt.Length - 1; i >= 0; i--)
            {
                cunt_txt++;
                d_txt_ch = d_txt_ch + dat_txt_ch[i].ToString();

                if (i != 0 && cunt_txt % 3 == 0)
                {
                    d_txt_ch = d_txt_ch + ",";
                }
            }


            dat_frt = "";
            for (int i = d_txt_ch.Length - 1; i >= 0; i--)
            {
                dat_frt = dat_frt + d_txt_ch[i].ToString();
            }

            // Appends the original fraction, dot included, after the regrouped integer part.
            if (data.IndexOf(".", 0) != -1)
            {
                data = dat_frt + data.Substring(data.IndexOf(".", 0));
            }
            else
            {
                data = dat_frt;
            }

            return data;
        }
    } // [ END Class ]
}
