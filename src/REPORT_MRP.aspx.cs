/*
 * Serves a report page that lists completed invoice lines from dbo.tb_planing_status for one MRP
 * controller and plant, optionally narrowed to one vendor. Page_Load resets shared session state
 * when the user arrives from another page, applies default dates of today, reads the posted
 * _dateFrm and _dateTo values into tdatefrm and tdateto, and redirects users whose LEVELS and
 * TYPES pair is not allowed. btnSearch_Click pads the vendor code and validates the range and the
 * required fields, then calls Report_Show. Report_Show builds a parameterized query, fills a typed
 * dataset through GetData_VenderInvoice and binds it to a local RDLC report. Session keys such as
 * dateStr, dateStp, event_f, SearchMRP and SearchPlant carry state between these steps.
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
    public partial class report_invoice_mrp : System.Web.UI.Page
    {
        private Function obj_new = new Function();
        /// <summary>
        /// Start of the search range as a dd-MM-yyyy string. Page_Load sets it from the posted
        /// _dateFrm field or to today's date when it applies defaults. Otherwise it stays null,
        /// which btnSearch_Click handles with ?? "".
        /// </summary>
        protected string tdatefrm { get; set; }
        /// <summary>
        /// End of the search range. It is filled the same way as tdatefrm, but from the posted
        /// _dateTo field.
        /// </summary>
        protected string tdateto { get; set; }
        SqlConnection objConn = new System.Data.SqlClient.SqlConnection();
        SqlCommand objCmd = new System.Data.SqlClient.SqlCommand();
        public ArrayList valueTB = new ArrayList();
        public ArrayList valueSH = new ArrayList();
        public int cntTB = 0;
        public string flagFunc = "";
        public int bfUpAll = 0;
        /// <summary>
        /// Today's date in dd-MM-yyyy, taken once when the page object is created for the request
        /// and used as the default for both ends of the range.
        /// </summary>
        string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// Vendor code left-padded with zeros to ten characters by btnSearch_Click.
        /// </summary>
        string VenderID = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Hides the server-side date boxes and calendars on every request, because on this
            // page the dates come from the posted _dateFrm and _dateTo form fields instead.
            txtSearchDate.Visible = false;
            imgCalendar.Visible = false;
            Calendar.Visible = false;
            txtSearchDateLast.Visible = false;
            imgCalendar2.Visible = false;
            Calendar2.Visible = false;
            bfUpAll = 0;

            Calendar.Visible = false;
            Calendar2.Visible = false;

            // Both fields must be non-empty before either is copied, so a post carrying only one
            // date changes neither property. The default branches below run afterwards and can
            // overwrite these values with today's date.
            if (!string.IsNullOrEmpty(Request.Form["_dateFrm"]) && (!string.IsNullOrEmpty(Request.Form["_dateTo"])))
            {
                tdatefrm = (string.IsNullOrEmpty(Request.Form["_dateFrm"])) ? "" : Request.Form["_dateFrm"];
                tdateto = (string.IsNullOrEmpty(Request.Form["_dateTo"])) ? "" : Request.Form["_dateTo"];
            }


            try
            {
                // Arriving from any page other than main or this one resets the shared session
                // keys. ClearToPage also sets swPlanOrder to "1", so the first-visit defaults
                // below are applied.
                if (Session["session_flow"] != "main" && Session["session_flow"] != "report_invoice_mrp")
                    ClearToPage();

                Session["session_flow"] = "report_invoice_mrp";

                // On the first visit after a reset, this branch clears the flag, sets both dates
                // to today and adds the "Invoice Complete" choice to ddlF. The else branch applies
                // the same defaults whenever ddlF still has no selected text.
                if (Session["swPlanOrder"] == "1")
                {
                    Session["swPlanOrder"] = "0";
                    Session["PagePlanUpload"] = "1";
                    tdatefrm = DateSearch;
                    tdateto = DateSearch;
                    ddlF.Items.Add("Invoice Complete");
                    txtVender.Text = "";
                }
                else {
                    if (string.IsNullOrEmpty(ddlF.Text)) {
                        Session["swPlanOrder"] = "0";
                        Session["PagePlanUpload"] = "1";
                        tdatefrm = DateSearch;
                        tdateto = DateSearch;
                        ddlF.Items.Add("Invoice Complete");
                        txtVender.Text = "";
                    }
                }
            }
            catch
            {
                // Any exception in the block above sends the user back to Default.aspx. One
                // example is ClearToPage calling ToString on a missing session key.
                Response.Redirect("Default.aspx");
            }


            // A CheckMP_Confirm value of "0" reports a failed operation. The alert is shown once,
            // and the flag is reset so later loads do not repeat it.
            if (Session["CheckMP_Confirm"] == "0")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }
            try
            {
                // Reading USNAME throws when no login is stored in the session, and the catch
                // below turns that into a redirect.
                string cc = Session["USNAME"].ToString();
                // Only TYPES "P" combined with LEVELS "1", "2" or "3" may stay on this page; every
                // other pair is redirected. The empty branches just let the request continue.
                if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P")
                {
                }
                else if (Session["LEVELS"].ToString() == "2" && Session["TYPES"].ToString() == "P")
                {
                }
                else if (Session["LEVELS"].ToString() == "1" && Session["TYPES"].ToString() == "P")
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
        /// Puts the session keys shared with other pages back to their starting values and sets
        /// swPlanOrder to "1" so Page_Load applies its first-visit defaults. SearchMRP, SearchPlant
        /// and id_plant keep any non-empty earlier value. If VENDER or any of those three keys is
        /// missing, ToString throws and Page_Load's catch redirects the user.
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
        /// Runs after Page_Load on the same postback, so tdatefrm and tdateto already hold the
        /// posted or default dates. The checks run in order: date length, start not after end, MRP
        /// and Plant present, then same month and year. Report_Show runs only when all of them
        /// pass. Every failure hides the report except the range-order one, which only shows an
        /// alert.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            Session["dateStr"] = tdatefrm;
            Session["dateStp"] = tdateto;

            int Get_Check_SDate;

            // Vendor codes shorter than ten characters are left-padded with zeros, so "12345"
            // becomes "0000012345". Longer codes are kept as trimmed, and an empty box means no
            // vendor filter.
            if (txtVender.Text.Trim().Length > 0)
            {
                if (txtVender.Text.Trim().Length < 10)
                {
                    int j = 10 - txtVender.Text.Trim().Length;
                    string mv = "";

                    for (int i = 0; i < j; i++)
                    {
                        mv = mv + "0";
                    }

                    VenderID = mv + txtVender.Text.Trim();
                }
                else
                {
                    VenderID = txtVender.Text.Trim();
                }
            }
            else {
                VenderID = "";
            }

            Session["id_vender_search"] = VenderID;
            Session["id_vender"] = VenderID;

            // Index 0 selects the invoice-complete query. For any other index, event_f keeps
            // whatever value the session already holds.
            if (ddlF.SelectedIndex == 0)
            {
                Session["event_f"] = "F2*I";
            }

            // Both dates need at least the ten characters of dd-MM-yyyy, because the later checks
            // and Report_Show read fixed positions up to index 9.
            if ((tdatefrm ?? "").Length < 10 || (tdateto ?? "").Length < 10)
            {
                ClearReport();
                ShowMessage("โปรดใส่ข้อมูลวันเดือนปีให้ถูกต้อง", this.Page);
                return;
            }

            // The result is 0 when the start date is later than the end date and 1 otherwise,
            // equal dates included.
            Get_Check_SDate = CheckCalandar_FromTxtbox(tdatefrm, tdateto);

            if (Get_Check_SDate == 0)
            {
                ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
            }
            else
            {
                if ((txtMrpControl.Text != "") && (txtPlant.Text != ""))
                {
                    // In dd-MM-yyyy, characters 3–4 hold the month and 6–9 the year, so any range
                    // that crosses into another month or year is refused.
                    if ((tdatefrm.Substring(3, 2) != tdateto.Substring(3, 2)) || (tdatefrm.Substring(6, 4) != tdateto.Substring(6, 4)))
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
                    ShowMessage("คุณต้องใส่รหัส MRP และ Plant", this.Page);
                }
            }
        }

        /// <summary>
        /// Saves the trimmed MRP and Plant values to the session, converts both session dates to
        /// yyyy-MM-dd and binds the query result to VenderInvoiceReport.rdlc. The two branches
        /// select the same columns under the same conditions. The first adds a VenderID_ filter
        /// when event_f is "F2*I" and a vendor code was entered. The second, used in every other
        /// case, lists every vendor for the MRP controller and plant.
        /// </summary>
        private void Report_Show()
        {
            Session["SearchMRP"] = txtMrpControl.Text.Trim();
            Session["SearchPlant"] = txtPlant.Text.Trim();

            // Slices the dd-MM-yyyy string by position: Substring(6) is the year, Substring(3, 2)
            // the month and Substring(0, 2) the day. The result, "dd-MM-yyyy" rearranged as
            // "yyyy-MM-dd", is passed to the BETWEEN comparison.
            string StrDateSearch = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            StrDateSearch += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            StrDateSearch += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string StpDateSearch = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            StpDateSearch += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            StpDateSearch += Session["dateStp"].ToString().Trim().Substring(0, 2);

            ReportViewer1.Visible = true;

            string selCmd = "";
            ReportViewer1.LocalReport.DataSources.Clear();

            if ((Session["event_f"] == "F2*I") && (!string.IsNullOrEmpty(Session["id_vender_search"].ToString())))
            {
                ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/VenderInvoiceReport.rdlc");
                // ROW_NUMBER gives each row a running No ordered by vendor. A row qualifies only
                // with WorkOn_ = 1, Status_ exactly 'F2*', a non-null Invoice_, an MRP_Firm_Date_
                // inside the inclusive range, and the requested MRP controller and plant. Every
                // user value goes in as a parameter.
                selCmd = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,Invoice_,Company_,VenderID_,SANo_,Item_";
                selCmd += ",Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_";
                selCmd += ",Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status";
                selCmd += " WHERE VenderID_ = @VenderID";
                selCmd += " AND WorkOn_ = 1";
                selCmd += " AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo)";
                selCmd += " AND Status_ = 'F2*'";
                selCmd += " AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND Invoice_ IS NOT NULL";
                selCmd += " AND MRP_Control_ = @MrpControl";
                selCmd += " AND Plant_ = @Plant";
                selCmd += " ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

                DataSetVenderInvoice dsInvoice = GetData_VenderInvoice(selCmd,
                    new SqlParameter("@VenderID", Session["id_vender_search"].ToString().Trim()),
                    new SqlParameter("@DateFrom", StrDateSearch),
                    new SqlParameter("@DateTo", StpDateSearch),
                    new SqlParameter("@MrpControl", Session["SearchMRP"].ToString()),
                    new SqlParameter("@Plant", Session["SearchPlant"].ToString()));
                // The name "DataSetVenderInvoice" must match the dataset name defined in the RDLC,
                // or the report cannot find its rows.
                Microsoft.Reporting.WebForms.ReportDataSource datasource_reports = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetVenderInvoice", dsInvoice.Tables[0]);
                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(datasource_reports);
            }
            else
            {
                // Same query without the vendor condition, used when no vendor code was entered or
                // event_f is not "F2*I".
                ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/VenderInvoiceReport.rdlc");
                selCmd = "SELECT ROW_NUMBER() OVER (ORDER BY VenderID_) AS No,Invoice_,Company_,VenderID_,SANo_,Item_";
                selCmd += ",Sequence_,Plant_,DocType_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_";
                selCmd += ",Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status";
                selCmd += " WHERE WorkOn_ = 1";
                selCmd += " AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo)";
                selCmd += " AND Status_ = 'F2*'";
                selCmd += " AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND Invoice_ IS NOT NULL";
                selCmd += " AND MRP_Control_ = @MrpControl";
                selCmd += " AND Plant_ = @Plant";
                selCmd += " ORDER BY VenderID_,SANo_,Item_,Sequence_,MRP_Firm_Date_";

                DataSetVenderInvoice dsInvoice = GetData_VenderInvoice(selCmd,
                    new SqlParameter("@DateFrom", StrDateSearch),
                    new SqlParameter("@DateTo", StpDateSearch),
                    new SqlParameter("@MrpControl", Session["SearchMRP"].ToString()),
                    new SqlParameter("@Plant", Session["SearchPlant"].ToString()));
                Microsoft.Reporting.WebForms.ReportDataSource datasource_reports = new Microsoft.Reporting.WebForms.ReportDataSource("DataSetVenderInvoice", dsInvoice.Tables[0]);
                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(datasource_reports);
            }
        }

        /// <summary>
        /// Runs a SELECT with the given parameters against the DBConnection connection string and
        /// returns the rows in a DataSetVenderInvoice, loaded into a table named DataTableVInvoice.
        /// SqlDataAdapter.Fill opens and closes the connection itself, and the using blocks dispose
        /// the connection and adapter when the method returns.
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
        /// Queues a browser alert that runs when the page loads. ASP.NET keeps only the first
        /// startup script for a given type and key, and the key is always "MessageBox", so only the
        /// first message of a request is shown.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// Left empty, because this page hides its calendar controls and takes its dates from
        /// posted form fields.
        /// </summary>
        protected void Calendar_SelectionChanged(object sender, EventArgs e)
        {
        }

        protected void Calendar2_SelectionChanged(object sender, EventArgs e)
        {
        }

        protected void Calendar_VisibleMonthChanged(object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
        {
        }

        protected void Calendar2_VisibleMonthChanged(object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
        {
        }

        protected void imgCalendar_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
        }

        protected void imgCalendar2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
        }

        /// <summary>
        /// Hides the viewer and drops its data sources, so a failed search does not show rows left
        /// from an earlier one.
        /// </summary>
        private void ClearReport()
        {
            ReportViewer1.Visible = false;
            ReportViewer1.LocalReport.DataSources.Clear();
        }

        /// <summary>
        /// Splits a date at its first two dashes. Flag 0 returns the part after the second dash, 1
        /// the middle part, and any other flag the part before the first dash. For dd-MM-yyyy these
        /// give yyyy, MM and dd.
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
        /// Compares two dd-MM-yyyy strings by fixed positions: year first, then month, then day. It
        /// returns 0 only when the start is later. Casting a char to int gives its character code
        /// ('0' to '9' are 48 to 57), so each weighted sum equals the digit value plus a fixed
        /// offset that cancels in the comparison.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int result_check = 1;
            int Datefrm = 0;
            int DateTo = 0;

            // Year from indexes 6–9, weighted 1000, 100, 10 and 1.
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
                // Years are equal, so compare the month at indexes 3–4.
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
                    // Months are equal too, so compare the day at indexes 0–1. An equal day leaves
                    // the result at 1.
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
        /// Compares a dd-MM-yyyy date with today. It returns 1 when the year is later, or when the
        /// year matches and the month is the current month or later; otherwise it returns 0. The
        /// day is never compared, so any day in the current month gives 1.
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
        /// Inserts thousands separators into the integer part of a numeric string and leaves any
        /// fraction as it is, so "1234567.50" becomes "1,234,567.50". An empty string comes back
        /// empty.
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

            // Walks from the last digit and adds a comma after every third one, building the text
            // reversed: "1234567" yields "765,432,1". The i != 0 test stops a leading comma, so
            // "123456" ends as "123,456" rather than ",123,456".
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
            // Reverses the built string back into reading order.
            for (int i = d_txt_ch.Length - 1; i >= 0; i--)
            {
                dat_frt = dat_frt + d_txt_ch[i].ToString();
            }

            // Reattaches the original fraction, including the dot.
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
