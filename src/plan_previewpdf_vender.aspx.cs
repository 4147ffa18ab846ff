/*
 * Shows one vendor's firmed shipping plan for a single scheduling agreement, ship date, ship time
 * and event, and lets a level-0, type-P user download the matching shipping-list and label PDFs or
 * an Excel export. Page_Load decodes the DC query value into session ShipDate and ShipTime, fills
 * the header labels from session values, and binds the matching tb_planing_status rows into the
 * repeater. It then tries to fetch, merge and show inline the shipping-list PDFs from FTP, and
 * serves Not_found.pdf when that fails. Static helpers turn each bound row into column text,
 * status text, colours and button visibility, falling back to underscore-suffixed column names
 * when the plain names are absent. Every FTP download path clears a per-SA, per-user work folder,
 * takes the distinct MRP/location pairs gathered in dataMRP and dataLocat, builds file names from
 * them and the session ship date and time, downloads each file, then zips the folder or merges the
 * files into one PDF.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;

using ClosedXML.Excel;
using System.Drawing;

using iTextSharp.text;
using iTextSharp.text.pdf;

using SAP.Middleware.Connector;

namespace edicenter
{
    /// <summary>
    /// ASP.NET creates a new instance of this page for each request, so the ArrayList fields start
    /// empty every time and hold only what the current request adds.
    /// </summary>
    public class plan_previewpdf_vender : System.Web.UI.Page
    {
        /// <summary>
        /// Server controls matched to the markup by ID; Page_Load hides the four download buttons
        /// on every request and BindData_New shows them again only when at least one row binds.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblCompany;
        protected System.Web.UI.WebControls.Label lblVenderID;
        protected System.Web.UI.WebControls.Label lblVender;
        protected System.Web.UI.WebControls.Label Label23;
        protected System.Web.UI.WebControls.Label lblSANo;
        protected System.Web.UI.WebControls.Label lblEvent;
        protected System.Web.UI.WebControls.Label lblRound;
        protected System.Web.UI.WebControls.Label lblDate;
        protected System.Web.UI.WebControls.Label lblTime;
        protected System.Web.UI.WebControls.Label lblResultSearch;
        protected System.Web.UI.WebControls.Button btnDLAll;
        protected System.Web.UI.WebControls.Button btnDLSH;
        protected System.Web.UI.WebControls.Button btnDLLB;
        protected System.Web.UI.WebControls.Button btnDLCommon;
        protected System.Web.UI.WebControls.Button btnPreview;
        protected System.Web.UI.WebControls.Repeater myRepeater;

        /// <summary>
        /// Helper that supplies the connection string (str_con), the local work-folder roots
        /// (VDI_FTPDir1..3, VDI_FTPDirShip), the FTP base paths and per-site FTP credentials, and
        /// the SAP calls SAPConnect and CheckVersion used below.
        /// </summary>
        private Function obj_new = new Function();
        /// <summary>
        /// BindData_New replaces both of these with fresh instances for its query and closes the
        /// connection once binding is done.
        /// </summary>
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();
        private ArrayList dataSA = new ArrayList();
        /// <summary>
        /// dataLocat and dataMRP are parallel lists. The nth location belongs with the nth MRP
        /// value, CheckLocation pairs them by index, so they must grow in step, with dataLocat at
        /// least as long as dataMRP.
        /// </summary>
        private ArrayList dataLocat = new ArrayList();
        private ArrayList dataMRP = new ArrayList();

        public string flagFunc = "";
        /// <summary>
        /// Reset to 0 at the start of Page_Load and again in BindData_New.
        /// </summary>
        public int bfUpAll = 0;

        private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");

        /// <summary>
        /// SAP connection parameters. runFilePDF replaces this with the value returned by
        /// obj_new.SAPConnect before it makes any CheckVersion call.
        /// </summary>
        RfcConfigParameters rfc = new RfcConfigParameters();

        protected void Page_Load(object sender, EventArgs e)
        {
            // checkPDF starts at "1". Any failure below or in runFilePDF sets it to "0", and the
            // check at the end of this method then serves Not_found.pdf instead of the merged
            // plan.
            Session["checkPDF"] = "1";
            int dupFolder = 0;
            bfUpAll = 0;

            try
            {
                // When the session has no USNAME, ToString throws NullReferenceException, which
                // lands in the catch and redirects to the login page.
                string strUser = Session["USNAME"].ToString();

                // Only users with LEVELS "0" and TYPES "P" stay on the page. The empty branch lets
                // them continue, and any other combination redirects.
                if ((Session["LEVELS"].ToString() == "0") && (Session["TYPES"].ToString() == "P"))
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

            // The buttons start hidden on every request. BindData_New is the only place that turns
            // them back on.
            btnDLAll.Visible = false;
            btnDLSH.Visible = false;
            btnDLLB.Visible = false;
            btnDLCommon.Visible = false;

            try
            {
                Session["refresh_plan_upload"] = Request["DC"];
                // DC layout: characters 0-3 are the year, 4-5 the month, 6-7 the day, 8-13 HHmmss,
                // and the rest the round. A null DC, or one shorter than 14 characters, throws
                // here, and the catch sets checkPDF to "0".
                string strDC = Request["DC"];
                // ShipDate is stored as yyyy-MM-dd. The SQL filters and the FTP path and file-name
                // builders below slice it at fixed offsets 2, 5 and 8, so this format must not
                // change.
                Session["ShipDate"] = strDC.Substring(0, 4) + "-" + strDC.Substring(4, 2) + "-" + strDC.Substring(6, 2);
                String showDate = strDC.Substring(6, 2) + " - " + strDC.Substring(4, 2) + " - " + strDC.Substring(0, 4);
                // ShipTime is stored as HH:mm:ss. For example, digits 093000 at positions 8-13
                // become "09:30:00", and the FTP names later strip the colons back out.
                Session["ShipTime"] = strDC.Substring(8, 2) + ":" + strDC.Substring(10, 2) + ":" + strDC.Substring(12, 2);
                String showTime = strDC.Substring(8, 2) + ":" + strDC.Substring(10, 2) + ":" + strDC.Substring(12, 2);
                // Everything after the fourteenth character is the round, so a round of any length
                // is kept whole.
                String lblRndSA = strDC.Substring(14);
                // The header, the row binding and the PDF preview run only when the session value
                // PagePlanUpload_item is "1". Otherwise checkPDF goes to "0" and the not-found PDF
                // is served.
                if (Session["PagePlanUpload_item"] == "1")
                {
                    lblCompany.Text = Session["lblCompany"].ToString();
                    lblVender.Text = Session["id_vender"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();
                    // event_f maps to the label as follows: FA is Release, F1 is MP Forecast, F2
                    // is MP Firm, and any other value, F2* included, is Vender Firm. The same
                    // value decides whether the queries read the MRP-firm or the vender-firm
                    // columns.
                    if (Session["event_f"] == "FA")
                    {
                        lblEvent.Text = "Release";
                    }
                    else if (Session["event_f"] == "F1")
                    {
                        lblEvent.Text = "MP Forecast";
                    }
                    else if (Session["event_f"] == "F2")
                    {
                        lblEvent.Text = "MP Firm";
                    }
                    else
                    {
                        lblEvent.Text = "Vender Firm";
                    }
                    lblRound.Text = "Round: " + lblRndSA.ToString();
                    lblDate.Text = showDate;
                    lblTime.Text = showTime;

                    // Binding must come before runFilePDF. The repeater binding is when dataMRP
                    // and dataLocat are cleared and refilled, and runFilePDF builds its file list
                    // from them.
                    BindData_New();

                    // The bf_ session keys keep a copy of the current header and search values.
                    // dateStr and dateStp must be in session here, or ToString on null throws and
                    // the not-found PDF is served.
                    Session["bf_Company"] = lblCompany.Text;
                    Session["bf_Vender"] = lblVender.Text;
                    Session["bf_SA"] = lblSANo.Text;
                    Session["bf_dStr"] = Session["dateStr"].ToString();
                    Session["bf_dStp"] = Session["dateStp"].ToString();
                    Session["bf_Event"] = Session["event_f"].ToString();

                    // On success, runFilePDF streams the merged PDF and completes the request. On
                    // failure it only sets checkPDF to "0".
                    runFilePDF();
                }
                else
                {
                    Session["checkPDF"] = "0";
                }
            }
            catch
            {
                Session["checkPDF"] = "0";
            }

            // This check sits outside both try blocks, so the Response.End inside readPDF_Notfound
            // is not caught and turned back into a not-found case.
            if (Session["checkPDF"] == "0")
            {
                readPDF_Notfound(Server.MapPath("~/Not_found.pdf"));
            }
        }

        /// <summary>
        /// Registers a one-time startup script under the key "MessageBox" that shows a browser
        /// alert. Single quotes are backslash-escaped so the text cannot end the JavaScript string
        /// early. A second call on the same page with the same type and key is not registered
        /// again.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(),
                "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }

        /// <summary>
        /// Exports the same row set the repeater shows as an .xlsx file. F2 reads the MRP-firm
        /// date, time, quantity and unit with Status_ 'F2'. Every other event reads the vender-firm
        /// columns with Status_ 'F2*'.
        /// </summary>
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            String consString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            // SqlDataAdapter.Fill opens and closes this connection itself, so it is never opened
            // explicitly.
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {
                string queryString = "";
                if (Session["event_f"] == "F2")
                {
                    // ShipTime is matched as a prefix through LIKE, so a stored time with extra
                    // trailing characters still matches. GROUP BY over every selected column drops
                    // exact duplicate rows, and NOT LIKE '%W%' drops any status carrying a W.
                    queryString = "SELECT indexes_ AS FileNo," +
                                "SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                                "FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID " +
                                "AND SANo_ = @SANo AND WorkOn_ = 1 " +
                                "AND MRP_Firm_Date_ = @ShipDate AND MRP_Firm_Time_ like @ShipTime + '%' " +
                                "AND Status_ = 'F2' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_," +
                                "ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                                "ORDER BY MRP_Firm_Date_,Item_,Sequence_";
                }
                else
                {
                    queryString = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                                    "FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID " +
                                    "AND SANo_ = @SANo AND WorkOn_ = 1 " +
                                    "AND Vender_Firm_Date_ = @ShipDate AND Vender_Firm_Time_ like @ShipTime + '%' " +
                                    "AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_," +
                                    "ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                                    "ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }
                using (SqlCommand cmd = new SqlCommand(queryString))
                {
                    // Parameters come from session values set by Page_Load or by earlier pages. A
                    // session key that is not present throws NullReferenceException out of this
                    // handler.
                    cmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
                    cmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
                    cmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString());
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = con;
                        sda.SelectCommand = cmd;
                        using (DataTable dt = new DataTable())
                        {
                            sda.Fill(dt);

                            //Create a new Workbook.
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                //Add the DataTable as Worksheet.
                                wb.Worksheets.Add(dt, "Sheet1");

                                //Export the Excel file.
                                Response.Clear();
                                // Buffering holds the output so the content headers below can
                                // still be set before any workbook bytes go out.
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                                // The file name is SAS_Shipping_Firm_<SA>_<ShipDate>.xlsx for F2
                                // and SAS_Shipping_Vender_Firm_<SA>_<ShipDate>.xlsx otherwise.
                                // ShipDate keeps its yyyy-MM-dd dashes.
                                if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=" + "SAS_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=" + "SAS_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");

                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    // ClosedXML needs a seekable stream to save a package, so the
                                    // workbook is written to memory first and then copied to the
                                    // response.
                                    wb.SaveAs(MyMemoryStream);
                                    MyMemoryStream.WriteTo(Response.OutputStream);
                                    Response.Flush();
                                    // Response.End stops the page here so no HTML is appended
                                    // after the workbook bytes.
                                    Response.End();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the plan query for the session vendor, SA, ship date and ship time, binds the
        /// reader straight into myRepeater, shows the row count, and shows or hides the download
        /// buttons. The rows come back ordered by Item_, MRP_Firm_Date_ and then Sequence_.
        /// </summary>
        public void BindData_New()
        {
            // These session flags are written on every bind, whatever the result.
            Session["Revise_mrp"] = "1";
            Session["ShowBtnUpAll"] = "";

            bfUpAll = 0;

            string qryStr = "";
            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
            // F2 filters on the MRP-firm date and time with Status_ 'F2'. Every other event
            // filters on the vender-firm date and time with Status_ 'F2*'. Both select the same
            // column list, so the row helpers work the same for either event.
            if (Session["event_f"] == "F2")
            {
                qryStr = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_," +
                        "MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ " +
                        "FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID " +
                        "AND SANo_ = @SANo AND WorkOn_ = 1 " +
                        "AND MRP_Firm_Date_ = @ShipDate AND MRP_Firm_Time_ like @ShipTime + '%' " +
                        "AND Status_ = 'F2' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_," +
                        "MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }
            else
            {
                qryStr = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_," +
                        "MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ " +
                        "FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID " +
                        "AND SANo_ = @SANo AND WorkOn_ = 1 " +
                        "AND Vender_Firm_Date_ = @ShipDate AND Vender_Firm_Time_ like @ShipTime + '%' " +
                        "AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_," +
                        "MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }

            // Cleared immediately before DataBind, so only entries added while this binding runs
            // stay in the lists. This keeps the index pairing that CheckLocation relies on.
            dataLocat.Clear();
            dataMRP.Clear();
            objCmd = new SqlCommand(qryStr, objConn);
            objCmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
            objCmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
            objCmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString());
            // The repeater reads the forward-only reader once during DataBind. Only after that are
            // the reader and the connection closed.
            SqlDataReader dr = objCmd.ExecuteReader();
            myRepeater.DataSource = dr;
            myRepeater.DataBind();
            dr.Close();
            dr = null;
            objConn.Close();

            // Shows the number of bound rows in Thai, meaning "found N records".
            lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";
            if (myRepeater.Items.Count > 0)
            {
                btnDLAll.Visible = true;
                btnDLSH.Visible = true;
                btnDLLB.Visible = true;
                btnDLCommon.Visible = true;
            }
            else
            {
                // With no rows the lists are cleared again and the buttons hidden. runFilePDF then
                // finds no pairs and falls back to the not-found PDF.
                dataLocat.Clear();
                dataMRP.Clear();
                btnDLAll.Visible = false;
                btnDLSH.Visible = false;
                btnDLLB.Visible = false;
                btnDLCommon.Visible = false;
            }
        }

        /// <summary>
        /// Splits a string at its first two dashes. Flag 0 returns the text after the second dash,
        /// flag 1 the text between the dashes, and any other flag the text before the first dash.
        /// For example, "AA-BB-CCCC" gives "CCCC", "BB" and "AA", so a dd-MM-yyyy value yields
        /// year, month and day. With fewer than two dashes, flag 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string mm, yy, dd;

            int sl1a = dat.IndexOf("-", 0);
            int sl1b = dat.IndexOf("-", sl1a + 1);
            if (flag == 0)
                dd = dat.Substring(sl1b + 1).Trim();
            else if (flag == 1)
                dd = dat.Substring(sl1a + 1, (sl1b - (sl1a + 1))).Trim();
            else
                dd = dat.Substring(0, sl1a).Trim();

            return dd;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy strings. It returns 0 when the first is later than the second,
        /// and 1 when it is earlier or the same day. Both strings need at least ten characters, or
        /// indexing throws.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            Int16 fDate = 1;
            Int32 frmYr, toYr;

            // The weights multiply character codes, not digit values. Every digit character
            // carries the same offset of 48, so each sum is the true number plus 48×1111 = 53328
            // and the comparison still orders digit strings correctly.
            frmYr = (Int32)(txtFrm[6] * 1000) + (Int32)(txtFrm[7] * 100) + (Int32)(txtFrm[8] * 10) + (Int32)(txtFrm[9]);
            toYr = (Int32)(txtTo[6] * 1000) + (Int32)(txtTo[7] * 100) + (Int32)(txtTo[8] * 10) + (Int32)(txtTo[9]);
            if (frmYr > toYr)
            {
                fDate = 0;
            }
            else
            {
                if (frmYr < toYr)
                {
                    fDate = 1;
                }
                else
                {
                    // Months, at positions 3-4, are compared only when the years are equal.
                    frmYr = (Int32)(txtFrm[3] * 10) + (Int32)(txtFrm[4]);
                    toYr = (Int32)(txtTo[3] * 10) + (Int32)(txtTo[4]);
                    if (frmYr > toYr)
                    {
                        fDate = 0;
                    }
                    else
                    {
                        if (frmYr < toYr)
                        {
                            fDate = 1;
                        }
                        else
                        {
                            // Days, at positions 0-1, are compared only when the months are equal
                            // as well. A full tie leaves fDate at its initial 1.
                            frmYr = (Int32)(txtFrm[0] * 10) + (Int32)(txtFrm[1]);
                            toYr = (Int32)(txtTo[0] * 10) + (Int32)(txtTo[1]);
                            if (frmYr > toYr)
                            {
                                fDate = 0;
                            }
                            else
                            {
                                if (frmYr < toYr)
                                {
                                    fDate = 1;
                                }
                            }
                        }
                    }
                }
            }

            return fDate;
        }

        /// <summary>
        /// Returns "button" or "hidden", the two values every Button_ helper here produces.
        /// DataBinder.Eval throws when a property is not on the row, so the catch retries with the
        /// underscore column name. Rows from this page's queries carry Status_Modify_, so they take
        /// the catch path. A modify status of "0" hides the button.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            string st_ = "button";
            try
            {
                string StModi = System.Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));
                if (StModi == "0")
                {
                    st_ = "hidden";
                }
            }
            catch
            {
                string StModi = System.Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));
                if (StModi == "0")
                {
                    st_ = "hidden";
                }
            }

            return st_;
        }

        /// <summary>
        /// Shown only when the event is exactly "F2" and the row's Status_ has no "FC". Every other
        /// event hides it without reading the row.
        /// </summary>
        protected static string Button_CheckQtyLk(string eventx, object dataItem)
        {
            string st_ = "button";
            if (eventx != "F2")
            {
                st_ = "hidden";
            }
            else
            {
                string StMRP = System.Convert.ToString(DataBinder.Eval(dataItem, "Status_"));
                if (StMRP.Contains("FC"))
                {
                    st_ = "hidden";
                }
            }

            return st_;
        }

        /// <summary>
        /// Starts hidden and shows only for the two StatusAck patterns below. The rows bound on
        /// this page have no StatusAck column, so Eval throws, the empty catch runs, and the result
        /// stays "hidden".
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            string st_ = "hidden";
            try
            {
                string StAck = System.Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string F1Upload = System.Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();

                // Shown when StatusAck holds F1 but not F0 or F1*, or holds F0 but not F1, and
                // F1Upload has no "1". In the second test, "no F1" already rules out F1*.
                if ((!StAck.Contains("F0")) && (StAck.Contains("F1")) && (!StAck.Contains("F1*")) && (!F1Upload.Contains("1")))
                {
                    st_ = "button";
                }
                else if ((!StAck.Contains("F1")) && (StAck.Contains("F0")) && (!StAck.Contains("F1*")) && (!F1Upload.Contains("1")))
                {
                    st_ = "button";
                }
            }
            catch { }

            return st_;
        }

        /// <summary>
        /// Any StatusAck containing "F1*" also contains "F1", so the first test amounts to F1
        /// without FC and the second to F0 without FC.
        /// </summary>
        protected static string Button_CancelFirm(object dataItem)
        {
            string st_ = "hidden";
            try
            {
                string StAck = System.Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();

                if (((StAck.Contains("F1")) || (StAck.Contains("F1*"))) && (!StAck.Contains("FC")))
                {
                    st_ = "button";
                }
                else if (((StAck.Contains("F0")) || (StAck.Contains("F1*"))) && (!StAck.Contains("FC")))
                {
                    st_ = "button";
                }
            }
            catch
            {
                // Fallback for underscore rows. The queries here return only 'F2' and 'F2*'
                // statuses, both of which contain F2 and not FC, so every bound row gets the
                // button.
                string StMRP = System.Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if (((StMRP.Contains("F2")) || (StMRP.Contains("F2*"))) && (!StMRP.Contains("FC")))
                {
                    st_ = "button";
                }
            }

            return st_;
        }

        /// <summary>
        /// Builds the workflow status text. On the plain-name path, the CKD and F0 flags choose
        /// between three if/else chains, and within a chain the first matching condition wins. For
        /// example, StatusAck "F2*" with no F0 or F1 skips every earlier test and gives "OK", while
        /// "F2" gives "Wait Vender Confirm".
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            string str_ = "";
            try
            {
                string StAck = System.Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string F1Upload = System.Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                string F2Upload = System.Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();

                //F0_
                string StF0 = System.Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
                string F0Upload = System.Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();

                //CKD_
                string StCKD = System.Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
                string CKDUpload = System.Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();

                // Runs only for non-CKD rows. The conditions overlap, so their order decides the
                // result: the F1* plus F2Upload test comes before the plain F1 tests, for example.
                if (!StCKD.Contains("1"))
                {
                    if ((!StAck.Contains("F1")) && (StAck.Contains("F0")) && (!StAck.Contains("F1*")) && (!F1Upload.Contains("1")))
                    {
                        str_ = "Wait MP Release"; // รอ MP Release
                    }
                    else if ((!StAck.Contains("F1")) && (StAck.Contains("F0")) && (!StAck.Contains("F1*")) && (F1Upload.Contains("1")))
                    {
                        str_ = "Wait MNGRMP Approve"; // รอผู้จัดการ MP อนุมัติ
                    }
                    else if ((StAck.Contains("F1*")) && (F2Upload.Contains("1")))
                    {
                        str_ = "Wait MP Firm(SAP)";
                    }
                    else if ((!StAck.Contains("F0")) && (StAck.Contains("F1")) && (!StAck.Contains("F1*")) && (!F1Upload.Contains("1")))
                    {
                        str_ = "Wait MP Release"; // รอ MP Release
                    }
                    else if ((!StAck.Contains("F0")) && (StAck.Contains("F1")) && (!StAck.Contains("F1*")) && (F1Upload.Contains("1")))
                    {
                        str_ = "Wait MNGRMP Approve"; // รอผู้จัดการ MP อนุมัติ
                    }
                    else if ((!StAck.Contains("F0")) && (StAck.Contains("F1*")) && (F2Upload.Contains("1")))
                    {
                        str_ = "Wait MP Firm(SAP)";
                    }
                    else if ((StAck.Contains("F2")) && (!StAck.Contains("F2*")))
                    {
                        str_ = "Wait Vender Confirm";
                    }
                    else if (StAck.Contains("FCMP"))
                    {
                        str_ = "MP Cancel";
                    }
                    else if (StAck.Contains("FCMG"))
                    {
                        str_ = "MNGRMP Cancel";
                    }
                    else if (StAck.Contains("F2*"))
                    {
                        str_ = "OK";
                    }

                    // Rows whose F0 flag holds "1" get "(F0) " prepended to whatever this chain
                    // chose.
                    if (StF0.Contains("1"))
                    {
                        str_ = "(F0) " + str_;
                    }
                }
                else
                {
                    // CKD rows are judged on CKDUpload and F1Upload first, and only then on
                    // StatusAck for the later stages.
                    if ((!CKDUpload.Contains("1")) && (!F1Upload.Contains("1")))
                    {
                        str_ = "(CKD) Wait MP Release";
                    }
                    else if ((!CKDUpload.Contains("1")) && (F1Upload.Contains("1")))
                    {
                        str_ = "(CKD) Wait MNGRMP Approve";
                    }
                    else if ((CKDUpload.Contains("1")) && (F1Upload.Contains("1")) && (!StAck.Contains("F1*")))
                    {
                        str_ = "(CKD) Wait Buyer Approve"; // รอ Buyer อนุมัติ
                    }
                    else if ((CKDUpload.Contains("1")) && (F1Upload.Contains("1")) && (StAck.Contains("F1*")))
                    {
                        str_ = "(CKD) Wait MP Firm(SAP)";
                    }
                    else if ((StAck.Contains("F2")) && (!StAck.Contains("F2*")))
                    {
                        str_ = "(CKD) Wait Vender Confirm";
                    }
                    else if (StAck.Contains("FCMP"))
                    {
                        str_ = "(CKD) MP Cancel";
                    }
                    else if (StAck.Contains("FCMG"))
                    {
                        str_ = "(CKD) MNGRMP Cancel";
                    }
                    else if (StAck.Contains("F2*"))
                    {
                        str_ = "(CKD) OK";
                    }
                }

                // This second block overwrites the first. Rows with neither flag get the same
                // plain chain again, and F0 rows get the F0-specific chain. A row flagged both F0
                // and CKD therefore ends with F0 text, while a CKD-only row keeps its CKD text
                // from above.
                if ((!StF0.Contains("1")) && (!StCKD.Contains("1")))
                {
                    if ((!StAck.Contains("F1")) && (StAck.Contains("F0")) && (!StAck.Contains("F1*")) && (!F1Upload.Contains("1")))
                    {
                        str_ = "Wait MP Release"; // รอ MP Release
                    }
                    else if ((!StAck.Contains("F1")) && (StAck.Contains("F0")) && (!StAck.Contains("F1*")) && (F1Upload.Contains("1")))
                    {
                        str_ = "Wait MNGRMP Approve"; // รอผู้จัดการ MP อนุมัติ
                    }
                    else if ((StAck.Contains("F1*")) && (F2Upload.Contains("1")))
                    {
                        str_ = "Wait MP Firm(SAP)";
                    }
                    else if ((!StAck.Contains("F0")) && (StAck.Contains("F1")) && (!StAck.Contains("F1*")) && (!F1Upload.Contains("1")))
                    {
                        str_ = "Wait MP Release"; // รอ MP Release
                    }
                    else if ((!StAck.Contains("F0")) && (StAck.Contains("F1")) && (!StAck.Contains("F1*")) && (F1Upload.Contains("1")))
                    {
                        str_ = "Wait MNGRMP Approve"; // รอผู้จัดการ MP อนุมัติ
                    }
                    else if ((!StAck.Contains("F0")) && (StAck.Contains("F1*")) && (F2Upload.Contains("1")))
                    {
                        str_ = "Wait MP Firm(SAP)";
                    }
                    else if ((StAck.Contains("F2")) && (!StAck.Contains("F2*")))
                    {
                        str_ = "Wait Vender Confirm";
                    }
                    else if (StAck.Contains("FCMP"))
                    {
                        str_ = "MP Cancel";
                    }
                    else if (StAck.Contains("FCMG"))
                    {
                        str_ = "MNGRMP Cancel";
                    }
                    else if (StAck.Contains("F2*"))
                    {
                        str_ = "OK";
                    }

                    if (StF0.Contains("1"))
                    {
                        str_ = "(F0) " + str_;
                    }
                }
                else if(StF0.Contains("1"))
                {
                    if ((!F0Upload.Contains("1")) && (!F1Upload.Contains("1")))
                    {
                        str_ = "(F0) Wait MP Release";
                    }
                    else if ((!F0Upload.Contains("1")) && (F1Upload.Contains("1")))
                    {
                        str_ = "(F0) Wait MNGRMP Approve";
                    }
                    else if ((F0Upload.Contains("1")) && (F1Upload.Contains("1")) && (!StAck.Contains("F0*")))
                    {
                        str_ = "(F0) Wait Buyer Approve";
                    }
                    else if ((F0Upload.Contains("1")) && (F1Upload.Contains("1")) && (StAck.Contains("F0*")))
                    {
                        str_ = "(F0) Wait MP Firm(SAP)";
                    }
                    else if ((StAck.Contains("F2")) && (!StAck.Contains("F2*")))
                    {
                        str_ = "(F0) Wait Vender Confirm";
                    }
                    else if (StAck.Contains("FCMP"))
                    {
                        str_ = "(F0) MP Cancel";
                    }
                    else if (StAck.Contains("FCMG"))
                    {
                        str_ = "(F0) MNGRMP Cancel";
                    }
                    else if (StAck.Contains("F2*"))
                    {
                        str_ = "(F0) OK";
                    }
                }
            }
            catch
            {
                // Fallback for the underscore columns these queries return. F0Upload and CKDUpload
                // here hold the F0_ and CKD_ flags.
                string StMRP = System.Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                string F0Upload = System.Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                string CKDUpload = System.Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();

                // These are exact matches for F2 and F2*. A status that matches none of the tests
                // leaves the text empty, and the prefixes below may still be added, giving for
                // example "(F0) ".
                if (StMRP == "F2")
                {
                    str_ = "Wait Vender Confirm";
                }
                else if (StMRP.Contains("FCMP"))
                {
                    str_ = "MP Cancel";
                }
                else if (StMRP.Contains("FCVD"))
                {
                    str_ = "Vender Cancel";
                }
                else if (StMRP == "F2*")
                {
                    str_ = "OK";
                }

                // Prefixes stack in this order. For example, Status_ "F2*" with UnForecast_ "1"
                // and F0_ "1" gives "(F0) (Not App.) OK". F0 wins over CKD, so a row with both
                // shows only "(F0) ".
                string UnFC = System.Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();
                if (UnFC.Contains("1"))
                {
                    str_ = "(Not App.) " + str_;
                }

                if (F0Upload.Contains("1"))
                {
                    str_ = "(F0) " + str_;
                }
                else if(CKDUpload.Contains("1"))
                {
                    str_ = "(CKD) " + str_;
                }
            }

            return str_;
        }

        /// <summary>
        /// func picks the column: 1 Item, 2 Sequence, 3 date, 4 Description, 5 quantity, 6 unit, 7
        /// Plant, 8 indexes, 9 MatNo, 10 MRP control, 11 MRP name, 12 ArticleMat, 13-16 firm time,
        /// date and quantity, 17 Location, 18 reschedule date, 19 ExmStr. Any other value returns
        /// "". An exception anywhere in the first switch, even from Substring, falls through to the
        /// underscore-name switch. An exception there propagates to the caller.
        /// </summary>
        protected static string Text_CheckColumn(int func, String eventF, object dataItem)
        {
            string str_ = "";
            try
            {
                switch (func)
                {
                    case 1:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3:
                        string date_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        // Reformats by position: the first four characters are the year,
                        // characters 5-6 the month and the last two the day. Text shaped like
                        // yyyy-MM-dd with nothing after it becomes dd-MM-yyyy.
                        str_ = date_.Substring(date_.Length - 2) + "-" + date_.Substring(5, 2) + "-" + date_.Substring(0, 4);
                        break;
                    case 4:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    case 5:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
                        string str_0 = "";
                        // Only the part before the first "." is grouped. The fraction, dot
                        // included, is appended back unchanged at the end.
                        if (str_.IndexOf(".", 0) == -1)
                        {
                            str_0 = str_;
                        }
                        else
                        {
                            str_0 = str_.Substring(0, str_.IndexOf(".", 0));
                        }

                        int cntq = 0;
                        char[] data = str_0.ToCharArray();
                        string new_dt = "";
                        // The digits are walked from the right with a comma after every third. For
                        // "1234567.50", the integer part "1234567" becomes "765,432,1", and
                        // reversing it gives "1,234,567", so the result is "1,234,567.50".
                        for (int i = (str_0.Length - 1); i >= 0; i--)
                        {
                            cntq += 1;
                            new_dt += data[i].ToString();
                            // The i != 0 test stops a leading comma when the digit count is a
                            // multiple of three, so "123456" becomes "123,456" and not ",123,456".
                            if ((i != 0) && ((cntq % 3) == 0))
                            {
                                new_dt += ",";
                            }
                        }

                        str_0 = "";
                        for (int j = (new_dt.Length - 1); j >= 0; j--)
                        {
                            str_0 += new_dt[j].ToString();
                        }

                        if (str_.IndexOf(".", 0) == -1)
                        {
                            str_ = str_0;
                        }
                        else
                        {
                            str_ = str_0 + str_.Substring(str_.IndexOf(".", 0));
                        }
                        break;
                    case 6:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                        break;
                    case 10:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 11:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 12:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    case 13:
                        // The MRP-firm time shows only for event F2 or F2*. Other events leave
                        // this column empty.
                        if ((eventF == "F2") || (eventF == "F2*"))
                        {
                            str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        // Cases 14-16 fill only for event F2*. Otherwise they return "".
                        if ((eventF == "F2*"))
                        {
                            str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if ((eventF == "F2*"))
                        {
                            string date0_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            str_ = date0_.Substring(date0_.Length - 2) + "-" + date0_.Substring(5, 2) + "-" + date0_.Substring(0, 4);
                        }
                        break;
                    case 16:
                        if ((eventF == "F2*"))
                        {
                            str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            string str_00 = "";
                            if (str_.IndexOf(".", 0) == -1)
                            {
                                str_00 = str_;
                            }
                            else
                            {
                                str_00 = str_.Substring(0, str_.IndexOf(".", 0));
                            }

                            int cntqq = 0;
                            char[] data0 = str_00.ToCharArray();
                            string new_dt0 = "";
                            // Same right-to-left comma grouping as case 5, applied to the
                            // vender-firm quantity.
                            for (int i = (str_00.Length - 1); i >= 0; i--)
                            {
                                cntqq += 1;
                                new_dt0 += data0[i].ToString();
                                if ((i != 0) && ((cntqq % 3) == 0))
                                {
                                    new_dt0 += ",";
                                }
                            }

                            str_00 = "";
                            for (int j = (new_dt0.Length - 1); j >= 0; j--)
                            {
                                str_00 += new_dt0[j].ToString();
                            }

                            if (str_.IndexOf(".", 0) == -1)
                            {
                                str_ = str_00;
                            }
                            else
                            {
                                str_ = str_00 + str_.Substring(str_.IndexOf(".", 0));
                            }
                        }
                        break;
                    case 17:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 18:
                        string redate_ = System.Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                        // An empty reschedule date returns "" instead of letting Substring throw.
                        if (!string.IsNullOrEmpty(redate_))
                            str_ = redate_.Substring(redate_.Length - 2) + "-" + redate_.Substring(5, 2) + "-" + redate_.Substring(0, 4);
                        break;
                    case 19:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                }
            }
            catch
            {
                // Underscore fallback. Cases 3, 5 and 6 always read the MRP-firm date, quantity
                // and unit, whatever the event.
                switch (func)
                {
                    case 1:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3:
                        string date_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        str_ = date_.Substring(date_.Length - 2) + "-" + date_.Substring(5, 2) + "-" + date_.Substring(0, 4);
                        break;
                    case 4:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                        string str_0 = "";
                        if (str_.IndexOf(".", 0) == -1)
                        {
                            str_0 = str_;
                        }
                        else
                        {
                            str_0 = str_.Substring(0, str_.IndexOf(".", 0));
                        }

                        int cntq = 0;
                        char[] data = str_0.ToCharArray();
                        string new_dt = "";
                        for (int i = (str_0.Length - 1); i >= 0; i--)
                        {
                            cntq += 1;
                            new_dt += data[i].ToString();
                            if ((i != 0) && ((cntq % 3) == 0))
                            {
                                new_dt += ",";
                            }
                        }

                        str_0 = "";
                        for (int j = (new_dt.Length - 1); j >= 0; j--)
                        {
                            str_0 += new_dt[j].ToString();
                        }

                        if (str_.IndexOf(".", 0) == -1)
                        {
                            str_ = str_0;
                        }
                        else
                        {
                            str_ = str_0 + str_.Substring(str_.IndexOf(".", 0));
                        }
                        break;
                    case 6:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 9:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                    case 10:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 11:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 12:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 13:
                        if ((eventF == "F2") || (eventF == "F2*"))
                        {
                            str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if ((eventF == "F2*"))
                        {
                            str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if ((eventF == "F2*"))
                        {
                            string date0_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            str_ = date0_.Substring(date0_.Length - 2) + "-" + date0_.Substring(5, 2) + "-" + date0_.Substring(0, 4);
                        }
                        break;
                    case 16:
                        if ((eventF == "F2*"))
                        {
                            str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            string str_00 = "";
                            if (str_.IndexOf(".", 0) == -1)
                            {
                                str_00 = str_;
                            }
                            else
                            {
                                str_00 = str_.Substring(0, str_.IndexOf(".", 0));
                            }

                            int cntqq = 0;
                            char[] data0 = str_00.ToCharArray();
                            string new_dt0 = "";
                            for (int i = (str_00.Length - 1); i >= 0; i--)
                            {
                                cntqq += 1;
                                new_dt0 += data0[i].ToString();
                                if ((i != 0) && ((cntqq % 3) == 0))
                                {
                                    new_dt0 += ",";
                                }
                            }

                            str_00 = "";
                            for (int j = (new_dt0.Length - 1); j >= 0; j--)
                            {
                                str_00 += new_dt0[j].ToString();
                            }

                            if (str_.IndexOf(".", 0) == -1)
                            {
                                str_ = str_00;
                            }
                            else
                            {
                                str_ = str_00 + str_.Substring(str_.IndexOf(".", 0));
                            }
                        }
                        break;
                    case 17:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 18:
                        string redate_ = System.Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                        if (!string.IsNullOrEmpty(redate_))
                            str_ = redate_.Substring(redate_.Length - 2) + "-" + redate_.Substring(5, 2) + "-" + redate_.Substring(0, 4);
                        break;
                    case 19:
                        str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                }
            }
            
            return str_;
        }

        /// <summary>
        /// Returns the fixed label "RV" for every row.
        /// </summary>
        protected static string Text_CheckModify(object dataItem)
        {
            string str_ = "RV";
            
            return str_;
        }

        /// <summary>
        /// Shows "LK" by default. Only under event F2 with QtyLk_ equal to "1" does it become "Un".
        /// Other events never read the row.
        /// </summary>
        protected static string Text_CheckQtyLk(string eventx, object dataItem)
        {
            string str_ = "LK";

            if (eventx == "F2")
            {
                string checkPD = System.Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();
                if (checkPD == "1")
                {
                    str_ = "Un";
                }
            }

            return str_;
        }

        /// <summary>
        /// Turns a Button_ helper result into a flag: "button" becomes "1", and anything else,
        /// "hidden" included, becomes "0".
        /// </summary>
        protected static string Text_CheckBtnUpload(string dat)
        {
            string str_ = "0";
            if (dat == "button")
            {
                str_ = "1";
            }
            return str_;
        }

        /// <summary>
        /// Reads the row key by its plain name, falling back to indexes_ for rows from this page's
        /// queries.
        /// </summary>
        protected static string ID_indexes(object dataItem)
        {
            string str_ = "";
            try
            {
                str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }

            return str_;
        }

        /// <summary>
        /// Joins the key and the plant with no separator. For example, "15" and "1001" give
        /// "151001".
        /// </summary>
        protected static string ID_indexes_plant(object dataItem)
        {
            string str_ = "";
            try
            {
                str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                str_ += System.Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
            }
            catch
            {
                str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                str_ += System.Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
            }

            return str_;
        }

        /// <summary>
        /// The default is "red". On the plain path, black needs F1 or F0 in F1Upload. On the
        /// fallback, black needs a Status_ without FC, which holds for every F2 or F2* row bound
        /// here.
        /// </summary>
        protected static string Text_Color(object dataItem)
        {
            string black_ = "red";
            string str_ = "";
            try
            {
                
                str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                if ((str_.Contains("F1")) || (str_.Contains("F0")))
                {
                    black_ = "black";
                }
                
            }
            catch
            {
                str_ = System.Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if (!str_.Contains("FC"))
                {
                    black_ = "black";
                }
            }

            return black_;
        }

        protected static string Text_Qty(string data)
        {
            return data;
        }

        /// <summary>
        /// Appends to dataLocat and returns its argument unchanged, so it can sit inline in a
        /// binding expression and still output the value. Duplicates are kept here, and
        /// CheckLocation removes them later.
        /// </summary>
        public string SaveLocation(string locat)
        {
            dataLocat.Add(locat);
            return locat;
        }
        /// <summary>
        /// Appends to dataMRP in step with SaveLocation. The two calls must happen the same number
        /// of times per row, or the index pairing shifts.
        /// </summary>
        public string SaveMRPControl(string mrp)
        {
            dataMRP.Add(mrp);
            return mrp;
        }
        /// <summary>
        /// Each call overwrites SearchPlant, so the session keeps the plant of the last call only.
        /// </summary>
        public string SavePlant(string plant)
        {
            Session["SearchPlant"] = plant;
            return plant;
        }

        /// <summary>
        /// Interleaves the two lists into a flat list of mrp, location pairs, then keeps the first
        /// occurrence of each distinct trimmed pair in its original order. For example, mrp [A, A,
        /// B] with loca [L1, L1, L2] gives [A, L1, B, L2]. If loca is shorter than mrp, the indexer
        /// throws ArgumentOutOfRangeException to the caller, and extra loca entries are ignored.
        /// </summary>
        private ArrayList CheckLocation(ArrayList mrp, ArrayList loca)
        {
            ArrayList confirm_ = new ArrayList();
            for (int cntConf = 0; cntConf < mrp.Count; cntConf++)
            {
                confirm_.Add(mrp[cntConf]);
                confirm_.Add(loca[cntConf]);
            }

            ArrayList dupDisctinct = new ArrayList();
            int cntDp0 = 0;
            int cntDp1 = 0;

            for (int dp = 0; dp < (confirm_.Count / 2); dp++)
            {
                // Values are trimmed before comparing, so "A " and "A" count as the same pair.
                // String.Compare is case-sensitive.
                string str_0 = confirm_[cntDp0].ToString().Trim();
                string str_1 = confirm_[cntDp0 + 1].ToString().Trim();

                if (dupDisctinct.Count > 0)
                {
                    cntDp1 = 0;
                    int checkmrp_ = 0;
                    for (int dp0 = 0; dp0 < (dupDisctinct.Count / 2); dp0++)
                    {
                        int checkmrp0_ = 0;
                        int checkmrp1_ = 0;

                        if (String.Compare(str_0, dupDisctinct[cntDp1].ToString().Trim()) == 0)
                            checkmrp0_ = 1;
                        if (String.Compare(str_1, dupDisctinct[cntDp1 + 1].ToString().Trim()) == 0)
                            checkmrp1_ = 1;
                        if ((checkmrp0_ == 1) && (checkmrp1_ == 1))
                        {
                            checkmrp_ = 1;
                            // Setting dp0 past the end stops the scan at the first matching pair.
                            dp0 = dupDisctinct.Count;
                        }
                        cntDp1 += 2;
                    }
                    if (checkmrp_ == 0)
                    {
                        dupDisctinct.Add(str_0);
                        dupDisctinct.Add(str_1);
                    }
                }
                else
                {
                    dupDisctinct.Add(str_0);
                    dupDisctinct.Add(str_1);
                }

                cntDp0 += 2;
            }
            return dupDisctinct;
        }

        /// <summary>
        /// Makes sure the whole folder chain exists, then empties &lt;VDI_FTPDir3&gt;/id/uid and
        /// &lt;VDI_FTPDirShip&gt;/id/uid. The later zip and merge steps take every file in the Dir3
        /// folder, so emptying it keeps earlier requests' files out. A file that cannot be deleted
        /// is skipped silently, but a subfolder delete failure throws to the caller.
        /// </summary>
        private void CreateDirForSaveFTP(String id, String uid)
        {

            if (!Directory.Exists(obj_new.VDI_FTPDir1))
                Directory.CreateDirectory(obj_new.VDI_FTPDir1);

            if (!Directory.Exists(obj_new.VDI_FTPDir2))
                Directory.CreateDirectory(obj_new.VDI_FTPDir2);

            if (!Directory.Exists(obj_new.VDI_FTPDir3))
                Directory.CreateDirectory(obj_new.VDI_FTPDir3);

            // The SA folder is created before the user folder beneath it, under both roots.
            if (!Directory.Exists(obj_new.VDI_FTPDir3 + "/" + id))
                Directory.CreateDirectory(obj_new.VDI_FTPDir3 + "/" + id);

            if (!Directory.Exists(obj_new.VDI_FTPDirShip + "/" + id))
                Directory.CreateDirectory(obj_new.VDI_FTPDirShip + "/" + id);

            if (!Directory.Exists(obj_new.VDI_FTPDir3 + "/" + id + "/" + uid))
                Directory.CreateDirectory(obj_new.VDI_FTPDir3 + "/" + id + "/" + uid);

            DirectoryInfo di = new DirectoryInfo(obj_new.VDI_FTPDir3 + "/" + id + "/" + uid);
            foreach (FileInfo yourFiles in di.GetFiles())
            {
                try
                {
                    yourFiles.Delete();
                }
                catch
                {
                }
            }
            foreach (DirectoryInfo yourDirs in di.GetDirectories())
            {
                yourDirs.Delete(true);
            }

            if (!Directory.Exists(obj_new.VDI_FTPDirShip + "/" + id + "/" + uid))
                Directory.CreateDirectory(obj_new.VDI_FTPDirShip + "/" + id + "/" + uid);

            DirectoryInfo di2 = new DirectoryInfo(obj_new.VDI_FTPDirShip + "/" + id + "/" + uid);
            foreach (FileInfo yourFiles in di2.GetFiles())
            {
                try
                {
                    yourFiles.Delete();
                }
                catch
                {
                }
            }
            foreach (DirectoryInfo yourDirs in di2.GetDirectories())
            {
                yourDirs.Delete(true);
            }
        }
        /// <summary>
        /// Downloads every shipping-list PDF (SL_ prefix) for the distinct MRP/location pairs into
        /// the user's work folder, then sends the folder as a zip. If no file downloads, or any
        /// step outside the per-pair loop throws, it shows the not-found alert.
        /// </summary>
        protected void btnDLSH_Click(object sender, EventArgs e)
        {
            try
            {
                // dateStr is read as dd-MM-yyyy and rearranged into yyyyMMdd. A session value that
                // is absent or too short throws into the outer catch.
                string FTPDateStr = Session["dateStr"].ToString().Trim().Substring(8);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string FTPDateStp = Session["dateStp"].ToString().Trim().Substring(8);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int check_ = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                // The pairs come from the lists filled while Page_Load bound the repeater in this
                // same request, since Page_Load runs before click handlers.
                ArrayList confirm_ = CheckLocation(dataMRP, dataLocat);
                int cntConf = 0;
                int cntConfL = 0;
                while (cntConf < (confirm_.Count / 2))
                {
                    try
                    {
                        // Leading zeros are dropped from the vendor ID, while zeros after the
                        // first other character are kept. For example, "0000012300" becomes
                        // "12300", and an all-zero ID becomes empty.
                        char[] dt_date = Session["id_vender"].ToString().ToCharArray();
                        string dt_ = "";
                        int condp = 0;
                        for (int dt0 = 0; dt0 < dt_date.Length; dt0++)
                        {
                            if (String.Compare(dt_date[dt0].ToString(), "0") != 0)
                                condp = 1;
                            if (condp == 1)
                                dt_ += dt_date[dt0].ToString();
                        }
                            // Remote folder: <FTP_Path_Ship><vendor>/20yy/MM/, with yy and MM cut
                            // from ShipDate's yyyy-MM-dd form.
                            string path_ = obj_new.FTP_Path_Ship + dt_ + @"/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + @"/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + @"/";
                            // File name: SL_<SA>_<mrp><location>_<yyMMdd>_<HHmmss>.PDF. The MRP
                            // value and the location are joined with no separator, and ShipTime's
                            // colons are removed, so "09:30:00" becomes "093000".
                            string face_ = "SL_" + lblSANo.Text.Trim() + "_" + (string)confirm_[cntConfL] + (string)confirm_[cntConfL + 1] + "_" +
                                Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                                Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";
                            // The file is saved under the same name in <VDI_FTPDir3>/<SA>/<user>,
                            // the folder CreateDirForSaveFTP just emptied.
                            int ans_0 = FTPDownload_PDF(path_ + face_, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + face_);
                            // One successful download is enough to send the zip. Pairs whose file
                            // failed are simply absent from it.
                            if (ans_0 != 0)
                                check_ = 1;
                    }
                    catch
                    {
                    }
                    // cntConfL steps through the flat list two entries at a time, while cntConf
                    // counts pairs.
                    cntConfL += 2;
                    cntConf += 1;
                }

                if (check_ == 1)
                {
                    string FileName = "Shipping_" + Session["selectSA"].ToString() + "_" +
                       Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                       Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    // Zips the whole work folder as Shipping_<SA>_<yyMMdd>_<HHmmss>_<vendor
                    // ID>.zip. The vendor ID keeps its leading zeros here.
                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), FileName);
                }
                else
                {
                    // Thai alert telling the user the file was not found and to contact their
                    // coordinating staff.
                    ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
            }
        }
        /// <summary>
        /// Same flow as btnDLSH_Click, but it reads from FTP_Path_Label, names files with the BC_
        /// prefix, and names the archive Label_&lt;...&gt;.zip.
        /// </summary>
        protected void btnDLLB_Click(object sender, EventArgs e)
        {
            try
            {
                string FTPDateStr = Session["dateStr"].ToString().Trim().Substring(8);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string FTPDateStp = Session["dateStp"].ToString().Trim().Substring(8);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int check_ = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList confirm_ = CheckLocation(dataMRP, dataLocat);
                int cntConf = 0;
                int cntConfL = 0;
                while (cntConf < (confirm_.Count / 2))
                {
                    try
                    {
                        char[] dt_date = Session["id_vender"].ToString().ToCharArray();
                        string dt_ = "";
                        int condp = 0;
                        for (int dt0 = 0; dt0 < dt_date.Length; dt0++)
                        {
                            if (String.Compare(dt_date[dt0].ToString(), "0") != 0)
                                condp = 1;
                            if (condp == 1)
                            {
                                dt_ += dt_date[dt0].ToString();
                            }
                        }
                        // Remote folder for labels: <FTP_Path_Label><vendor>/20yy/MM/.
                        string path_ = obj_new.FTP_Path_Label + dt_ + @"/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + @"/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + @"/";
                        string face_ = "BC_" + lblSANo.Text.Trim() + "_" + (string)confirm_[cntConfL] + (string)confirm_[cntConfL + 1] + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";
                        int ans_0 = FTPDownload_PDF(path_ + face_, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + face_);
                        if (ans_0 != 0)
                            check_ = 1;
                    }
                    catch
                    {
                    }
                    cntConfL += 2;
                    cntConf += 1;
                }

                if (check_ == 1)
                {
                    string FileName = "Label_" + Session["selectSA"].ToString() + "_" +
                       Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                       Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), FileName);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
            }
        }
        /// <summary>
        /// For each pair, fetches both the shipping list (SL_ from FTP_Path_Ship) and the label
        /// (BC_ from FTP_Path_Label) into the one work folder, then zips it as
        /// ShippingAndLabel_&lt;...&gt;.zip.
        /// </summary>
        protected void btnDLCommon_Click(object sender, EventArgs e)
        {
            try
            {
                string FTPDateStr = Session["dateStr"].ToString().Trim().Substring(8);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string FTPDateStp = Session["dateStp"].ToString().Trim().Substring(8);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int check_ = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList confirm_ = CheckLocation(dataMRP, dataLocat);
                int cntConf = 0;
                int cntConfL = 0;
                while (cntConf < (confirm_.Count / 2))
                {
                    try
                    {
                        char[] dt_date = Session["id_vender"].ToString().ToCharArray();
                        string dt_ = "";
                        int condp = 0;
                        for (int dt0 = 0; dt0 < dt_date.Length; dt0++)
                        {
                            if (String.Compare(dt_date[dt0].ToString(), "0") != 0)
                                condp = 1;
                            if (condp == 1)
                            {
                                dt_ += dt_date[dt0].ToString();
                            }
                        }

                            string path_ = obj_new.FTP_Path_Ship + dt_ + @"/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + @"/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + @"/";

                            // The label folder has the same year/month layout as the shipping
                            // folder, under the label base path.
                            string path0_ = obj_new.FTP_Path_Label + dt_ + @"/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + @"/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + @"/";
                            string face0_ = "SL_" + lblSANo.Text.Trim() + "_" + (string)confirm_[cntConfL] + (string)confirm_[cntConfL + 1] + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";

                            string face1_ = "BC_" + lblSANo.Text.Trim() + "_" + (string)confirm_[cntConfL] + (string)confirm_[cntConfL + 1] + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";

                            int ans_0 = FTPDownload_PDF(path_ + face0_, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + face0_);
                            int ans_1 = FTPDownload_PDF(path0_ + face1_, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + face1_);
                            // The zip is sent only if, for at least one pair, both files
                            // downloaded. Files from half-successful pairs still sit in the folder
                            // and go into the zip once that condition is met.
                            if ((ans_0 != 0) && (ans_1 != 0))
                                check_ = 1;
                    }
                    catch
                    {
                    }
                    cntConfL += 2;
                    cntConf += 1;
                }

                if (check_ == 1)
                {
                    string FileName = "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" +
                       Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                       Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), FileName);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
            }
        }

        /// <summary>
        /// FTPFileName is a full FTP URI and SaveToDir is a full local file path, not a folder. The
        /// method returns 1 when the whole file has been copied and 0 on any exception: a bad URI,
        /// failed login, absent remote file, or a disk error.
        /// </summary>
        private int FTPDownload_PDF(String FTPFileName, String SaveToDir)
        {
            int val_ = 0;
            try
            {
                char[] dt_date = Session["id_vender"].ToString().ToCharArray();
                string dt_ = "";
                int condp = 0;
                for (int dt0 = 0; dt0 < dt_date.Length; dt0++)
                {
                    if (String.Compare(dt_date[dt0].ToString(), "0") != 0)
                        condp = 1;
                    if (condp == 1)
                        dt_ += dt_date[dt0].ToString();
                }

                // FtpWebRequest.Create accepts only an ftp URI, so FTP_Path_Ship and
                // FTP_Path_Label must carry that scheme for downloads to succeed.
                FtpWebRequest reqFtp = (FtpWebRequest)FtpWebRequest.Create(FTPFileName);
                // 180000 ms, three minutes, applies both to waiting for the response and to each
                // read or write on the data stream.
                reqFtp.Timeout = 180000;
                reqFtp.ReadWriteTimeout = 180000;
                reqFtp.Method = WebRequestMethods.Ftp.DownloadFile;

                string fUser = FTP_User_Login();
                string fPass = FTP_Pass_Login();
                reqFtp.Credentials = new NetworkCredential(fUser, fPass);
                // Passive mode, binary transfer so the PDF bytes are not altered by line-ending
                // conversion, and no keep-alive, so every file opens and closes its own control
                // connection.
                reqFtp.UsePassive = true;
                reqFtp.UseBinary = true;
                reqFtp.KeepAlive = false;
                using (FtpWebResponse response = (FtpWebResponse)reqFtp.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (FileStream writeStream = File.Create(SaveToDir))
                {
                // Copies in 32768-byte chunks until Read returns 0, which marks the end of the
                // remote file.
                int Length = 32768;
                Byte[] buffer = new Byte[Length];
                int bytesRead = responseStream.Read(buffer, 0, Length);
                while (bytesRead > 0)
                {
                    writeStream.Write(buffer, 0, bytesRead);
                    bytesRead = responseStream.Read(buffer, 0, Length);
                }
                writeStream.Close();
                responseStream.Close();
                response.Close();
                }
                // Reached only after the whole stream has been copied without an exception.
                val_ = 1;
            }
            catch { }
            return val_;
        }

        /// <summary>
        /// Picks the FTP user by session SITE_LOGIN: "1001" to "1005" map to their own accounts,
        /// and any other value maps to the 1006 account. When SITE_LOGIN is not in session,
        /// ToString throws, and FTPDownload_PDF turns that into a return value of 0.
        /// </summary>
        private string FTP_User_Login()
        {
            string un1 = "";

            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                un1 = obj_new.FTP_User_1001;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                un1 = obj_new.FTP_User_1002;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                un1 = obj_new.FTP_User_1003;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                un1 = obj_new.FTP_User_1004;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                un1 = obj_new.FTP_User_1005;
            else
                un1 = obj_new.FTP_User_1006;


            return un1;
        }

        /// <summary>
        /// Follows the same site mapping as FTP_User_Login. Both must change together, or a user
        /// would be paired with another site's password.
        /// </summary>
        private string FTP_Pass_Login()
        {
            string pw1 = "";
            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                pw1 = obj_new.FTP_Pass_1001;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                pw1 = obj_new.FTP_Pass_1002;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                pw1 = obj_new.FTP_Pass_1003;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                pw1 = obj_new.FTP_Pass_1004;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                pw1 = obj_new.FTP_Pass_1005;
            else
                pw1 = obj_new.FTP_Pass_1006;

            return pw1;
        }

        /// <summary>
        /// FTPDir is the local work folder. Every top-level file in it is compressed straight into
        /// the response as zipFileName, without a temporary zip on disk.
        /// </summary>
        private void FTPDownload_ZIP(String FTPDir, String zipFileName)
        {
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);

            byte[] buffer = new byte[4096];
            ZipOutputStream zipoutputstream = new ZipOutputStream(Response.OutputStream);
            // Compression level 3 on SharpZipLib's 0-9 scale, which favours speed over size.
            zipoutputstream.SetLevel(3);

            try
            {
                DirectoryInfo di = new DirectoryInfo(FTPDir);
                foreach (FileInfo zipfile in di.GetFiles())
                {
                    Stream fs = File.OpenRead(zipfile.FullName);
                    // CleanName gives each entry a relative, forward-slash name built only from
                    // the file name, so no local folder path appears in the archive.
                    ZipEntry entry = new ZipEntry(ZipEntry.CleanName(zipfile.Name));
                    // The entry size is set from the file length before PutNextEntry, so the entry
                    // header can carry it up front.
                    entry.Size = fs.Length;
                    zipoutputstream.PutNextEntry(entry);

                    int count = fs.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        zipoutputstream.Write(buffer, 0, count);
                        count = fs.Read(buffer, 0, buffer.Length);
                        // If the browser disconnects, copying of this file stops, but the loop
                        // still moves on to the next file.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }
                        // Each flush sends what has been written so far. After the first flush,
                        // the headers are committed and can no longer change.
                        Response.Flush();
                    }
                    fs.Close();
                }
                // Closing the zip stream writes the archive's central directory. Without it the
                // downloaded zip cannot be opened.
                zipoutputstream.Close();

                Response.Flush();
                Response.End();
            }
            catch (Exception)
            {
                // The rethrow keeps the original stack, leaving the caller's catch to handle the
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Like btnDLSH_Click, but instead of zipping, it merges the downloaded shipping lists, in
        /// pair order, into one PDF and shows it inline.
        /// </summary>
        protected void btnPreview_Click(object sender, EventArgs e)
        {
            try
            {
                string FTPDateStr = Session["dateStr"].ToString().Trim().Substring(8);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string FTPDateStp = Session["dateStp"].ToString().Trim().Substring(8);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int check_ = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList confirm_ = CheckLocation(dataMRP, dataLocat);
                int cntConf = 0;
                int cntConfL = 0;
                string path_ = "";
                string face_ = "";
                // One slot per distinct pair. A failed download leaves its slot null, and
                // MergePDFs skips null entries, so the merged file holds only the pages that
                // arrived.
                string[] arrFile = new string[(confirm_.Count / 2)];

                // The zero-stripped vendor ID is computed once, before the loop, and shared by
                // every pair.
                char[] dt_date = Session["id_vender"].ToString().ToCharArray();
                string dt_ = "";
                int condp = 0;
                for (int dt0 = 0; dt0 < dt_date.Length; dt0++)
                {
                    if (String.Compare(dt_date[dt0].ToString(), "0") != 0)
                        condp = 1;
                    if (condp == 1)
                        dt_ += dt_date[dt0].ToString();
                }

                while (cntConf < (confirm_.Count / 2))
                {
                    try
                    {
                            string path0_ = obj_new.FTP_Path_Ship + dt_ + @"/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + @"/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + @"/";
                            face_ = "SL_" + lblSANo.Text.Trim() + "_" + (string)confirm_[cntConfL] + (string)confirm_[cntConfL + 1] + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";

                            int ans_0 = FTPDownload_PDF(path0_ + face_, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + face_);
                            if (ans_0 != 0)
                            {
                                check_ = 1;
                                path_ = obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + face_;
                                arrFile[cntConf] = path_;
                            }
                    }
                    catch
                    {
                    }
                    cntConfL += 2;
                    cntConf += 1;
                }

                if (check_ == 1)
                {
                    string FileName = "Shipping_" + Session["selectSA"].ToString() + "_" +
                       Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                       Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".PDF";

                    // The merged file goes into the same work folder as
                    // Shipping_<SA>_<yyMMdd>_<HHmmss>_<vendor ID>.PDF. arrFile was built before
                    // this name existed, so the target is never one of its own inputs.
                    String Path = obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName;

                    MergePDFs(arrFile, Path);

                    // readPDF streams the merged file inline and completes the request.
                    readPDF(Path, FileName);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
            }
        }

        /// <summary>
        /// Preview run from Page_Load. It follows the same steps as btnPreview_Click, except each
        /// remote file name carries a version string returned through SAP. If no file downloads, or
        /// anything before the loop throws (SAP connection included), checkPDF becomes "0" and
        /// Page_Load serves Not_found.pdf.
        /// </summary>
        private void runFilePDF()
        {
            try
            {
                string FTPDateStr = Session["dateStr"].ToString().Trim().Substring(8);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                FTPDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string FTPDateStp = Session["dateStp"].ToString().Trim().Substring(8);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                FTPDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int check_ = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList confirm_ = CheckLocation(dataMRP, dataLocat);
                int cntConf = 0;
                int cntConfL = 0;
                string path_ = "";
                string face_ = "";
                string[] arrFile = new string[(confirm_.Count / 2)];

                char[] dt_date = Session["id_vender"].ToString().ToCharArray();
                string dt_ = "";
                int condp = 0;
                for (int dt0 = 0; dt0 < dt_date.Length; dt0++)
                {
                    if (String.Compare(dt_date[dt0].ToString(), "0") != 0)
                        condp = 1;
                    if (condp == 1)
                        dt_ += dt_date[dt0].ToString();
                }

                // The SAP connection is set up once, before the loop, and its parameters are
                // reused for every CheckVersion call.
                rfc = obj_new.SAPConnect(rfc);

                while (cntConf < (confirm_.Count / 2))
                {
                    try
                    {
                        string path0_ = obj_new.FTP_Path_Ship + dt_ + @"/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + @"/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + @"/";
                        // face_ is built without an extension at first, because the version string
                        // has to go between the time and ".PDF".
                        face_ = "SL_" + lblSANo.Text.Trim() + "_" + (string)confirm_[cntConfL] + (string)confirm_[cntConfL + 1] + "_" +
                        Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                        Session["ShipTime"].ToString().Trim().Replace(":", "");

                        // SA_ is face_ without its "SL_" prefix. It is the key passed to
                        // CheckVersion for this pair.
                        string SA_ = lblSANo.Text.Trim() + "_" + (string)confirm_[cntConfL] + (string)confirm_[cntConfL + 1] + "_" +
                        Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                        Session["ShipTime"].ToString().Trim().Replace(":", "");

                        string newVersion = obj_new.CheckVersion(SA_, rfc);

                        // The final remote name is
                        // SL_<SA>_<mrp><location>_<yyMMdd>_<HHmmss>_<version>.PDF. A CheckVersion
                        // failure is caught by the per-pair catch, and only that pair is skipped.
                        face_ = face_ + "_" + newVersion + ".PDF";

                        int ans_0 = FTPDownload_PDF(path0_ + face_, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + face_);
                        if (ans_0 != 0)
                        {
                            check_ = 1;
                            path_ = obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + face_;
                            arrFile[cntConf] = path_;
                        }
                    }
                    catch
                    {
                    }
                    cntConfL += 2;
                    cntConf += 1;
                }

                if (check_ == 1)
                {
                    string FileName = "Shipping_" + Session["selectSA"].ToString() + "_" +
                       Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                       Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".PDF";

                    String Path = obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName;

                    MergePDFs(arrFile, Path);

                    readPDF(Path, FileName);
                }
                else
                {
                    // With no file downloaded, Page_Load sees checkPDF "0" and serves
                    // Not_found.pdf.
                    Session["checkPDF"] = "0";
                }
            }
            catch
            {
                Session["checkPDF"] = "0";
            }
        }

        /// <summary>
        /// Rebuilds a PDF by drawing each source page as a template on a new page of matching size,
        /// turning 90° and 270° pages back upright. sourceFiles needs at least one entry, since
        /// sourceFiles[0] is opened before the loop.
        /// </summary>
        public void MergeFiles(string destinationFile, string[] sourceFiles)
        {
            try
            {
                int f = 0;
                PdfReader reader = new PdfReader(sourceFiles[f]);
                int n = reader.NumberOfPages;
                // The initial size comes from page 1. Each later SetPageSize takes effect on the
                // page that the following NewPage starts.
                Document document = new Document(reader.GetPageSizeWithRotation(1));
                PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(destinationFile, FileMode.Create));
                document.Open();
                PdfContentByte cb = writer.DirectContent;

                while (f < sourceFiles.Length)
                {
                    int i = 0;
                    // PDF page numbers are 1-based. i is incremented before use, so pages 1 to n
                    // are drawn.
                    while (i < n)
                    {
                        i++;
                        document.SetPageSize(reader.GetPageSizeWithRotation(i));
                        document.NewPage();

                        PdfImportedPage page = writer.GetImportedPage(reader, i);
                        int rotation = reader.GetPageRotation(i);
                        if (rotation == 90 || rotation == 270)
                        {
                            // The matrix maps (x, y) to (y, H − x), where H is the rotated page
                            // height. This quarter turn keeps the content inside the new page: for
                            // a 90° page, x runs over the original width, which equals H, so y'
                            // stays between 0 and H.
                            cb.AddTemplate(page, 0, -1f, 1f, 0, 0, reader.GetPageSizeWithRotation(i).Height);
                        }
                        else
                        {
                            // The identity matrix draws unrotated pages in place.
                            cb.AddTemplate(page, 1f, 0, 0, 1f, 0, 0);
                        }
                    }
                    f++;
                    // The next source is opened only after all pages of the current one are drawn,
                    // and its page count replaces n.
                    if (f < sourceFiles.Length)
                    {
                        reader = new PdfReader(sourceFiles[f]);
                        n = reader.NumberOfPages;
                    }
                }
                // Disposing the document closes it, which writes the finished PDF to
                // destinationFile.
                document.Dispose();
                reader.Dispose();

            }
            catch (Exception ex)
            {
                // The exception is swallowed. The caller gets no signal, and the output may hold
                // only the pages written before the failure.
                string error = ex.Message;
            }
        }

        /// <summary>
        /// Appends every page of each named PDF, in order, to targetPdf, which is created or
        /// overwritten. Null or empty names are skipped. It returns false if any source fails to
        /// open or copy, keeping the pages added before the failure.
        /// </summary>
        public bool MergePDFs(IEnumerable<string> fileNames, string targetPdf)
        {
            bool merged = true;
            using (FileStream stream = new FileStream(targetPdf, FileMode.Create))
            {
                Document document = new Document();
                PdfCopy pdf = new PdfCopy(document, stream);
                PdfReader reader = null;
                try
                {
                    document.Open();
                    foreach (string file in fileNames)
                    {
                        if (String.IsNullOrEmpty(file))
                            continue;
                        reader = new PdfReader(file);
                        pdf.AddDocument(reader);
                        // Each source reader is closed once its pages are added, so only one
                        // source is open at a time.
                        reader.Close();
                    }
                }
                catch (Exception)
                {
                    // Only the reader open at the moment of failure needs closing here, because
                    // earlier ones were already closed in the loop.
                    merged = false;
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
                finally
                {
                    if (document != null)
                    {
                        // Closing the document writes the PDF trailer before the using block
                        // disposes the file stream. Without it, targetPdf is not a readable PDF.
                        document.Close();
                    }
                }
            }
            return merged;
        }

        /// <summary>
        /// Sends the file at path to the browser as an inline PDF named filename, so the browser
        /// displays it rather than saving it.
        /// </summary>
        private void readPDF(string path, string filename)
        {
            WebClient User = new WebClient();
            // WebClient reads the whole file into memory, so the full length is known for the
            // content-length header.
            Byte[] FileBuffer = User.DownloadData(path);

            Response.ContentType = "application/pdf";
            Response.AddHeader("content-length", FileBuffer.Length.ToString());
            Response.AddHeader("Content-Disposition", "inline;filename=" + filename);
            Response.BinaryWrite(FileBuffer);

            // Not Response.End: its abort is swallowed by the callers' catch on Mono, which then appended Not_found.pdf.
            Response.Flush();
            // SuppressContent keeps the page's own markup from being rendered after the PDF bytes,
            // and CompleteRequest skips the remaining pipeline events after this one.
            Response.SuppressContent = true;
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Serves the not-found PDF with no Content-Disposition header, so the browser handles it
        /// with its default behaviour.
        /// </summary>
        private void readPDF_Notfound(string path)
        {
            WebClient User = new WebClient();
            Byte[] FileBuffer = User.DownloadData(path);

            Response.ContentType = "application/pdf";
            Response.AddHeader("content-length", FileBuffer.Length.ToString());
            Response.BinaryWrite(FileBuffer);

            // Page_Load calls this outside any try block, so the ThreadAbortException raised by
            // Response.End ends the request without being caught.
            Response.End();
        }
    }
}
