/*
 * Serves a vendor's firm shipping plan for one scheduling agreement, ship date, ship time and
 * round, all taken from the DC query value, and returns the matching shipping PDFs. Page_Load
 * checks the session login, parses DC into the ShipDate and ShipTime session values and binds the
 * plan rows through BindData_New. runFilePDF then downloads one shipping PDF over FTP for each
 * distinct MRP and location pair into a per-user work folder, merges them and streams the result
 * inline; if any step fails, Not_found.pdf is sent instead. The button handlers reuse the same
 * session values to export the rows to Excel, zip shipping or label PDFs, or preview a merged
 * file. The row helpers format each bound row, and every PDF step reads its pairs from the lists
 * that SaveLocation and SaveMRPControl fill, so binding must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Data.SqlClient;
using System.Data;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Configuration;
using System.Data.OleDb;
using System.Threading;

using ClosedXML.Excel;
using ICSharpCode.SharpZipLib.Zip;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace edicenter
{
    public partial class plan_previewpdf_mgr : System.Web.UI.Page
    {
        /// <summary>
        /// Shared helper used for the SQL connection string, the FTP root paths and per-site
        /// credentials, the local work folders, the SAP connection and the version lookup in
        /// runFilePDF.
        /// </summary>
        Function obj_new = new Function();
        /// <summary>
        /// BindData_New replaces this connection and the command below with fresh instances before
        /// each query, so these initial objects are never opened.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();
        ArrayList dataSA = new ArrayList();
        /// <summary>
        /// dataLocat and dataMRP are parallel lists: entry i of each forms one MRP and location
        /// pair. They live on the page instance, so they hold only what was added during the
        /// current request. BindData_New clears both before rebinding.
        /// </summary>
        ArrayList dataLocat = new ArrayList();
        ArrayList dataMRP = new ArrayList();
        public string flagFunc = "";
        protected Label lblCompany, lblVenderID, lblVender, Label23, lblSANo, lblEvent, lblRound, lblDate, lblTime, lblResultSearch;
        protected Button btnDLAll, btnDLSH, btnDLLB, btnDLCommon , btnPreview;
        protected Repeater myRepeater;
        public int bfUpAll = 0;
        /// <summary>
        /// Captured when the page object is constructed, so it holds the server's current date in
        /// dd-MM-yyyy form for each request.
        /// </summary>
        string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// SAP connector parameters. runFilePDF replaces this object with the one returned by
        /// obj_new.SAPConnect before any version lookup.
        /// </summary>
        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();

        /// <summary>
        /// Runs on every request, postbacks included, and before any button handler, so the access
        /// check, the DC parsing and the binding below repeat each time. Access needs USNAME,
        /// LEVELS and TYPES in session, with LEVELS "1" and TYPES "P". A missing key makes ToString
        /// throw, and the catch turns that into the same redirect to Default.aspx.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // UserName is read here only so that a session without USNAME throws into the
                // redirecting catch.
                string UserName = Session["USNAME"].ToString();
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
            // checkPDF starts at "1". Any failure path below, or in runFilePDF, sets it to "0",
            // and only a final value of "0" triggers the Not_found.pdf response.
            Session["checkPDF"] = "1";
            int allC = 0;
            bfUpAll = 0;
            // The four download buttons start hidden on each request. BindData_New shows them
            // again only when at least one row was bound.
            btnDLAll.Visible = false;
            btnDLSH.Visible = false;
            btnDLLB.Visible = false;
            btnDLCommon.Visible = false;
            try
            {
                // DC is read as a fixed-width string: characters 0-3 are the year, 4-5 the month,
                // 6-7 the day, 8-9 the hour, 10-11 the minute, 12-13 the second, and everything
                // from index 14 on is the round. So a DC of the form yyyyMMddHHmmssR gives
                // ShipDate yyyy-MM-dd, ShipTime HH:mm:ss and round R. A missing DC, or one shorter
                // than 14 characters, throws in Substring and ends in the catch that sends
                // Not_found.pdf. Exactly 14 characters gives an empty round.
                Session["refresh_plan_upload"] = Request["DC"];
                string ShipDate = Request["DC"];
                // Every later query parameter and FTP file name is cut from ShipDate and ShipTime
                // at fixed offsets, so these two layouts cannot change without changing those cuts
                // too.
                Session["ShipDate"] = ShipDate.Substring(0, 4) + "-" + ShipDate.Substring(4, 2) + "-" + ShipDate.Substring(6, 2);
                string dd_ShipDate = ShipDate.Substring(6, 2) + " - " + ShipDate.Substring(4, 2) + " - " + ShipDate.Substring(0, 4);
                Session["ShipTime"] = ShipDate.Substring(8, 2) + ":" + ShipDate.Substring(10, 2) + ":" + ShipDate.Substring(12, 2);
                string dd_ShipTime = ShipDate.Substring(8, 2) + ":" + ShipDate.Substring(10, 2) + ":" + ShipDate.Substring(12, 2);
                string dd_Round = ShipDate.Substring(14);

                // The PagePDF session entry gates the labels, the binding and the PDF run. When
                // that branch is not taken, checkPDF becomes "0" and the not-found PDF is
                // returned.
                if (Session["PagePDF"] == "1")
                {
                    lblVender.Text = Session["id_vender"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();
                    // Maps the event code in event_f to the label text. FA, F1 and F2 each have
                    // their own label, and any other value falls through to Vender Firm.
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
                    // The round is whatever DC held from index 14 on, shown after the word Round.
                    lblRound.Text = "Round: " + dd_Round.ToString();
                    lblDate.Text = dd_ShipDate;
                    lblTime.Text = dd_ShipTime;
                    // BindData_New must run before runFilePDF. It sets the button visibility and
                    // resets dataLocat and dataMRP, and runFilePDF builds its file list from those
                    // lists and from lblSANo, which is set just above.
                    BindData_New();

                    // Copies the current selection into the bf_ session keys. dateStr and dateStp
                    // must be in session: if either is missing, ToString throws, the outer catch
                    // sets checkPDF to "0" and runFilePDF is skipped.
                    Session["bf_Company"] = lblCompany.Text;
                    Session["bf_Vender"] = lblVender.Text;
                    Session["bf_SA"] = lblSANo.Text;
                    Session["bf_dStr"] = Session["dateStr"].ToString();
                    Session["bf_dStp"] = Session["dateStp"].ToString();
                    Session["bf_Event"] = Session["event_f"].ToString();

                    // When runFilePDF streams a merged PDF, readPDF completes the request and
                    // checkPDF stays "1", so the not-found check below adds nothing.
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

            // Sends the bundled Not_found.pdf from the site root whenever any step above, or
            // runFilePDF, reported a failure.
            if (Session["checkPDF"] == "0")
            {
                readPDF_Notfound(Server.MapPath("~/Not_found.pdf"));
            }
        }

        #region Message Show

        /// <summary>
        /// Queues a JavaScript alert showing MessageText, to run when the page loads in the
        /// browser. The registration key "MessageBox" is fixed, so if more than one message is
        /// registered on a page during one request, only the first is emitted.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        #endregion

        /// <summary>
        /// Exports the plan rows for the session's vendor, SA, ship date and ship time as an .xlsx
        /// download. Unlike BindData_New, this query has no plant filter, so rows from every plant
        /// are included. With event F2 it reads the MRP firm date, time, quantity and unit columns
        /// and needs status 'F2'. Any other event reads the vendor firm columns and needs status
        /// 'F2*', and the file name prefix changes to match.
        /// </summary>
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            string constr = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {
                string s = "";
                if (Session["event_f"] == "F2")
                {
                    // indexes_ is renamed FileNo so that the spreadsheet header shows that name.
                    // GROUP BY over every selected column collapses identical rows into one.
                    s = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE " +
                        "VenderID_ = @VenderID" +
                        " AND SANo_ = @SANo" +
                        " AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate" +
                        " AND MRP_Firm_Time_ like @ShipTime AND Status_ = 'F2' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY MRP_Firm_Date_,Item_,Sequence_";
                }
                else
                {
                    s = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE " +
                        "VenderID_ = @VenderID" +
                        " AND SANo_ = @SANo" +
                        " AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate" +
                        " AND Vender_Firm_Time_ like @ShipTime AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }
                using (SqlCommand cmd = new SqlCommand(s))
                {
                    cmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
                    cmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
                    // The appended % makes LIKE match any stored time that starts with HH:mm:ss,
                    // so a stored value with more after the seconds still matches. BindData_New
                    // uses the same pattern.
                    cmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString() + "%");
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        // cmd gets its connection here. Fill opens and closes that connection
                        // itself, so con is never opened explicitly.
                        cmd.Connection = con;
                        sda.SelectCommand = cmd;
                        using (DataTable dt = new DataTable())
                        {
                            sda.Fill(dt);
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                // The whole DataTable goes onto one worksheet named Sheet1, with
                                // the selected column names as its header row.
                                wb.Worksheets.Add(dt, "Sheet1");

                                // The response is cleared, and the content type and attachment
                                // header are set, before any workbook bytes are written. The file
                                // name is built from the SA number and the yyyy-MM-dd ship date.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");

                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    wb.SaveAs(MyMemoryStream);
                                    MyMemoryStream.WriteTo(Response.OutputStream);
                                    Response.Flush();
                                    // Response.End stops the rest of the page life cycle, so no
                                    // page markup is appended after the workbook bytes.
                                    Response.End();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the plan rows for the session's vendor, SA, plant, ship date and ship time and
        /// binds them to myRepeater, whose items use the row helpers below. The session keys
        /// id_vender, selectSA, ShipDate, ShipTime and id_plant must all be present, or ToString
        /// throws; when called from Page_Load, that ends in the catch that sends Not_found.pdf. The
        /// filter follows the same F2 versus other split as btnDLAll_Click, adds Plant_, and orders
        /// rows by item, MRP firm date and sequence.
        /// </summary>
        public void BindData_New()
        {
            Session["Revise_mrp"] = "1";
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;
            string s = "";

            // A new connection is opened for each call and closed once binding is done.
            objConn = new SqlConnection(this.obj_new.str_con());
            objConn.Open();
            // With event F2 the rows are matched on the MRP firm date and time with status 'F2'.
            // Otherwise they are matched on the vendor firm date and time with status 'F2*'. Both
            // queries return the same column list, so the row helpers see the same fields either
            // way.
            if (Session["event_f"] == "F2")
            {
                s = " SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ FROM dbo.tb_planing_status WHERE " +
                    "VenderID_ = @VenderID" +
                    " AND SANo_ = @SANo" +
                    " AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate" +
                    " AND MRP_Firm_Time_ like @ShipTime AND Status_ = 'F2' AND NOT (Status_ Like '%W%') AND Plant_ = @Plant " +
                    "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }
            else
            {
                s = " SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ FROM dbo.tb_planing_status WHERE " +
                    "VenderID_ = @VenderID" +
                    " AND SANo_ = @SANo" +
                    " AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate" +
                    " AND Vender_Firm_Time_ like @ShipTime AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND Plant_ = @Plant " +
                    "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }
            // Both pair lists are cleared before binding, so CheckLocation later in this request
            // sees only values added while this result set is bound.
            dataLocat.Clear();
            dataMRP.Clear();
            objCmd = new SqlCommand(s, objConn);
            objCmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
            objCmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
            objCmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString() + "%");
            // The plant filter comes from id_plant in session. A row from another plant never
            // reaches the repeater or the PDF pair lists.
            objCmd.Parameters.AddWithValue("@Plant", Session["id_plant"].ToString());
            SqlDataReader dr = objCmd.ExecuteReader();
            // Binding straight from the open SqlDataReader reads each row once. The reader is
            // consumed by DataBind before it is closed, and afterwards Items.Count is the number
            // of rows shown.
            myRepeater.DataSource = dr;
            myRepeater.DataBind();
            dr.Close();
            dr = null;
            objConn.Close();
            // Shows the row count in Thai, reading "found N records". The same count decides below
            // whether the download buttons appear.
            lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";
            // No rows means no pairs to download, so every download button is hidden and the pair
            // lists are cleared again.
            if (myRepeater.Items.Count > 0)
            {
                btnDLAll.Visible = true;
                btnDLSH.Visible = true;
                btnDLLB.Visible = true;
                btnDLCommon.Visible = true;
            }
            else
            {
                dataLocat.Clear();
                dataMRP.Clear();
                btnDLAll.Visible = false;
                btnDLSH.Visible = false;
                btnDLLB.Visible = false;
                btnDLCommon.Visible = false;
            }
        }

        #region Function

        /// <summary>
        /// Splits a dash-separated string at its first two dashes. Flag 0 returns the part after
        /// the second dash, flag 1 the part between the dashes, and any other flag the part before
        /// the first dash. For 12-34-5678 the three flags give 5678, 34 and 12. With no dash at
        /// all, both IndexOf calls return -1: flag 0 then returns the whole string, and the other
        /// flags throw ArgumentOutOfRangeException.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string retData = "";
            int firstGap = dat.IndexOf("-", 0);
            int lastGap = dat.IndexOf("-", firstGap + 1);
            if (flag == 0)
                retData = dat.Substring(lastGap + 1).Trim();
            else if (flag == 1)
                retData = dat.Substring(firstGap + 1, (lastGap) - (firstGap + 1)).Trim();
            else
                retData = dat.Substring(0, firstGap).Trim();

            return retData;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy strings by fixed character positions: the year at 6-9, then the
        /// month at 3-4, then the day at 0-1, stopping at the first part that differs. It returns 0
        /// when txtFrm is later than txtTo, and 1 when it is earlier or the same date. A string
        /// shorter than 10 characters throws IndexOutOfRangeException.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int retData = 1;
            int firstGap = 0, lastGap = 0;
            // The weighted sums use character codes rather than digit values, but both sides add
            // the same offset from '0', so comparing the sums still compares the numbers. For days
            // 09 and 10: 48*10+57 = 537 and 49*10+48 = 538, so 09 is earlier.
            firstGap = ((int)txtFrm[6] * 1000) + ((int)txtFrm[7] * 100) + ((int)txtFrm[8] * 10) + (int)txtFrm[9];  //year frm
            lastGap = ((int)txtTo[6] * 1000) + ((int)txtTo[7] * 100) + ((int)txtTo[8] * 10) + (int)txtTo[9]; //year to
            if (firstGap > lastGap)
            {
                retData = 0;
            }
            else if (firstGap < lastGap)
            {
                retData = 1;
            }
            else
            {
                // Reached only when the years are equal. The month is then compared in the same
                // way.
                firstGap = ((int)txtFrm[3] * 10) + (int)txtFrm[4]; //month frm
                lastGap = ((int)txtTo[3] * 10) + (int)txtTo[4]; //month to
                if (firstGap > lastGap)
                {
                    retData = 0;
                }
                else if (firstGap < lastGap)
                {
                    retData = 1;
                }
                else
                {
                    // Reached only when year and month are equal. Equal days leave retData at its
                    // starting value of 1.
                    firstGap = ((int)txtFrm[0] * 10) + (int)txtFrm[1]; //day frm
                    lastGap = ((int)txtTo[0] * 10) + (int)txtTo[1]; //day to
                    if (firstGap > lastGap)
                    {
                        retData = 0;
                    }
                    else if (firstGap < lastGap)
                    {
                        retData = 1;
                    }
                }
            }
            return retData;
        }

        /// <summary>
        /// Returns the CSS class for the revise button: "hidden" only when the modify status is
        /// exactly "0", otherwise "button". It first tries the StatusModify field. For rows from
        /// BindData_New, whose column is Status_Modify_, DataBinder.Eval throws and the catch reads
        /// that column instead. The other helpers below use the same two-name fallback, and a row
        /// lacking both names throws out of the catch.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            string cssClass = "button";
            try
            {
                String dataNO = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));
                if (dataNO == "0")
                {
                    cssClass = "hidden";
                }
            }
            catch
            {
                String dataNO = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));
                if (dataNO == "0")
                {
                    cssClass = "hidden";
                }
            }
            return cssClass;
        }

        /// <summary>
        /// Shows the lock button only for event "F2", and only when Status_ has no "FC" cancel
        /// marker. Any other event hides the button without reading the row.
        /// </summary>
        protected static string Button_CheckQtyLk(string eventx, object dataItem)
        {
            string cssClass = "button";
            if (eventx != "F2")
            {
                cssClass = "hidden";
            }
            else
            {
                String dataNO = Convert.ToString(DataBinder.Eval(dataItem, "Status_"));
                if (dataNO.Contains("FC"))
                {
                    cssClass = "hidden";
                }
            }
            return cssClass;
        }

        /// <summary>
        /// Returns "button" when StatusAck holds exactly one of "F1" and "F0", has no "F1*", and
        /// F1Upload contains no "1". Otherwise the class stays "hidden". It also stays hidden when
        /// either field is missing and Eval throws into the empty catch. Rows from BindData_New
        /// have no StatusAck column, so for them the result is "hidden".
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            string cssClass = "hidden";
            try
            {
                String dataNO = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                String dataF1x = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                //มาจาก F0
                if (!dataNO.Contains("F0") && dataNO.Contains("F1") && !dataNO.Contains("F1*") && !dataF1x.Contains("1"))
                {
                    cssClass = "button";
                }
                //มาจาก F1
                else if (!dataNO.Contains("F1") && dataNO.Contains("F0") && !dataNO.Contains("F1*") && !dataF1x.Contains("1"))
                {
                    cssClass = "button";
                }
            }
            catch { }

            return cssClass;
        }

        /// <summary>
        /// Shows the cancel button for rows without an "FC" cancel marker. On the StatusAck path a
        /// row needs F1 or F0 in that field. When StatusAck is missing, as for rows from
        /// BindData_New, the catch reads Status_: a status such as "F2*" gives "button", and any
        /// status containing "FC" gives "hidden".
        /// </summary>
        protected static string Button_CancelFirm(object dataItem)
        {
            string cssClass = "hidden";
            try
            {
                String dataNO = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                //มาจาก F0
                if ((dataNO.Contains("F1") || dataNO.Contains("F1*")) && !dataNO.Contains("FC"))
                {
                    cssClass = "button";
                }
                //มาจาก F1
                else if ((dataNO.Contains("F0") || dataNO.Contains("F1*")) && !dataNO.Contains("FC"))
                {
                    cssClass = "button";
                }
            }
            catch
            {
                String dataNO2 = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if ((dataNO2.Contains("F2") || dataNO2.Contains("F2*")) && !dataNO2.Contains("FC"))
                {
                    cssClass = "button";
                }
            }
            return cssClass;
        }

        /// <summary>
        /// Builds the status text shown for a row. The try path reads StatusAck plus the upload and
        /// F0/CKD flag fields. After its passes the result is as follows: with F0 set, the F0 chain
        /// wins when one of its tests matches, otherwise the first pass's text stays. With only CKD
        /// set, the CKD chain applies. With neither set, the plain chain applies. Rows from
        /// BindData_New carry none of the un-suffixed fields, so Eval throws and they take the
        /// catch path.
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            string dataVal = "";
            try
            {
                String dataNO = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                String dataF1 = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                String dataF2 = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();

                String dataF0 = Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
                String dataF0_upload = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();
                String dataCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
                String dataCKD_upload = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();

                // First pass: non-CKD rows run the plain chain, with an (F0) prefix when F0 is
                // set, and CKD rows run the CKD chain. The second pass below can overwrite both.
                if (!dataCKD.Contains("1"))
                {
                    //มาจาก F0
                    if (!dataNO.Contains("F1") && dataNO.Contains("F0") && !dataNO.Contains("F1*") && !dataF1.Contains("1"))
                    {
                        // Within each chain the tests run in order and the first match wins. A
                        // status with F0 but no F1 is staged by the F1 and F2 upload flags and the
                        // F1* marker.
                        dataVal = "Wait MP Release";
                    }
                    else if (!dataNO.Contains("F1") && dataNO.Contains("F0") && !dataNO.Contains("F1*") && dataF1.Contains("1"))
                    {
                        dataVal = "Wait MNGRMP Approve";
                    }
                    else if (dataNO.Contains("F1*") && dataF2.Contains("1"))
                    {
                        dataVal = "Wait MP Firm(SAP)";
                    }
                    //มาจาก F1
                    else if (!dataNO.Contains("F0") && dataNO.Contains("F1") && !dataNO.Contains("F1*") && !dataF1.Contains("1"))
                    {
                        dataVal = "Wait MP Release";
                    }
                    else if (!dataNO.Contains("F0") && dataNO.Contains("F1") && !dataNO.Contains("F1*") && dataF1.Contains("1"))
                    {
                        dataVal = "Wait MNGRMP Approve";
                    }
                    else if (!dataNO.Contains("F0") && dataNO.Contains("F1*") && dataF2.Contains("1"))
                    {
                        dataVal = "Wait MP Firm(SAP)";
                    }

                    else if (dataNO.Contains("F2") && !dataNO.Contains("F2*"))
                    {
                        // The unstarred F2 test must come before the F2* test, because "F2*" also
                        // contains "F2". Checked this way, "F2" reads as waiting and "F2*" reads
                        // as OK.
                        dataVal = "Wait Vender Confirm";
                    }
                    else if (dataNO.Contains("FCMP"))
                    {
                        dataVal = "MP Cancel";
                    }
                    else if (dataNO.Contains("FCMG"))
                    {
                        dataVal = "MNGRMP Cancel";
                    }
                    else if (dataNO.Contains("F2*"))
                    {
                        dataVal = "OK";
                    }

                    if (dataF0.Contains("1"))
                    {
                        dataVal = "(F0) " + dataVal;
                    }
                }
                else
                {
                    //มาจาก CKD
                    if (!dataCKD_upload.Contains("1") && !dataF1.Contains("1"))
                    {
                        // CKD stages: with neither the CKD nor the F1 upload flag set, the row
                        // waits for release. With only F1 set, it waits for approval. With both
                        // set, it waits for the buyer until the F1* marker appears. The F2, FC and
                        // F2* tests then follow in the same order as the plain chain.
                        dataVal = "(CKD) Wait MP Release";
                    }
                    else if (!dataCKD_upload.Contains("1") && dataF1.Contains("1"))
                    {
                        dataVal = "(CKD) Wait MNGRMP Approve";
                    }
                    else if (dataCKD_upload.Contains("1") && dataF1.Contains("1") && !dataNO.Contains("F1*"))
                    {
                        dataVal = "(CKD) Wait Buyer Approve";
                    }
                    else if (dataCKD_upload.Contains("1") && dataF1.Contains("1") && dataNO.Contains("F1*"))
                    {
                        dataVal = "(CKD) Wait MP Firm(SAP)";
                    }
                    else if (dataNO.Contains("F2") && !dataNO.Contains("F2*"))
                    {
                        dataVal = "(CKD) Wait Vender Confirm";
                    }
                    else if (dataNO.Contains("FCMP"))
                    {
                        dataVal = "(CKD) MP Cancel";
                    }
                    else if (dataNO.Contains("FCMG"))
                    {
                        dataVal = "(CKD) MNGRMP Cancel";
                    }
                    else if (dataNO.Contains("F2*"))
                    {
                        dataVal = "(CKD) OK";
                    }
                }

                // Second pass: rows with neither F0 nor CKD set run the plain chain again and get
                // the same text as the first pass. Rows with F0 set run the F0 chain, which
                // overrides the first pass whenever one of its tests matches. Rows with only CKD
                // set skip this block and keep their CKD text.
                if (!dataF0.Contains("1") && !dataCKD.Contains("1"))
                {
                    //มาจาก F0
                    if (!dataNO.Contains("F1") && dataNO.Contains("F0") && !dataNO.Contains("F1*") && !dataF1.Contains("1"))
                    {
                        dataVal = "Wait MP Release";
                    }
                    else if (!dataNO.Contains("F1") && dataNO.Contains("F0") && !dataNO.Contains("F1*") && dataF1.Contains("1"))
                    {
                        dataVal = "Wait MNGRMP Approve";
                    }
                    else if (dataNO.Contains("F1*") && dataF2.Contains("1"))
                    {
                        dataVal = "Wait MP Firm(SAP)";
                    }
                    //มาจาก F1
                    else if (!dataNO.Contains("F0") && dataNO.Contains("F1") && !dataNO.Contains("F1*") && !dataF1.Contains("1"))
                    {
                        dataVal = "Wait MP Release";
                    }
                    else if (!dataNO.Contains("F0") && dataNO.Contains("F1") && !dataNO.Contains("F1*") && dataF1.Contains("1"))
                    {
                        dataVal = "Wait MNGRMP Approve";
                    }
                    else if (!dataNO.Contains("F0") && dataNO.Contains("F1*") && dataF2.Contains("1"))
                    {
                        dataVal = "Wait MP Firm(SAP)";
                    }

                    else if (dataNO.Contains("F2") && !dataNO.Contains("F2*"))
                    {
                        dataVal = "Wait Vender Confirm";
                    }
                    else if (dataNO.Contains("FCMP"))
                    {
                        dataVal = "MP Cancel";
                    }
                    else if (dataNO.Contains("FCMG"))
                    {
                        dataVal = "MNGRMP Cancel";
                    }
                    else if (dataNO.Contains("F2*"))
                    {
                        dataVal = "OK";
                    }

                    if (dataF0.Contains("1"))
                    {
                        dataVal = "(F0) " + dataVal;
                    }
                }
                else if (dataF0.Contains("1"))
                {
                    //มาจาก F0
                    if (!dataF0_upload.Contains("1") && !dataF1.Contains("1"))
                    {
                        // The F0 chain mirrors the CKD chain, but uses the F0 upload flag and the
                        // F0* marker in place of the CKD upload flag and F1*. Every text it sets
                        // already carries the (F0) prefix.
                        dataVal = "(F0) Wait MP Release";
                    }
                    else if (!dataF0_upload.Contains("1") && dataF1.Contains("1"))
                    {
                        dataVal = "(F0) Wait MNGRMP Approve";
                    }
                    else if (dataF0_upload.Contains("1") && dataF1.Contains("1") && !dataNO.Contains("F0*"))
                    {
                        dataVal = "(F0) Wait Buyer Approve";
                    }
                    else if (dataF0_upload.Contains("1") && dataF1.Contains("1") && dataNO.Contains("F0*"))
                    {
                        dataVal = "(F0) Wait MP Firm(SAP)";
                    }
                    else if (dataNO.Contains("F2") && !dataNO.Contains("F2*"))
                    {
                        dataVal = "(F0) Wait Vender Confirm";
                    }
                    else if (dataNO.Contains("FCMP"))
                    {
                        dataVal = "(F0) MP Cancel";
                    }
                    else if (dataNO.Contains("FCMG"))
                    {
                        dataVal = "(F0) MNGRMP Cancel";
                    }
                    else if (dataNO.Contains("F2*"))
                    {
                        dataVal = "(F0) OK";
                    }
                }

            }
            catch
            {
                // Catch path, used for rows from BindData_New. Status_ exactly "F2" reads as
                // waiting for vendor confirmation and exactly "F2*" as OK; FCMP and FCVD give
                // their cancel texts. Any other status leaves the base text empty.
                String dataNO = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                String dataF0 = Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                String dataCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();
                if (dataNO == "F2")
                {
                    dataVal = "Wait Vender Confirm";
                }
                else if (dataNO.Contains("FCMP"))
                {
                    dataVal = "MP Cancel";
                }
                else if (dataNO.Contains("FCVD"))
                {
                    dataVal = "Vender Cancel";
                }
                else if (dataNO == "F2*")
                {
                    dataVal = "OK";
                }
                // UnForecast_ containing "1" adds (Not App.) first, and F0_ (or, failing that,
                // CKD_) adds the outer prefix. So an F0 row with UnForecast_ set and status "F2*"
                // shows "(F0) (Not App.) OK".
                String dataUnForecast = Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();
                if (dataUnForecast.Contains("1"))
                {
                    dataVal = "(Not App.) " + dataVal;
                }

                if (dataF0.Contains("1"))
                {
                    dataVal = "(F0) " + dataVal;
                }
                else if (dataCKD.Contains("1"))
                {
                    dataVal = "(CKD) " + dataVal;
                }
            }

            return dataVal;
        }

        /// <summary>
        /// Returns one display column for a row, chosen by func from 1 to 19; any other func gives
        /// an empty string. The try block reads un-suffixed field names. When Eval throws on a row
        /// that lacks them, as for rows from BindData_New, the whole switch is repeated in the
        /// catch with the underscored column names. Any other exception in the try, such as a date
        /// too short for its Substring calls, also falls through to the catch.
        /// </summary>
        protected static string Text_CheckColumn(int func, string eventF, object dataItem) //แสดงข้อมูล
        {
            string dataVal = "";
            try
            {
                switch (func)
                {
                    case 1:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3:
                        string dd_Date = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        // Turns a yyyy-MM-dd value into dd-MM-yyyy: the last two characters give
                        // the day, characters 5-6 the month and 0-3 the year. The value must end
                        // with the day, or whatever trails it lands in the day slot.
                        dataVal = dd_Date.Substring(dd_Date.Length - 2) + "-" + dd_Date.Substring(5, 2) + "-" + dd_Date.Substring(0, 4); //กำหนดตาม UOR
                        break;
                    case 4:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    case 5:
                        // Inserts thousands separators into the integer part and keeps any
                        // fractional part as stored. The integer digits are copied in reverse,
                        // with a comma after every third digit unless it is the leading one, then
                        // reversed back. "1234567.50" becomes "765,432,1" reversed, "1,234,567"
                        // restored, and then ".50" is appended. "123" gets no comma, because its
                        // third digit is also its first.
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
                        string SA_Qty1 = "";
                        if (!(dataVal.IndexOf(".", 0) == -1))
                        {
                            SA_Qty1 = dataVal.Substring(0, dataVal.IndexOf(".", 0));
                        }
                        else
                        {
                            SA_Qty1 = dataVal;
                        }


                        int j = 0;
                        char[] Q = SA_Qty1.ToCharArray();
                        string SA_Qty = "";
                        for (int i = (SA_Qty1.Length - 1); i >= 0; i--)
                        {
                            j++;
                            SA_Qty += Q[i].ToString();
                            if ((i != 0) && (j % 3 == 0))
                            {
                                SA_Qty += ",";
                            }
                        }

                        SA_Qty1 = "";
                        for (int i = (SA_Qty.Length - 1); i >= 0; i--)
                        {
                            SA_Qty1 += SA_Qty[i].ToString();
                        }
                        // The fraction is re-attached from the first dot onward, so a value
                        // without a dot comes back as the separated integer only.
                        if (!(dataVal.IndexOf(".", 0) == -1))
                        {
                            dataVal = SA_Qty1 + dataVal.Substring(dataVal.IndexOf(".", 0));
                        }
                        else
                        {
                            dataVal = SA_Qty1;
                        }

                        break;
                    case 6:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                        break;
                    case 10:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 11:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 12:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    case 13:
                        // The MRP firm time is shown only for events F2 and F2*. The vendor firm
                        // time, date and quantity below are shown only for F2*.
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if (eventF == "F2*")
                        {
                            dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if (eventF == "F2*")
                        {
                            string vf_Date = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            dataVal = vf_Date.Substring(vf_Date.Length - 2) + "-" + vf_Date.Substring(5, 2) + "-" + vf_Date.Substring(0, 4); ;
                        }
                        break;
                    case 16:
                        if (eventF == "F2*")
                        {
                            // Same separator routine as case 5, applied to the vendor firm
                            // quantity: "25000" becomes "25,000".
                            dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

                            string Dta = "";
                            if (!(dataVal.IndexOf(".", 0) == -1))
                            {
                                Dta = dataVal.Substring(0, dataVal.IndexOf(".", 0));
                            }
                            else
                            {
                                Dta = dataVal;
                            }


                            int j1 = 0;
                            char[] Q1 = Dta.ToCharArray();
                            string Dta2 = "";
                            for (int i = (Dta.Length - 1); i >= 0; i--)
                            {
                                j1++;
                                Dta2 += Q1[i].ToString();
                                if ((i != 0) && (j1 % 3 == 0))
                                {
                                    Dta2 += ",";
                                }
                            }

                            Dta = "";
                            for (int i = (Dta2.Length - 1); i >= 0; i--)
                            {
                                Dta += Dta2[i].ToString();
                            }
                            if (!(dataVal.IndexOf(".", 0) == -1))
                            {
                                dataVal = Dta + dataVal.Substring(dataVal.IndexOf(".", 0));
                            }
                            else
                            {
                                dataVal = Dta;
                            }
                        }
                        break;
                    case 17:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 18:
                        string SA_EDD = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                        // An empty or DBNull reschedule date converts to an empty string and
                        // leaves the column blank instead of throwing in Substring.
                        if (!string.IsNullOrEmpty(SA_EDD))
                            dataVal = SA_EDD.Substring(SA_EDD.Length - 2) + "-" + SA_EDD.Substring(5, 2) + "-" + SA_EDD.Substring(0, 4);
                        break;
                    case 19:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                }
            }
            catch
            {
                // Fallback for rows that expose the underscored column names, as BindData_New
                // produces. Here case 3 reads MRP_Firm_Date_ whatever the event.
                switch (func)
                {
                    case 1:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3:
                        string dd_Date2 = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        dataVal = dd_Date2.Substring(dd_Date2.Length - 2) + "-" + dd_Date2.Substring(5, 2) + "-" + dd_Date2.Substring(0, 4); //กำหนดตาม UOR
                        break;
                    case 4:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                        string SA_Qty1 = "";
                        if (!(dataVal.IndexOf(".", 0) == -1))
                        {
                            SA_Qty1 = dataVal.Substring(0, dataVal.IndexOf(".", 0));
                        }
                        else
                        {
                            SA_Qty1 = dataVal;
                        }


                        int j = 0;
                        char[] Q = SA_Qty1.ToCharArray();
                        string SA_Qty = "";
                        for (int i = (SA_Qty1.Length - 1); i >= 0; i--)
                        {
                            j++;
                            SA_Qty += Q[i].ToString();
                            if ((i != 0) && (j % 3 == 0))
                            {
                                SA_Qty += ",";
                            }
                        }

                        SA_Qty1 = "";
                        for (int i = (SA_Qty.Length - 1); i >= 0; i--)
                        {
                            SA_Qty1 += SA_Qty[i].ToString();
                        }
                        if (!(dataVal.IndexOf(".", 0) == -1))
                        {
                            dataVal = SA_Qty1 + dataVal.Substring(dataVal.IndexOf(".", 0));
                        }
                        else
                        {
                            dataVal = SA_Qty1;
                        }
                        break;
                    case 6:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 9:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                    case 10:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 11:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 12:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 13:
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            dataVal = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if (eventF == "F2*")
                        {
                            dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if (eventF == "F2*")
                        {
                            string vf_Date2 = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            dataVal = vf_Date2.Substring(vf_Date2.Length - 2) + "-" + vf_Date2.Substring(5, 2) + "-" + vf_Date2.Substring(0, 4); ;
                        }
                        break;
                    case 16:
                        if (eventF == "F2*")
                        {
                            dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

                            string Dta = "";
                            if (!(dataVal.IndexOf(".", 0) == -1))
                            {
                                Dta = dataVal.Substring(0, dataVal.IndexOf(".", 0));
                            }
                            else
                            {
                                Dta = dataVal;
                            }


                            int j1 = 0;
                            char[] Q1 = Dta.ToCharArray();
                            string Dta2 = "";
                            for (int i = (Dta.Length - 1); i >= 0; i--)
                            {
                                j1++;
                                Dta2 += Q1[i].ToString();
                                if ((i != 0) && (j1 % 3 == 0))
                                {
                                    Dta2 += ",";
                                }
                            }

                            Dta = "";
                            for (int i = (Dta2.Length - 1); i >= 0; i--)
                            {
                                Dta += Dta2[i].ToString();
                            }
                            if (!(dataVal.IndexOf(".", 0) == -1))
                            {
                                dataVal = Dta + dataVal.Substring(dataVal.IndexOf(".", 0));
                            }
                            else
                            {
                                dataVal = Dta;
                            }
                        }
                        break;
                    case 17:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 18:
                        string SA_EDD = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                        if (!string.IsNullOrEmpty(SA_EDD))
                            dataVal = SA_EDD.Substring(SA_EDD.Length - 2) + "-" + SA_EDD.Substring(5, 2) + "-" + SA_EDD.Substring(0, 4);
                        break;
                    case 19:
                        dataVal = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                }
            }
            return dataVal;
        }

        /// <summary>
        /// Returns the fixed caption RV for every row; dataItem is not read.
        /// </summary>
        protected static string Text_CheckModify(object dataItem) //แสดงข้อมูล
        {
            return "RV"; //กำหนดตาม UOR
        }

        /// <summary>
        /// Caption for the lock button: "Un" only for event F2 when QtyLk_ is exactly "1",
        /// otherwise "LK". For any other event the row is not read, so a row without QtyLk_ throws
        /// only under F2.
        /// </summary>
        protected static string Text_CheckQtyLk(string eventx, object dataItem) //แสดงข้อมูล
        {
            string retValue = "LK"; //กำหนดตาม UOR
            if (eventx == "F2")
            {
                string dataNO = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();
                if (dataNO == "1")
                {
                    retValue = "Un";
                }
            }
            return retValue;
        }

        /// <summary>
        /// Maps a CSS class returned by the Button_ helpers to a flag: "button" gives "1", and any
        /// other class, including "hidden", gives "0".
        /// </summary>
        protected static string Text_CheckBtnUpload(string dat)
        {
            string retData = "0";
            if (dat == "button")
            {
                retData = "1";
            }
            return retData;
        }

        /// <summary>
        /// Row key taken from indexes, falling back to indexes_ when the row lacks the un-suffixed
        /// field.
        /// </summary>
        protected static string ID_indexes(object dataItem) //แสดงข้อมูล
        {
            string dataVal = "";
            try
            {
                dataVal = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                dataVal = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }
            return dataVal;
        }

        /// <summary>
        /// Joins the row index and the plant with no separator, so index A1 and plant B2 give A1B2.
        /// The result alone does not show where one part ends and the other begins.
        /// </summary>
        protected static string ID_indexes_plant(object dataItem) //แสดงข้อมูล
        {
            string dataVal = "";
            try
            {
                dataVal = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                dataVal += Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
            }
            catch
            {
                dataVal = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                dataVal += Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
            }
            return dataVal;
        }

        /// <summary>
        /// Text colour for a row, red by default. When the row has an F1Upload field, it is black
        /// if that value contains F1 or F0. Rows without that field, such as those from
        /// BindData_New, are black unless Status_ contains the FC cancel marker.
        /// </summary>
        protected static string Text_Color(object dataItem)
        {
            string txtcolor = "red";
            string sttFirm = "";
            try
            {
                //ตาม convert status F0 ส่งกลับเป็น F2 หรือ FC..ตอนส่งคืนค่า
                sttFirm = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                if (sttFirm.Contains("F1") || sttFirm.Contains("F0")) //สถานะ Pending ยู่ระหว่างการรอ MPVender Firm
                {
                    txtcolor = "black";
                }
            }
            catch
            {
                sttFirm = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if (!sttFirm.Contains("FC")) //สถานะ Cancell
                {
                    txtcolor = "black";
                }
            }

            return txtcolor;
        }

        protected static string Text_Qty(string data) //แสดงข้อมูล
        {
            string value = data;

            return value;
        }

        /// <summary>
        /// Appends the location to dataLocat and returns it unchanged, so the same call can also
        /// supply display text. It must be called once per row, in step with SaveMRPControl,
        /// because CheckLocation pairs the two lists by index.
        /// </summary>
        public string SaveLocation(string locat)
        {
            dataLocat.Add(locat);
            return locat;
        }

        /// <summary>
        /// Counterpart of SaveLocation for dataMRP: entry i here is paired with entry i of
        /// dataLocat.
        /// </summary>
        public string SaveMRPControl(string mrp)
        {
            dataMRP.Add(mrp);
            return mrp;
        }

        /// <summary>
        /// Stores the plant under the SearchPlant session key and returns it unchanged.
        /// </summary>
        public string SavePlant(string plant)
        {
            Session["SearchPlant"] = plant;
            return plant;
        }

        /// <summary>
        /// Turns the two parallel lists into one flat list of distinct (mrp, location) pairs, in
        /// first-seen order: even indexes hold the trimmed mrp value, odd indexes the trimmed
        /// location. For mrp [A, A, B] and loca [L1, L1, L2], the interleaved list is A, L1, A, L1,
        /// B, L2 and the result is A, L1, B, L2. loca needs at least as many entries as mrp, or
        /// loca[i] throws. Empty input returns an empty list, so every caller's download loop runs
        /// zero times.
        /// </summary>
        private ArrayList CheckLocation(ArrayList mrp, ArrayList loca)
        {
            ArrayList dataValue = new ArrayList();
            for (int i = 0; i < mrp.Count; i++)
            {
                dataValue.Add(mrp[i]);
                dataValue.Add(loca[i]);
            }
            ArrayList dataVal = new ArrayList();
            int FindLocat = 0;
            int ErrLocat = 0;
            for (int i = 0; i < (dataValue.Count / 2); i++)
            {
                string valA = dataValue[FindLocat].ToString().Trim();
                string valB = dataValue[(FindLocat + 1)].ToString().Trim();
                // Scans the pairs kept so far. A match on both values sets cnt and ends the scan
                // by pushing j past its limit, so the pair is not added twice. Pairs that match on
                // only one of the two values count as distinct.
                if (dataVal.Count > 0)
                {
                    ErrLocat = 0;
                    int cnt = 0;
                    for (int j = 0; j < (dataVal.Count / 2); j++)
                    {
                        int checkvalA = 0;
                        int checkvalB = 0;

                        if (string.Compare(valA, dataVal[ErrLocat].ToString().Trim()) == 0) checkvalA = 1;
                        if (string.Compare(valB, dataVal[(ErrLocat + 1)].ToString().Trim()) == 0) checkvalB = 1;

                        if ((checkvalA == 1) && (checkvalB == 1))
                        {
                            cnt = 1;
                            j = dataVal.Count;
                        }
                        ErrLocat += 2;
                    }
                    if (cnt == 0)
                    {
                        dataVal.Add(valA);
                        dataVal.Add(valB);
                    }
                }
                else
                {
                    dataVal.Add(valA);
                    dataVal.Add(valB);
                }
                // FindLocat advances by two, so each outer pass reads the next mrp and location
                // from the interleaved list.
                FindLocat += 2;
            }

            return dataVal;
        }

        /// <summary>
        /// Makes sure the FTP work folders exist, including a folder per SA id under VDI_FTPDir3
        /// and VDI_FTPDirShip and a folder per user uid under each, then empties both user folders.
        /// Emptying matters because FTPDownload_ZIP zips every file in the VDI_FTPDir3 user folder,
        /// so files left from an earlier request would otherwise be included. A file that cannot be
        /// deleted is skipped; a subfolder that cannot be deleted throws to the caller.
        /// </summary>
        private void CreateDirForSaveFTP(string id, string uid)
        {
            if (!Directory.Exists(this.obj_new.VDI_FTPDir1)) Directory.CreateDirectory(this.obj_new.VDI_FTPDir1);
            if (!Directory.Exists(this.obj_new.VDI_FTPDir2)) Directory.CreateDirectory(this.obj_new.VDI_FTPDir2);
            if (!Directory.Exists(this.obj_new.VDI_FTPDir3)) Directory.CreateDirectory(this.obj_new.VDI_FTPDir3);
            if (!Directory.Exists(this.obj_new.VDI_FTPDir3 + "/" + id)) Directory.CreateDirectory(this.obj_new.VDI_FTPDir3 + "/" + id);
            if (!Directory.Exists(this.obj_new.VDI_FTPDirShip + "/" + id)) Directory.CreateDirectory(this.obj_new.VDI_FTPDirShip + "/" + id);
            if (!Directory.Exists(this.obj_new.VDI_FTPDir3 + "/" + id + "/" + uid)) Directory.CreateDirectory(this.obj_new.VDI_FTPDir3 + "/" + id + "/" + uid);

            DirectoryInfo dir = new DirectoryInfo(this.obj_new.VDI_FTPDir3 + "/" + id + "/" + uid);
            foreach (FileInfo file in dir.GetFiles()) { try { file.Delete(); } catch { } } // clear files in directory
            foreach (DirectoryInfo subDirectory in dir.GetDirectories()) { subDirectory.Delete(true); } // clear subdirectories in directory

            if (!Directory.Exists(this.obj_new.VDI_FTPDirShip + "/" + id + "/" + uid)) Directory.CreateDirectory(this.obj_new.VDI_FTPDirShip + "/" + id + "/" + uid);
            DirectoryInfo dir2 = new DirectoryInfo(this.obj_new.VDI_FTPDirShip + "/" + id + "/" + uid);
            foreach (FileInfo file in dir2.GetFiles()) { try { file.Delete(); } catch { } } // clear files in directory
            foreach (DirectoryInfo subDirectory in dir2.GetDirectories()) { subDirectory.Delete(true); } // clear subdirectories in directory
        }

        #endregion

        /// <summary>
        /// Zips the shipping PDFs (prefix SL_) for each distinct pair into one download. Each
        /// pair's file is fetched from FTP into the user work folder, and a failed fetch is
        /// skipped. If at least one fetch succeeded, the whole folder is streamed as a zip. If none
        /// did, or setup throws (for example on a missing dateStr, dateStp, selectSA or ULogin
        /// session key), a Thai alert saying the file was not found and asking the user to contact
        /// their coordinator is shown.
        /// </summary>
        protected void btnDLSH_Click(object sender, EventArgs e) //Click DL Shipping
        {
            try
            {
                // Reorders dateStr and dateStp from dd-MM-yyyy into yyyyMMdd. Reading both keys
                // also makes the handler fail early, into the alert, when either key is missing.
                string Shipping_dStr = Session["dateStr"].ToString().Trim().Substring(8);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string Shipping_dStp = Session["dateStp"].ToString().Trim().Substring(8);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int ShipFile = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList ccc = CheckLocation(dataMRP, dataLocat);
                int KPloca = 0;
                int Errloca = 0;
                // One pass per pair: KPloca steps by 2 through ccc to reach the pair's mrp and
                // location, while Errloca counts pairs up to ccc.Count / 2.
                while (Errloca < (ccc.Count / 2))
                {
                    try
                    {
                        // Drops the leading zeros from the vendor id and keeps any zeros after the
                        // first other character, so 000120 becomes 120 and an all-zero id becomes
                        // empty. The result names the vendor's folder on the FTP server.
                        char[] venid = Session["id_vender"].ToString().ToCharArray();
                        string venID = "";
                        int vv = 0;
                        for (int i = 0; i < venid.Length; i++)
                        {
                            if (string.Compare(venid[i].ToString(), "0") != 0)
                                vv = 1;
                            if (vv == 1)
                                venID += venid[i].ToString();
                        }

                        // The FTP folder is the ship root, then the vendor, then the year rebuilt
                        // as 20 plus ShipDate characters 2-3, then the month from characters 5-6,
                        // each followed by a slash.
                        string PDFDirectory = obj_new.FTP_Path_Ship + venID + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2)
                                            + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        // File name: SL_, the SA number, the mrp and location joined with no
                        // separator, the ship date as yyMMdd, and the ship time with its colons
                        // removed. The local copy keeps the same name.
                        string PDF1 = "SL_" + lblSANo.Text.Trim() + "_" + ccc[KPloca].ToString().Trim() + ccc[(KPloca + 1)].ToString().Trim()
                                            + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                                            + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";//SA0100012_AA011_170516_140008.PDF

                        // A failed download returns 0 and leaves ShipFile as it was. An exception
                        // while building the name, such as a short ShipDate, skips only this pair.
                        int x3 = FTPDownload_PDF(PDFDirectory + PDF1, this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + PDF1);
                        if (x3 != 0) 
                            ShipFile = 1;
                    }
                    catch { }
                    KPloca += 2;
                    Errloca += 1;
                }

                // ShipFile is set as soon as any pair downloads, so a partial set still produces a
                // zip of whatever is in the folder.
                if (ShipFile == 1)  //DL ZIP
                {
                    string zipFileName = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                        + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), zipFileName);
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
        /// Same flow as btnDLSH_Click, but for the label PDFs: FTP_Path_Label is the root, BC_ the
        /// file prefix, and the zip takes the Label_ prefix.
        /// </summary>
        protected void btnDLLB_Click(object sender, EventArgs e) //Click DL Label
        {
            try
            {
                string Shipping_dStr = Session["dateStr"].ToString().Trim().Substring(8);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string Shipping_dStp = Session["dateStp"].ToString().Trim().Substring(8);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int ShipFile = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList ccc = CheckLocation(dataMRP, dataLocat);
                int KPloca = 0;
                int Errloca = 0;
                while (Errloca < (ccc.Count / 2))
                {
                    try
                    {
                        char[] venid = Session["id_vender"].ToString().ToCharArray();
                        string venID = "";
                        int vv = 0;
                        for (int i = 0; i < venid.Length; i++)
                        {
                            if (string.Compare(venid[i].ToString(), "0") != 0)
                                vv = 1;
                            if (vv == 1)
                                venID += venid[i].ToString();
                        }

                        string PDFDirectory = obj_new.FTP_Path_Label + venID + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2)
                                            + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        string PDF1 = "BC_" + lblSANo.Text.Trim() + "_" + ccc[KPloca].ToString().Trim() + ccc[(KPloca + 1)].ToString().Trim()
                                            + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                                            + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";//SA0100012_AA011_170516_140008.PDF

                        int x3 = FTPDownload_PDF(PDFDirectory + PDF1, this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + PDF1);
                        if (x3 != 0) ShipFile = 1;
                    }
                    catch { }
                    KPloca += 2;
                    Errloca += 1;
                }

                if (ShipFile == 1)  //DL ZIP
                {
                    string zipFileName = "Label_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                        + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), zipFileName);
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
        /// Fetches both the shipping (SL_) and the label (BC_) PDF for each pair into the same
        /// folder and zips them together.
        /// </summary>
        protected void btnDLCommon_Click(object sender, EventArgs e) //Click DL Common
        {
            try
            {
                string Shipping_dStr = Session["dateStr"].ToString().Trim().Substring(8);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string Shipping_dStp = Session["dateStp"].ToString().Trim().Substring(8);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int ShipFile = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList ccc = CheckLocation(dataMRP, dataLocat);
                int KPloca = 0;
                int Errloca = 0;
                while (Errloca < (ccc.Count / 2))
                {
                    try
                    {
                        char[] venid = Session["id_vender"].ToString().ToCharArray();
                        string venID = "";
                        int vv = 0;
                        for (int i = 0; i < venid.Length; i++)
                        {
                            if (string.Compare(venid[i].ToString(), "0") != 0)
                                vv = 1;
                            if (vv == 1)
                                venID += venid[i].ToString();
                        }

                        string PDFDirectory1 = obj_new.FTP_Path_Ship + venID + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2)
                                            + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        string PDFDirectory2 = obj_new.FTP_Path_Label + venID + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2)
                                            + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        string PDF1 = "SL_" + lblSANo.Text.Trim() + "_" + ccc[KPloca].ToString().Trim() + ccc[(KPloca + 1)].ToString().Trim()
                                            + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                                            + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";//SA0100012_AA011_170516_140008.PDF
                        string PDF2 = "BC_" + lblSANo.Text.Trim() + "_" + ccc[KPloca].ToString().Trim() + ccc[(KPloca + 1)].ToString().Trim()
                                            + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                                            + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";//SA0100012_AA011_170516_140008.PDF

                        int x31 = FTPDownload_PDF(PDFDirectory1 + PDF1, this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + PDF1);
                        int x32 = FTPDownload_PDF(PDFDirectory2 + PDF2, this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + PDF2);
                        // ShipFile is set only by a pair whose two files both arrived. Files from
                        // pairs with only one success still sit in the folder and go into the zip
                        // whenever another pair succeeded on both.
                        if (x31 != 0 && x32 != 0) 
                            ShipFile = 1;
                    }
                    catch { }
                    KPloca += 2;
                    Errloca += 1;
                }

                if (ShipFile == 1)  //DL ZIP
                {
                    string zipFileName = "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                        + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), zipFileName);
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
        /// Downloads one FTP file to a local path and returns 1 on success, or 0 if anything
        /// throws. That includes a missing SITE_LOGIN session key in the credential lookup, an FTP
        /// error response and a local write failure. Both timeouts are 3 * 60 * 1000 = 180000 ms,
        /// that is three minutes. The transfer is passive and binary with no keep-alive, and the
        /// data is copied in 32 KB chunks until Read returns 0.
        /// </summary>
        private int FTPDownload_PDF(string FTPFileName, string SaveToDir)
        {
            int dd = 0;
            try
            {
                char[] venid = Session["id_vender"].ToString().ToCharArray();
                string venID = "";
                int vv = 0;
                for (int i = 0; i < venid.Length; i++)
                {
                    if (string.Compare(venid[i].ToString(), "0") != 0)
                        vv = 1;
                    if (vv == 1)
                        venID += venid[i].ToString();
                }
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(FTPFileName);
                ftpRequest.Timeout = 3 * 60 * 1000;
                ftpRequest.ReadWriteTimeout = 3 * 60 * 1000;
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                // User and password come from the same SITE_LOGIN branch, so they always belong to
                // one site entry.
                string user = FTP_User_Login();
                string pass = FTP_Pass_Login();
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UsePassive = true;
                ftpRequest.UseBinary = true;
                ftpRequest.KeepAlive = false;
                // GetResponse fails before File.Create when the remote file cannot be fetched, so
                // in that case no local file is created.
                using (FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse())
                using (Stream ftpStream = ftpResponse.GetResponseStream())
                using (FileStream localFileStream = File.Create(SaveToDir))
                {
                byte[] byteBuffer = new byte[32768];
                int bytesRead;
                while ((bytesRead = ftpStream.Read(byteBuffer, 0, byteBuffer.Length)) > 0)
                {
                    localFileStream.Write(byteBuffer, 0, bytesRead);
                }
                localFileStream.Close();
                ftpStream.Close();
                ftpResponse.Close();
                }
                dd = 1;
            }
            catch { }
            return dd;
        }

        /// <summary>
        /// Picks the FTP user for the session's SITE_LOGIN value. Five specific codes each select
        /// their own property, and any other value falls through to the last one. A missing
        /// SITE_LOGIN throws, which FTPDownload_PDF turns into a failed download.
        /// </summary>
        private string FTP_User_Login()
        {
            string retUser = "";
            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                retUser = obj_new.FTP_User_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                retUser = obj_new.FTP_User_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                retUser = obj_new.FTP_User_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                retUser = obj_new.FTP_User_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                retUser = obj_new.FTP_User_1005;
            else
                retUser = obj_new.FTP_User_1006;
            return retUser;
        }

        /// <summary>
        /// Password counterpart of FTP_User_Login, with the same branch order and the same fallback
        /// for unlisted codes.
        /// </summary>
        private string FTP_Pass_Login()
        {
            string retUser = "";
            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                retUser = obj_new.FTP_Pass_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                retUser = obj_new.FTP_Pass_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                retUser = obj_new.FTP_Pass_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                retUser = obj_new.FTP_Pass_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                retUser = obj_new.FTP_Pass_1005;
            else
                retUser = obj_new.FTP_Pass_1006;
            return retUser;
        }

        /// <summary>
        /// Streams every file directly inside FTPDir as a zip attachment named zipFileName, writing
        /// straight to the response instead of building the archive on disk first. The calling
        /// handlers empty this folder through CreateDirForSaveFTP before filling it, so the zip
        /// holds only this request's downloads.
        /// </summary>
        private void FTPDownload_ZIP(string FTPDir, string zipFileName)
        {
            //ContentType ที่ใช้ดาวน์โหลดไฟล์ ปกติจะเป็น application/octet-stream แต่กรณีดาวน์โหลด .zip ต้องใส่ application/zip
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);//กำหนดชื่อไฟล์ที่จะดาวน์โหลด

            byte[] buffer = new byte[4096];//ตัวแปรสำหรับเก็บข้อมูลที่อ่านจาก ไฟล์ pdf

            // Compression level 3 on SharpZipLib's 0-9 scale favours speed over size.
            ZipOutputStream zipStream = new ZipOutputStream(Response.OutputStream);// สร้าง ไฟล์ .zip สำหรับรอการเติมข้อมูลเข้าไป
            zipStream.SetLevel(3);


            try
            {
                DirectoryInfo dirSave = new DirectoryInfo(FTPDir);
                // GetFiles lists only the top level of the folder, so subfolders are not included.
                foreach (FileInfo file in dirSave.GetFiles())           //Loop เพื่อเรียกไฟล์ใน Directory PDF ออกมาเป็น File
                {
                    Stream fileStream = System.IO.File.OpenRead(file.FullName);//เปิด File PDF

                    // CleanName normalises the entry name for the archive, and setting Size before
                    // any data is written gives the entry header the source file's length.
                    ZipEntry entry = new ZipEntry(ZipEntry.CleanName(file.Name));//สร้างตัวไฟล์ Entry ขึ้นมารอไว้
                    entry.Size = fileStream.Length;
                    zipStream.PutNextEntry(entry);//เอา PDF entry สำหรับยืนยันความถูกต้องของไฟล์ก่อน ดึงไฟล์ใส่ Zip

                    int count = fileStream.Read(buffer, 0, buffer.Length);//เลื่อนตำแหน่งไฟล์เข้าไปใน buffer
                    while (count > 0)
                    {
                        zipStream.Write(buffer, 0, count);//เอา buffer data มาเติมใน Zip
                        count = fileStream.Read(buffer, 0, buffer.Length);
                        // If the client disconnects, copying of the current file stops and the
                        // loop moves on to the next file. Otherwise the response is flushed after
                        // each 4 KB chunk.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }
                        Response.Flush();
                    }
                    //File..PDF ปิดสำหรับ Read File จาก feilename ต่อไป
                    fileStream.Close();
                }
                //ปิด Object Zip หรือหยุดการเติมใน
                zipStream.Close();

                //จบการ Download
                Response.Flush();
                // Closing the zip stream writes the archive's closing records. Response.End then
                // ends the request.
                Response.End();

            }
            catch (Exception)
            {
                // Rethrows unchanged, so any error reaches the calling handler's catch.
                throw;
            }

        }

        /// <summary>
        /// Like runFilePDF, but without the version lookup: it fetches each pair's SL_ file under
        /// its unversioned name, merges the files that arrived and shows the merged file inline.
        /// </summary>
        protected void btnPreview_Click(object sender, EventArgs e) //Click Preview
        {
            try
            {
                string Shipping_dStr = Session["dateStr"].ToString().Trim().Substring(8);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string Shipping_dStp = Session["dateStp"].ToString().Trim().Substring(8);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int ShipFile = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList ccc = CheckLocation(dataMRP, dataLocat);
                int KPloca = 0;
                string filepathShip = "";
                string PDF1 = "";
                // One slot per pair. A slot whose download fails stays null, and MergePDFs skips
                // nulls, so the merged file keeps pair order with the failed pairs left out.
                string[] file = new string[(ccc.Count / 2)];
                int KPl = 0;
                while (KPl < (ccc.Count / 2))
                {
                    try
                    {
                        char[] venid = Session["id_vender"].ToString().ToCharArray();
                        string venID = "";
                        int vv = 0;
                        for (int i = 0; i < venid.Length; i++)
                        {
                            if (string.Compare(venid[i].ToString(), "0") != 0)
                                vv = 1;
                            if (vv == 1)
                                venID += venid[i].ToString();
                        }

                        string PDFDirectory = obj_new.FTP_Path_Ship + venID + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2)
                                            + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        PDF1 = "SL_" + lblSANo.Text.Trim() + "_" + ccc[KPloca].ToString().Trim() + ccc[(KPloca + 1)].ToString().Trim()
                                            + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                                            + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";//SA0100012_AA011_170516_140008.PDF

                        int x3 = FTPDownload_PDF(PDFDirectory + PDF1, this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + PDF1);
                        if (x3 != 0)
                        {
                            ShipFile = 1;
                            filepathShip = this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + PDF1;
                            file[KPl] = filepathShip;
                        }
                    }
                    catch { }
                    KPloca += 2;
                    KPl++;
                }

                if (ShipFile == 1) //Shipping PDF และผ่าน ฟังก์ชั่น Merge ทุกตำแหน่ง Delivery ของ Vendor
                {
                    // Merged file name: Shipping_, the SA, the yyMMdd ship date, the time without
                    // colons and the raw vendor id with its leading zeros kept. It is written into
                    // the same user folder as the parts.
                    string Shipping_File = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                        + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".PDF";
                    string ShippingPDF = this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + Shipping_File;
                    // MergePDFs' result is not checked here; readPDF is called next on the target
                    // path either way.
                    MergePDFs(file, ShippingPDF);
                    readPDF(ShippingPDF, Shipping_File);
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
        /// Builds and shows the merged shipping PDF during Page_Load. For each distinct pair from
        /// CheckLocation it asks obj_new.CheckVersion for that document's version through the SAP
        /// connection, then fetches SL_, SA, pair, yyMMdd date, time and version joined by
        /// underscores, with a .PDF extension, from the vendor's FTP month folder. Files that
        /// arrive are merged and streamed inline by readPDF. If none arrive, or a setup step
        /// throws, checkPDF becomes "0" so that Page_Load sends Not_found.pdf.
        /// </summary>
        private void runFilePDF()
        {
            try
            {
                string Shipping_dStr = Session["dateStr"].ToString().Trim().Substring(8);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                Shipping_dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string Shipping_dStp = Session["dateStp"].ToString().Trim().Substring(8);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                Shipping_dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int ShipFile = 0;
                 CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList ccc = CheckLocation(dataMRP, dataLocat);
                int KPloca = 0;
                string SA_RecNo = "";
                string filepathShip = "";
                string PDF1 = "";
                string[] file = new string[(ccc.Count / 2)];

                // The vendor id without leading zeros is computed once here, rather than once per
                // pair as in the button handlers.
                char[] venid = Session["id_vender"].ToString().ToCharArray();
                string venID = "";
                int vv = 0;
                for (int i = 0; i < venid.Length; i++)
                {
                    if (string.Compare(venid[i].ToString(), "0") != 0)
                        vv = 1;
                    if (vv == 1)
                        venID += venid[i].ToString();
                }

                // The SAP connection parameters are obtained once, before the loop, and reused for
                // every version lookup.
                rfc = obj_new.SAPConnect(rfc);
                int KPl = 0;
                while (KPl < (ccc.Count / 2))
                {
                    try
                    {
                        string PDFDirectory = obj_new.FTP_Path_Ship + venID + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2)
                                            + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        SA_RecNo = "SL_" + lblSANo.Text.Trim() + "_" + ccc[KPloca].ToString().Trim() + ccc[(KPloca + 1)].ToString().Trim()
                                            + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                                            + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        // The lookup key is the file name without the SL_ prefix and without the
                        // version: SA, pair, yyMMdd date and time without colons, joined by
                        // underscores.
                        string strSANo = lblSANo.Text.Trim() + "_" + ccc[KPloca].ToString().Trim() + ccc[(KPloca + 1)].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string strChk_Ver = this.obj_new.CheckVersion(strSANo, rfc);
                        // A version lookup that throws skips this pair through the catch below,
                        // just as a failed download does.
                        PDF1 = SA_RecNo + "_" + strChk_Ver + ".PDF";

                        int x3 = FTPDownload_PDF(PDFDirectory + PDF1, this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + PDF1);
                        if (x3 != 0)
                        {
                            ShipFile = 1;
                            filepathShip = this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + PDF1;
                            file[KPl] = filepathShip;
                        }
                    }
                    catch { }
                    KPloca += 2;
                    KPl++;
                }
                
                if (ShipFile == 1) //Shipping PDF และผ่าน ฟังก์ชั่น Merge ทุกตำแหน่ง Delivery ของ Vendor
                {
                    string Shipping_File = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2)
                        + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".PDF";
                    string ShippingPDF = this.obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + Shipping_File;
                    // The merged file goes to readPDF, which ends the request, so Page_Load's
                    // not-found check finds checkPDF still at "1".
                    MergePDFs(file, ShippingPDF);
                    readPDF(ShippingPDF, Shipping_File);
                }
                else
                {
                    // No part arrived, so "0" tells Page_Load to send Not_found.pdf instead.
                    Session["checkPDF"] = "0";
                }
            }
            catch
            {
                Session["checkPDF"] = "0";
            }
        }


        #region Functions

        /// <summary>
        /// Concatenates the PDFs in sourceFiles, in order, into destinationFile by drawing each
        /// page as an imported template. The document starts with the size of the first file's
        /// first page, and each output page then takes the size of the page being copied. Any
        /// exception, including an empty array or a missing file, is caught and only its message is
        /// kept, so the caller gets no sign of failure.
        /// </summary>
        public void MergeFiles(string destinationFile, string[] sourceFiles)
        {
            try
            {
                int f = 0;
                // we create a reader for a certain document
                PdfReader reader = new PdfReader(sourceFiles[f]);
                // we retrieve the total number of pages
                int n = reader.NumberOfPages;

                // step 1: creation of a document-object
                Document document = new Document(reader.GetPageSizeWithRotation(1));
                // step 2: we create a writer that listens to the document

                PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(destinationFile, FileMode.Create));
                document.Open();
                // Every imported page is drawn on the writer's direct content layer of the page
                // just started.
                PdfContentByte cb = writer.DirectContent;

                // step 3.5: We loop through each one of the pdf's sended

                while (f < sourceFiles.Length)
                {
                    PdfImportedPage page;
                    int rotation;
                    int i = 0;
                    // i is advanced before use because PdfReader page numbers start at 1, so the
                    // loop covers pages 1 to n.
                    while (i < n)
                    {
                        i++;
                        document.SetPageSize(reader.GetPageSizeWithRotation(i));
                        document.NewPage();

                        page = writer.GetImportedPage(reader, i);
                        rotation = reader.GetPageRotation(i);

                        // Pages rotated 90 or 270 degrees are placed with the matrix (0, -1, 1, 0,
                        // 0, height). It maps each point (x, y) to (y, height - x), turning the
                        // page a quarter turn and shifting it up by the page height so it lands on
                        // the page. Other pages are placed unchanged.
                        if (rotation == 90 || rotation == 270)
                        {
                            cb.AddTemplate(page, 0, -1f, 1f, 0, 0, reader.GetPageSizeWithRotation(i).Height);
                        }
                        else
                        {
                            cb.AddTemplate(page, 1f, 0, 0, 1f, 0, 0);
                        }
                    }
                    // Once a file's pages are copied, the next file's reader replaces the current
                    // one and n is reset to that file's page count.
                    f++;
                    if (f < sourceFiles.Length)
                    {
                        reader = new PdfReader(sourceFiles[f]);
                        // we retrieve the total number of pages
                        n = reader.NumberOfPages;
                    }
                }
                // step 5: we close the document
                document.Dispose();

                reader.Dispose();

            }
            catch (Exception e)
            {
                string err = e.Message;
            }
        }

        #region MergePFD
        /// <summary>
        /// Merges a set of PDF files into one single PDF file.
        /// </summary>
        /// <param name="fileNames">The PDF files to merge.</param>
        /// <param name="targetPdf">The file path to the output file.</param>
        /// <returns>TRUE if the operation succeeded. FALSE otherwise.</returns>
        /// <example>
        /// <code>
        /// bool merged = MergePDFs(new List&lt;string> { "file1.pdf", "file2.pdf" }, "joined.pdf");
        /// if (merged) {
        ///     // Operation was successful...
        /// }
        /// else {
        ///     // Operation failed...
        /// }
        /// </code>
        /// </example>
        public bool MergePDFs(IEnumerable<string> fileNames, string targetPdf)
        {
            bool merged = true;
            // The target file is created, or truncated, before any source is read, so it exists
            // even when the merge fails.
            using (FileStream stream = new FileStream(targetPdf, FileMode.Create))
            {
                iTextSharp.text.Document document = new iTextSharp.text.Document();
                // PdfCopy copies whole pages as they are, keeping each source page's size and
                // rotation, so no page-size handling is needed here.
                PdfCopy pdf = new PdfCopy(document, stream);
                PdfReader reader = null;
                try
                {
                    document.Open();
                    foreach (string file in fileNames)
                    {
                        // Null entries are the slots of pairs whose download failed in
                        // btnPreview_Click and runFilePDF. Skipping them lets those callers pass
                        // their arrays as they are.
                        if (file == null) continue;
                        reader = new PdfReader(file);
                        pdf.AddDocument(reader);
                        reader.Close();
                    }
                }
                catch (Exception)
                {
                    // The first failure ends the loop: pages added so far remain in the output,
                    // later files are left out, and the result is false.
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
                        document.Close();
                    }
                }

            }
            return merged;
        }
        #endregion

        /// <summary>
        /// Reads the merged PDF's bytes with WebClient from its local path and sends them inline
        /// under filename, with an explicit content length. After the flush, SuppressContent keeps
        /// the page's own markup out of the response, and CompleteRequest skips ahead to the end of
        /// the pipeline; the calling code still runs to its end.
        /// </summary>
        private void readPDF(string path, string filename)
        {
            WebClient user = new WebClient();
            Byte[] FileBuffer = user.DownloadData(path);
            if (FileBuffer != null)
            {
                Response.ContentType = "application/pdf";
                Response.AddHeader("content-length", FileBuffer.Length.ToString());
                Response.AddHeader("Content-Disposition", "inline;filename=" + filename);
                Response.BinaryWrite(FileBuffer);
                // Not Response.End: its abort is swallowed by the callers' catch on Mono, which then appended Not_found.pdf.
                Response.Flush();
                Response.SuppressContent = true;
                Context.ApplicationInstance.CompleteRequest();
            }
        }

        /// <summary>
        /// Sends the fallback PDF with no file name header. Response.End stops the page there, so
        /// nothing follows the PDF bytes in the response.
        /// </summary>
        private void readPDF_Notfound(string path)
        {
            WebClient user = new WebClient();
            Byte[] FileBuffer = user.DownloadData(path);
            if (FileBuffer != null)
            {
                Response.ContentType = "application/pdf";
                Response.AddHeader("content-length", FileBuffer.Length.ToString());
                Response.BinaryWrite(FileBuffer);
                Response.End();
            }
        }

        #endregion

    }
}
