/*
 * Looks up firm shipment rows for one scheduling agreement, ship date and ship time, then returns
 * the matching shipping-label PDF to the browser. Page_Load checks the user's level in session and
 * parses the DC query value into ship date, time and round. It fills the labels and calls
 * BindData_New, which binds the query result to myRepeater; SaveLocation collects location codes
 * into dataLocat during binding. runFilePDF then fetches one PDF per distinct location over FTP
 * into a per-user folder, merges them when there are several, and writes the result inline through
 * readPDF. Any failure leaves Session["checkPDF"] at "0", and Page_Load then sends Not_found.pdf;
 * the remaining handlers export rows to Excel, zip folders and mail files to the vendor.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using SAP.Middleware.Connector;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using ClosedXML.Excel;
using System.Net.Mail;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Collections.Generic;

namespace edicenter
{
    public partial class plan_previewpdf : System.Web.UI.Page
    {
        /// <summary>
        /// Helper that supplies the connection string, FTP folders and credentials, the RFC
        /// connection and the version lookup used throughout this page; each page instance creates
        /// its own.
        /// </summary>
        Function obj_new = new Function();
        private SqlConnection objConn = new SqlConnection();
        /// <summary>
        /// BindData_New replaces this with a new command on each call; send_mail declares a local
        /// of the same name and leaves this field alone.
        /// </summary>
        private SqlCommand objCmd = new SqlCommand();
        System.Collections.ArrayList dataSA = new System.Collections.ArrayList();
        /// <summary>
        /// Location codes gathered by SaveLocation while the repeater binds. BindData_New clears it
        /// first, and runFilePDF reads it to decide which PDFs to fetch. It can hold duplicates,
        /// which CheckLocation removes.
        /// </summary>
        System.Collections.ArrayList dataLocat = new System.Collections.ArrayList();
        /// <summary>
        /// Recipient addresses that send_mail accepted for the current message; SendShipLabel
        /// clears it before sending and lists it in the success alert.
        /// </summary>
        System.Collections.ArrayList valueSM = new System.Collections.ArrayList(); 
        public string flagFunc = "";
        public int bfUpAll = 0;

        private string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// RFC settings. runFilePDF replaces this with the result of obj_new.SAPConnect before the
        /// loop and passes it to every CheckVersion call.
        /// </summary>
        RfcConfigParameters rfc = new RfcConfigParameters();
        /// <summary>
        /// Static, so the SMTP host is read from application settings once per application domain
        /// and shared by send_mail and SendEmailAsync, both of which send on SMTP_PORT_SEND.
        /// </summary>
        private static readonly string SMTP_SERVER = ConfigurationManager.AppSettings["mail.contoso.example"];
private const int SMTP_PORT_SEND = 25;
private const int SMTP_PORT_RECEIVE = 25;
private const bool SMTP_USE_SSL = false;
/// <summary>
/// Sender address and display name on every message built in this class.
/// </summary>
private const string SMTP_FROM_EMAIL = "edi-sender@contoso.example";
private const string SMTP_FROM_NAME = "Contoso - EDI Center";
private const bool SMTP_USE_AUTH = false;

private const bool SPLIT_SEND_ENABLED = true;
private const int MAX_SPLIT_COUNT = 20;
private const bool SPLIT_INTO_PAGES = true;
private const int MAX_DATA_SIZE_PER_EMAIL = 20480;
private const int MAX_TOTAL_DATA_SIZE = 200000;

private const bool USE_SYSTEM_CREDENTIALS = true;


        /// <summary>
        /// Each request runs the whole flow. checkPDF starts at "1", every failure path below sets
        /// it to "0", and the check at the end then answers with the not-found PDF instead of the
        /// label PDF.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Session["checkPDF"] = "1";
                // USNAME is read before the level check, so a session without it throws here and
                // goes straight to the outer catch.
                lblMRPName.Text = Session["USNAME"].ToString();

                bfUpAll = 0;
                // All four download buttons start hidden; BindData_New shows them again when its
                // query returns rows.
                btnDLAll.Visible = false;
                btnDLSH.Visible = false;
                btnDLLB.Visible = false;
                btnDLCommon.Visible = false;

                // Adds a browser confirm dialog to the send button; the postback is cancelled when
                // the dialog returns false.
                btnSendMailSB.Attributes.Add("onclick", "javascript:return confirm('Press Button Yes to Confirm?');");

                // เช็คระดับผู้ใช้งาน
                bool levelChecked = false;
                try
                {
                    // Only level 3 users of type P pass. Any other user is redirected to
                    // Default.aspx, and a missing session key throws into the catch below.
                    if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P")
                    {
                        levelChecked = true;
                    }
                    else
                    {
                        Response.Redirect("Default.aspx");
                    }
                }
                catch (Exception ex)
                {
                    // Execution continues after this catch. Because levelChecked stays false, the
                    // branch below is skipped and the request ends with the not-found PDF.
                    writeLogs_Error(ex.Message);
                    Session["checkPDF"] = "0";
                }

                try
                {
                    Session["refresh_plan_upload"] = Request["DC"];
                    // DC carries the shipment as one packed string: characters 0-3 are the year,
                    // 4-5 the month, 6-7 the day, 8-13 hours, minutes and seconds, and anything
                    // after that is the round. A value shorter than 14 characters makes Substring
                    // throw, which lands in the catch and yields the not-found PDF.
                    string date1 = Request["DC"];
                    // ShipDate becomes yyyy-MM-dd and ShipTime becomes HH:mm:ss. The queries
                    // compare against these exact shapes, and runFilePDF and the mail subject
                    // slice them by position, so the formats must not change.
                    Session["ShipDate"] = date1.Substring(0, 4) + "-" + date1.Substring(4, 2) + "-" + date1.Substring(6, 2);
                    string ShowDate = date1.Substring(6, 2) + " - " + date1.Substring(4, 2) + " - " + date1.Substring(0, 4);

                    Session["ShipTime"] = date1.Substring(8, 2) + ":" + date1.Substring(10, 2) + ":" + date1.Substring(12, 2);
                    string ShowTime = date1.Substring(8, 2) + ":" + date1.Substring(10, 2) + ":" + date1.Substring(12, 2);

                    string ShowRound = date1.Substring(14);


                    // Both the level check and the upload-item flag in session must hold.
                    // Otherwise nothing is bound and the request ends with the not-found PDF.
                    if (levelChecked && Session["PagePlanUpload_item"] == "1")
                    {
                        // Finds the company name for the selected agreement among numSANo session
                        // pairs, where valeSA{j}_0 holds the agreement number and valeSA{j}_1 the
                        // company. The first match wins, and the label keeps its previous text if
                        // nothing matches.
                        int numSAs = System.Convert.ToInt32(Session["numSANo"]);
                        for (int j = 0; j < numSAs; j++)
                        {
                            if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + j.ToString() + "_0"].ToString()) == 0)
                            {
                                lblCompany.Text = Session["valeSA" + j.ToString() + "_1"].ToString();
                                Session["lblCompany"] = lblCompany.Text;
                                break;
                            }
                        }

                        // runFilePDF puts lblSANo and lblMRP into file names, and send_mail uses
                        // lblVender for the address lookup and lblMRP, lblPlant and lblTime in the
                        // subject. These labels therefore have to be filled before either method
                        // runs.
                        lblMRP.Text = Session["SearchMRP"].ToString().Trim();
                        lblPlant.Text = Session["SearchPlant"].ToString().Trim();
                        lblVender.Text = Session["id_vender"].ToString().Trim();
                        lblSANo.Text = Session["selectSA"].ToString();

                        // Maps the event code to its display text; any code other than FA, F1 or
                        // F2 is shown as Vender Firm.
                        if (Session["event_f"] == "FA") { lblEvent.Text = "Release"; }
                        else if (Session["event_f"] == "F1") { lblEvent.Text = "MP Forecast"; }
                        else if (Session["event_f"] == "F2") { lblEvent.Text = "MP Firm"; }
                        else { lblEvent.Text = "Vender Firm"; }

                        // ShowRound is the DC text from position 14 onward, shown unchanged.
                        lblRound.Text = "Round: " + ShowRound.ToString();
                        lblDate.Text = ShowDate;
                        lblTime.Text = ShowTime;

                        BindData_New();

                        // Copies the current filter into session keys prefixed bf_ and sets
                        // BackofUpSeq; nothing in this file reads them back.
                        Session["BackofUpSeq"] = "1";
                        Session["bf_Company"] = lblCompany.Text;
                        Session["bf_MRP"] = lblMRP.Text;
                        Session["bf_Plant"] = lblPlant.Text;
                        Session["bf_Vender"] = lblVender.Text;
                        Session["bf_SA"] = lblSANo.Text;
                        Session["bf_dStr"] = Session["dateStr"].ToString().Trim();
                        Session["bf_dStp"] = Session["dateStp"].ToString().Trim();
                        Session["bf_Event"] = Session["event_f"].ToString();

                        // The call must come after BindData_New, because it reads dataLocat and
                        // the labels filled there. On success, readPDF sends the PDF and completes the request inside
                        // this call.
                        runFilePDF();
                    }
                    else
                    {
                        Session["checkPDF"] = "0";
                    }
                }
                catch (Exception ex)
                {
                    writeLogs_Error(ex.Message);
                    Session["checkPDF"] = "0";
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures before the inner blocks, such as a missing
                // USNAME.
                writeLogs_Error(ex.Message);
                Session["checkPDF"] = "0";
            }
            // checkPDF is still "1" only after readPDF has sent the label PDF; any other outcome
            // sends Not_found.pdf from the site root.
            if(Session["checkPDF"] == "0")
            {
                readPDF_Notfound(Server.MapPath("~/Not_found.pdf"));
            }
            
        }

        /// <summary>
        /// Appends one line to a per-day error log. The timestamp format begins with dd-MM-yyyy, so
        /// its first 10 characters name the day's folder under C:\EDI\LogsError. The file is
        /// created on the first write and appended to afterwards. Any I/O error is swallowed, so
        /// logging never raises into the callers' catch blocks.
        /// </summary>
        public void writeLogs_Error(string dat)
        {
            try
            {
                string dirLog = "C:\\EDI\\LogsError\\";
                string dt = System.DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss tt");
                if (!(System.IO.Directory.Exists(dirLog + dt.Substring(0, 10))))
                    System.IO.Directory.CreateDirectory(dirLog + dt.Substring(0, 10));
                string Filepath = dirLog + dt.Substring(0, 10) + "\\LogsError.txt";

                System.IO.FileInfo fineInfo = new System.IO.FileInfo(Filepath);
                System.IO.StreamWriter sw;

                if (!System.IO.File.Exists(Filepath)) { sw = fineInfo.CreateText(); }
                else { sw = fineInfo.AppendText(); }
                sw.Write(dt + "  : " + dat + "\r\n");
                sw.Flush();
                sw.Close();
            }
            catch { }
        }

        /// <summary>
        /// Queues a JavaScript alert that runs when the page loads in the browser. Single quotes
        /// are escaped because the text sits inside a single-quoted script literal. The key is
        /// fixed, so a second call in the same request for the same page type is ignored and only
        /// the first alert appears.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }

        /// <summary>
        /// Exports the same shipment rows as the preview to an .xlsx attachment. For event F2 it
        /// selects the MRP firm date, time, quantity and unit with status F2; for any other event
        /// it selects the vendor firm columns with status F2*. Rows are ordered by firm date, item
        /// and sequence. The adapter opens and closes the connection itself during Fill.
        /// </summary>
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            string strcon = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {
                string sql = "";
                if (Session["event_f"] == "F2")
                {
                    sql = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                          "FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sa " +
                          "AND WorkOn_ = 1 AND MRP_Firm_Date_ = @shipDate AND MRP_Firm_Time_ like @shipTime + '%' " +
                          "AND Status_ = 'F2' AND NOT (Status_ Like '%W%') AND MRP_Control_ = @mrp AND Plant_ = @plant " +
                          "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                          "ORDER BY MRP_Firm_Date_,Item_,Sequence_";
                }
                else
                {
                    sql = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                          "FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sa " +
                          "AND WorkOn_ = 1 AND Vender_Firm_Date_ = @shipDate AND Vender_Firm_Time_ like @shipTime + '%' " +
                          "AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND MRP_Control_ = @mrp AND Plant_ = @plant " +
                          "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                          "ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }
                using (SqlCommand cmd = new SqlCommand(sql))
                {
                    // The trimmed vendor id, the agreement number, the plant and the MRP must
                    // equal the stored values exactly; only ShipTime is matched as a prefix
                    // through LIKE.
                    cmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@sa", Session["selectSA"].ToString());
                    cmd.Parameters.AddWithValue("@shipDate", Session["ShipDate"].ToString());
                    cmd.Parameters.AddWithValue("@shipTime", Session["ShipTime"].ToString());
                    cmd.Parameters.AddWithValue("@mrp", System.Convert.ToString(Session["SearchMRP"]));
                    cmd.Parameters.AddWithValue("@plant", Session["SearchPlant"].ToString());
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = con;
                        sda.SelectCommand = cmd;
                        using (System.Data.DataTable dt = new System.Data.DataTable())
                        {
                            sda.Fill(dt);
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                // ClosedXML writes the DataTable as a worksheet whose header row
                                // holds the column names, so the alias makes FileNo the first
                                // header.
                                wb.Worksheets.Add(dt, "Sheet1");
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                // The file name records whether MRP firm or vendor firm data was
                                // exported, followed by the agreement number and ship date.
                                if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                // The workbook is saved to memory and then copied to the response.
                                // Response.End stops the page after the file, so no page markup
                                // follows it.
                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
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

        /// <summary>
        /// Runs the firm-shipment query for the current session filter, binds the reader straight
        /// to myRepeater, and then shows the row count and the download buttons. Session keys
        /// id_vender, selectSA, ShipDate, ShipTime, SearchMRP, SearchPlant and event_f must all be
        /// set, or ToString throws.
        /// </summary>
        public void BindData_New()
        {
            // Resets the revision and upload-all markers in session each time data is bound.
            Session["Revise_mrp"] = "1";
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;
            string sql = "";
            using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
            {
                conn.Open();
                // For event F2 the rows match on the MRP firm date and time, and otherwise on the
                // vendor firm date and time. The queries keep only rows whose status is exactly
                // F2 (vendor firm: F2*), not cancelled (FC) and not W-marked.
                if (Session["event_f"] == "F2")
                {
                    sql = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ " +
                    "FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sa " +
                    "AND WorkOn_ = 1 AND MRP_Firm_Date_ = @shipDate AND MRP_Firm_Time_ like @shipTime + '%' " +
                    "AND Status_ = 'F2' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @mrp AND Plant_ = @plant " +
                    "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ " +
                    "ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                }
                else
                {
                    sql = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ " +
                          "FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sa " +
                          "AND WorkOn_ = 1 AND Vender_Firm_Date_ = @shipDate AND Vender_Firm_Time_ like @shipTime + '%' " +
                          "AND Status_ = 'F2*' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @mrp AND Plant_ = @plant " +
                          "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ " +
                          "ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                }
                // dataLocat is cleared before binding so that it holds only the locations from
                // this result set.
                dataLocat.Clear();
                objCmd = new SqlCommand(sql, conn);
                objCmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                objCmd.Parameters.AddWithValue("@sa", Session["selectSA"].ToString());
                objCmd.Parameters.AddWithValue("@shipDate", Session["ShipDate"].ToString());
                objCmd.Parameters.AddWithValue("@shipTime", Session["ShipTime"].ToString());
                objCmd.Parameters.AddWithValue("@mrp", System.Convert.ToString(Session["SearchMRP"]));
                objCmd.Parameters.AddWithValue("@plant", Session["SearchPlant"].ToString());
                // The reader is bound directly, so field lookups during binding see the column
                // names selected above (Status_, Item_ and so on). The Text_ and Button_ helpers
                // below try other names first and then fall back to these underscore names.
                SqlDataReader dr = objCmd.ExecuteReader();

                myRepeater.DataSource = dr;
                myRepeater.DataBind();
                // The reader is closed before the count is read; DataBind has already fixed
                // Items.Count.
                dr.Close();
                dr = null;

                // The label text reads "found N records", with N taken from the repeater's item
                // count.
                lblResultSearch.Text = "พบ " + System.Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";
                // Zero rows hides all four download buttons and leaves dataLocat empty, so
                // runFilePDF then downloads nothing and marks the PDF as not found.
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
                    btnDLAll.Visible = false;
                    btnDLSH.Visible = false;
                    btnDLLB.Visible = false;
                    btnDLCommon.Visible = false;
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Splits a value at its first two dashes. Flag 0 returns the text after the second dash,
        /// flag 1 the text between the dashes, and any other flag the text before the first dash.
        /// For a dd-MM-yyyy value, flag 0 gives the year, 1 the month and 2 the day.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string result = "";
            int i = dat.IndexOf("-", 0);
            int j = dat.IndexOf("-", i + 1);

            if (flag == 0) result = dat.Substring(j + 1).Trim();
            else if (flag == 1) result = dat.Substring(i + 1, j - (i + 1)).Trim();
            else result = dat.Substring(0, i).Trim();

            return result;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy strings by a weighted sum of the characters at the year
        /// positions 6-9, then at the month positions 3-4, then at the day positions 0-1. It
        /// returns 0 when the first string is later and 1 when it is earlier or equal. Both strings
        /// need at least 10 characters.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int result = 1;
            int get1 = 0;
            int get2 = 0;
            get1 = txtFrm[6] * 1000 + txtFrm[7] * 100 + txtFrm[8] * 10 + txtFrm[9] * 1; get2 = txtTo[6] * 1000 + txtTo[7] * 100 + txtTo[8] * 10 + txtTo[9] * 1;
            if (get1 > get2)
            {
                result = 0;
            }
            else if (get1 < get2)
            {
                result = 1;
            }
            else
            {
                get1 = txtFrm[3] * 10 + txtFrm[4] * 1; get2 = txtTo[3] * 10 + txtTo[4] * 1;
                if (get1 > get2)
                {
                    result = 0;
                }
                else if (get1 < get2)
                {
                    result = 1;
                }
                else
                {
                    get1 = txtFrm[0] * 10 + txtFrm[1] * 1; get2 = txtTo[0] * 10 + txtTo[1] * 1;
                    if (get1 > get2)
                    {
                        result = 0;
                    }
                    else if (get1 < get2)
                    {
                        result = 1;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the input type for the revise button: hidden when the modify flag is "0", button
        /// otherwise. StatusModify is tried first; if the bound item lacks that field, Eval throws
        /// and Status_Modify_ is read instead.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            string result = "button";
            try
            {
                string dat = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "StatusModify"));
                if (dat == "0") { result = "hidden"; }
            }
            catch
            {
                string dat = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Status_Modify_"));
                if (dat == "0") { result = "hidden"; }
            }

            return result;
        }

        /// <summary>
        /// The quantity-lock button shows only for event F2, and then only when Status_ contains no
        /// FC marker.
        /// </summary>
        protected static string Button_CheckQtyLk(string eventx, object dataItem)
        {
            string result = "button";
            if (eventx != "F2") { result = "hidden"; }
            else
            {
                string dat = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Status_"));
                if (dat.Contains("FC")) { result = "hidden"; }
            }
            return result;
        }
        /// <summary>
        /// Shows the vendor-firm button when StatusAck holds F1 (without F1* or F0) or holds F0
        /// (without F1), and F1Upload contains no 1. Items without StatusAck or F1Upload fall into
        /// the empty catch and keep the button hidden, which is what happens for rows from this
        /// page's query.
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            string result = "hidden";
            try
            {
                string dat1 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string dat2 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "F1Upload")).Trim();
                if (!(dat1.Contains("F0")) && dat1.Contains("F1") && !(dat1.Contains("F1*")) && !(dat2.Contains("1")))
                {
                    result = "button";
                }
                else if (!(dat1.Contains("F1")) && dat1.Contains("F0") && !(dat1.Contains("F1*")) && !(dat2.Contains("1")))
                {
                    result = "button";
                }
            }
            catch { }
            return result;
        }
        /// <summary>
        /// First checks StatusAck for F1 or F0 without FC. When the item has no StatusAck, the
        /// catch checks Status_ instead and shows the cancel button for any F2 or F2* status
        /// without FC.
        /// </summary>
        protected static string Button_CancelFirm(object dataItem)
        {
            string result = "hidden";
            try
            {
                string dat1 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "StatusAck")).Trim();
                if ((dat1.Contains("F1") || dat1.Contains("F1*")) && !(dat1.Contains("FC")))
                {
                    result = "button";
                }
                else if ((dat1.Contains("F0") || dat1.Contains("F1*")) && !(dat1.Contains("FC")))
                {
                    result = "button";
                }
            }
            catch {
                string dat1 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Status_")).Trim();
                if ((dat1.Contains("F2") || dat1.Contains("F2*")) && !(dat1.Contains("FC")))
                {
                    result = "button";
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the status text for one row. Items that carry StatusAck and the upload flags go
        /// through the try block, where the CKD and F0 flags choose a prefixed message set. Items
        /// from this page's query lack those fields, so Eval throws and the catch maps Status_
        /// directly.
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            string result = "";
            try
            {
                // All seven fields are read before any text is chosen, so if any one is missing
                // the whole item goes to the catch.
                string dat_stsack = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string dat_f1 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "F1Upload")).Trim();
                string dat_f2 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "F2Upload")).Trim();
                string dat_f0 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "F0")).Trim();
                string dat_f0_up = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "F0Upload")).Trim();
                string dat_ckd = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "CKD")).Trim();
                string dat_ckd_up = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "CKDUpload")).Trim();

                if (!dat_ckd.Contains("1"))
                {
                    // For rows without CKD, StatusAck with F0 or F1 (no asterisk) reads as Wait MP
                    // Release while F1Upload lacks 1, and as Wait MNGRMP Approve once it has 1.
                    // F1* with F2Upload 1 reads as Wait MP Firm(SAP). Plain F2 means waiting for
                    // the vendor, FCMP and FCMG are the cancel texts, and F2* is OK.
                    if (!(dat_stsack.Contains("F1")) && dat_stsack.Contains("F0") && !(dat_stsack.Contains("F1*")) && !(dat_f1.Contains("1")))
                    {
                        result = "Wait MP Release";
                    }
                    else if (!(dat_stsack.Contains("F1")) && dat_stsack.Contains("F0") && !(dat_stsack.Contains("F1*")) && (dat_f1.Contains("1")))
                    {
                        result = "Wait MNGRMP Approve";
                    }
                    else if (dat_stsack.Contains("F1*") && dat_f2.Contains("1"))
                    {
                        result = "Wait MP Firm(SAP)";
                    }
                    else if (!(dat_stsack.Contains("F0")) && dat_stsack.Contains("F1") && !(dat_stsack.Contains("F1*")) && !(dat_f1.Contains("1")))
                    {
                        result = "Wait MP Release";
                    }
                    else if (!(dat_stsack.Contains("F0")) && dat_stsack.Contains("F1") && !(dat_stsack.Contains("F1*")) && (dat_f1.Contains("1")))
                    {
                        result = "Wait MNGRMP Approve";
                    }
                    else if (!(dat_stsack.Contains("F0")) && dat_stsack.Contains("F1*") && dat_f2.Contains("1"))
                    {
                        result = "Wait MP Firm(SAP)";
                    }
                    else if (dat_stsack.Contains("F2") && !(dat_stsack.Contains("F2*")))
                    {
                        result = "Wait Vender Confirm";
                    }
                    else if (dat_stsack.Contains("FCMP"))
                    {
                        result = "MP Cancel";
                    }
                    else if (dat_stsack.Contains("FCMG"))
                    {
                        result = "MNGRMP Cancel";
                    }
                    else if (dat_stsack.Contains("F2*"))
                    {
                        result = "OK";
                    }

                    if (dat_f0.Contains("1")) { result = "(F0) " + result; }
                }
                else
                {
                    // CKD rows are judged by the CKD upload flag and F1Upload first. Neither set
                    // means waiting for release, F1Upload alone means waiting for manager
                    // approval, and both set means waiting for buyer approval until StatusAck
                    // shows F1*.
                    if (!dat_ckd_up.Contains("1") && !dat_f1.Contains("1"))
                    {
                        result = "(CKD) Wait MP Release";
                    }
                    else if (!dat_ckd_up.Contains("1") && dat_f1.Contains("1"))
                    {
                        result = "(CKD) Wait MNGRMP Approve";
                    }
                    else if (dat_ckd_up.Contains("1") && dat_f1.Contains("1") && !dat_stsack.Contains("F1*"))
                    {
                        result = "(CKD) Wait Buyer Approve";
                    }
                    else if (dat_ckd_up.Contains("1") && dat_f1.Contains("1") && dat_stsack.Contains("F1*"))
                    {
                        result = "(CKD) Wait MP Firm(SAP)";
                    }
                    else if (dat_stsack.Contains("F2") && !(dat_stsack.Contains("F2*")))
                    {
                        result = "(CKD) Wait Vender Confirm";
                    }
                    else if (dat_stsack.Contains("FCMP"))
                    {
                        result = "(CKD) MP Cancel";
                    }
                    else if (dat_stsack.Contains("FCMG"))
                    {
                        result = "(CKD) MNGRMP Cancel";
                    }
                    else if (dat_stsack.Contains("F2*"))
                    {
                        result = "(CKD) OK";
                    }
                }

                // This second pass recomputes the text for rows with neither F0 nor CKD set, and
                // for F0 rows replaces it with the (F0) message set. CKD rows without F0 keep the
                // text from the first pass.
                if (!dat_f0.Contains("1") && !dat_ckd.Contains("1"))
                {
                    if (!(dat_stsack.Contains("F1")) && dat_stsack.Contains("F0") && !(dat_stsack.Contains("F1*")) && !(dat_f1.Contains("1")))
                    {
                        result = "Wait MP Release";
                    }
                    else if (!(dat_stsack.Contains("F1")) && dat_stsack.Contains("F0") && !(dat_stsack.Contains("F1*")) && (dat_f1.Contains("1")))
                    {
                        result = "Wait MNGRMP Approve";
                    }
                    else if (dat_stsack.Contains("F1*") && dat_f2.Contains("1"))
                    {
                        result = "Wait MP Firm(SAP)";
                    }
                    else if (!(dat_stsack.Contains("F0")) && dat_stsack.Contains("F1") && !(dat_stsack.Contains("F1*")) && !(dat_f1.Contains("1")))
                    {
                        result = "Wait MP Release";
                    }
                    else if (!(dat_stsack.Contains("F0")) && dat_stsack.Contains("F1") && !(dat_stsack.Contains("F1*")) && (dat_f1.Contains("1")))
                    {
                        result = "Wait MNGRMP Approve";
                    }
                    else if (!(dat_stsack.Contains("F0")) && dat_stsack.Contains("F1*") && dat_f2.Contains("1"))
                    {
                        result = "Wait MP Firm(SAP)";
                    }
                    else if (dat_stsack.Contains("F2") && !(dat_stsack.Contains("F2*")))
                    {
                        result = "Wait Vender Confirm";
                    }
                    else if (dat_stsack.Contains("FCMP"))
                    {
                        result = "MP Cancel";
                    }
                    else if (dat_stsack.Contains("FCMG"))
                    {
                        result = "MNGRMP Cancel";
                    }
                    else if (dat_stsack.Contains("F2*"))
                    {
                        result = "OK";
                    }

                    if (dat_f0.Contains("1")) { result = "(F0) " + result; }
                }
                else if (dat_f0.Contains("1"))
                {
                    // F0 rows follow the same steps as CKD rows, but use F0Upload and the F0*
                    // marker for the buyer-approval step.
                    if (!dat_f0_up.Contains("1") && !dat_f1.Contains("1"))
                    {
                        result = "(F0) Wait MP Release";
                    }
                    else if (!dat_f0_up.Contains("1") && dat_f1.Contains("1"))
                    {
                        result = "(F0) Wait MNGRMP Approve";
                    }
                    else if (dat_f0_up.Contains("1") && dat_f1.Contains("1") && !dat_stsack.Contains("F0*"))
                    {
                        result = "(F0) Wait Buyer Approve";
                    }
                    else if (dat_f0_up.Contains("1") && dat_f1.Contains("1") && dat_stsack.Contains("F0*"))
                    {
                        result = "(F0) Wait MP Firm(SAP)";
                    }
                    else if (dat_stsack.Contains("F2") && !(dat_stsack.Contains("F2*")))
                    {
                        result = "(F0) Wait Vender Confirm";
                    }
                    else if (dat_stsack.Contains("FCMP"))
                    {
                        result = "(F0) MP Cancel";
                    }
                    else if (dat_stsack.Contains("FCMG"))
                    {
                        result = "(F0) MNGRMP Cancel";
                    }
                    else if (dat_stsack.Contains("F2*"))
                    {
                        result = "(F0) OK";
                    }
                }
            }
            catch
            {
                // Fallback for items with table column names. Exactly F2 reads as waiting for
                // vendor confirmation and exactly F2* as OK. Statuses containing FCMP or FCVD give
                // the cancel texts, and any other status leaves the text empty before the prefixes
                // are added.
                string dat1 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Status_")).Trim();
                string dat2 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "F0_")).Trim();
                string dat3 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "CKD_")).Trim();
                if (dat1 == "F2")
                {
                    result = "Wait Vender Confirm";
                }
                else if (dat1.Contains("FCMP"))
                {
                    result = "MP Cancel";
                }
                else if (dat1.Contains("FCVD"))
                {
                    result = "Vender Cancel";
                }
                else if (dat1 == "F2*")
                {
                    result = "OK";
                }
                string dat_nonapp = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "UnForecast_")).Trim();
                // When UnForecast_ contains 1, a (Not App.) prefix is added. F0_ or, failing that,
                // CKD_ then adds the outer prefix; for example, OK becomes (Not App.) OK and then
                // (F0) (Not App.) OK.
                if (dat_nonapp.Contains("1")) { result = "(Not App.) " + result; }

                // F0
                if (dat2.Contains("1"))
                {
                    result = "(F0) " + result;
                }
                else if (dat3.Contains("1"))
                {
                    result = "(CKD) " + result;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one formatted field for the repeater, chosen by func 1-19; an unknown func
        /// returns an empty string. The try block uses short field names. When the item lacks one,
        /// Eval throws and the catch repeats the same switch with the table's underscore names,
        /// where cases 3, 5 and 6 read the MRP firm date, quantity and unit.
        /// </summary>
        protected static string Text_CheckColumn(int func, string eventF, object dataItem)
        {
            string result = "";
            try
            {
                switch (func)
                {
                    case 1:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3:
                        // Turns a yyyy-MM-dd value into dd-MM-yyyy by taking the last two
                        // characters, then characters 5-6, then the first four. A value shorter
                        // than seven characters makes Substring throw.
                        string tmp = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Date")).Trim();
                        result = tmp.Substring(tmp.Length - 2) + "-" + tmp.Substring(5, 2) + "-" + tmp.Substring(0, 4);
                        break;
                    case 4:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    case 5:
                        // Adds thousands separators to the integer part only. Digits are read
                        // right to left with a comma after every third digit unless it is the
                        // leftmost, and the text is then reversed back. For 1234567.50 the
                        // reversed text is 765,432,1, which reverses to 1,234,567, and the
                        // original .50 is appended unchanged.
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Qty")).Trim();
                        string SubDat = "";
                        if (!(result.IndexOf(".", 0) == -1)) { SubDat = result.Substring(0, result.IndexOf(".", 0)); }
                        else { SubDat = result; }
                        int Count_Format = 0;
                        char[] Qty = SubDat.ToCharArray();
                        string Qty_Data = "";
                        for (int k = SubDat.Length - 1; k >= 0; k--)
                        {
                            Count_Format++;
                            Qty_Data += Qty[k].ToString();
                            if (k != 0)
                            {
                                if (Count_Format % 3 == 0)
                                {
                                    Qty_Data += ",";
                                }
                            }
                        }
                        SubDat = "";
                        for (int m = Qty_Data.Length - 1; m >= 0; m--)
                        {
                            SubDat += Qty_Data[m].ToString();
                        }
                        if (!(result.IndexOf(".", 0) == -1)) { result = SubDat + result.Substring(result.IndexOf(".", 0)); }
                        else { result = SubDat; }
                        break;
                    case 6:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MatNo")).Trim();
                        break;
                    case 10:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 11:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 12:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    case 13:
                        // Times are shown only for the events that carry them: the MRP firm time
                        // for F2 or F2*, and the vendor firm fields only for F2*. Otherwise the
                        // column stays empty.
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if (eventF == "F2*")
                        {
                            result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if (eventF == "F2*")
                        {
                            string tmp2 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            // Uses the same dd-MM-yyyy slicing as case 3, applied to the vendor
                            // firm date.
                            result = tmp2.Substring(tmp2.Length - 2) + "-" + tmp2.Substring(5, 2) + "-" + tmp2.Substring(0, 4);
                        }
                        break;
                    case 16:
                        if (eventF == "F2*")
                        {
                            // Uses the same thousands-separator routine as case 5, applied to the
                            // vendor firm quantity.
                            result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            SubDat = "";
                            if (!(result.IndexOf(".", 0) == -1)) { SubDat = result.Substring(0, result.IndexOf(".", 0)); }
                            else { SubDat = result; }
                            Count_Format = 0;
                            Qty = SubDat.ToCharArray();
                            Qty_Data = "";
                            for (int n = SubDat.Length - 1; n >= 0; n--)
                            {
                                Count_Format++;
                                Qty_Data += Qty[n].ToString();
                                if (n != 0)
                                {
                                    if (Count_Format % 3 == 0)
                                    {
                                        Qty_Data += ",";
                                    }
                                }
                            }
                            SubDat = "";
                            for (int l = Qty_Data.Length - 1; l >= 0; l--)
                            {
                                SubDat += Qty_Data[l].ToString();
                            }
                            if (!(result.IndexOf(".", 0) == -1)) { result = SubDat + result.Substring(result.IndexOf(".", 0)); }
                            else { result = SubDat; }
                        }
                        break;
                    case 17:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 18:
                        string tmp3 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                        // A null or empty reschedule date stays empty instead of being sliced.
                        if (!string.IsNullOrEmpty(tmp3)) result = tmp3.Substring(tmp3.Length - 2) + "-" + tmp3.Substring(5, 2) + "-" + tmp3.Substring(0, 4);
                        break;
                    case 19:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                }
            
        }catch {
                switch (func)
                {
                    case 1:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3:
                        string tmp = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        result = tmp.Substring(tmp.Length - 2) + "-" + tmp.Substring(5, 2) + "-" + tmp.Substring(0, 4);
                        break;
                    case 4:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                        string SubDat = "";
                        if (!(result.IndexOf(".", 0) == -1)) { SubDat = result.Substring(0, result.IndexOf(".", 0)); }
                        else { SubDat = result; }
                        int Count_Format = 0;
                        char[] Qty = SubDat.ToCharArray();
                        string Qty_Data = "";
                        for (int k = SubDat.Length - 1; k >= 0; k--)
                        {
                            Count_Format++;
                            Qty_Data += Qty[k].ToString();
                            if (k != 0)
                            {
                                if (Count_Format % 3 == 0)
                                {
                                    Qty_Data += ",";
                                }
                            }
                        }
                        SubDat = "";
                        for (int m = Qty_Data.Length - 1; m >= 0; m--)
                        {
                            SubDat += Qty_Data[m].ToString();
                        }
                        if (!(result.IndexOf(".", 0) == -1)) { result = SubDat + result.Substring(result.IndexOf(".", 0)); }
                        else { result = SubDat; }
                        break;
                    case 6:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 9:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                    case 10:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 11:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 12:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 13:
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if (eventF == "F2*")
                        {
                            result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if (eventF == "F2*")
                        {
                            string tmp2 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            result = tmp2.Substring(tmp2.Length - 2) + "-" + tmp2.Substring(5, 2) + "-" + tmp2.Substring(0, 4);
                        }
                        break;
                    case 16:
                        if (eventF == "F2*")
                        {
                            result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            SubDat = "";
                            if (!(result.IndexOf(".", 0) == -1)) { SubDat = result.Substring(0, result.IndexOf(".", 0)); }
                            else { SubDat = result; }
                            Count_Format = 0;
                            Qty = SubDat.ToCharArray();
                            Qty_Data = "";
                            for (int n = SubDat.Length - 1; n >= 0; n--)
                            {
                                Count_Format++;
                                Qty_Data += Qty[n].ToString();
                                if (n != 0)
                                {
                                    if (Count_Format % 3 == 0)
                                    {
                                        Qty_Data += ",";
                                    }
                                }
                            }
                            SubDat = "";
                            for (int l = Qty_Data.Length - 1; l >= 0; l--)
                            {
                                SubDat += Qty_Data[l].ToString();
                            }
                            if (!(result.IndexOf(".", 0) == -1)) { result = SubDat + result.Substring(result.IndexOf(".", 0)); }
                            else { result = SubDat; }
                        }
                        break;
                    case 17:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 18:
                        string tmp3 = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                        if (!string.IsNullOrEmpty(tmp3)) result = tmp3.Substring(tmp3.Length - 2) + "-" + tmp3.Substring(5, 2) + "-" + tmp3.Substring(0, 4);
                        break;
                    case 19:
                        result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                }
            }

            return result;
        }
        /// <summary>
        /// Always returns RV, whatever the item holds.
        /// </summary>
        protected static string Text_CheckModify(object dataItem)
        {
            string result = "RV";
            return result;
        }
        /// <summary>
        /// Button caption: LK by default, and Un when the event is F2 and QtyLk_ is exactly 1.
        /// QtyLk_ is read only for F2.
        /// </summary>
        protected static string Text_CheckQtyLk(string eventx, object dataItem)
        {
            string result = "LK";
            if (eventx == "F2")
            {
                string dat = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "QtyLk_")).Trim();
                if (dat == "1") { result = "Un"; }
            }
            return result;
        }
        /// <summary>
        /// Maps the visibility string returned by the Button_ helpers to a flag: button gives 1,
        /// and anything else gives 0.
        /// </summary>
        protected static string Text_CheckBtnUpload(string dat)
        {
            string result = "0";
            if (dat == "button") { result = "1"; }
            return result;
        }
        /// <summary>
        /// Row key taken from indexes, or from indexes_ when the item has no indexes field.
        /// </summary>
        protected static string ID_indexes(object dataItem)
        {
            string result = "";
            try
            {
                result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "indexes_")).Trim();
            }

            return result;
        }
        /// <summary>
        /// Joins key and plant with no separator, so index 12 with plant 34 gives 1234.
        /// </summary>
        protected static string ID_indexes_plant(object dataItem)
        {
            string result = "";
            try
            {
                result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "indexes")).Trim();
                result += System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Plant")).Trim();
            }
            catch
            {
                result = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "indexes_")).Trim();
                result += System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Plant_")).Trim();
            }
            return result;
        }
        /// <summary>
        /// Red by default. When F1Upload is present, the text turns black if it contains F1 or F0.
        /// Without it, the text turns black when Status_ has no FC marker, so only cancelled rows
        /// from this page's query stay red.
        /// </summary>
        protected static string Text_Color(object dataItem)
        {
            string result = "red";
            string tmp = "";
            try
            {
                tmp = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "F1Upload")).Trim();
                if (tmp.Contains("F1") || tmp.Contains("F0")) { result = "black"; }
            }
            catch
            {
                tmp = System.Convert.ToString(System.Web.UI.DataBinder.Eval(dataItem, "Status_")).Trim();
                if (!(tmp.Contains("FC"))) { result = "black"; }
            }
            return result;
        }
        protected static string Text_Qty(string data)
        {
            return data;
        }
        /// <summary>
        /// Adds a location to dataLocat and returns it unchanged, so the value can be used where it
        /// was passed in. Duplicates are kept here and removed later by CheckLocation.
        /// </summary>
        public string SaveLocation(string locat)
        {
            dataLocat.Add(locat);
            return locat;
        }

        /// <summary>
        /// Returns the distinct trimmed values of the list in first-seen order, comparing with
        /// string.Compare, which is case-sensitive. For [A1, B2 , A1] the result is [A1, B2]. The
        /// input is copied first, so the caller's list is not changed; j steps with i and k steps
        /// with m as indexes.
        /// </summary>
        private System.Collections.ArrayList CheckLocation(System.Collections.ArrayList loca)
        {
            System.Collections.ArrayList result = new System.Collections.ArrayList();
            for (int i = 0; i < loca.Count; i++) { result.Add(loca[i]); }
            System.Collections.ArrayList xresult = new System.Collections.ArrayList();
            int j = 0, k = 0;
            for (int i = 0; i < result.Count; i++)
            {
                string tmp = result[j].ToString().Trim();
                if (xresult.Count > 0)
                {
                    k = 0;
                    int buffeFlag = 0;
                    for (int m = 0; m < xresult.Count; m++)
                    {
                        int flag = 0;
                        if (string.Compare(tmp, xresult[k].ToString().Trim()) == 0) flag = 1;
                        // Setting m past the end stops the scan at the first match.
                        if (flag == 1) { buffeFlag = 1; m = xresult.Count; }
                        k++;
                    }
                    if (buffeFlag == 0)
                        xresult.Add(tmp);
                }
                else
                {
                    xresult.Add(tmp);
                }
                j++;
            }
            return xresult;
        }

        /// <summary>
        /// Makes sure the base folders exist, then prepares two per-user folders,
        /// MRP_FTPDir3/id/uid and MRP_FTPDirShip/id/uid, and deletes every file and subfolder
        /// already in them. runFilePDF downloads into the first folder, so each request starts with
        /// it empty.
        /// </summary>
        private void CreateDirForSaveFTP(string id, string uid)
        {
            if (!(System.IO.Directory.Exists(obj_new.MRP_FTPDir1))) System.IO.Directory.CreateDirectory(obj_new.MRP_FTPDir1);
            if (!(System.IO.Directory.Exists(obj_new.MRP_FTPDir2))) System.IO.Directory.CreateDirectory(obj_new.MRP_FTPDir2);
            if (!(System.IO.Directory.Exists(obj_new.MRP_FTPDir3))) System.IO.Directory.CreateDirectory(obj_new.MRP_FTPDir3);
            if (!(System.IO.Directory.Exists(obj_new.MRP_FTPDir3 + "/" + id))) System.IO.Directory.CreateDirectory(obj_new.MRP_FTPDir3 + "/" + id);
            if (!(System.IO.Directory.Exists(obj_new.MRP_FTPDirShip + "/" + id))) System.IO.Directory.CreateDirectory(obj_new.MRP_FTPDirShip + "/" + id);
            if (!(System.IO.Directory.Exists(obj_new.MRP_FTPDir3 + "/" + id + "/" + uid))) System.IO.Directory.CreateDirectory(obj_new.MRP_FTPDir3 + "/" + id + "/" + uid);
            DirectoryInfo di = new DirectoryInfo(obj_new.MRP_FTPDir3 + "/" + id + "/" + uid);
            // Only the per-user folders are emptied; the shared base folders and the id folders
            // keep their contents.
            foreach (FileInfo file in di.GetFiles()) { file.Delete(); }
            foreach (DirectoryInfo subDirectory in di.GetDirectories()) { subDirectory.Delete(true); }
            if (!(System.IO.Directory.Exists(obj_new.MRP_FTPDirShip + "/" + id + "/" + uid))) System.IO.Directory.CreateDirectory(obj_new.MRP_FTPDirShip + "/" + id + "/" + uid);
            DirectoryInfo di2 = new DirectoryInfo(obj_new.MRP_FTPDirShip + "/" + id + "/" + uid);
            foreach (FileInfo file in di2.GetFiles()) { file.Delete(); }
            foreach (DirectoryInfo subDirectory in di2.GetDirectories()) { subDirectory.Delete(true); }
        }
        protected void btnDLSH_Click(object sender, EventArgs e)
        {


        }
        protected void btnDLLB_Click(object sender, EventArgs e)
        {

        }
        protected void btnDLCommon_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Streams an FTP file straight to the browser as a PDF attachment in 2048-byte chunks,
        /// using the single FTP_User account rather than the per-site accounts. Any failure, such
        /// as a missing file, shows an alert saying the file was not found and asking the user to
        /// check that the shipping file has been issued.
        /// </summary>
        private void FTPDownloadPromt_PDF(string FTPFileName, string Fname)
        {
            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)FtpWebRequest.Create(FTPFileName);
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                reqFTP.Credentials = new NetworkCredential(obj_new.FTP_User, obj_new.FTP_Pass);
                reqFTP.UsePassive = true;
                reqFTP.UseBinary = true;
                reqFTP.KeepAlive = false;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                System.IO.Stream responseStream = response.GetResponseStream();

                Response.Clear();
                Response.Buffer = true;
                Response.Charset = "";
                Response.ContentType = "application/pdf";
                Response.AddHeader("content-disposition", "attachment;filename=" + Fname);

                byte[] buffer = new byte[2048];
                int read;
                while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Response.OutputStream.Write(buffer, 0, read);
                }
                responseStream.Close();
                response.Close();
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการออกไฟล์ Shipping ในระบบ SAP แล้ว", this.Page);
            }

        }

        /// <summary>
        /// Downloads one FTP file to a local path. Returns 1 on success, 2 when the error message
        /// contains 550 (the FTP reply for an unavailable file), and 0 for any other failure;
        /// runFilePDF retries on 0 but not on 2. Credentials depend on the user's site. The local
        /// file is created only after the server responds, so a 550 leaves no file behind.
        /// </summary>
        private int FTPDownload_PDF(string FTPFileName, string SaveToDir)
        {
            int result = 0;

            try
            {
                FtpWebRequest reqFTP1 = (FtpWebRequest)FtpWebRequest.Create(FTPFileName);
                // Both timeouts are 180000 ms, or three minutes: one for getting the response and
                // one for each read.
                reqFTP1.Timeout = 180000;
                reqFTP1.ReadWriteTimeout = 180000;
                reqFTP1.Method = WebRequestMethods.Ftp.DownloadFile;
                string i_ul = FTP_User_Login();
                string i_up = FTP_Pass_Login();

                reqFTP1.Credentials = new NetworkCredential(i_ul, i_up);
                reqFTP1.UsePassive = true;
                reqFTP1.UseBinary = true;
                reqFTP1.KeepAlive = false;
                using (FtpWebResponse response = (FtpWebResponse)reqFTP1.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (FileStream fs = File.Create(SaveToDir))
                {
                byte[] buffer = new byte[32 * 1024];
                int read;
                while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, read);
                }
                fs.Close();

                responseStream.Close();
                response.Close();
                }

                result = 1;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToString().Contains("550")) result = 2;
            }

            return result;
        }
        /// <summary>
        /// Chooses the FTP user for the site in SITE_LOGIN: 1001 to 1005 map to their own accounts,
        /// and any other value maps to the 1006 account. A missing SITE_LOGIN throws, which
        /// FTPDownload_PDF catches and reports as 0.
        /// </summary>
        private string FTP_User_Login()
        {
            string result = "";
            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) result = obj_new.FTP_User_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) result = obj_new.FTP_User_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) result = obj_new.FTP_User_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) result = obj_new.FTP_User_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) result = obj_new.FTP_User_1005;
            else result = obj_new.FTP_User_1006;

            return result;
        }
        /// <summary>
        /// Uses the same site mapping as FTP_User_Login, so the user and the password come from the
        /// same site.
        /// </summary>
        private string FTP_Pass_Login()
        {
            string result = "";
            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) result = obj_new.FTP_Pass_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) result = obj_new.FTP_Pass_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) result = obj_new.FTP_Pass_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) result = obj_new.FTP_Pass_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) result = obj_new.FTP_Pass_1005;
            else result = obj_new.FTP_Pass_1006;

            return result;
        }
        /// <summary>
        /// Streams every file directly inside FTPDir (subfolders are not included) to the browser
        /// as a zip at compression level 3 on the 0-9 scale. Response.End finishes the request once
        /// the zip is closed.
        /// </summary>
        private void FTPDownload_ZIP(string FTPDir, string zipFileName)
        {
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);
            byte[] buffe = new byte[4096];
            // The zip stream writes straight into the response output, so the download starts
            // before the whole archive exists.
            ZipOutputStream zipOut = new ZipOutputStream(Response.OutputStream);
            zipOut.SetLevel(3);
            try
            {
                // Add Files to zip
                DirectoryInfo di = new DirectoryInfo(FTPDir);
                foreach (FileInfo file in di.GetFiles())
                {
                    Stream fs = File.OpenRead(file.FullName);

                    ZipEntry entry = new ZipEntry(ZipEntry.CleanName(file.Name));
                    entry.Size = fs.Length;
                    zipOut.PutNextEntry(entry);
                    int count = fs.Read(buffe, 0, buffe.Length);

                    while (count > 0)
                    {
                        zipOut.Write(buffe, 0, count);
                        count = fs.Read(buffe, 0, buffe.Length);
                        // The connection is checked after each chunk; if the client has gone,
                        // copying of the current file stops, and each chunk is flushed otherwise.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }
                        Response.Flush();
                    }
                    fs.Close();
                }

                zipOut.Close();
                Response.Flush();
                Response.End();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the mail body and sends it with the given file through send_mail, then reports
        /// the outcome in an alert. Result 1 lists every accepted recipient, 2 reports that the
        /// vendor has no address, and anything else shows the error text that send_mail left in
        /// msg_except.
        /// </summary>
        private void SendShipLabel(string filesend)
        {
            string fromPassword = SMTP_FROM_EMAIL;
            // The subject text becomes the first body line: the agreement, the ship date as yyMMdd
            // cut from yyyy-MM-dd, the time as HHmmss cut from lblTime's HH:mm:ss, MRP and plant
            // joined by P (M01 and 1000 give M01P1000), then the vendor id.
            string subject = "Contoso ShippingAndLabel " + Session["selectSA"].ToString() + " " + Session["ShipDate"].ToString().Substring(2, 2) + Session["ShipDate"].ToString().Substring(5, 2) + Session["ShipDate"].ToString().Substring(8, 2) +
                    " " + lblTime.Text.Substring(0, 2) + lblTime.Text.Substring(3, 2) + lblTime.Text.Substring(6, 2) + " " + lblMRP.Text + "P" + lblPlant.Text + " " + Session["id_vender"].ToString() + "\r\n";

            string body2 = "Please Download File attachment.\r\n\r\n\r\n";
            string MyMessage = subject + body2;
            MyMessage += "Site: http://edicenter.contoso.example \r\n";
            // Adds the plant's two names from the helper under the site line.
            MyMessage = MyMessage + obj_new.SummitNamePlantCen(lblPlant.Text.Trim()) + "\r\n";
            MyMessage += obj_new.SummitNamePlant(lblPlant.Text.Trim());
            // Cleared before sending so that the alert lists only this message's recipients.
            valueSM.Clear();
            int ch = send_mail(SMTP_FROM_EMAIL, fromPassword, MyMessage, filesend);
            if (ch == 1)
            {
                string dat = "ส่งถึง";
                for (int j = 0; j < valueSM.Count; j++)
                {
                    dat += "  " + valueSM[j].ToString().Trim();
                }
                dat += "   ถึงเมลล์ผู้ขายเสร็จเรียบร้อย";
                ShowMessage(dat, this.Page);
            }
            else if (ch == 2) { ShowMessage("ไม่สามารถส่งเมลล์ถึงผู้ขาย เนื่องจากไม่มีอีเมลล์แอดเดรสในฐานข้อมูล", this.Page); }
            else { ShowMessage("ผิดพลาด ไม่สามารถส่งเมลล์ได้ สาเหตุคือ " + Session["msg_except"].ToString(), this.Page); }
            
        }

        /// <summary>
        /// Looks up every address stored for the vendor in lblVender, adds each valid one as a
        /// recipient, and sends one message with D_mail as the body and filepath attached when that
        /// file exists. Returns 1 when sent, 2 when the vendor has no rows or no address survives
        /// parsing, and 0 on any exception, whose message is left in Session["msg_except"].
        /// </summary>
        public int send_mail(string F_mail, string T_mail, string D_mail, string filepath)
{
    Session["msg_except"] = "";
    int result = 0;

    try
    {
        using (SqlConnection objConn = new SqlConnection(obj_new.str_con()))
        {
            objConn.Open();
            // Every row for the vendor is read, so a vendor with several stored addresses gets all
            // of them as recipients.
            string sql = "SELECT mail FROM tb_user_vender WHERE vendor_sap = @vendor ";
            SqlCommand objCmd = new SqlCommand(sql, objConn);
            objCmd.Parameters.AddWithValue("@vendor", lblVender.Text.Trim());
            SqlDataReader objReader = objCmd.ExecuteReader();
            
            System.Collections.ArrayList mailList = new System.Collections.ArrayList();
            
            while (objReader.Read())
            {
                mailList.Add(objReader[0].ToString().Trim());
            }
            objReader.Close();
            
            if (mailList.Count > 0)
            {
                try
                {
                    // สร้าง MailMessage
                    using (MailMessage mail = new MailMessage())
                    {
                        mail.From = new MailAddress(SMTP_FROM_EMAIL, SMTP_FROM_NAME);

                        // เพิ่มผู้รับ
                        for (int i = 0; i < mailList.Count; i++)
                        {
                            // Spaces are removed from inside the address as well. An address that
                            // the collection rejects is skipped without stopping the others, and
                            // only accepted addresses go into valueSM.
                            string email = mailList[i].ToString().Trim().Replace(" ", "");
                            if (!string.IsNullOrEmpty(email))
                            {
                                try
                                {
                                    mail.To.Add(email);
                                    valueSM.Add(email);
                                }
                                catch
                                {
                                    // Skip invalid emails
                                }
                            }
                        }

                        if (mail.To.Count == 0)
                        {
                            Session["msg_except"] = "No valid email addresses found";
                            // Returning from inside the using blocks still disposes the message
                            // and the connection.
                            return 2;
                        }

                        // ตั้งค่าหัวข้อและเนื้อหา
                        mail.Subject = "Contoso ShippingAndLabel " + Session["selectSA"].ToString() + " " + 
                                     Session["ShipDate"].ToString().Substring(2, 2) + 
                                     Session["ShipDate"].ToString().Substring(5, 2) + 
                                     Session["ShipDate"].ToString().Substring(8, 2) +
                            " " + lblTime.Text.Substring(0, 2) + lblTime.Text.Substring(3, 2) + 
                            lblTime.Text.Substring(6, 2) + " " + lblMRP.Text + "P" + lblPlant.Text + 
                            " " + Session["id_vender"].ToString() + " by " + lblMRPName.Text.Trim();

                        mail.Body = D_mail;
                        mail.IsBodyHtml = false;
                        mail.Priority = MailPriority.Normal;

                        // แนบไฟล์
                        if (!string.IsNullOrEmpty(filepath) && System.IO.File.Exists(filepath))
                        {
                            Attachment attachment = new Attachment(filepath);
                            mail.Attachments.Add(attachment);
                        }

                        // ส่งอีเมล์ - ไม่ใช้ credentials
                        using (SmtpClient smtp = new SmtpClient())
                        {
                            // No credentials and no SSL are used, and the 60000 ms timeout is one
                            // minute.
                            smtp.Host = SMTP_SERVER;
                            smtp.Port = SMTP_PORT_SEND;
                            smtp.EnableSsl = false;
                            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

                            smtp.UseDefaultCredentials = false;
                            smtp.Timeout = 60000;

                            smtp.Send(mail);
                            result = 1; // Success
                        }
                    }
                }
                catch (Exception ex)
                {
                    Session["msg_except"] = ex.Message;
                    // The inner exception's message is appended after a separator so that both
                    // levels appear in the alert.
                    if (ex.InnerException != null)
                    {
                        Session["msg_except"] += " | Inner: " + ex.InnerException.Message;
                    }
                    result = 0; // Fail
                }
            }
            else
            {
                result = 2; // No email found
            }
            
            objConn.Close();
        }
    }
    catch (Exception ex)
    {
        Session["msg_except"] = ex.Message;
        result = 0; // Fail
    }

    return result;
}


        // Async version for better performance
        public async Task<bool> SendEmailAsync(string toEmailAddress, string emailSubject,
            string emailMessage, string attachmentPath = null)
        {
            // Sends one message to a single address with an optional attachment. Returns true once
            // SendMailAsync completes and false on any exception, including an address the
            // collection rejects, so the caller gets no error detail.
            try
            {
                using (MailMessage message = new MailMessage())
                {
                    message.To.Add(toEmailAddress);
                    message.From = new MailAddress(SMTP_FROM_EMAIL, SMTP_FROM_NAME);
                    message.Subject = emailSubject;
                    message.Body = emailMessage;
                    message.IsBodyHtml = false;

                    // Add attachment if exists
                    if (!string.IsNullOrEmpty(attachmentPath) && System.IO.File.Exists(attachmentPath))
                    {
                        Attachment attachment = new Attachment(attachmentPath);
                        message.Attachments.Add(attachment);
                    }

                    using (SmtpClient smtpClient = new SmtpClient())
                    {
                        smtpClient.Host = SMTP_SERVER;
                        smtpClient.Port = SMTP_PORT_SEND;
                        // SSL here follows SMTP_USE_SSL; with that constant false, this matches
                        // send_mail.
                        smtpClient.EnableSsl = SMTP_USE_SSL;
                        smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                        
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Timeout = 60000;

                        await smtpClient.SendMailAsync(message);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the whole folder tree under zipIn into a new zip file at zipOut, and returns 1,
        /// or 0 if an exception escapes. folderOffset removes the folder prefix so that entry names
        /// are relative.
        /// </summary>
        private int FTPDownloadSend_ZIP(string zipIn, string zipOut)
        {
            int result = 0;
            try
            {
                FileStream fsOut = File.Create(zipOut);
                ZipOutputStream zipOut2 = new ZipOutputStream(fsOut);
                zipOut2.SetLevel(3);
                // For a folder path of 8 characters without a trailing backslash the offset is 9,
                // so a file at that path followed by \x.pdf becomes the entry x.pdf.
                int folderOffset = zipIn.Length + (zipIn.EndsWith("\\") ? 0 : 1);

                CompressFolder(zipIn, zipOut2, folderOffset);

                // IsStreamOwner makes Close also close the underlying file stream.
                zipOut2.IsStreamOwner = true;
                zipOut2.Close();

                result = 1;
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Adds each file in path, then recurses into each subfolder with the same offset, so
        /// nested entries keep their relative folder names. Any exception ends work on the current
        /// folder without being reported.
        /// </summary>
        private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            try
            {
                // Files come first and subfolders second, so each folder's own files precede its
                // nested ones in the archive.
                string[] files = Directory.GetFiles(path);

                foreach (string filename in files)
                {
                    FileInfo fi = new FileInfo(filename);

                    string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
                    entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
                    ZipEntry newEntry = new ZipEntry(entryName);

                    newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity
                    newEntry.Size = fi.Length;

                    zipStream.PutNextEntry(newEntry);

                    byte[] buffer = new byte[4096];
                    using (FileStream streamReader = File.OpenRead(filename))
                    {
                        StreamUtils.Copy(streamReader, zipStream, buffer);
                    }
                    zipStream.CloseEntry();
                }
                string[] folders = Directory.GetDirectories(path);
                foreach (string folder in folders)
                {
                    CompressFolder(folder, zipStream, folderOffset);
                }
            }
            catch
            {
            }
        }
        protected void btnSendMailSB_Click(object sender, EventArgs e)
        {
        }
        protected void btnPreview_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Fetches one shipping-label PDF per distinct location, saves each into the user's emptied
        /// folder, and serves either the single file or a merged one through readPDF. When nothing
        /// downloads, or anything throws outside the per-location try, checkPDF becomes "0" and
        /// Page_Load sends the not-found PDF.
        /// </summary>
        private void runFilePDF()
        {
            #region
            try
            {
                #region
                string dt1 = Session["dateStr"].ToString().Trim().Substring(8);
                dt1 += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dt1 += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string dt2 = Session["dateStp"].ToString().Trim().Substring(8);
                dt2 += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dt2 += Session["dateStp"].ToString().Trim().Substring(0, 2);
                #endregion
                // สร้าง temp folder สำหรับเซฟ file
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                // จำนวนครั้งที่ต้องการรัน
                #region
                System.Collections.ArrayList splace = CheckLocation(dataLocat);
                int k = 0;
                string todir = "";
                string filesend = "";
                // Holds one slot per distinct location, filled with the local path of each file
                // that downloads.
                string[] filedir = new string[splace.Count];
                // Strips leading zeros from the vendor id to form the FTP folder name. c switches
                // on at the first non-zero character, and every character after that is kept, so
                // 0001020 becomes 1020.
                char[] s = Session["id_vender"].ToString().ToCharArray();
                string vender = "";
                int c = 0;
                for (int i = 0; i < s.Length; i++)
                {
                    if (string.Compare(s[i].ToString(), "0") != 0) c = 1;
                    if (c == 1) vender += s[i].ToString();
                }
                #endregion
                // Connects once before the loop; every CheckVersion call reuses rfc.
                rfc = obj_new.SAPConnect(rfc);
                int con = 0;
                for (int i = 0; i < splace.Count; i++)
                {
                    // A failure for one location, for example in CheckVersion, skips only that
                    // location and leaves its filedir slot null.
                    try
                    {
                        // The remote folder is FTP_Path_Ship, then the vendor, then /20yy/MM/ cut
                        // from ShipDate, giving for example 1020/20yy/MM/.
                        string fpath = obj_new.FTP_Path_Ship + vender + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        // The remote name is SL_, the agreement, _, MRP and location run together,
                        // _, yyMMdd, _, HHmmss, then _version.PDF; for example
                        // SL_5500_M01L1_yyMMdd_HHmmss_v.PDF. filesend1 is the same name without
                        // the SL_ prefix, and CheckVersion receives it.
                        filesend = "SL_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + splace[k].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") ;
                        string filesend1 = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + splace[k].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string versionTxt = obj_new.CheckVersion(filesend1, rfc);
                        filesend = filesend + "_" + versionTxt + ".PDF";
                        // Each download goes into MRP_FTPDir3/agreement/user, the folder
                        // CreateDirForSaveFTP emptied, and keeps the remote file name.
                        int flagStatus = FTPDownload_PDF(fpath + filesend, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filesend);
                        // A result of 0 triggers up to ten more attempts, which stop early on
                        // success or on a 550 (result 2). A 2 on the first attempt is not retried.
                        if (flagStatus == 0)
                        {
                            for (int m = 0; m < 10; m++)
                            {
                                int flag = FTPDownload_PDF(fpath + filesend, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filesend);
                                if (flag == 2)
                                {
                                    m = 10;
                                    break;
                                }
                                if (flag == 1)
                                {
                                    con++;
                                    // filedir is indexed by location, so locations that fail stay
                                    // null and MergePDFs skips them.
                                    filedir[i] = obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filesend;
                                    m = 10;
                                    break;
                                }
                            }
                        }
                        else if (flagStatus == 1)
                        {
                            // On first-try success the local path is recorded directly.
                            con++;
                            todir = obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filesend;
                            filedir[i] = todir;
                        }
                    }
                    catch { }
                    k++;
                }
                if (con > 0)
                {
                    // With one location, filesend still holds that location's file name, so the
                    // downloaded file is served as it is. With several, the successful downloads
                    // are merged into a file named without MRP or location, and that file is
                    // served.
                    if (splace.Count == 1)
                    {
                            todir = obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filesend;
                            string getfile = filesend;
                            readPDF(todir, getfile);
                    }
                    else
                    {
                        string targetPdf = "SL_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";
                        string targetPdfdir = obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + targetPdf;
                        MergePDFs(filedir, targetPdfdir);
                        readPDF(targetPdfdir, targetPdf);
                    }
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
            #endregion
        }
        /// <summary>
        /// Appends every page of each listed PDF, in list order, to a new file at targetPdf,
        /// skipping null or empty entries. Returns false if any read or copy throws. Pages copied
        /// before the failure are still written, because the document is closed in finally either
        /// way.
        /// </summary>
        public bool MergePDFs(IEnumerable<string> fileNames, string targetPdf)
        {
            bool merged = true;
            // FileMode.Create overwrites any file already at targetPdf.
            using (System.IO.FileStream stream = new System.IO.FileStream(targetPdf, System.IO.FileMode.Create))
            {
                Document document = new Document();
                // PdfCopy copies whole pages from each source into the output without laying them
                // out again.
                PdfCopy pdf = new PdfCopy(document, stream);
                PdfReader reader = null;
                try
                {
                    document.Open();
                    foreach(string file in fileNames)
                    {
                        if (string.IsNullOrEmpty(file)) continue;
                        // Each reader is closed as soon as its pages have been copied.
                        reader = new PdfReader(file);
                        pdf.AddDocument(reader);
                        reader.Close();
                    }
                }
                catch (Exception)
                {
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
        /// <summary>
        /// The path is a local file path. WebClient reads it as a file URI, and the bytes go out
        /// inline so the browser displays the PDF. The response is sent and the rest of the page
        /// suppressed without Response.End, whose abort the catch blocks above swallow on Mono (the
        /// not-found PDF was then appended).
        /// </summary>
        private void readPDF(string path, string filename)
        {
            System.Net.WebClient wc = new System.Net.WebClient();
            Byte[] Content = wc.DownloadData(path);
            Response.ContentType = "application/pdf";
            Response.AddHeader("content-length", Content.Length.ToString());
            Response.AddHeader("Content-Disposition", "inline;filename=" + filename);
            Response.BinaryWrite(Content);
            Response.Flush();
            Response.SuppressContent = true;
            Context.ApplicationInstance.CompleteRequest();
        }
        /// <summary>
        /// Sends the given local PDF without a Content-Disposition header and ends the response
        /// with Response.End, so nothing from the page follows it. Page_Load passes the site's
        /// Not_found.pdf.
        /// </summary>
        private void readPDF_Notfound(string path)
        {
            System.Net.WebClient wc = new System.Net.WebClient();
            Byte[] Content = wc.DownloadData(path);
            Response.ContentType = "application/pdf";
            Response.AddHeader("content-length", Content.Length.ToString());
            Response.BinaryWrite(Content);
            Response.End();
        }
    }
}
