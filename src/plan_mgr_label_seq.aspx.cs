/*
 * Code-behind for an ASP.NET page that lists one SA's firm rows from tb_planing_status for a ship
 * date and time, and lets the user export them or fetch the matching PDF files. Page_Load parses
 * the DC query value into Session ShipDate and ShipTime and fills the header labels from session
 * values. It then calls BindData_New, which binds myRepeater to a SqlDataReader and shows the
 * download buttons only when rows come back. Event F2 selects MRP firm columns with status 'F2',
 * and any other event selects vender firm columns with status 'F2*'. The click handlers turn the
 * per-request lists dataMRP and dataLocat into distinct pairs with CheckLocation, build one PDF
 * name per pair with a version looked up over SAP, and copy each file from FTP into a per-SA,
 * per-user folder that CreateDirForSaveFTP empties first; the result goes back as a zip or a
 * merged PDF. The static helpers format repeater cells, trying a short field name first and
 * falling back to the underscore column name when the row lacks it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using SAP.Middleware.Connector;
using System.IO;
using System.Net;
using System.Net.Sockets;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace edicenter
{
    public partial class plan_mgr_label_seq : System.Web.UI.Page
    {

        /// <summary>
        /// Helper whose members supply the SQL connection string, the local and FTP folder paths,
        /// the per-site FTP credentials, the SAP connection setup and the file version lookup;
        /// every database, FTP and SAP step on this page goes through it.
        /// </summary>
        private Function obj_new = new Function();
        /// <summary>
        /// BindData_New replaces both this connection and the command below with fresh instances
        /// before use, and closes the connection once binding is done.
        /// </summary>
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();
        private ArrayList dataSA = new ArrayList();
        /// <summary>
        /// Location values appended by SaveLocation during the current request. CheckLocation pairs
        /// entry i here with entry i of dataMRP, so the two lists must grow in step and in the same
        /// order.
        /// </summary>
        private ArrayList dataLocat = new ArrayList();
        /// <summary>
        /// MRP control values appended by SaveMRPControl; entry i belongs with dataLocat entry i.
        /// </summary>
        private ArrayList dataMRP = new ArrayList();
        public string flagFunc = "";
        /// <summary>
        /// Reset to 0 by both Page_Load and BindData_New on every request.
        /// </summary>
        public int bfUpAll = 0;
        /// <summary>
        /// Today's date as dd-MM-yyyy, taken when the page object is created, which ASP.NET does
        /// once per request.
        /// </summary>
        string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// SAP connection parameters. Each download handler replaces this with the result of
        /// obj_new.SAPConnect before its loop calls obj_new.CheckVersion. A new page object, and so
        /// a fresh parameter set, exists for every request.
        /// </summary>
        private RfcConfigParameters rfc = new RfcConfigParameters();

        /// <summary>
        /// Runs on every request, including the postbacks raised by the download buttons, and
        /// ASP.NET runs it before the click handler. The repeater is therefore bound again, and the
        /// per-request lists rebuilt, before any handler reads dataMRP and dataLocat.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            int i = 0;
            this.bfUpAll = 0;
            // All four download buttons start hidden. Only BindData_New turns them on, and only
            // when at least one row is found, so a redirect or a failure before binding leaves
            // them hidden. btnPreview is not changed here.
            this.btnDLAll.Visible = false;
            this.btnDLSH.Visible = false;
            this.btnDLLB.Visible = false;
            this.btnDLCommon.Visible = false;

            // Any exception in this block sends the user to Default.aspx. Examples are a missing
            // session key, or a DC value shorter than 14 characters.
            try
            {
                Session["session_flow"] = "plan_mgr_label_seq";

                // A missing USNAME throws here, so the page redirects before any query runs.
                this.lblMGName.Text = Session["USNAME"].ToString();
                // DC is stored raw under refresh_plan_approve and also parsed below: its first 14
                // characters are read as yyyyMMddHHmmss, and whatever follows them is the round.
                Session["refresh_plan_approve"] = Request["DC"];

                string date = Request["DC"];
                // ShipDate becomes yyyy-MM-dd. The SQL queries compare this form with the firm
                // date columns, and the download handlers cut yy, MM and dd from it at positions
                // 2, 5 and 8.
                Session["ShipDate"] = date.Substring(0, 4) + "-" + date.Substring(4, 2) + "-" + date.Substring(6, 2);
                // Display form for lblDate: the same parts in day, month, year order, separated by
                // spaced dashes.
                string texts = (date.Substring(6, 2) + " - " + date.Substring(4, 2) + " - " + date.Substring(0, 4)).ToString();
                // ShipTime becomes HH:mm:ss. The queries match it as a prefix of the firm time
                // column, and file names use it with the colons removed, as HHmmss.
                Session["ShipTime"] = date.Substring(8, 2) + ":" + date.Substring(10,2) + ":" + date.Substring(12, 2);
                string times = date.Substring(8, 2) + ":" + date.Substring(10, 2) + ":" + date.Substring(12, 2);
                // Everything after the 14th character is the round number shown in lblRound; it is
                // empty when DC is exactly 14 characters long.
                string rounds = date.Substring(14);
               
                // The page is filled only when the upload-item flag in session is "1"; any other
                // value redirects to Default.aspx.
                if (Session["PageApproveUpload_item"] == "1")
                {
                    //sa no
                    for (int numSaCreate = Convert.ToInt32(Session["numSANo"]), kk = 0; kk < numSaCreate; kk++)
                    {
                        if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + kk.ToString() + "_0"].ToString()) == 0)
                        {
                            this.lblCompany.Text = Session["valeSA" + kk.ToString() + "_1"].ToString();
                            Session["lblCompany"] = this.lblCompany.Text;

                            break;
                        }
                    }

                    // Plant and vender ids are trimmed for display. The queries trim the vender id
                    // again but pass the plant id from session untrimmed.
                    this.lblPlant.Text = Session["id_plant"].ToString().Trim();
                    this.lblVender.Text = Session["id_vender"].ToString().Trim();
                    this.lblSANo.Text = Session["selectSA"].ToString();

                    // event_f codes map to header labels: FA, F1 and F2 each have their own, and
                    // any other code falls to the last label.
                    if (Session["event_f"] == "FA")
                    {
                        this.lblEvent.Text = "Release";
                    }
                    else if (Session["event_f"] == "F1")
                    {
                        this.lblEvent.Text = "MP Forecast";
                    }
                    else if (Session["event_f"] == "F2")
                    {
                        this.lblEvent.Text = "MP Firm";
                    }
                    else
                    {
                        this.lblEvent.Text = "Vender Firm";
                    }

                    this.lblRound.Text = "Round: " + rounds.ToString();

                    this.lblDate.Text = texts;
                    this.lblTime.Text = times;

                    // Binding runs before the bf_* values are stored, so a query failure skips
                    // them and the catch redirects.
                    BindData_New();
                    // Stores the shown header values and the dateStr/dateStp range under bf_*
                    // keys, and sets BackofUpSeq to "1". dateStr and dateStp must already be in
                    // session, or the ToString calls throw and the page redirects.
                    Session["BackofUpSeq"] = "1";
                    Session["bf_Company"] = lblCompany.Text;
                    Session["bf_Plant"] = lblPlant.Text;
                    Session["bf_Vender"] = lblVender.Text;
                    Session["bf_SA"] = lblSANo.Text;
                    Session["bf_dStr"] = Session["dateStr"].ToString().Trim();
                    Session["bf_dStp"] = Session["dateStp"].ToString().Trim();
                    Session["bf_Event"] = Session["event_f"].ToString();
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
            

            // Second gate: the page is kept only for LEVELS "1" together with TYPES "P". Any other
            // value, or a missing key, redirects. This check runs after the first block, so the
            // repeater is already bound when it sends the user away.
            try
            {
                string username = Session["USNAME"].ToString();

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
        /// Puts the message in a JavaScript alert inside single quotes, so each ' is escaped as \'.
        /// Because the script key is always MessageBox, RegisterStartupScript keeps only the first
        /// alert registered for this page type in one response.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox",
                "alert('" + (MessageText.Replace("'", @"\'")) + "');", true);
        }

        /// <summary>
        /// Exports the same row set as BindData_New to an .xlsx sheet named Sheet1, built with
        /// ClosedXML and sent as a file attachment. The sheet has fewer columns than the grid and
        /// is sorted by date, then item, then sequence.
        /// </summary>
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            string conStr = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            // Uses the same connection source, obj_new.str_con(), as BindData_New, so the export
            // and the grid read the same database.
            using (SqlConnection con = new SqlConnection(this.obj_new.str_con()))
            {
                string query = "";
                // Event F2 exports MRP firm date, time and quantity for rows whose status is
                // exactly 'F2'. Any other event exports the vender firm columns with status 'F2*'.
                // In both cases ShipTime is matched with LIKE @shipTime + '%', so any stored time
                // that begins with HH:mm:ss matches.
                if (Session["event_f"] == "F2")
                {
                    query = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,Price_ AS PriceOfUnit,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sa AND WorkOn_ = 1 AND MRP_Firm_Date_ = @shipDate AND MRP_Firm_Time_ like @shipTime + '%' AND Status_ = 'F2' AND NOT (Status_ Like '%W%') AND Plant_ = @plant GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,Price_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY MRP_Firm_Date_,Item_,Sequence_";
                }
                else
                {
                    query = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Price_ AS PriceOfUnit,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sa AND WorkOn_ = 1 AND Vender_Firm_Date_ = @shipDate AND Vender_Firm_Time_ like @shipTime + '%' AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND Plant_ = @plant GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Price_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }
                using (SqlCommand cmd = new SqlCommand(query))
                {
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = con;
                        cmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                        cmd.Parameters.AddWithValue("@sa", Session["selectSA"].ToString());
                        cmd.Parameters.AddWithValue("@shipDate", Session["ShipDate"].ToString());
                        cmd.Parameters.AddWithValue("@shipTime", Session["ShipTime"].ToString());
                        cmd.Parameters.AddWithValue("@plant", Session["id_plant"].ToString());
                        sda.SelectCommand = cmd;
                        using (DataTable dt = new DataTable())
                        {
                            // SqlDataAdapter.Fill opens the closed connection itself and closes it
                            // again, so there is no explicit Open here.
                            sda.Fill(dt);
                            using (ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook())
                            {
                                // Sheet column headers come from the query's column names and
                                // aliases; for example indexes_ appears as FileNo and Price_ as
                                // PriceOfUnit.
                                wb.Worksheets.Add(dt, "Sheet1");
                                // Clears whatever is already buffered, so the workbook bytes make
                                // up the whole response body.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                // The attachment is named SAS_Shipping_Firm_ for F2 or
                                // SAS_Shipping_Vender_Firm_ otherwise, followed by the SA number,
                                // an underscore and ShipDate in yyyy-MM-dd.
                                if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    // The workbook is saved to a MemoryStream and then copied to
                                    // the response. Response.End stops the page from rendering its
                                    // HTML after the file bytes.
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
        /// Queries rows for the session's vender, SA, plant, ship date and ship time, binds them to
        /// myRepeater, and then sets the count label and the download buttons. It also clears
        /// dataLocat and dataMRP before binding and sets Revise_mrp to "1" and ShowBtnUpAll to
        /// empty in session.
        /// </summary>
        public void BindData_New()
        {
            Session["Revise_mrp"] = "1";
            Session["ShowBtnUpAll"] = "";
            this.bfUpAll = 0;

            string cmdText = "";
            objConn = new SqlConnection(obj_new.str_con());
            // The connection is opened here and closed only after DataBind, because the repeater
            // reads directly from the live SqlDataReader; once the reader is closed there is
            // nothing left to bind.
            objConn.Open();

            // Same split as btnDLAll: F2 filters on MRP firm date and time with status 'F2', and
            // other events filter on vender firm date and time with status 'F2*'. Both select the
            // wider column set the row helpers read and order rows by item, MRP firm date and
            // sequence.
            if (Session["event_f"] == "F2")
            {
                cmdText = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sa AND WorkOn_ = 1 AND MRP_Firm_Date_ = @shipDate AND MRP_Firm_Time_ like @shipTime + '%' AND Status_ = 'F2' AND NOT (Status_ Like '%W%') AND Plant_ = @plant GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }
            else
            {
                cmdText = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sa AND WorkOn_ = 1 AND Vender_Firm_Date_ = @shipDate AND Vender_Firm_Time_ like @shipTime + '%' AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND Plant_ = @plant GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }

            // Cleared before binding, so the lists the download handlers read hold only values
            // added while this bind runs.
            dataLocat.Clear();
            dataMRP.Clear();

            objCmd = new SqlCommand(cmdText, objConn);
            objCmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@sa", Session["selectSA"].ToString());
            objCmd.Parameters.AddWithValue("@shipDate", Session["ShipDate"].ToString());
            objCmd.Parameters.AddWithValue("@shipTime", Session["ShipTime"].ToString());
            objCmd.Parameters.AddWithValue("@plant", Session["id_plant"].ToString());
            // The five values are sent as SQL parameters, not spliced into the text. btnDLAll uses
            // the same five values, so the grid and the export describe the same rows.
            SqlDataReader objDR = objCmd.ExecuteReader();

            myRepeater.DataSource = objDR;
            myRepeater.DataBind();

            objDR.Close();
            objDR = null;
            objConn.Close();

            // Writes the repeater's item count, wrapped in fixed text, into lblResultSearch.
            this.lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";

            // With one or more rows, all four download buttons are shown. With zero rows they are
            // hidden and both lists are cleared again.
            if (myRepeater.Items.Count > 0)
            {
                this.btnDLAll.Visible = true;
                this.btnDLSH.Visible = true;
                this.btnDLLB.Visible = true;
                this.btnDLCommon.Visible = true;
            }
            else
            {
                this.dataLocat.Clear();
                this.dataMRP.Clear();

                this.btnDLAll.Visible = false;
                this.btnDLSH.Visible = false;
                this.btnDLLB.Visible = false;
                this.btnDLCommon.Visible = false;
            }
        }

      
        /// <summary>
        /// Splits text that contains two dashes, by position. Flag 0 returns what follows the
        /// second dash, flag 1 what lies between the dashes, and any other flag what comes before
        /// the first dash, each trimmed. For "AA-BB-CCCC", flag 0 gives "CCCC", flag 1 gives "BB"
        /// and flag 2 gives "AA".
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string returndat = "";
            int pos1 = dat.IndexOf("-", 0);
            int pos2 = dat.IndexOf("-", pos1 + 1);

            if (flag == 0)
                returndat = dat.Substring((pos2 + 1)).Trim();
            else if (flag == 1)
                returndat = dat.Substring(pos1 + 1, pos2 - (pos1 + 1)).Trim();
            else
                returndat = dat.Substring(0, pos1).Trim();

            return returndat;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy strings and returns 0 when the first is later, otherwise 1, so
        /// equal dates also give 1. It weighs raw character codes. Every digit's code is 48 plus
        /// its value, so the shared offset (48 × 1111 for the year, 48 × 11 for month and day) is
        /// the same on both sides, and the order still follows the digit values. Both strings need
        /// at least 10 characters.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int flg = 1;//=1 less than

            int sum1 = 0;
            int sum2 = 0;

            //chk year
            sum1 = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + (txtFrm[9]);
            sum2 = (txtTo[6] * 1000) + (txtTo[7] * 100) + (txtTo[8] * 10) + (txtTo[9]);

            // The year decides first. The month is compared only when the years tie, and the day
            // only when the months tie.
            if (sum1 > sum2)//more than
                flg = 0;
            else if (sum1 < sum2)//less than
                flg = 1;
            else
            {
                //chk month
                sum1 = (txtFrm[3] * 10) + (txtFrm[4]);
                sum2 = (txtTo[3] * 10) + (txtTo[4]);

                if (sum1 > sum2)//more than
                    flg = 0;
                else if (sum1 < sum2)//less than
                    flg = 1;
                else
                {
                    //chk day
                    sum1 = (txtFrm[0] * 10) + (txtFrm[1]);
                    sum2 = (txtTo[0] * 10) + (txtTo[1]);

                    if (sum1 > sum2)//more than
                        flg = 0;
                    else if (sum1 < sum2)//less than
                        flg = 1;
                }
            }
            return flg;
        }

        /// <summary>
        /// Returns "hidden" when the row's modify status is "0", and "button" for anything else,
        /// including empty. It first tries the StatusModify field. DataBinder.Eval throws when the
        /// row lacks that field, and the catch then repeats the test with Status_Modify_, the
        /// column BindData_New selects. The other row helpers below use the same
        /// try-then-underscore pattern.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            string checkDat = "button";

            try
            {
                string dat = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));
                if (dat == "0")
                {
                    checkDat = "hidden";
                }
            }
            catch
            {
                string dat = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));
                if (dat == "0")
                {
                    checkDat = "hidden";
                }
            }



            return checkDat;
        }

        /// <summary>
        /// Returns "hidden" for any event other than F2. Under F2 it returns "hidden" only when
        /// Status_ contains "FC", and "button" otherwise.
        /// </summary>
        protected static string Button_CheckQtyLk(string eventx, object dataItem)
        {
            string checkDat = "button";

            if (eventx != "F2")
            {
                checkDat = "hidden";
            }
            else
            {
                string dat = Convert.ToString(DataBinder.Eval(dataItem, "Status_"));
                if (dat.Contains("FC"))
                {
                    checkDat = "hidden";
                }
            }

            return checkDat;
        }

        /// <summary>
        /// Returns "button" only when F1Upload contains no "1" and StatusAck holds exactly one of
        /// F0 and F1, without F1*. A row without StatusAck or F1Upload makes Eval throw into the
        /// empty catch, and the result stays "hidden".
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            string checkDat = "hidden";

            try
            {
                string status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string f1Datx = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();

                if (!status.Contains("F0") && status.Contains("F1") && !status.Contains("F1*") && !f1Datx.Contains("1"))
                {
                    checkDat = "button";
                }
                else if (!status.Contains("F1") && status.Contains("F0") && !status.Contains("F1*") && !f1Datx.Contains("1"))
                {
                    checkDat = "button";
                }
            }
            catch
            {
            }

            return checkDat;
        }

        /// <summary>
        /// With a StatusAck field, returns "button" when the status contains F1 or F0 and no FC;
        /// F1* already contains F1, so it is covered by the first test. Without StatusAck, the
        /// catch reads Status_ and returns "button" when it contains F2, which F2* also does, and
        /// no FC.
        /// </summary>
        protected static string Button_CancelFirm(object dataItem)
        {
            string checkDat = "hidden";

            try
            {
                string status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();

                if ((status.Contains("F1") || status.Contains("F1*")) && !status.Contains("FC"))
                {
                    checkDat = "button";
                }
                else if ((status.Contains("F0") || status.Contains("F1*")) && !status.Contains("FC"))
                {
                    checkDat = "button";
                }
            }
            catch
            {
                string status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if ((status.Contains("F2") || status.Contains("F2*")) && !status.Contains("FC"))
                {
                    checkDat = "button";
                }
            }

            return checkDat;
        }

      

        /// <summary>
        /// Builds the status text for one row. The try path reads StatusAck together with the
        /// upload, F0 and CKD flags; a flag counts as set when its text contains "1". A missing
        /// field throws, and the catch path builds the text from the underscore columns that
        /// BindData_New selects instead.
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            string checkDat = "";

            try
            {
                string status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string f1Datx = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                string f2Datx = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();
                string f0Dat = Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
                string f0Upload = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();
                string ckd = Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
                string ckdUpload = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();

                // First pass: rows without CKD get a label from the status codes, and CKD rows get
                // a (CKD) label. Order matters, because "F1*" contains "F1" and "F2*" contains
                // "F2". The F1 tests therefore exclude F1*, and the F2 test excludes F2*, before
                // the later branches see them.
                if (!ckd.Contains("1"))
                {
                    if (!status.Contains("F1") && status.Contains("F0") && !status.Contains("F1*") && !f1Datx.Contains("1"))
                    {
                        checkDat = "Wait MP Release";
                    }
                    else if (!status.Contains("F1") && status.Contains("F0") && !status.Contains("F1*") && f1Datx.Contains("1"))
                    {
                        checkDat = "Wait MNGRMP Approve";
                    }
                    else if (status.Contains("F1*") && (f2Datx.Contains("1")))
                    {
                        checkDat = "Wait MP Firm(SAP)";
                    }
                    else if (!status.Contains("F0") && status.Contains("F1") && !status.Contains("F1*") && !f1Datx.Contains("1"))
                    {
                        checkDat = "Wait MP Release";
                    }
                    else if (!status.Contains("F0") && status.Contains("F1") && !status.Contains("F1*") && f1Datx.Contains("1"))
                    {
                        checkDat = "Wait MNGRMP Approve";
                    }
                    else if (!status.Contains("F0") && status.Contains("F1*") && f2Datx.Contains("1"))
                    {
                        checkDat = "Wait MP Firm(SAP)";
                    }
                    else if (status.Contains("F2") && !status.Contains("F2*"))
                    {
                        checkDat = "Wait Vender Confirm";
                    }
                    else if (status.Contains("FCMP"))
                    {
                        checkDat = "MP Cancel";
                    }
                    else if (status.Contains("FCMG"))
                    {
                        checkDat = "MNGRMP Cancel";
                    }
                    else if (status.Contains("F2*"))
                    {
                        checkDat = "OK";
                    }

                    // Rows with F0 set get "(F0) " in front of the first-pass label; for an F0 row
                    // with no second-pass match, this is the text returned.
                    if (f0Dat.Contains("1"))
                    {
                        checkDat = "(F0) " + checkDat;
                    }
                }
                else
                {
                    if (!ckdUpload.Contains("1") && !f1Datx.Contains("1"))
                    {
                        checkDat = "(CKD) Wait MP Release";
                    }
                    else if (!ckdUpload.Contains("1") && f1Datx.Contains("1"))
                    {
                        checkDat = "(CKD) Wait MNGRMP Approve";
                    }
                    else if (ckdUpload.Contains("1") && f1Datx.Contains("1") && !status.Contains("F1*"))
                    {
                        checkDat = "(CKD) Wait Buyer Approve";
                    }
                    else if (ckdUpload.Contains("1") && f1Datx.Contains("1") && status.Contains("F1*"))
                    {
                        checkDat = "(CKD) Wait MP Firm(SAP)";
                    }
                    else if (status.Contains("F2") && !status.Contains("F2*"))
                    {
                        checkDat = "(CKD) Wait Vender Confirm";
                    }
                    else if (status.Contains("FCMP"))
                    {
                        checkDat = "(CKD) MP Cancel";
                    }
                    else if (status.Contains("FCMG"))
                    {
                        checkDat = "(CKD) MNGRMP Cancel";
                    }
                    else if (status.Contains("F2*"))
                    {
                        checkDat = "(CKD) OK";
                    }
                }

                // The second pass can overwrite the first. Rows with neither flag set are
                // recomputed with the same tests. F0 rows get (F0) labels, so an F0 row that also
                // has CKD set can end with an F0 label. When no branch here matches, the
                // first-pass text stays.
                if (!f0Dat.Contains("1") && !ckd.Contains("1"))
                {
                    if (!status.Contains("F1") && status.Contains("F0") && !status.Contains("F1*") && !f1Datx.Contains("1"))
                    {
                        checkDat = "Wait MP Release";
                    }
                    else if (!status.Contains("F1") && status.Contains("F0") && !status.Contains("F1*") && f1Datx.Contains("1"))
                    {
                        checkDat = "Wait MNGRMP Approve";
                    }
                    else if (status.Contains("F1*") && f2Datx.Contains("1"))
                    {
                        checkDat = "Wait MP Firm(SAP)";
                    }
                    else if (!status.Contains("F0") && status.Contains("F1") && !status.Contains("F1*") && !f1Datx.Contains("1"))
                    {
                        checkDat = "Wait MP Release";
                    }
                    else if (!status.Contains("F0") && status.Contains("F1") && !status.Contains("F1*") && f1Datx.Contains("1"))
                    {
                        checkDat = "Wait MNGRMP Approve";
                    }
                    else if (!status.Contains("F0") && status.Contains("F1*") && f2Datx.Contains("1"))
                    {
                        checkDat = "Wait MP Firm(SAP)";
                    }
                    else if (status.Contains("F2") && !status.Contains("F2*"))
                    {
                        checkDat = "Wait Vender Confirm";
                    }
                    else if (status.Contains("FCMP"))
                    {
                        checkDat = "MP Cancel";
                    }
                    else if (status.Contains("FCMG"))
                    {
                        checkDat = "MNGRMP Cancel";
                    }
                    else if (status.Contains("F2*"))
                    {
                        checkDat = "OK";
                    }

                    if (f0Dat.Contains("1"))
                    {
                        checkDat = "(F0) " + checkDat;
                    }
                }
                else if (f0Dat.Contains("1"))
                {
                    // F0 rows: while F0Upload is unset, the text depends on F1Upload. Once both
                    // are set, the presence of F0* in the status chooses between the two remaining
                    // wait labels.
                    if (!f0Upload.Contains("1") && !f1Datx.Contains("1"))
                    {
                        checkDat = "(F0) Wait MP Release";
                    }
                    else if (!f0Upload.Contains("1") && f1Datx.Contains("1"))
                    {
                        checkDat = "(F0) Wait MNGRMP Approve";
                    }
                    else if (f0Upload.Contains("1") && f1Datx.Contains("1") && !status.Contains("F0*"))
                    {
                        checkDat = "(F0) Wait Buyer Approve";
                    }
                    else if (f0Upload.Contains("1") && f1Datx.Contains("1") && status.Contains("F0*"))
                    {
                        checkDat = "(F0) Wait MP Firm(SAP)";
                    }
                    else if (status.Contains("F2") && !status.Contains("F2*"))
                    {
                        checkDat = "(F0) Wait Vender Confirm";
                    }
                    else if (status.Contains("FCMP"))
                    {
                        checkDat = "(F0) MP Cancel";
                    }
                    else if (status.Contains("FCMG"))
                    {
                        checkDat = "(F0) MNGRMP Cancel";
                    }
                    else if (status.Contains("F2*"))
                    {
                        checkDat = "(F0) OK";
                    }
                }
            }
            catch
            {
                // Fallback for rows such as those from BindData_New. Status "F2" and "F2*" are
                // matched exactly, while FCMP and FCVD are substring tests. An unmatched status
                // leaves the text empty before the prefixes are added.
                string status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                string f0Dat = Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                string ckd = Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();

                if (status == "F2")
                {
                    checkDat = "Wait Vender Confirm";
                }
                else if (status.Contains("FCMP"))
                {
                    checkDat = "MP Cancel";
                }
                else if (status.Contains("FCVD"))
                {
                    checkDat = "Vender Cancel";
                }
                else if (status == "F2*")
                {
                    checkDat = "OK";
                }

                // Prefixes stack outward: "(Not App.) " is added first, then "(F0) ", or "(CKD) "
                // only when F0 is not set. For example, an F2* row with both UnForecast_ and F0_
                // set reads "(F0) (Not App.) OK".
                string unflage = Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();
                if (unflage.Contains("1"))
                {
                    checkDat = "(Not App.) " + checkDat;
                }

                if (f0Dat.Contains("1"))
                {
                    checkDat = "(F0) " + checkDat;
                }
                else if (ckd.Contains("1"))
                {
                    checkDat = "(CKD) " + checkDat;
                }
            }

            return checkDat;
        }

        /// <summary>
        /// Returns one display cell chosen by func, 1 to 20; any other number gives "". The try
        /// block reads the short field names and the catch the underscore columns. Cases 13 to 16
        /// also depend on eventF and return "" outside their event.
        /// </summary>
        protected static string Text_CheckColumn(int func, string eventF, object dataItem)
        {
            string returnDat = "";

            try
            {
                switch (func)
                {
                    case 1:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3:
                        // The date is assumed to be text laid out as yyyy-MM-dd. Its last two
                        // characters become the day, characters 5 and 6 the month and the first
                        // four the year, which gives dd-MM-yyyy.
                        string dat = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        returnDat = dat.Substring(dat.Length - 2) + "-" + dat.Substring(5, 2) + "-" + dat.Substring(0, 4);
                        break;
                    case 4:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    // Adds thousands separators to the integer part and keeps any decimal part as
                    // it is. For "1234567.50", the integer part "1234567" is walked from its last
                    // digit, with a comma after every third digit unless that digit is the first;
                    // this gives "765,432,1". Reversing gives "1,234,567", and ".50" is added
                    // back, so the cell shows "1,234,567.50".
                    case 5:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
                        string saveDat = "";

                        if (returnDat.IndexOf(".", 0) != -1)
                        {
                            saveDat = returnDat.Substring(0, returnDat.IndexOf(".", 0));
                        }
                        else
                        {
                            saveDat = returnDat;
                        }

                        int num = 0;
                        char[] dW = saveDat.ToCharArray();
                        string tos = "";

                        for (int i = saveDat.Length - 1; i >= 0; i--)
                        {
                            num += 1;
                            tos += dW[i].ToString();

                            // The i != 0 test stops a leading comma when the digit count is a
                            // multiple of three, so "123456" becomes "123,456" and not ",123,456".
                            if ((i != 0) && (num % 3) == 0)
                            {
                                tos += ",";
                            }
                        }

                        saveDat = "";
                        for (int i = tos.Length - 1; i >= 0; i--)
                        {
                            saveDat += tos[i].ToString();
                        }

                        if (returnDat.IndexOf(".", 0) != -1)
                        {
                            returnDat = saveDat + returnDat.Substring(returnDat.IndexOf(".", 0));
                        }
                        else
                        {
                            returnDat = saveDat;
                        }

                        break;
                    case 6:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                        break;
                    case 10:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 11:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 12:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    // Case 13 needs event F2 or F2*. Cases 14 to 16 need F2*, so under event F2
                    // they return "".
                    case 13:
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if (eventF == "F2*")
                        {
                            returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if (eventF == "F2*")
                        {
                            string dcf = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            returnDat = dcf.Substring(dcf.Length - 2) + "-" + dcf.Substring(5, 2) + "-" + dcf.Substring(0, 4);
                        }
                        break;
                    case 16:
                        // Same grouping as case 5, applied to the vender firm quantity.
                        if (eventF == "F2*")
                        {
                            returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            saveDat = "";

                            if (returnDat.IndexOf(".", 0) != -1)
                            {
                                saveDat = returnDat.Substring(0, returnDat.IndexOf(".", 0));
                            }
                            else
                            {
                                saveDat = returnDat;
                            }

                            num = 0;
                            dW = saveDat.ToCharArray();
                            tos = "";

                            for (int i = saveDat.Length - 1; i >= 0; i--)
                            {
                                num += 1;
                                tos += dW[i].ToString();

                                if ((i != 0) && (num % 3) == 0)
                                {
                                    tos += ",";
                                }
                            }

                            saveDat = "";
                            for (int i = tos.Length - 1; i >= 0; i--)
                            {
                                saveDat += tos[i].ToString();
                            }

                            if (returnDat.IndexOf(".", 0) != -1)
                            {
                                returnDat = saveDat + returnDat.Substring(returnDat.IndexOf(".", 0));
                            }
                            else
                            {
                                returnDat = saveDat;
                            }
                        }
                        break;
                    case 17:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 18:
                        string rsh = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                        // An empty reschedule date is returned as "" without reformatting.
                        if (!string.IsNullOrEmpty(rsh))
                            returnDat = rsh.Substring(rsh.Length - 2) + "-" + rsh.Substring(5, 2) + "-" + rsh.Substring(0, 4);
                        break;
                    case 19:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                    case 20:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Price")).Trim();
                        break;
                }
            }
            catch
            {
                // Same cases with underscore column names, except that case 3 always reads
                // MRP_Firm_Date_. An exception thrown here is not caught and leaves the method.
                switch (func)
                {
                    case 1:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3:
                        string dat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        returnDat = dat.Substring(dat.Length - 2) + "-" + dat.Substring(5, 2) + "-" + dat.Substring(0, 4);
                        break;
                    case 4:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                        string saveDat = "";

                        if (returnDat.IndexOf(".", 0) != -1)
                        {
                            saveDat = returnDat.Substring(0, returnDat.IndexOf(".", 0));
                        }
                        else
                        {
                            saveDat = returnDat;
                        }

                        int num = 0;
                        char[] dW = saveDat.ToCharArray();
                        string tos = "";

                        for (int i = saveDat.Length - 1; i >= 0; i--)
                        {
                            num += 1;
                            tos += dW[i].ToString();

                            if ((i != 0) && (num % 3) == 0)
                            {
                                tos += ",";
                            }
                        }

                        saveDat = "";
                        for (int i = tos.Length - 1; i >= 0; i--)
                        {
                            saveDat += tos[i].ToString();
                        }

                        if (returnDat.IndexOf(".", 0) != -1)
                        {
                            returnDat = saveDat + returnDat.Substring(returnDat.IndexOf(".", 0));
                        }
                        else
                        {
                            returnDat = saveDat;
                        }

                        break;
                    case 6:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 9:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                    case 10:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 11:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 12:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 13:
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            returnDat = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if (eventF == "F2*")
                        {
                            returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if (eventF == "F2*")
                        {
                            string dcf = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            returnDat = dcf.Substring(dcf.Length - 2) + "-" + dcf.Substring(5, 2) + "-" + dcf.Substring(0, 4);
                        }
                        break;
                    case 16:
                        if (eventF == "F2*")
                        {
                            returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            saveDat = "";

                            if (returnDat.IndexOf(".", 0) != -1)
                            {
                                saveDat = returnDat.Substring(0, returnDat.IndexOf(".", 0));
                            }
                            else
                            {
                                saveDat = returnDat;
                            }

                            num = 0;
                            dW = saveDat.ToCharArray();
                            tos = "";

                            for (int i = saveDat.Length - 1; i >= 0; i--)
                            {
                                num += 1;
                                tos += dW[i].ToString();

                                if ((i != 0) && (num % 3) == 0)
                                {
                                    tos += ",";
                                }
                            }

                            saveDat = "";
                            for (int i = tos.Length - 1; i >= 0; i--)
                            {
                                saveDat += tos[i].ToString();
                            }

                            if (returnDat.IndexOf(".", 0) != -1)
                            {
                                returnDat = saveDat + returnDat.Substring(returnDat.IndexOf(".", 0));
                            }
                            else
                            {
                                returnDat = saveDat;
                            }
                        }
                        break;
                    case 17:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 18:
                        string rsh = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                        if (!string.IsNullOrEmpty(rsh))
                            returnDat = rsh.Substring(rsh.Length - 2) + "-" + rsh.Substring(5, 2) + "-" + rsh.Substring(0, 4);
                        break;
                    case 19:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                    case 20:
                        returnDat = Convert.ToString(DataBinder.Eval(dataItem, "Price_")).Trim();
                        break;
                }
            }

            return returnDat;
        }

        /// <summary>
        /// Returns "RV" whatever the row holds; the row is never read.
        /// </summary>
        protected static string Text_CheckModify(object dataItem)
        {
            string returnDat = "RV";

            return returnDat;
        }

        /// <summary>
        /// Returns "Un" only when the event is F2 and QtyLk_ is exactly "1"; every other case
        /// returns "LK".
        /// </summary>
        protected static string Text_CheckQtyLk(string eventx, object dataItem)
        {
            string returnDat = "LK";

            if (eventx == "F2")
            {
                string dat = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();
                if (dat == "1")
                {
                    returnDat = "Un";
                }
            }

            return returnDat;
        }

        /// <summary>
        /// Turns a visibility string from the Button_ helpers into a flag: "button" gives "1", and
        /// any other text gives "0".
        /// </summary>
        protected static string Text_CheckBtnUpload(string dat)
        {
            string checkDat = "0";
            if (dat == "button")
            {
                checkDat = "1";
            }
            return checkDat;
        }

        /// <summary>
        /// Row index as trimmed text, from indexes or, when the row lacks that field, from
        /// indexes_.
        /// </summary>
        protected static string ID_indexes(object dataItem)
        {
            string id = "";

            try
            {
                id = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                id = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }

            return id;
        }

        /// <summary>
        /// Joins index and plant with no separator; for example, index "12" and plant "P1" give
        /// "12P1".
        /// </summary>
        protected static string ID_indexes_plant(object dataItem)
        {
            string id = "";

            try
            {
                id = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                id += Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
            }
            catch
            {
                id = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                id += Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
            }

            return id;
        }

        /// <summary>
        /// Defaults to "red". With an F1Upload field, the colour is "black" when that field
        /// contains F1 or F0. Otherwise the catch reads Status_ and returns "black" unless the
        /// status contains FC.
        /// </summary>
        protected static string Text_Color(object dataItem)
        {
            string returnDat = "red";
            string status = "";

            try
            {
                status = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();

                if (status.Contains("F1") || status.Contains("F0"))
                {
                    returnDat = "black";
                }
            }
            catch
            {
                status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if (!status.Contains("FC"))
                {
                    returnDat = "black";
                }
            }

            return returnDat;
        }

        /// <summary>
        /// Returns its input unchanged.
        /// </summary>
        protected static string Text_Qty(string data)
        {
            return data;
        }

        /// <summary>
        /// Same thousands grouping as Text_CheckColumn case 5, applied to a raw string. "98765"
        /// becomes "98,765", "1000.5" becomes "1,000.5", and an empty string stays empty.
        /// </summary>
        protected static string Text_QtySum(string data)
        {
            string tt = "";

            if (data.IndexOf(".", 0) != -1)
            {
                tt = data.Substring(0, data.IndexOf(".", 0));
            }
            else
            {
                tt = data;
            }

            int num = 0;
            char[] dW = tt.ToCharArray();
            string tos = "";

            for (int i = tt.Length - 1; i >= 0; i--)
            {
                num += 1;
                tos += dW[i].ToString();

                if ((i != 0) && (num % 3) == 0)
                {
                    tos += ",";
                }
            }

            tt = "";
            for (int i = tos.Length - 1; i >= 0; i--)
            {
                tt += tos[i].ToString();
            }

            if (data.IndexOf(".", 0) != -1)
            {
                data = tt + data.Substring(data.IndexOf(".", 0));
            }
            else
            {
                data = tt;
            }

            return data;
        }

        public string SumPrice(string price, string qty)
        {
            return (Convert.ToDouble(price) * Convert.ToDouble(qty)).ToString();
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
        /// Appends the value to dataLocat and returns it unchanged, so one call both records and
        /// outputs it. Entries must be added in the same order as the matching SaveMRPControl
        /// calls, because CheckLocation pairs the lists by index.
        /// </summary>
        public string SaveLocation(string locat)
        {
            dataLocat.Add(locat);

            return locat;
        }

        /// <summary>
        /// Appends the value to dataMRP and returns it unchanged; this is the partner list of
        /// SaveLocation.
        /// </summary>
        public string SaveMRPControl(string mrp)
        {
            dataMRP.Add(mrp);

            return mrp;
        }

        /// <summary>
        /// Turns two parallel lists into distinct MRP/location pairs, flattened as [mrp0, loc0,
        /// mrp1, loc1, ...] in first-seen order. Values are trimmed and compared case-sensitively.
        /// For example, mrp [A, A, B] with locations [L1, L1, L2] gives [A, L1, B, L2]. loca needs
        /// at least as many entries as mrp, or the indexing throws. Empty lists give an empty
        /// result, and the handlers' loops then do nothing.
        /// </summary>
        private ArrayList CheckLocation(ArrayList mrp, ArrayList loca)
        {
            ArrayList data = new ArrayList();
            ArrayList dataReturn;

            for (int i = 0; i < mrp.Count; i++)
            {
                data.Add(mrp[i]);
                data.Add(loca[i]);
            }

            dataReturn = new ArrayList();
            int j = 0;
            int k = 0;

            // Each pass takes the next pair at j and j + 1, then scans the kept pairs two at a
            // time. The new pair is added only when no kept pair matches both of its values.
            for (int i = 0; i < data.Count / 2; i++)
            {
                string r1 = data[j].ToString().Trim();
                string r2 = data[j + 1].ToString().Trim();
                if (dataReturn.Count > 0)
                {
                    k = 0;
                    int sumData = 0;

                    for (int i2 = 0; i2 < dataReturn.Count / 2; i2++)
                    {
                        int c1 = 0;
                        int c2 = 0;

                        if (string.Compare(r1, dataReturn[k].ToString().Trim()) == 0)
                            c1 = 1;

                        if (string.Compare(r2, dataReturn[k + 1].ToString().Trim()) == 0)
                            c2 = 1;

                        if (c1 == 1 && c2 == 1)
                        {
                            sumData = 1;
                            // Setting i2 to the count ends the scan at the first matching pair.
                            i2 = dataReturn.Count;// exit loop;
                        }

                        k += 2;
                    }

                    if (sumData == 0)
                    {
                        dataReturn.Add(r1);
                        dataReturn.Add(r2);
                    }
                }
                else
                {
                    dataReturn.Add(r1);
                    dataReturn.Add(r2);
                }

                j += 2;
            }

            return dataReturn;
        }

        /// <summary>
        /// Removes entries whose trimmed text equals the entry being checked, working in place, and
        /// returns the same list object it was given.
        /// </summary>
        private ArrayList CheckMRP(ArrayList dat)
        {
            if (dat.Count > 0)
            {
                for (int i = 0; i < dat.Count; i++)
                {
                    string ex = dat[i].ToString().Trim();
                    for (int j = 0; j < dat.Count; j++)
                    {
                        if (j != i)
                        {
                            if (string.Compare(ex, dat[j].ToString().Trim()) == 0)
                            {
                                dat.RemoveAt(j);
                            }
                        }
                    }
                }
            }

            return dat;
        }

        /// <summary>
        /// Makes sure the three base folders, and the per-SA and per-user folders under MGR_FTPDir3
        /// and MGR_FTPDirShip, exist. It then deletes every file and subfolder inside both per-user
        /// folders. The emptying matters because FTPDownload_ZIP packs every file in the
        /// MGR_FTPDir3 per-user folder, so files left from an earlier request would otherwise go
        /// into the new zip or merged PDF.
        /// </summary>
        private void CreateDirForSaveFTP(string id, string uid)
        {
            if (!Directory.Exists(obj_new.MGR_FTPDir1))
            {
                Directory.CreateDirectory(obj_new.MGR_FTPDir1);
            }

            if (!Directory.Exists(obj_new.MGR_FTPDir2))
            {
                Directory.CreateDirectory(obj_new.MGR_FTPDir2);
            }

            if (!Directory.Exists(obj_new.MGR_FTPDir3))
            {
                Directory.CreateDirectory(obj_new.MGR_FTPDir3);
            }

            if (!Directory.Exists(obj_new.MGR_FTPDir3 + "/" + id))
            {
                Directory.CreateDirectory(obj_new.MGR_FTPDir3 + "/" + id);
            }

            if (!Directory.Exists(obj_new.MGR_FTPDirShip + "/" + id))
            {
                Directory.CreateDirectory(obj_new.MGR_FTPDirShip + "/" + id);
            }

            if (!Directory.Exists(obj_new.MGR_FTPDir3 + "/" + id + "/" + uid))
            {
                Directory.CreateDirectory(obj_new.MGR_FTPDir3 + "/" + id + "/" + uid);
            }

            // Only the innermost per-user folder is emptied; the per-SA folder and other users'
            // folders are left alone.
            DirectoryInfo dir = new DirectoryInfo(obj_new.MGR_FTPDir3 + "/" + id + "/" + uid);

            foreach (FileInfo file in dir.GetFiles())
            {
                file.Delete();
            }

            foreach (DirectoryInfo subDirectory in dir.GetDirectories())
            {
                subDirectory.Delete(true);
            }

            if (!Directory.Exists(obj_new.MGR_FTPDirShip + "/" + id + "/" + uid))
            {
                Directory.CreateDirectory(obj_new.MGR_FTPDirShip + "/" + id + "/" + uid);
            }

            DirectoryInfo dirShip = new DirectoryInfo(obj_new.MGR_FTPDirShip + "/" + id + "/" + uid);

            foreach (FileInfo file in dirShip.GetFiles())
            {
                file.Delete();
            }

            foreach (DirectoryInfo subDirectory in dirShip.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }
        /// <summary>
        /// Fetches one SL_ PDF per distinct MRP/location pair from the FTP ship path into the
        /// per-user folder. If at least one file arrives, the whole folder is streamed back as a
        /// zip; otherwise an alert is shown. Any exception outside the per-pair try, such as a
        /// missing or short dateStr or dateStp, shows the same alert.
        /// </summary>
        protected void btnDLSH_Click(object sender, EventArgs e)
        {
            try
            {
                // dateStr and dateStp must be at least 8 characters long; a short or missing value
                // throws here, before any folder is touched, and the outer catch shows the alert.
                string flow = Session["dateStr"].ToString().Trim().Substring(8);
                flow += Session["dateStr"].ToString().Trim().Substring(3, 2);
                flow += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string fend = Session["dateStp"].ToString().Trim().Substring(8);
                fend += Session["dateStp"].ToString().Trim().Substring(3, 2);
                fend += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int k = 0;
                int numSaCreate = 0;

                // Empties this user's folder first, so the zip built below holds only files
                // fetched during this click.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                //sa no
                ArrayList dataGen = CheckLocation(dataMRP, dataLocat);

                // getLocat walks dataGen two entries at a time: dataGen[getLocat] is the MRP value
                // and dataGen[getLocat + 1] its location.
                int getLocat = 0;
                // Copies the vender id from its first non-zero character onward, which drops only
                // leading zeros: "0001020" becomes "1020". An id made only of zeros becomes empty.
                char[] vendID = Session["id_vender"].ToString().ToCharArray();
                string vendYat = "";
                int FoundYat = 0;

                for (int i = 0; i < vendID.Length; i++)
                {
                    if (string.Compare(vendID[i].ToString(), "0") != 0)
                        FoundYat = 1;

                    if (FoundYat == 1)
                        vendYat += vendID[i].ToString();
                }
                // SAP parameters are set once, before the loop, and reused for every CheckVersion
                // call.
                rfc = obj_new.SAPConnect(rfc);
                for (int i = 0; i < (dataGen.Count / 2); i++)
                {
                    // Each pair has its own try, so a failed version lookup or download step skips
                    // only that pair and the loop moves on.
                    try
                    {
                        // The remote folder is FTP_Path_Ship + trimmed vender id + /20yy/MM/, with
                        // yy and MM cut from ShipDate (yyyy-MM-dd) at positions 2 and 5.
                        string FTP1 = obj_new.FTP_Path_Ship + vendYat + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        // Remote name: SL_ + SA + _ + MRP value and location joined with no
                        // separator + _ + yyMMdd + _ + HHmmss, with _ + version + .PDF added
                        // below. The local copy keeps the same name.
                        string ShippingFName = "SL_" + lblSANo.Text.Trim() + "_" + dataGen[getLocat].ToString().Trim() + dataGen[getLocat + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        // fname is the same name without the SL_ prefix and is the key given to
                        // obj_new.CheckVersion. The BC_ handlers build the identical key, so both
                        // files of a pair are looked up with the same key.
                        string fname = lblSANo.Text.Trim() + "_" + dataGen[getLocat].ToString().Trim() + dataGen[getLocat + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string version = obj_new.CheckVersion(fname, rfc);

                        ShippingFName = ShippingFName + "_" + version + ".PDF";
                        // FTPDownload_PDF returns 1 when the file is fully saved and 0 on any
                        // failure.
                        int gf1 = FTPDownload_PDF(FTP1 + ShippingFName, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + ShippingFName);

                        // A first failure leads to up to ten more attempts, stopping at the first
                        // success. A success at either stage adds one to numSaCreate.
                        if (gf1 == 0)
                        {
                            for (int j = 0; j < 10; j++)
                            {
                                int gf2 = FTPDownload_PDF(FTP1 + ShippingFName, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + ShippingFName);

                                if (gf2 == 2)
                                {
                                    j = 10; //exit loop;
                                    break;
                                }
                                else if (gf2 == 1)
                                {
                                    numSaCreate += 1;
                                    j = 10; //exit loop;
                                    break;
                                }
                            }
                        }
                        else if (gf1 == 1)
                        {
                            numSaCreate += 1;
                        }

                    }
                    catch
                    {

                    }

                    getLocat += 2;
                }

                // The zip is named Shipping_ + SA + _ + yyMMdd + _ + HHmmss + _ + the full vender
                // id, leading zeros kept, + .zip. It holds every file in the per-user folder.
                if (numSaCreate > 0)
                {
                    string dlFile = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";

                    FTPDownload_ZIP(obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), dlFile);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }

        }

        /// <summary>
        /// Same flow as btnDLSH_Click, but fetches BC_ files from FTP_Path_Label and names the zip
        /// Label_... . The version lookup key is built the same way as for SL_ files.
        /// </summary>
        protected void btnDLLB_Click(object sender, EventArgs e)
        {
            try
            {
                string flow = Session["dateStr"].ToString().Trim().Substring(8);
                flow += Session["dateStr"].ToString().Trim().Substring(3, 2);
                flow += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string fend = Session["dateStp"].ToString().Trim().Substring(8);
                fend += Session["dateStp"].ToString().Trim().Substring(3, 2);
                fend += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int k = 0;
                int numSaCreate = 0;

                // Empties this user's folder so only BC_ files from this click are zipped.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                //sa no
                ArrayList dataGen = CheckLocation(dataMRP, dataLocat);

                int getLocat = 0;
                char[] vendID = Session["id_vender"].ToString().ToCharArray();
                string vendYat = "";
                int FoundYat = 0;

                for (int i = 0; i < vendID.Length; i++)
                {
                    if (string.Compare(vendID[i].ToString(), "0") != 0)
                        FoundYat = 1;

                    if (FoundYat == 1)
                        vendYat += vendID[i].ToString();
                }
                rfc = obj_new.SAPConnect(rfc);
                for (int i = 0; i < (dataGen.Count / 2); i++)
                {
                    try
                    {
                        // Label files sit under FTP_Path_Label, with the same vender-id/20yy/MM/
                        // layout as the ship path.
                        string FTP1 = obj_new.FTP_Path_Label + vendYat + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        string ShippingFName = "BC_" + lblSANo.Text.Trim() + "_" + dataGen[getLocat].ToString().Trim() + dataGen[getLocat + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        string fname = lblSANo.Text.Trim() + "_" + dataGen[getLocat].ToString().Trim() + dataGen[getLocat + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string version = obj_new.CheckVersion(fname, rfc);

                        ShippingFName = ShippingFName + "_" + version + ".PDF";
                        int gf1 = FTPDownload_PDF(FTP1 + ShippingFName, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + ShippingFName);

                        // Same retry rule as the ship download: up to ten more attempts after a
                        // first failure. Each success adds one to numSaCreate.
                        if (gf1 == 0)
                        {
                            for (int j = 0; j < 10; j++)
                            {
                                int gf2 = FTPDownload_PDF(FTP1 + ShippingFName, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + ShippingFName);

                                if (gf2 == 2)
                                {
                                    j = 10; //exit loop;
                                    break;
                                }
                                else if (gf2 == 1)
                                {
                                    numSaCreate += 1;
                                    j = 10; //exit loop;
                                    break;
                                }
                            }
                        }
                        else if (gf1 == 1)
                        {
                            numSaCreate += 1;
                        }

                    }
                    catch
                    {

                    }

                    getLocat += 2;
                }

                if (numSaCreate > 0)
                {
                    // Zip name: Label_ + SA + _ + yyMMdd + _ + HHmmss + _ + full vender id + .zip.
                    string dlFile = "Label_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";

                    FTPDownload_ZIP(obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), dlFile);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }

        /// <summary>
        /// Fetches both the SL_ and the BC_ PDF for each pair into one folder, and zips them only
        /// when the set is complete. Otherwise it shows an incomplete-set alert, or the not-found
        /// alert when no pair got both files.
        /// </summary>
        protected void btnDLCommon_Click(object sender, EventArgs e)
        {
            try
            {
                string flow = Session["dateStr"].ToString().Trim().Substring(8);
                flow += Session["dateStr"].ToString().Trim().Substring(3, 2);
                flow += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string fend = Session["dateStp"].ToString().Trim().Substring(8);
                fend += Session["dateStp"].ToString().Trim().Substring(3, 2);
                fend += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int k = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                //sa no
                ArrayList dataGen = CheckLocation(dataMRP, dataLocat);

                int getLocat = 0;
                char[] vendID = Session["id_vender"].ToString().ToCharArray();
                string vendYat = "";
                int FoundYat = 0;
                // flgdOwn counts pairs where at least one of the two files arrived; flgDown counts
                // pairs where both arrived.
                int flgdOwn = 0;
                int flgDown = 0;

                for (int i = 0; i < vendID.Length; i++)
                {
                    if (string.Compare(vendID[i].ToString(), "0") != 0)
                        FoundYat = 1;

                    if (FoundYat == 1)
                        vendYat += vendID[i].ToString();
                }
                rfc = obj_new.SAPConnect(rfc); 
                // numSaCreate1 counts SL_ files saved and numSaCreate2 counts BC_ files saved,
                // across all pairs.
                int gf1 = 0; int gf2 = 0; int numSaCreate1 = 0; int numSaCreate2 = 0;
                for (int i = 0; i < (dataGen.Count / 2); i++)
                {
                    try
                    {
                        string FTPShipping = obj_new.FTP_Path_Ship + vendYat + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        string FTPLabel = obj_new.FTP_Path_Label + vendYat + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        string ShippingFName = "SL_" + lblSANo.Text.Trim() + "_" + dataGen[getLocat].ToString().Trim() + dataGen[getLocat + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string LabelFName = "BC_" + lblSANo.Text.Trim() + "_" + dataGen[getLocat].ToString().Trim() + dataGen[getLocat + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        string fname = lblSANo.Text.Trim() + "_" + dataGen[getLocat].ToString().Trim() + dataGen[getLocat + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        // One version lookup per pair serves both file names.
                        string version = obj_new.CheckVersion(fname, rfc);
                        ShippingFName = ShippingFName + "_" + version + ".PDF";
                        LabelFName = LabelFName + "_" + version + ".PDF";

                        // The counts are snapshotted before this pair's downloads, so the checks
                        // below can tell what this pair added.
                        int prssn1 = numSaCreate1;
                        int prssn2 = numSaCreate2;
                        gf1 = FTPDownload_PDF(FTPShipping + ShippingFName, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + ShippingFName);

                        if (gf1 == 0)
                        {
                            for (int j = 0; j < 10; j++)
                            {
                                gf2 = FTPDownload_PDF(FTPShipping + ShippingFName, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + ShippingFName);

                                if (gf2 == 2)
                                {
                                    j = 10; //exit loop;
                                    break;
                                }
                                else if (gf2 == 1)
                                {
                                    numSaCreate1 += 1;
                                    j = 10; //exit loop;
                                    break;
                                }
                            }
                        }
                        else if (gf1 == 1)
                        {
                            numSaCreate1 += 1;
                        }

                        // The BC_ fetch runs after the SL_ fetch whatever that outcome was, with
                        // the same retry rule.
                        gf1 = FTPDownload_PDF(FTPLabel + LabelFName, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + LabelFName);

                        if (gf1 == 0)
                        {
                            for (int j = 0; j < 10; j++)
                            {
                                gf2 = FTPDownload_PDF(FTPLabel + LabelFName, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + LabelFName);

                                if (gf2 == 2)
                                {
                                    j = 10; //exit loop;
                                    break;
                                }
                                else if (gf2 == 1)
                                {
                                    numSaCreate2 += 1;
                                    j = 10; //exit loop;
                                    break;
                                }
                            }
                        }
                        else if (gf1 == 1)
                        {
                            numSaCreate2 += 1;
                        }

                        // Each file adds at most one to its total, so comparing with the snapshots
                        // shows whether this pair got one file, both files or none.
                        if (prssn1 != numSaCreate1 || prssn2 != numSaCreate2)
                            flgdOwn += 1;

                        if ((prssn1 + 1) == numSaCreate1 && (prssn2 + 1) == numSaCreate2)
                            flgDown += 1;
                    }
                    catch
                    {

                    }

                    getLocat += 2;
                }

                // The zip goes out only if some pair got both files, the two totals agree and
                // every pair that got any file got both. Example with three pairs: both files for
                // the first, none for the second and only SL_ for the third gives totals 2 and 1,
                // flgdOwn 2 and flgDown 1, so the incomplete alert shows. Had the third pair got
                // nothing, totals 1 and 1 and counts 1 and 1 would send the zip.
                if (flgDown > 0)
                {
                    if (numSaCreate1 == numSaCreate2 && flgdOwn == flgDown)
                    {
                        // Zip name: ShippingAndLabel_ + SA + _ + yyMMdd + _ + HHmmss + _ + full
                        // vender id + .zip.
                        string dlFile = "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                        FTPDownload_ZIP(obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), dlFile);
                    }
                    else
                        ShowMessage("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", this.Page);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }

            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }

        /// <summary>
        /// Downloads one file over FTP in passive, binary mode on a connection that is not kept
        /// alive, and writes it to SaveToDir, which is a full local file path. Returns 1 after the
        /// whole body is copied, and 0 if anything throws, such as a missing remote file or a login
        /// error; the exception itself is dropped.
        /// </summary>
        private int FTPDownload_PDF(string FTPFileName, string SaveToDir)
        {
            int returnBack = 0;

            try
            {
                char[] vendID = Session["id_vender"].ToString().ToCharArray();
                string S1Yat = "";
                int FoundYat = 0;

                for (int i = 0; i < vendID.Length; i++)
                {
                    if (string.Compare(vendID[i].ToString(), "0") != 0)
                        FoundYat = 1;

                    if (FoundYat == 1)
                        S1Yat += vendID[i].ToString();
                }

                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(FTPFileName);
                // Both the request and each read wait up to 180000 ms, three minutes. With the
                // handlers' retry loops, one file that keeps timing out can be tried up to eleven
                // times.
                request.Timeout = 180000;
                request.ReadWriteTimeout = 180000;
                request.Method = WebRequestMethods.Ftp.DownloadFile;

                // The credentials depend on the session's SITE_LOGIN, through FTP_User_Login and
                // FTP_Pass_Login.
                string ftpuser = FTP_User_Login();
                string ftppass = FTP_Pass_Login();

                request.Credentials = new NetworkCredential(ftpuser, ftppass);
                request.UsePassive = true;
                request.UseBinary = true;
                request.KeepAlive = false;

                // The response is requested before the local file is created, so a failed request
                // creates no new local file.
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (FileStream writeStream = File.Create(SaveToDir))
                {

                // Copies in 32 KB chunks until Read returns 0, which marks the end of the remote
                // file.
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

                // Reached only when the copy loop finishes without an exception.
                returnBack = 1;
            }
            catch
            {

            }

            return returnBack;
        }

        /// <summary>
        /// Picks the FTP user for SITE_LOGIN values 1001 to 1005; any other value, including 1006,
        /// gets the 1006 user. A missing SITE_LOGIN throws, and FTPDownload_PDF turns that into a 0
        /// result.
        /// </summary>
        private string FTP_User_Login()
        {
            string y = "";

            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                y = obj_new.FTP_User_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                y = obj_new.FTP_User_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                y = obj_new.FTP_User_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                y = obj_new.FTP_User_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                y = obj_new.FTP_User_1005;
            else
                y = obj_new.FTP_User_1006;

            return y;
        }

        /// <summary>
        /// Password counterpart of FTP_User_Login with the same site tests in the same order, so
        /// the user and the password always come from the same site slot.
        /// </summary>
        private string FTP_Pass_Login()
        {
            string y = "";

            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                y = obj_new.FTP_Pass_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                y = obj_new.FTP_Pass_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                y = obj_new.FTP_Pass_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                y = obj_new.FTP_Pass_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                y = obj_new.FTP_Pass_1005;
            else
                y = obj_new.FTP_Pass_1006;

            return y;
        }

        /// <summary>
        /// Streams a zip of every file directly in FTPDir, not its subfolders, to the response as
        /// an attachment at compression level 3, then ends the response. Each file is read in 4 KB
        /// chunks, and the response is flushed as chunks go out, so the browser starts receiving
        /// before the zip is complete.
        /// </summary>
        private void FTPDownload_ZIP(string FTPDir, string zipFileName)
        {
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);
            byte[] buffer = new byte[4096];
            ICSharpCode.SharpZipLib.Zip.ZipOutputStream theZipFile = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(Response.OutputStream);
            theZipFile.SetLevel(3);
            try
            {
                DirectoryInfo dir = new DirectoryInfo(FTPDir);

                foreach (FileInfo file in dir.GetFiles())
                {
                    Stream fs = File.OpenRead(file.FullName);
                    ICSharpCode.SharpZipLib.Zip.ZipEntry ze = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(file.Name));
                    // The entry size is set from the file length before PutNextEntry, so the entry
                    // header carries it.
                    ze.Size = fs.Length;
                    theZipFile.PutNextEntry(ze);
                    int count = fs.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        theZipFile.Write(buffer, 0, count);
                        count = fs.Read(buffer, 0, buffer.Length);

                        // If the browser has disconnected, copying of the current file stops, and
                        // the outer loop moves on to the next file.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }

                        Response.Flush();
                    }
                    fs.Close();
                }

                theZipFile.Close();
                Response.Flush();
                Response.End();
            }
            catch (Exception)
            {
                // Errors are passed on to the calling click handler, whose catch shows an alert.
                throw;
            }
        }

        /// <summary>
        /// Fetches the SL_ PDFs the same way as btnDLSH_Click, but with one attempt each. It merges
        /// the files that arrived into one PDF in the per-user folder and sends that PDF for inline
        /// display.
        /// </summary>
        protected void btnPreview_Click(object sender, EventArgs e)
        {
            try
            {
                string flow = Session["dateStr"].ToString().Trim().Substring(8);
                flow += Session["dateStr"].ToString().Trim().Substring(3, 2);
                flow += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string fend = Session["dateStp"].ToString().Trim().Substring(8);
                fend += Session["dateStp"].ToString().Trim().Substring(3, 2);
                fend += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int numSaCreate = 0;
                string file1 = "";
                string fileReadSave = "";
                string[] dlFilePdf;

                // Emptying the folder first keeps stale PDFs from an earlier click out of the
                // merged document's folder.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                //sa no
                ArrayList dataGen = CheckLocation(dataMRP, dataLocat);

                int getLocat = 0;
                char[] vendID = Session["id_vender"].ToString().ToCharArray();
                string vendYat = "";
                int FoundYat = 0;
                int flgDown = 0;

                for (int i = 0; i < vendID.Length; i++)
                {
                    if (string.Compare(vendID[i].ToString(), "0") != 0)
                        FoundYat = 1;

                    if (FoundYat == 1)
                        vendYat += vendID[i].ToString();
                }
                rfc = obj_new.SAPConnect(rfc);
                // One slot per pair. A pair whose file did not arrive leaves its slot null, and
                // MergePDFs skips it.
                dlFilePdf = new string[(dataGen.Count / 2)];
                for (int i = 0; i < (dataGen.Count / 2); i++)
                {
                    try
                    {
                        string FTP1 = obj_new.FTP_Path_Ship + vendYat + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        file1 = "SL_" + lblSANo.Text.Trim() + "_" + dataGen[getLocat].ToString().Trim() + dataGen[getLocat + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        string fname = lblSANo.Text.Trim() + "_" + dataGen[getLocat].ToString().Trim() + dataGen[getLocat + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string version = obj_new.CheckVersion(fname, rfc);

                        file1 = file1 + "_" + version + ".PDF";
                        int gf1 = FTPDownload_PDF(FTP1 + file1, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + file1);

                        // A single attempt per file; unlike the zip handlers, there is no retry
                        // loop here.
                        if (gf1 != 0)
                        {
                            flgDown = 1;
                            fileReadSave = obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + file1;
                            dlFilePdf[numSaCreate] = fileReadSave;
                        }
                    }
                    catch
                    {

                    }

                    getLocat += 2;
                    // numSaCreate advances for every pair, success or not, so slot i always
                    // belongs to pair i and the merged pages follow pair order.
                    numSaCreate += 1;
                }

                // flgDown becomes 1 once any pair's file has arrived.
                if (flgDown == 1)
                {
                    // The merged file is named Shipping_ + SA + _ + yyMMdd + _ + HHmmss + _ +
                    // vender id + .PDF and is written into the same per-user folder as the parts.
                    string fileWantToReadToBrowser = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".PDF";
                    string fileReadTemp = obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileWantToReadToBrowser;

                    MergePDFs(dlFilePdf, fileReadTemp);
                    // readPDF sends whatever MergePDFs wrote to fileReadTemp.
                    readPDF(fileReadTemp, fileWantToReadToBrowser);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }

            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }

        /// <summary>
        /// Appends every page of each listed PDF, in list order, to targetPdf, which is created or
        /// overwritten. Empty slots (pairs whose fetch failed) are skipped. Returns false if any
        /// file cannot be read or copied, and pages copied before the failure are kept.
        /// </summary>
        public bool MergePDFs(IEnumerable<string> fileNames, string targetPdf)
        {
            bool merged = true;

            using (FileStream stream = new FileStream(targetPdf, FileMode.Create))
            {
                // PdfCopy copies whole pages from each reader into the target, and the document
                // has to be open before the first AddDocument call.
                Document document = new Document();
                PdfCopy pdf = new PdfCopy(document, stream);
                PdfReader reader = null;

                try
                {
                    document.Open();

                    foreach (string file in fileNames)
                    {
                        if (file == null) continue;
                        reader = new PdfReader(file);
                        pdf.AddDocument(reader);
                        // Each reader is closed right after its pages are copied, so only one
                        // input file is open at a time.
                        reader.Close();
                    }
                }
                catch (Exception)
                {
                    // A failure ends the loop, so no file after the failing one is merged.
                    merged = false;

                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
                finally
                {
                    // Runs on success and failure alike; closing the document is what writes out
                    // the pages copied so far.
                    if (document != null)
                    {
                        document.Close();
                    }
                }
            }

            return merged;
        }

        /// <summary>
        /// Reads the local file at path into memory through WebClient and writes it as
        /// application/pdf with an inline Content-Disposition, so the browser displays it rather
        /// than saving it. Response.End then stops the page, so no HTML follows the bytes.
        /// </summary>
        private void readPDF(string path, string filename)
        {
            WebClient client = new WebClient();
            byte[] buffer = client.DownloadData(path);

            if (buffer != null)
            {
                Response.ContentType = "application/pdf";
                Response.AddHeader("content-length", buffer.Length.ToString());
                Response.AddHeader("Content-Disposition", "inline;filename=" + filename);
                Response.BinaryWrite(buffer);
                Response.End();
            }
        }

        /// <summary>
        /// Same as readPDF, but without a Content-Disposition header or file name.
        /// </summary>
        private void readPDF_Notfound(string path)
        {
            WebClient client = new WebClient();
            byte[] buffer = client.DownloadData(path);

            if (buffer != null)
            {
                Response.ContentType = "application/pdf";
                Response.AddHeader("content-length", buffer.Length.ToString());
                Response.BinaryWrite(buffer);
                Response.End();
            }
        }
    }
}
