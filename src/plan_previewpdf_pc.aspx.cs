/*
 * Serves a vendor's shipping-plan PDF for one SA, ship date, ship time and round, and offers Excel
 * and zip downloads of the same selection. On every request Page_Load checks the session role and
 * parses the DC query value into ShipDate and ShipTime. When PagePDF is set, it binds the matching
 * F2 or F2* plan rows that are flagged CKD or F0 into myRepeater, then runs runFilePDF. runFilePDF
 * turns the MRP and location values recorded through SaveMRPControl and SaveLocation into distinct
 * pairs, downloads one versioned PDF per pair over FTP into a per-SA, per-user working folder,
 * merges them, and streams the result inline; if anything fails, Not_found.pdf is sent instead.
 * The buttons repeat the download with other file prefixes and then zip the working folder or
 * preview a merge, while the static helpers format repeater cells, trying alias column names first
 * and then the raw table columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Net;
using SAP.Middleware.Connector;
using ClosedXML.Excel;
using ICSharpCode.SharpZipLib.Zip;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace edicenter
{
    public partial class plan_previewpdf_pc : System.Web.UI.Page
    {
        /// <summary>
        /// Shared helper that supplies the connection string, FTP paths, per-site FTP accounts,
        /// local folder roots, and the SAP connection and version lookup used throughout the page.
        /// </summary>
        Function obj_new = new Function();
        private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// Connection and command used by BindData_New; that method replaces both on each call and
        /// closes the connection once the repeater has been bound.
        /// </summary>
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();
        ArrayList dataSA = new ArrayList();
        /// <summary>
        /// dataLocat and dataMRP grow only through SaveLocation and SaveMRPControl, and
        /// CheckLocation reads them as index-aligned pairs. As instance fields they start empty on
        /// every request, and BindData_New also clears them before binding.
        /// </summary>
        ArrayList dataLocat = new ArrayList();
        ArrayList dataMRP = new ArrayList();
        public string flagFunc = "";
        public int bfUpAll = 0;
        /// <summary>
        /// SAP connection parameters; runFilePDF replaces them with the result of
        /// obj_new.SAPConnect before any CheckVersion call uses them.
        /// </summary>
        RfcConfigParameters rfc = new RfcConfigParameters();

        /// <summary>
        /// Runs on every request, postbacks included: it checks access, parses DC, binds the rows,
        /// and either streams the merged PDF or falls back to the not-found document.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Starts optimistic. Every failure path below sets it to "0", and only that value
            // makes the end of this method serve Not_found.pdf.
            Session["checkPDF"] = "1";
            int intChk = 0;
            bfUpAll = 0;
            // All download buttons start hidden, and only BindData_New shows them again, when it
            // finds rows.
            btnDLAll.Visible = false;
            btnDLSH.Visible = false;
            btnDLLB.Visible = false;
            btnDLCommon.Visible = false;

            try
            {
                // Reading USNAME throws when there is no session, and the catch turns that into a
                // redirect; missing LEVELS or TYPES keys end the same way.
                string xxx = Session["USNAME"].ToString();
                //เช็ค level
                if ((Session["LEVELS"].ToString() == "2") && (Session["TYPES"].ToString() == "P"))
                {
                }
                else
                {
                    // Only users with level "2" and type "P" may stay; everyone else is sent to
                    // Default.aspx.
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                // Any missing session key lands here as well, so a user without a session is
                // redirected rather than shown an error page.
                Response.Redirect("Default.aspx");
            }

            try
            {
                Session["refresh_plan_upload"] = Request["DC"];
                // DC packs yyyyMMddHHmmss followed by the round. A shorter or missing value makes
                // Substring throw, and the catch marks the PDF as not found. For example, fourteen
                // date and time digits followed by "3" give ShipDate "yyyy-MM-dd", ShipTime
                // "HH:mm:ss" and round "3".
                string str = Request["DC"];
                // ShipDate in yyyy-MM-dd form is compared with the firm-date columns in SQL. It is
                // also sliced later at offsets 2, 5 and 8 to build FTP folders and file names, so
                // this layout has to stay as it is.
                Session["ShipDate"] = str.Substring(0, 4) + "-" + str.Substring(4, 2) + "-" + str.Substring(6, 2);
                string strDateDisplay = str.Substring(6, 2) + " - " + str.Substring(4, 2) + " - " + str.Substring(0, 4);
                // ShipTime is HH:mm:ss. The queries match it as a prefix with LIKE, and the file
                // names use it with the colons removed.
                Session["ShipTime"] = str.Substring(8, 2) + ":" + str.Substring(10, 2) + ":" + str.Substring(12, 2);
                string strTimeDisplay = str.Substring(8, 2) + ":" + str.Substring(10, 2) + ":" + str.Substring(12, 2);
                // Everything after the fourteenth character is the round, so a multi-digit round
                // is kept whole.
                string round = str.Substring(14);

                // The page binds data and builds the PDF only when the caller has set PagePDF;
                // otherwise it falls through to the not-found document.
                if (Session["PagePDF"] == "1")
                {
                    lblVender.Text = Session["id_vender"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();
                    // Maps the event code to its label: FA, F1 and F2 each have their own label,
                    // and any other code, F2* included, shows Vender Firm.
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
                    // The round is shown as the raw text that followed the time digits in DC.
                    lblRound.Text = "Round: " + round.ToString();
                    lblDate.Text = strDateDisplay;
                    lblTime.Text = strTimeDisplay;

                    // Must run before runFilePDF, which builds its file list from dataMRP and
                    // dataLocat. This method clears those lists, and only SaveMRPControl and
                    // SaveLocation fill them.
                    BindData_New();
                    // Keeps a snapshot of the current selection in the bf_* session keys. dateStr
                    // and dateStp must already be in session, or ToString throws and the page
                    // shows the not-found PDF.
                    Session["bf_Company"] = lblCompany.Text;
                    Session["bf_Vender"] = lblVender.Text;
                    Session["bf_SA"] = lblSANo.Text;
                    Session["bf_dStr"] = Session["dateStr"].ToString();
                    Session["bf_dStp"] = Session["dateStp"].ToString();
                    Session["bf_Event"] = Session["event_f"].ToString();
                    // On success runFilePDF writes the merged PDF and completes the request; on
                    // failure it sets checkPDF to "0".
                    runFilePDF();
                }
                else
                {
                    // Without PagePDF set to "1", no data is read and the not-found PDF is served.
                    Session["checkPDF"] = "0";
                }
            }
            catch
            {
                // Any exception while parsing DC, binding, or reading the dateStr and dateStp keys
                // ends here and marks the PDF as not found.
                Session["checkPDF"] = "0";
            }

            // This check is reached even after runFilePDF has written a PDF, because
            // CompleteRequest does not stop this method; checkPDF still being "1" is what keeps
            // the not-found file from being written.
            if (Session["checkPDF"] == "0")
            {
                // Not_found.pdf is read from the application root.
                readPDF_Notfound(Server.MapPath("~/Not_found.pdf"));
            }
        }

        /// <summary>
        /// Registers a startup alert under the fixed key MessageBox, so at most one such alert is
        /// emitted per page render; a second call in the same request with the same key is ignored.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// Exports the same vendor, SA, ship date and ship time selection as an .xlsx attachment
        /// built with ClosedXML. Event F2 uses the MRP firm columns, and every other event uses the
        /// vender firm columns.
        /// </summary>
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            string constr = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            // The connection string comes from obj_new.str_con(); SqlDataAdapter.Fill opens and
            // closes the connection by itself.
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {
                string query = "";
                // F2 selects rows whose status is exactly F2, keyed on the MRP firm date and time.
                // Any other event selects status F2*, keyed on the vender firm date and time.
                if (Session["event_f"] == "F2")
                {
                    // Unlike BindData_New, neither query filters by plant or by the CKD and F0
                    // flags, so the sheet can hold more rows than the grid shows. GROUP BY over
                    // every selected column collapses identical rows into one.
                    query = "SELECT indexes_ AS FileNo," +
                                  "SANo_," +
                                  "Item_," +
                                  "Sequence_," +
                                  "Location_," +
                                  "Plant_," +
                                  "ArticleMat_," +
                                  "MatNo_," +
                                  "Description_," +
                                  "MRP_Firm_Time_," +
                                  "MRP_Firm_Date_," +
                                  "MRP_Firm_Qty_," +
                                  "MRP_Firm_Unit_," +
                                  "MRP_Control_," +
                                  "MRP_Name_ " +

                                  "FROM dbo.tb_planing_status WHERE " +
                                  "VenderID_ = @VenderID " +
                                  "AND SANo_ = @SANo " +
                                  "AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate " +
                                  "AND MRP_Firm_Time_ like @ShipTime + '%' " +
                                  "AND Status_ = 'F2' AND NOT (Status_ Like '%W%') " +
                                  "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_," +
                                  "Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                                  "ORDER BY MRP_Firm_Date_,Item_,Sequence_";
                }
                else
                {
                    // The vender firm variant keeps the same column order with the Vender_Firm_*
                    // fields and sorts by vender firm date, item and sequence.
                    query = "SELECT indexes_ AS FileNo," +
                                  "SANo_," +
                                  "Item_," +
                                  "Sequence_," +
                                  "Location_," +
                                  "Plant_," +
                                  "ArticleMat_," +
                                  "MatNo_," +
                                  "Description_," +
                                  "Vender_Firm_Time_," +
                                  "Vender_Firm_Date_," +
                                  "Vender_Firm_Qty_," +
                                  "Vender_Firm_Unit_," +
                                  "MRP_Control_," +
                                  "MRP_Name_ " +

                                  "FROM dbo.tb_planing_status WHERE " +
                                  "VenderID_ = @VenderID " +
                                  "AND SANo_ = @SANo " +
                                  "AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate " +
                                  "AND Vender_Firm_Time_ like @ShipTime + '%' " +
                                  "AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') " +
                                  "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_," +
                                  "Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                                  "ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }

                using (SqlCommand cmd = new SqlCommand(query))
                {
                    // All values are passed as parameters. ShipTime is used as a LIKE prefix, so
                    // HH:mm:ss also matches stored times that carry extra trailing characters.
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
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                // The DataTable becomes Sheet1 with its column names as headers,
                                // so FileNo is the header for indexes_.
                                wb.Worksheets.Add(dt, "Sheet1");
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                // The file name comes from SA and ShipDate: SA 4500 with ShipDate
                                // yyyy-MM-dd gives SAS_Shipping_Firm_4500_yyyy-MM-dd.xlsx for F2,
                                // or the SAS_Shipping_Vender_Firm_ form for any other event.
                                if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    // The workbook is saved to memory and then copied to the
                                    // response; Response.End stops the page so that no HTML
                                    // follows the file.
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
        /// Fills myRepeater with plan rows for the session's vendor, plant and SA at the parsed
        /// ship date and time, limited to rows flagged CKD or F0, and shows the download buttons
        /// only when rows come back.
        /// </summary>
        public void BindData_New()
        {
            Session["Revise_mrp"] = "1";
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;
            string strSQL = "";

            //เปิด database ของsingle site 
            objConn = new SqlConnection(obj_new.str_con());
            // The reader below needs an open connection, which is closed right after DataBind has
            // consumed it.
            objConn.Open();

            // Event F2 filters on status F2 and the MRP firm date and time; any other event
            // filters on F2* and the vender firm date and time. Both queries select the same
            // column names, so the column helpers can read rows from either.
            if (Session["event_f"] == "F2")
            {
                strSQL = "SELECT indexes_," +
                       "SANo_," +
                       "Item_," +
                       "Sequence_," +
                       "MRP_Firm_Date_," +
                       "MatNo_," +
                       "Description_," +
                       "MRP_Firm_Qty_," +
                       "Plant_," +
                       "MRP_Firm_Unit_," +
                       "Status_," +
                       "Status_Modify_," +
                       "F1Upload_," +
                       "F2Upload_," +
                       "MRP_Control_," +
                       "MRP_Name_," +
                       "ArticleMat_," +
                       "QtyLk_," +
                       "MRP_Firm_Time_," +
                       "Vender_Firm_Time_," +
                       "Vender_Firm_Date_," +
                       "Vender_Firm_Qty_," +
                       "UnForecast_," +
                       "Location_," +
                       "F0_," +
                       "CKD_," +
                       "CKD_Upload_," +
                       "ReschedDate_," +
                       "ExmStr_," +
                       "Price_ " +
                       "FROM dbo.tb_planing_status WHERE " +
                       "VenderID_ = @VenderID " +
                       "AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate " +
                       "AND Status_ = 'F2' " +
                       "AND MRP_Firm_Time_ like @ShipTime + '%' " +
                       "AND Plant_ = @Plant " +
                       "AND SANo_ = @SANo " +
                       "AND (CKD_ = 1 OR F0_ = 1) " +
                       "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_," +
                       "MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ " +
                       "ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }
            else
            {
                // Same shape as the F2 query, keyed on the vender firm date and time with status
                // F2*.
                strSQL = "SELECT indexes_," +
                       "SANo_," +
                       "Item_," +
                       "Sequence_," +
                       "MRP_Firm_Date_," +
                       "MatNo_," +
                       "Description_," +
                       "MRP_Firm_Qty_," +
                       "Plant_," +
                       "MRP_Firm_Unit_," +
                       "Status_," +
                       "Status_Modify_," +
                       "F1Upload_," +
                       "F2Upload_," +
                       "MRP_Control_," +
                       "MRP_Name_," +
                       "ArticleMat_," +
                       "QtyLk_," +
                       "QtyLk_," +
                       "MRP_Firm_Time_," +
                       "Vender_Firm_Time_," +
                       "Vender_Firm_Date_," +
                       "Vender_Firm_Qty_," +
                       "UnForecast_," +
                       "Location_," +
                       "F0_," +
                       "CKD_," +
                       "CKD_Upload_," +
                       "ReschedDate_," +
                       "ExmStr_," +
                       "Price_ " +
                       "FROM dbo.tb_planing_status WHERE " +
                       "VenderID_ = @VenderID " +
                       "AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate " +
                       "AND Status_ = 'F2*' " +
                       "AND Vender_Firm_Time_ like @ShipTime + '%' " +
                       "AND Plant_ = @Plant " +
                       "AND SANo_ = @SANo " +
                       "AND (CKD_ = 1 OR F0_ = 1) " +
                       "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_," +
                       "MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ " +
                       "ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }
            // Cleared before binding so that the recorded pairs come only from this binding pass.
            dataLocat.Clear();
            dataMRP.Clear();
            objCmd = new SqlCommand(strSQL, objConn);
            objCmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
            objCmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString());
            // Convert.ToString turns a missing id_plant into an empty string, which matches no
            // plant. The other ToString calls throw on missing keys and end in the caller's catch.
            objCmd.Parameters.AddWithValue("@Plant", Convert.ToString(Session["id_plant"]));
            objCmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
            SqlDataReader dr = objCmd.ExecuteReader();
            // DataBind reads the forward-only reader to its end, so it must run before dr.Close.
            myRepeater.DataSource = dr;
            myRepeater.DataBind();
            dr.Close();
            dr = null;
            objConn.Close();
            // Shows the count of bound rows in a Thai label.
            lblResultSearch.Text = "พบ " + (System.Convert.ToString(myRepeater.Items.Count)) + " ข้อมูล";

            // The download buttons are visible only when at least one row was bound.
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

        /// <summary>
        /// Splits a string on its first two dashes. Flag 0 returns the text after the second dash,
        /// flag 1 the text between the dashes, and any other flag the text before the first dash,
        /// all trimmed. For "AA-BB-CCCC", flags 0, 1 and 2 give "CCCC", "BB" and "AA". With fewer
        /// than two dashes, the indexes become -1 and flag 1 throws.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string data = "";
            int fistDate = dat.IndexOf("-", 0);
            int secondDate = dat.IndexOf("-", fistDate + 1);

            if (flag == 0)
                data = dat.Substring(secondDate + 1).Trim();
            else if (flag == 1)
                data = dat.Substring(fistDate + 1, (secondDate - (fistDate + 1))).Trim();
            else
                data = dat.Substring(0, fistDate).Trim();

            return data;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy strings field by field (year, then month, then day) and returns
        /// 0 when the first is later, or 1 when it is earlier or equal. It weights the raw
        /// character codes by 1000, 100, 10 and 1. For digit characters each code step is smaller
        /// than the next weight, so the order of the sums matches the order of the numbers. Both
        /// strings need at least ten characters.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int returnValue = 1;
            int frmCal = 0;
            int toCal = 0;

            frmCal = 1000 * (int)txtFrm[6] + 100 * (int)txtFrm[7] + 10 * (int)txtFrm[8] + (int)txtFrm[9];
            toCal = 1000 * (int)txtTo[6] + 100 * (int)txtTo[7] + 10 * (int)txtTo[8] + (int)txtTo[9];
            //for yaer
            if (frmCal > toCal)
            { returnValue = 0; }
            else if (frmCal < toCal)
            { returnValue = 1; }
            else //for month
            {
                frmCal = 10 * (int)txtFrm[3] + (int)txtFrm[4];
                toCal = 10 * (int)txtTo[3] + (int)txtTo[4];
                if (frmCal > toCal)
                { returnValue = 0; }
                else if (frmCal < toCal)
                { returnValue = 1; }
                else//atch date
                {
                    frmCal = 10 * (int)txtFrm[0] + (int)txtFrm[1];
                    toCal = 10 * (int)txtTo[0] + (int)txtTo[1];
                    if (frmCal > toCal)
                    { returnValue = 0; }
                    else if (frmCal < toCal)
                    { returnValue = 1; }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The template helpers from here on try the alias column name first. When DataBinder.Eval
        /// throws because the row lacks that name, they retry with the raw table column ending in
        /// an underscore, which is the name rows from BindData_New carry. This one returns hidden
        /// when the modify status is "0", and button otherwise.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            string returnValue = "button";
            try
            {
                string str_chk = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));
                if (str_chk == "0")
                {
                    returnValue = "hidden";
                }
            }
            catch
            {
                string str_chk = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));
                if (str_chk == "0")
                {
                    returnValue = "hidden";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// The lock button exists only for event F2, and even then it is hidden for rows whose
        /// Status_ contains FC. Status_ has no alias fallback, so a row without it throws to the
        /// binding caller.
        /// </summary>
        protected static string Button_CheckQtyLk(string eventx, object dataItem)
        {
            string returnValue = "button";

            if (eventx != "F2")
            {
                returnValue = "hidden";
            }
            else
            {
                string F1Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_"));
                if (F1Status.Contains("FC"))
                {
                    returnValue = "hidden";
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Shows the button when StatusAck holds F1 but neither F0 nor F1*, or holds F0 but neither
        /// F1 nor F1*, and in both cases F1Upload contains no "1". Any exception, including a
        /// missing StatusAck alias as with BindData_New rows, leaves the result hidden.
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            string returnValue = "hidden";
            try
            {
                string F1Status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string F1Upload = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                if ((!F1Status.Contains("F0")) && (F1Status.Contains("F1")) && (!F1Status.Contains("F1*")) && (!F1Upload.Contains("1")))
                {
                    returnValue = "button";
                }
                else if ((!F1Status.Contains("F1")) && (F1Status.Contains("F0")) && (!F1Status.Contains("F1*")) && (!F1Upload.Contains("1")))
                {
                    returnValue = "button";
                }
            }
            catch { }
            return returnValue;
        }

        /// <summary>
        /// With StatusAck present, any F1 or F0 status without FC shows the button; F1* also
        /// contains F1, so it counts too. Without StatusAck, the fallback applies the same test to
        /// F2 on Status_, so F2 and F2* rows show the button and cancelled FC rows do not.
        /// </summary>
        protected static string Button_CancelFirm(object dataItem)
        {
            string returnValue = "hidden";
            try
            {
                string F1Status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                if ((F1Status.Contains("F1") || F1Status.Contains("F1*")) && !F1Status.Contains("FC"))
                {
                    returnValue = "button";
                }
                else if ((F1Status.Contains("F0") || F1Status.Contains("F1*")) && !F1Status.Contains("FC"))
                {
                    returnValue = "button";
                }
            }
            catch
            {
                string F1Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if ((F1Status.Contains("F2") || F1Status.Contains("F2*")) && !F1Status.Contains("FC"))
                {
                    returnValue = "button";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the status text shown for each row. The first path needs every alias column; if
        /// any is missing, the catch path works from Status_, F0_, CKD_ and UnForecast_, which is
        /// the path rows from BindData_New take.
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            string returnValue = "";
            try
            {
                string F1Status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string F1Upload = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                string F2Upload = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();
                string F0 = Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
                string F0Upload = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();
                string StrCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
                string StrCKDUpload = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();

                // First pass: rows without CKD walk one chain of status tests where the first
                // match wins, and CKD rows walk a chain keyed on CKDUpload and F1Upload. The
                // second pass below can overwrite this result.
                if (!StrCKD.Contains("1"))
                {
                    if ((!F1Status.Contains("F1")) && (F1Status.Contains("F0")) && (!F1Status.Contains("F1*")) && (!F1Upload.Contains("1")))
                    {
                        returnValue = "Wait MP Release";
                    }
                    else if ((!F1Status.Contains("F1")) && (F1Status.Contains("F0")) && (!F1Status.Contains("F1*")) && (F1Upload.Contains("1")))
                    {
                        returnValue = "Wait MNGRMP Approve";
                    }
                    else if ((F1Status.Contains("F1*")) && (F2Upload.Contains("1")))
                    {
                        returnValue = "Wait MP Firm(SAP)";
                    }
                    else if ((!F1Status.Contains("F0")) && (F1Status.Contains("F1")) && (!F1Status.Contains("F1*")) && (!F1Upload.Contains("1")))
                    {
                        returnValue = "Wait MP Release";
                    }
                    else if ((!F1Status.Contains("F0")) && (F1Status.Contains("F1")) && (!F1Status.Contains("F1*")) && (F1Upload.Contains("1")))
                    {
                        returnValue = "Wait MNGRMP Approve";
                    }
                    else if ((!F1Status.Contains("F0")) && (F1Status.Contains("F1*")) && (F2Upload.Contains("1")))
                    {
                        returnValue = "Wait MP Firm(SAP)";
                    }
                    else if ((F1Status.Contains("F2")) && (!F1Status.Contains("F2*")))
                    {
                        returnValue = "Wait Vender Confirm";
                    }
                    else if (F1Status.Contains("FCMP"))
                    {
                        returnValue = "MP Cancel";
                    }
                    else if (F1Status.Contains("FCMG"))
                    {
                        returnValue = "MNGRMP Cancel";
                    }
                    else if (F1Status.Contains("F2*"))
                    {
                        returnValue = "OK";
                    }

                    // F0 rows get the (F0) prefix here; the F0 chain in the second pass replaces
                    // this text when one of its tests matches.
                    if (F0.Contains("1"))
                    {
                        returnValue = "(F0) " + returnValue;
                    }
                }
                else
                {
                    // Example: with CKDUpload and F1Upload both "1" and StatusAck without F1*, the
                    // text is "(CKD) Wait Buyer Approve"; with F1* it becomes "(CKD) Wait MP
                    // Firm(SAP)".
                    if ((!StrCKDUpload.Contains("1")) && (!F1Upload.Contains("1")))
                    {
                        returnValue = "(CKD) Wait MP Release";
                    }
                    else if ((!StrCKDUpload.Contains("1")) && (F1Upload.Contains("1")))
                    {
                        returnValue = "(CKD) Wait MNGRMP Approve";
                    }
                    else if ((StrCKDUpload.Contains("1")) && (F1Upload.Contains("1")) && (!F1Status.Contains("F1*")))
                    {
                        returnValue = "(CKD) Wait Buyer Approve";
                    }
                    else if ((StrCKDUpload.Contains("1")) && (F1Upload.Contains("1")) && (F1Status.Contains("F1*")))
                    {
                        returnValue = "(CKD) Wait MP Firm(SAP)";
                    }
                    else if ((F1Status.Contains("F2")) && (!F1Status.Contains("F2*")))
                    {
                        returnValue = "(CKD) Wait Vender Confirm";
                    }
                    else if (F1Status.Contains("FCMP"))
                    {
                        returnValue = "(CKD) MP Cancel";
                    }
                    else if (F1Status.Contains("FCMG"))
                    {
                        returnValue = "(CKD) MNGRMP Cancel";
                    }
                    else if (F1Status.Contains("F2*"))
                    {
                        returnValue = "(CKD) OK";
                    }
                }

                // Second pass: rows with neither F0 nor CKD recompute the same chain as the first
                // pass, and F0 rows switch to the F0Upload chain. CKD rows without F0 keep their
                // first-pass text.
                if ((!F0.Contains("1")) && (!StrCKD.Contains("1")))
                {
                    if ((!F1Status.Contains("F1")) && (F1Status.Contains("F0")) && (!F1Status.Contains("F1*")) && (!F1Upload.Contains("1")))
                    {
                        returnValue = "Wait MP Release";
                    }
                    else if ((!F1Status.Contains("F1")) && (F1Status.Contains("F0")) && (!F1Status.Contains("F1*")) && (F1Upload.Contains("1")))
                    {
                        returnValue = "Wait MNGRMP Approve";
                    }
                    else if ((F1Status.Contains("F1*")) && (F2Upload.Contains("1")))
                    {
                        returnValue = "Wait MP Firm(SAP)";
                    }
                    else if ((!F1Status.Contains("F0")) && (F1Status.Contains("F1")) && (!F1Status.Contains("F1*")) && (!F1Upload.Contains("1")))
                    {
                        returnValue = "Wait MP Release";
                    }
                    else if ((!F1Status.Contains("F0")) && (F1Status.Contains("F1")) && (!F1Status.Contains("F1*")) && (F1Upload.Contains("1")))
                    {
                        returnValue = "Wait MNGRMP Approve";
                    }
                    else if ((!F1Status.Contains("F0")) && (F1Status.Contains("F1*")) && (F2Upload.Contains("1")))
                    {
                        returnValue = "Wait MP Firm(SAP)";
                    }
                    else if ((F1Status.Contains("F2")) && (!F1Status.Contains("F2*")))
                    {
                        returnValue = "Wait Vender Confirm";
                    }
                    else if (F1Status.Contains("FCMP"))
                    {
                        returnValue = "MP Cancel";
                    }
                    else if (F1Status.Contains("FCMG"))
                    {
                        returnValue = "MNGRMP Cancel";
                    }
                    else if (F1Status.Contains("F2*"))
                    {
                        returnValue = "OK";
                    }

                    if (F0.Contains("1"))
                    {
                        returnValue = "(F0) " + returnValue;
                    }
                }
                else if (F0.Contains("1"))
                {
                    // Tested in order, and the first match wins; when none matches, the first-pass
                    // text stays. Example: F0Upload and F1Upload both "1" with StatusAck
                    // containing F0* give "(F0) Wait MP Firm(SAP)".
                    if ((!F0Upload.Contains("1")) && (!F1Upload.Contains("1")))
                    {
                        returnValue = "(F0) Wait MP Release";
                    }
                    else if ((!F0Upload.Contains("1")) && (F1Upload.Contains("1")))
                    {
                        returnValue = "(F0) Wait MNGRMP Approve";
                    }
                    else if ((F0Upload.Contains("1")) && (F1Upload.Contains("1")) && (!F1Status.Contains("F0*")))
                    {
                        returnValue = "(F0) Wait Buyer Approve";
                    }
                    else if ((F0Upload.Contains("1")) && (F1Upload.Contains("1")) && (F1Status.Contains("F0*")))
                    {
                        returnValue = "(F0) Wait MP Firm(SAP)";
                    }
                    else if ((F1Status.Contains("F2")) && (!F1Status.Contains("F2*")))
                    {
                        returnValue = "(F0) Wait Vender Confirm";
                    }
                    else if (F1Status.Contains("FCMP"))
                    {
                        returnValue = "(F0) MP Cancel";
                    }
                    else if (F1Status.Contains("FCMG"))
                    {
                        returnValue = "(F0) MNGRMP Cancel";
                    }
                    else if (F1Status.Contains("F2*"))
                    {
                        returnValue = "(F0) OK";
                    }
                }
            }
            catch
            {
                // Status_ is matched exactly for F2 and F2*, so an F2* row does not read as
                // waiting, while FCMP and FCVD are substring matches. Any other status gives an
                // empty base text.
                string F1Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                string Str_F0 = Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                string Str_CKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();
                if (F1Status == "F2")
                {
                    returnValue = "Wait Vender Confirm";
                }
                else if (F1Status.Contains("FCMP"))
                {
                    returnValue = "MP Cancel";
                }
                else if (F1Status.Contains("FCVD"))
                {
                    returnValue = "Vender Cancel";
                }
                else if (F1Status == "F2*")
                {
                    returnValue = "OK";
                }

                // Prefixes stack outward: (Not App.) comes first, then (F0), or (CKD) only when F0
                // is not set. Example: status F2* with UnForecast_ 1 and F0_ 1 gives "(F0) (Not
                // App.) OK".
                string Str_UnForecast = Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();
                if (Str_UnForecast.Contains("1"))
                {
                    returnValue = "(Not App.) " + returnValue;
                }

                if (Str_F0.Contains("1"))
                {
                    returnValue = "(F0) " + returnValue;
                }
                else if (Str_CKD.Contains("1"))
                {
                    returnValue = "(CKD) " + returnValue;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns one formatted cell chosen by func, from 1 to 19; any other code gives an empty
        /// string. The catch path repeats the switch with raw column names, where Date, Qty and
        /// Unit map to the MRP firm fields. Any exception in the first path, including one from
        /// string slicing, sends the whole lookup to the raw names.
        /// </summary>
        protected static string Text_CheckColumn(int func, string eventF, object dataItem)
        {
            string returnValue = "";
            try
            {
                switch (func)
                {
                    case 1:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3:
                        // Reorders a yyyy-MM-dd value to dd-MM-yyyy by taking the last two
                        // characters, then the two at index 5, then the first four. Because the
                        // day is read from the end, the stored text must end with the day.
                        string strDate = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        returnValue = strDate.Substring(strDate.Length - 2) + "-" + strDate.Substring(5, 2) + "-" + strDate.Substring(0, 4);
                        break;
                    case 4:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    case 5:
                        // Inserts thousands separators into the integer part and keeps any decimal
                        // part as it is. Example: "1234567.50" has integer part "1234567".
                        // Reversed with a comma after every third digit, that becomes "765,432,1",
                        // which reversed back is "1,234,567"; adding ".50" gives "1,234,567.50".
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
                        //แก้ไขจุดทศนิยมตัวเลข
                        string strNotDot = "";
                        if (returnValue.IndexOf(".", 0) != (-1))
                        { strNotDot = returnValue.Substring(0, returnValue.IndexOf(".", 0)); }
                        else
                        { strNotDot = returnValue; }

                        int iCal = 0;
                        char[] chartemp = strNotDot.ToCharArray();
                        string strQt = "";
                        for (int i = strNotDot.Length - 1; i >= 0; i--)
                        {
                            iCal++;
                            strQt += chartemp[i];
                            // The i != 0 test prevents a leading comma when the digit count is a
                            // multiple of three: "123456" becomes "123,456", not ",123,456".
                            if (i != 0 && (iCal % 3) == 0)
                                strQt += ",";
                        }
                        strNotDot = "";
                        for (int i = strQt.Length - 1; i >= 0; i--)
                        {
                            strNotDot += strQt[i];
                        }
                        if (returnValue.IndexOf(".", 0) != (-1))
                        { returnValue = strNotDot + returnValue.Substring(returnValue.IndexOf(".", 0)); }
                        else
                        { returnValue = strNotDot; }
                        break;
                    case 6:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                        break;
                    case 10:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 11:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 12:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    case 13:
                        // The time and vender columns depend on the eventF argument. MRP firm time
                        // appears for F2 or F2*; vender firm time, date and quantity appear only
                        // for F2*. Any other event leaves these cells empty.
                        if ((eventF == "F2") || (eventF == "F2*"))
                        {
                            returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if ((eventF == "F2*"))
                        {
                            returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if ((eventF == "F2*"))
                        {
                            // Same day-from-the-end slicing as case 3, applied to the vender firm
                            // date.
                            string strDatex = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            returnValue = strDatex.Substring(strDatex.Length - 2) + "-" + strDatex.Substring(5, 2) + "-" + strDatex.Substring(0, 4);
                        }
                        break;
                    case 16:
                        if ((eventF == "F2*"))
                        {
                            // Same separator logic as case 5, applied to the vender firm quantity.
                            returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            //แก้ไขจุดทศนิยมตัวเลข
                            strNotDot = "";
                            if (returnValue.IndexOf(".", 0) != (-1))
                            { strNotDot = returnValue.Substring(0, returnValue.IndexOf(".", 0)); }
                            else
                            { strNotDot = returnValue; }

                            iCal = 0;
                            char[] chartemp1 = strNotDot.ToCharArray();
                            strQt = "";
                            for (int i = strNotDot.Length - 1; i >= 0; i--)
                            {
                                iCal++;
                                strQt += chartemp1[i];
                                if (i != 0 && (iCal % 3) == 0)
                                    strQt += ",";
                            }
                            strNotDot = "";
                            for (int i = strQt.Length - 1; i >= 0; i--)
                            {
                                strNotDot += strQt[i];
                            }
                            if (returnValue.IndexOf(".", 0) != (-1))
                            { returnValue = strNotDot + returnValue.Substring(returnValue.IndexOf(".", 0)); }
                            else
                            { returnValue = strNotDot; }
                        }
                        break;
                    case 17:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 18:
                        string strDatex2 = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                        // An empty reschedule date stays empty instead of being sliced.
                        if(!string.IsNullOrEmpty(strDatex2))
                            returnValue = strDatex2.Substring(strDatex2.Length - 2) + "-" + strDatex2.Substring(5, 2) + "-" + strDatex2.Substring(0, 4);
                        break;
                    case 19:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                }
            }
            catch
            {
                // Raw-name fallback. Unlike the first path, an exception here is not caught and
                // reaches the data-binding caller.
                switch (func)
                {
                    case 1:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3:
                        string strDate = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        returnValue = strDate.Substring(strDate.Length - 2) + "-" + strDate.Substring(5, 2) + "-" + strDate.Substring(0, 4);
                        break;
                    case 4:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                        //แก้ไขจุดทศนิยมตัวเลข
                        string strNotDot = "";
                        if (returnValue.IndexOf(".", 0) != (-1))
                        { strNotDot = returnValue.Substring(0, returnValue.IndexOf(".", 0)); }
                        else
                        { strNotDot = returnValue; }

                        int iCal = 0;
                        char[] chartemp = strNotDot.ToCharArray();
                        string strQt = "";
                        for (int i = strNotDot.Length - 1; i >= 0; i--)
                        {
                            iCal++;
                            strQt += chartemp[i];
                            if (i != 0 && (iCal % 3) == 0)
                                strQt += ",";
                        }
                        strNotDot = "";
                        for (int i = strQt.Length - 1; i >= 0; i--)
                        {
                            strNotDot += strQt[i];
                        }
                        if (returnValue.IndexOf(".", 0) != (-1))
                        { returnValue = strNotDot + returnValue.Substring(returnValue.IndexOf(".", 0)); }
                        else
                        { returnValue = strNotDot; }
                        break;
                    case 6:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 9:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                    case 10:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 11:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 12:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 13:
                        if ((eventF == "F2") || (eventF == "F2*"))
                        {
                            returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14:
                        if ((eventF == "F2*"))
                        {
                            returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15:
                        if ((eventF == "F2*"))
                        {
                            string strDatex = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            returnValue = strDatex.Substring(strDatex.Length - 2) + "-" + strDatex.Substring(5, 2) + "-" + strDatex.Substring(0, 4);
                        }
                        break;
                    case 16:
                        if ((eventF == "F2*"))
                        {
                            returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            //แก้ไขจุดทศนิยมตัวเลข
                            strNotDot = "";
                            if (returnValue.IndexOf(".", 0) != (-1))
                            { strNotDot = returnValue.Substring(0, returnValue.IndexOf(".", 0)); }
                            else
                            { strNotDot = returnValue; }

                            iCal = 0;
                            char[] chartemp1 = strNotDot.ToCharArray();
                            strQt = "";
                            for (int i = strNotDot.Length - 1; i >= 0; i--)
                            {
                                iCal++;
                                strQt += chartemp1[i];
                                if (i != 0 && (iCal % 3) == 0)
                                    strQt += ",";
                            }
                            strNotDot = "";
                            for (int i = strQt.Length - 1; i >= 0; i--)
                            {
                                strNotDot += strQt[i];
                            }
                            if (returnValue.IndexOf(".", 0) != (-1))
                            { returnValue = strNotDot + returnValue.Substring(returnValue.IndexOf(".", 0)); }
                            else
                            { returnValue = strNotDot; }
                        }
                        break;
                    case 17:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 18:
                        string strDatex2 = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                        if (! string.IsNullOrEmpty(strDatex2)) 
                            returnValue = strDatex2.Substring(strDatex2.Length - 2) + "-" + strDatex2.Substring(5, 2) + "-" + strDatex2.Substring(0, 4);
                        break;
                    case 19:
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns RV for every row without reading it.
        /// </summary>
        protected static string Text_CheckModify(object dataItem)
        {
            string returnValue = "RV";
            return returnValue;
        }

        /// <summary>
        /// Shows "Un" only for event F2 rows whose QtyLk_ is exactly "1"; every other row reads
        /// "LK".
        /// </summary>
        protected static string Text_CheckQtyLk(string eventx, object dataItem)
        {
            string returnValue = "LK";

            if (eventx == "F2")
            {
                string F2Status = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();
                if (F2Status == "1")
                {
                    returnValue = "Un";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Turns a Button_* result into a flag: "button" gives "1", and anything else, including
        /// "hidden", gives "0".
        /// </summary>
        protected static string Text_CheckBtnUpload(string dat)
        {
            string returnValue = "0";

            if (dat == "button")
            {
                returnValue = "1";
            }
            return returnValue;
        }

        /// <summary>
        /// Row key taken from the alias column indexes, or from indexes_ when the row lacks the
        /// alias.
        /// </summary>
        protected static string ID_indexes(object dataItem)
        {
            string returnValue = "";
            try
            {
                returnValue = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                returnValue = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }
            return returnValue;
        }

        /// <summary>
        /// Joins key and plant with no separator: index "15" and plant "A1" give "15A1".
        /// </summary>
        protected static string ID_indexes_plant(object dataItem)
        {
            string returnValue = "";
            try
            {
                returnValue = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                returnValue += Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
            }
            catch
            {
                returnValue = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                returnValue += Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
            }
            return returnValue;
        }

        /// <summary>
        /// Red unless the row qualifies for black. With the alias columns, that means an F1Upload
        /// value containing F1 or F0; with the raw columns, a Status_ without FC, so cancelled rows
        /// show red.
        /// </summary>
        protected static string Text_Color(object dataItem)
        {
            string returnValue = "red";
            string F1Status = "";
            try
            {
                F1Status = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                if ((F1Status.Contains("F1") || F1Status.Contains("F0")))
                {
                    returnValue = "black";
                }
            }
            catch
            {
                F1Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if (!F1Status.Contains("FC"))
                {
                    returnValue = "black";
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns its input unchanged.
        /// </summary>
        protected static string Text_Qty(string data)
        {
            string output = "";
            output = data;
            return output;
        }

        /// <summary>
        /// Appends the value and returns it, so a binding expression can record and print it at the
        /// same time. Calls must pair one to one, and in the same order, with SaveMRPControl,
        /// because CheckLocation matches the two lists by index and reads loca[i] for every entry
        /// of mrp.
        /// </summary>
        public string SaveLocation(string locat)
        {
            dataLocat.Add(locat);
            return locat;
        }

        /// <summary>
        /// Counterpart of SaveLocation for the MRP list; the two lists must stay the same length.
        /// </summary>
        public string SaveMRPControl(string mrp)
        {
            dataMRP.Add(mrp);
            return mrp;
        }

        /// <summary>
        /// Stores the plant in session under SearchPlant and echoes it back for display.
        /// </summary>
        public string SavePlant(string plant)
        {
            Session["SearchPlant"] = plant;
            return plant;
        }

        /// <summary>
        /// Returns the distinct MRP and location pairs in first-seen order as a flat list (mrp0,
        /// loc0, mrp1, loc1, and so on), comparing trimmed values with String.Compare. Example: mrp
        /// [M1, M1, M2] with loca [L1, L1, L1] gives [M1, L1, M2, L1]. Callers walk the result two
        /// items at a time, one PDF per pair.
        /// </summary>
        private ArrayList CheckLocation(ArrayList mrp, ArrayList loca)
        {
            ArrayList arrTotalMRP = new ArrayList();
            ArrayList arrLocatedNotSave;
            int iSaveCal = 0;
            int iSaveNotSave = 0;

            // Interleaves first, so each MRP value sits at an even index with its location right
            // after it.
            for (int i = 0; i < mrp.Count; i++)
            {
                arrTotalMRP.Add(mrp[i]);
                arrTotalMRP.Add(loca[i]);
            }
            arrLocatedNotSave = new ArrayList();
            iSaveCal = 0;
            iSaveNotSave = 0;
            for (int i = 0; i < (arrTotalMRP.Count / 2); i++)
            {
                string sMRPLooped = arrTotalMRP[iSaveCal].ToString().Trim();
                string sLocaLooped = arrTotalMRP[iSaveCal + 1].ToString().Trim();

                if (arrLocatedNotSave.Count > 0)
                {
                    iSaveNotSave = 0;
                    int iSaveCheck = 0;
                    // Scans the pairs kept so far; setting o to the count ends the scan at the
                    // first match.
                    for (int o = 0; o < (arrLocatedNotSave.Count / 2); o++)
                    {
                        int iCheckMrp = 0;
                        int iCheckLoca = 0;

                        if (String.Compare(sMRPLooped, arrLocatedNotSave[iSaveNotSave].ToString().Trim()) == 0)
                            iCheckMrp = 1;

                        if (String.Compare(sLocaLooped, arrLocatedNotSave[iSaveNotSave + 1].ToString().Trim()) == 0)
                            iCheckLoca = 1;

                        if (iCheckMrp == 1 && iCheckLoca == 1)
                        {
                            iSaveCheck = 1;
                            o = arrLocatedNotSave.Count;
                        }
                        iSaveNotSave += 2;
                    }
                    // Only a pair not seen before is kept, so repeated rows produce a single file
                    // request.
                    if (iSaveCheck == 0)
                    {
                        arrLocatedNotSave.Add(sMRPLooped);
                        arrLocatedNotSave.Add(sLocaLooped);
                    }
                }
                else
                {
                    arrLocatedNotSave.Add(sMRPLooped);
                    arrLocatedNotSave.Add(sLocaLooped);
                }
                iSaveCal += 2;
            }
            return arrLocatedNotSave;
        }

        /// <summary>
        /// Makes sure the three root folders and the per-SA folders exist, then empties the
        /// per-user working folders under VDI_FTPDir3 and VDI_FTPDirShip. The emptying matters
        /// because FTPDownload_ZIP packs every file it finds in the VDI_FTPDir3 folder, so
        /// leftovers from an earlier request would end up in the archive.
        /// </summary>
        private void CreateDirForSaveFTP(string id, string uid)
        {
            if (!Directory.Exists(obj_new.VDI_FTPDir1)) Directory.CreateDirectory(obj_new.VDI_FTPDir1);
            if (!Directory.Exists(obj_new.VDI_FTPDir2)) Directory.CreateDirectory(obj_new.VDI_FTPDir2);
            if (!Directory.Exists(obj_new.VDI_FTPDir3)) Directory.CreateDirectory(obj_new.VDI_FTPDir3);
            // The per-SA folders are created under both roots before the per-user folders inside
            // them.
            if (!Directory.Exists(obj_new.VDI_FTPDir3 + "/" + id)) Directory.CreateDirectory(obj_new.VDI_FTPDir3 + "/" + id);
            if (!Directory.Exists(obj_new.VDI_FTPDirShip + "/" + id)) Directory.CreateDirectory(obj_new.VDI_FTPDirShip + "/" + id);

            if (!Directory.Exists(obj_new.VDI_FTPDir3 + "/" + id + "/" + uid)) Directory.CreateDirectory(obj_new.VDI_FTPDir3 + "/" + id + "/" + uid);

            DirectoryInfo dirTemp = new DirectoryInfo(obj_new.VDI_FTPDir3 + "/" + id + "/" + uid);
            foreach (System.IO.FileInfo file in dirTemp.GetFiles())
            {
                // Deletion failures, such as a file that is still open, are ignored, so a file
                // that cannot be deleted stays in the folder.
                try { file.Delete(); }
                catch { }
            }
            foreach (System.IO.DirectoryInfo subDirectory in dirTemp.GetDirectories())
            {
                // Subfolders are deleted recursively, and a failure here is not caught.
                subDirectory.Delete(true);
            }

            if (!Directory.Exists(obj_new.VDI_FTPDirShip + "/" + id + "/" + uid)) Directory.CreateDirectory(obj_new.VDI_FTPDirShip + "/" + id + "/" + uid);
            DirectoryInfo dirTemp3 = new DirectoryInfo(obj_new.VDI_FTPDirShip + "/" + id + "/" + uid);
            foreach (System.IO.FileInfo file in dirTemp3.GetFiles())
            {
                try { file.Delete(); }
                catch { }
            }
            foreach (System.IO.DirectoryInfo subDirectory in dirTemp3.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Downloads one shipping PDF per distinct MRP and location pair into the user's working
        /// folder. If at least one arrives, it streams the whole folder as a zip; otherwise it
        /// shows the Thai file-not-found alert.
        /// </summary>
        protected void btnDLSH_Click(object sender, EventArgs e)
        {
            try
            {
                string dStr = Session["dateStr"].ToString().Trim().Substring(8);
                dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string dStp = Session["dateStp"].ToString().Trim().Substring(8);
                dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int intCheckError = 0;

                // The working folder is keyed by SA and ULogin, so two requests by the same user
                // for the same SA share it.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                // Pairs come from dataMRP and dataLocat as filled through SaveMRPControl and
                // SaveLocation during this request.
                ArrayList arrLocated = CheckLocation(dataMRP, dataLocat);
                int iSaveCal = 0;
                int iSave = 0;
                while (iSave < (arrLocated.Count / 2))
                {
                    try
                    {
                        // Strips leading zeros from the vendor id for the FTP path: "000120"
                        // becomes "120". Zeros after the first non-zero character stay, and an
                        // all-zero id becomes empty.
                        char[] vender_formart = Session["id_vender"].ToString().ToCharArray();
                        string venderID = "";
                        int inStr = 0;

                        for (int vd = 0; vd < vender_formart.Length; vd++)
                        {
                            if (String.Compare(vender_formart[vd].ToString(), "0") != 0)
                                inStr = 1;

                            if (inStr == 1)
                                venderID += vender_formart[vd].ToString();
                        }

                        // The remote folder is FTP_Path_Ship plus the vendor, then /20yy/MM/, with
                        // yy and MM cut from ShipDate at offsets 2 and 5.
                        string dirFTPShip = obj_new.FTP_Path_Ship + venderID +
                            "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) +
                            "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        // Example: SA 4500, MRP M01 and location L1 give
                        // SL_4500_M01L1_yyMMdd_HHmmss.PDF, with the date and time taken from
                        // ShipDate and ShipTime.
                        string namefileSAShip = "SL_" + lblSANo.Text.Trim() + "_" + arrLocated[iSaveCal].ToString().Trim() + arrLocated[iSaveCal + 1].ToString().Trim() + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";

                        // The file is saved under VDI_FTPDir3/SA/ULogin/ with the same name it has
                        // on the server.
                        int dpdf = FTPDownload_PDF(dirFTPShip + namefileSAShip, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + namefileSAShip);
                        // Despite its name, intCheckError becomes 1 once any download returns 1,
                        // which means success; a single file found is enough to send a zip.
                        if (dpdf != 0)
                        { intCheckError = 1; }
                    }
                    catch { }
                    iSaveCal += 2;
                    iSave++;
                }

                if (intCheckError == 1)
                {
                    // The zip name uses the untrimmed vendor id with its zeros kept, for example
                    // Shipping_4500_yyMMdd_HHmmss_000120.zip.
                    string strNameZIP = "Shipping_" + Session["selectSA"].ToString() + "_" +
                        Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                        Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    // Zips the whole working folder, not only the files from this loop; the
                    // cleanup in CreateDirForSaveFTP is what keeps older files out.
                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), strNameZIP);
                }
                else
                { ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page); }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
            }
        }

        /// <summary>
        /// Same flow as btnDLSH but for label files: the BC_ prefix, the FTP_Path_Label folder and
        /// a Label_ zip name.
        /// </summary>
        protected void btnDLLB_Click(object sender, EventArgs e)
        {
            try
            {
                string dStr = Session["dateStr"].ToString().Trim().Substring(8);
                dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string dStp = Session["dateStp"].ToString().Trim().Substring(8);
                dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int intCheckError = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                ArrayList arrLocated = CheckLocation(dataMRP, dataLocat);
                int iSaveCal = 0;
                int iSave = 0;
                while (iSave < (arrLocated.Count / 2))
                {
                    try
                    {
                        char[] vender_formart = Session["id_vender"].ToString().ToCharArray();
                        string venderID = "";
                        int inStr = 0;
                        for (int vd = 0; vd < vender_formart.Length; vd++)
                        {
                            if (String.Compare(vender_formart[vd].ToString(), "0") != 0)
                                inStr = 1;

                            if (inStr == 1)
                                venderID += vender_formart[vd].ToString();
                        }
                        string dirFTPShip = obj_new.FTP_Path_Label + venderID +
                            "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" +
                            Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        string namefileSAShip = "BC_" + lblSANo.Text.Trim() + "_" + arrLocated[iSaveCal].ToString().Trim() + arrLocated[iSaveCal + 1].ToString().Trim() + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";

                        int dpdf = FTPDownload_PDF(dirFTPShip + namefileSAShip, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + namefileSAShip);
                        if (dpdf != 0)
                        { intCheckError = 1; }
                    }
                    catch { }
                    iSaveCal += 2;
                    iSave++;
                }

                if (intCheckError == 1)
                {
                    string strNameZIP = "Label_" + Session["selectSA"].ToString() + "_" +
                        Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                        Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), strNameZIP);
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
        /// Downloads both the shipping PDF and the label PDF for each pair, then zips the working
        /// folder under a ShippingAndLabel_ name.
        /// </summary>
        protected void btnDLCommon_Click(object sender, EventArgs e)
        {
            try
            {
                string dStr = Session["dateStr"].ToString().Trim().Substring(8);
                dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string dStp = Session["dateStp"].ToString().Trim().Substring(8);
                dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int intCheckError = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                ArrayList arrLocated = CheckLocation(dataMRP, dataLocat);
                int iSaveCal = 0;
                int iSave = 0;
                while (iSave < (arrLocated.Count / 2))
                {
                    try
                    {
                        char[] vender_formart = Session["id_vender"].ToString().ToCharArray();
                        string venderID = "";
                        int inStr = 0;

                        for (int vd = 0; vd < vender_formart.Length; vd++)
                        {
                            if (String.Compare(vender_formart[vd].ToString(), "0") != 0)
                                inStr = 1;

                            if (inStr == 1)
                                venderID += vender_formart[vd].ToString();
                        }
                        string dirFTPShip = obj_new.FTP_Path_Ship + venderID +
                            "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) +
                            "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        string dirFTPLab = obj_new.FTP_Path_Label + venderID +
                            "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" +
                            Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        string namefileSAShip = "SL_" + lblSANo.Text.Trim() + "_" + arrLocated[iSaveCal].ToString().Trim() + arrLocated[iSaveCal + 1].ToString().Trim() + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";

                        string namefileSALab = "BC_" + lblSANo.Text.Trim() + "_" + arrLocated[iSaveCal].ToString().Trim() + arrLocated[iSaveCal + 1].ToString().Trim() + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";

                        // Both downloads are attempted for every pair, whatever the first one
                        // returns.
                        int dpdf1 = FTPDownload_PDF(dirFTPShip + namefileSAShip, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + namefileSAShip);
                        int dpdf2 = FTPDownload_PDF(dirFTPLab + namefileSALab, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + namefileSALab);
                        // The flag is set only when both files of one pair arrive, but the zip
                        // takes every file in the folder, including single files from pairs where
                        // the other file was missing.
                        if ((dpdf1 != 0) && (dpdf2 != 0))
                        { intCheckError = 1; }
                    }
                    catch { }
                    iSaveCal += 2;
                    iSave++;
                }

                if (intCheckError == 1)
                {
                    string strNameZIP = "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" +
                        Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                        Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), strNameZIP);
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
        /// Copies one file from FTP to a local path. Returns 1 on success and 0 on any exception,
        /// such as a missing remote file or a timeout.
        /// </summary>
        private int FTPDownload_PDF(string FTPFileName, string SaveToDir)
        {
            int iCheckEror = 0;
            try
            {
                char[] vender_formart = Session["id_vender"].ToString().ToCharArray();
                string vender = "";
                int inStr = 0;

                for (int vd = 0; vd < vender_formart.Length; vd++)
                {
                    if (String.Compare(vender_formart[vd].ToString(), "0") != 0)
                        inStr = 1;

                    if (inStr == 1)
                        vender += vender_formart[vd].ToString();
                }

                // FTPFileName is a full ftp URI. The 180000 ms values allow three minutes for the
                // response and for each read or write.
                FtpWebRequest requestFileDownload = (FtpWebRequest)WebRequest.Create(FTPFileName);
                requestFileDownload.Timeout = 180000;
                requestFileDownload.ReadWriteTimeout = 180000;

                requestFileDownload.Method = WebRequestMethods.Ftp.DownloadFile;

                // The account depends on the session's SITE_LOGIN value.
                string myUsername = FTP_User_Login(), myPassword = FTP_Pass_Login();

                requestFileDownload.Credentials = new NetworkCredential(myUsername, myPassword);
                // Passive, binary and not kept alive: binary mode leaves the PDF bytes unaltered,
                // and each request opens and closes its own control connection.
                requestFileDownload.UsePassive = true;
                requestFileDownload.UseBinary = true;
                requestFileDownload.KeepAlive = false;

                using (FtpWebResponse responseFileDownload = (FtpWebResponse)requestFileDownload.GetResponse())
                using (Stream responseStream = responseFileDownload.GetResponseStream())
                using (FileStream writeStream = File.Create(SaveToDir))
                {

                // Copies in 32 KB chunks until Read returns 0.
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
                responseFileDownload.Close();
                }
                // Reached only when the whole copy finishes without an exception.
                iCheckEror = 1;
            }
            catch
            { }
            return iCheckEror;
        }

        /// <summary>
        /// Maps site codes 1001 to 1005 to their FTP user names; any other code, 1006 included,
        /// falls to the 1006 account. FTP_Pass_Login uses the same mapping, so the two must change
        /// together.
        /// </summary>
        private string FTP_User_Login()
        {
            string retValue = "";

            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) retValue = obj_new.FTP_User_1001;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) retValue = obj_new.FTP_User_1002;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) retValue = obj_new.FTP_User_1003;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) retValue = obj_new.FTP_User_1004;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) retValue = obj_new.FTP_User_1005;
            else retValue = obj_new.FTP_User_1006;

            return retValue;
        }

        /// <summary>
        /// Password counterpart of FTP_User_Login, with an identical site mapping.
        /// </summary>
        private string FTP_Pass_Login()
        {
            string retValue = "";

            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) retValue = obj_new.FTP_Pass_1001;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) retValue = obj_new.FTP_Pass_1002;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) retValue = obj_new.FTP_Pass_1003;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) retValue = obj_new.FTP_Pass_1004;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) retValue = obj_new.FTP_Pass_1005;
            else retValue = obj_new.FTP_Pass_1006;

            return retValue;
        }

        /// <summary>
        /// Streams a zip of every file directly in FTPDir to the response as an attachment at
        /// compression level 3. It flushes after each 4 KB chunk so the download starts before the
        /// archive is complete. Subfolders are not included, and Response.End finishes the request
        /// once the archive is closed.
        /// </summary>
        private void FTPDownload_ZIP(string FTPDir, string zipFileName)
        {
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);

            byte[] buffer = new byte[4096];
            // The zip stream writes straight into Response.OutputStream, so the content type and
            // disposition headers must be set before the first Flush sends them.
            ZipOutputStream zipoutputstream = new ZipOutputStream(Response.OutputStream);
            zipoutputstream.SetLevel(3); //0-9, 9 being the highest level of compression

            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(FTPDir);
                foreach (FileInfo fi in dirInfo.GetFiles())
                {
                    Stream fs1 = File.OpenRead(fi.FullName);
                    ZipEntry entry = new ZipEntry(ZipEntry.CleanName(fi.Name));
                    entry.Size = fs1.Length;

                    zipoutputstream.PutNextEntry(entry);
                    int count = fs1.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        zipoutputstream.Write(buffer, 0, count);
                        count = fs1.Read(buffer, 0, buffer.Length);
                        // When the client disconnects, copying of the current file stops and the
                        // loop moves on to the next entry.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }
                        Response.Flush();
                    }

                    fs1.Close();
                }

                zipoutputstream.Close();
                Response.Flush();
                Response.End();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads the shipping PDFs the same way as btnDLSH, then merges the ones that arrived,
        /// in pair order, into a single PDF and shows it inline.
        /// </summary>
        protected void btnPreview_Click(object sender, EventArgs e)
        {
            try
            {
                string dStr = Session["dateStr"].ToString().Trim().Substring(8);
                dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string dStp = Session["dateStp"].ToString().Trim().Substring(8);
                dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int intCheckError = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList arrLocated = CheckLocation(dataMRP, dataLocat);

                int iSaveCal = 0;
                string strTemp = "";
                string namefileSAShip = "";
                // oTemp has one slot per pair. Slots for failed downloads stay null, and MergePDFs
                // skips them.
                string[] oTemp = new string[arrLocated.Count / 2];
                int iSave = 0;

                while (iSave < (arrLocated.Count / 2))
                {
                    try
                    {
                        char[] vender_formart = Session["id_vender"].ToString().ToCharArray();
                        string venderID = "";
                        int inStr = 0;

                        for (int vd = 0; vd < vender_formart.Length; vd++)
                        {
                            if (String.Compare(vender_formart[vd].ToString(), "0") != 0)
                                inStr = 1;

                            if (inStr == 1)
                                venderID += vender_formart[vd].ToString();
                        }

                        string dirFTPShip = obj_new.FTP_Path_Ship + venderID +
                            "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) +
                            "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        namefileSAShip = "SL_" + lblSANo.Text.Trim() + "_" + arrLocated[iSaveCal].ToString().Trim() + arrLocated[iSaveCal + 1].ToString().Trim() + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";

                        int dpdf = FTPDownload_PDF(dirFTPShip + namefileSAShip, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + namefileSAShip);
                        if (dpdf != 0)
                        {
                            intCheckError = 1;
                            // Only a successful download records its local path, at the index of
                            // its pair, which keeps the merged pages in pair order.
                            strTemp = obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + namefileSAShip;
                            oTemp[iSave] = strTemp;
                        }
                    }
                    catch { }

                    iSaveCal += 2;
                    iSave++;
                }

                if (intCheckError == 1)
                {
                    string strNameZIP = "Shipping_" + Session["selectSA"].ToString() + "_" +
                        Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                        Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".PDF";
                    // The merged file is written into the same working folder, which
                    // CreateDirForSaveFTP empties on the next run.
                    string outFile = obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + strNameZIP;
                    MergePDFs(oTemp, outFile);
                    readPDF(outFile, strNameZIP);
                }
                else
                { ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page); }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
            }
        }

        /// <summary>
        /// The automatic path taken from Page_Load. It works like btnPreview, but each remote file
        /// name carries a version suffix looked up in SAP, and failures set checkPDF to "0" instead
        /// of showing an alert.
        /// </summary>
        private void runFilePDF()
        {
            try
            {
                string dStr = Session["dateStr"].ToString().Trim().Substring(8);
                dStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string dStp = Session["dateStp"].ToString().Trim().Substring(8);
                dStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int intCheckError = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList arrLocated = CheckLocation(dataMRP, dataLocat);
                int iSaveCal = 0;
                string strTemp = "";
                string namefileSAShip = "";
                string[] oTemp = new string[arrLocated.Count / 2];

                // The vendor id is stripped of leading zeros once, outside the loop, and shared by
                // every pair.
                char[] vender_formart = Session["id_vender"].ToString().ToCharArray();
                string venderID = "";
                int inStr = 0;
                for (int vd = 0; vd < vender_formart.Length; vd++)
                {
                    if (String.Compare(vender_formart[vd].ToString(), "0") != 0)
                        inStr = 1;

                    if (inStr == 1)
                        venderID += vender_formart[vd].ToString();
                }

                // One SAP configuration serves every CheckVersion call in the loop.
                rfc = obj_new.SAPConnect(rfc);
                int iSave = 0;
                while (iSave < (arrLocated.Count / 2))
                {
                    // Each pair is tried on its own; an exception for one pair, including one from
                    // CheckVersion, skips only that pair.
                    try
                    {
                        string dirFTPShip = obj_new.FTP_Path_Ship + venderID +
                            "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) +
                            "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        namefileSAShip = "SL_" + lblSANo.Text.Trim() + "_" + arrLocated[iSaveCal].ToString().Trim() + arrLocated[iSaveCal + 1].ToString().Trim() + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "");

                        // The SAP lookup key is the file name without the SL_ prefix and the
                        // extension: SA_MRPlocation_yyMMdd_HHmmss.
                        string fileSAShip = lblSANo.Text.Trim() + "_" + arrLocated[iSaveCal].ToString().Trim() + arrLocated[iSaveCal + 1].ToString().Trim() + "_" +
                            Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                            Session["ShipTime"].ToString().Trim().Replace(":", "");

                        String versiontxt = obj_new.CheckVersion(fileSAShip, rfc);

                        // Example: a version of "002" turns the base name into
                        // SL_SA_MRPlocation_yyMMdd_HHmmss_002.PDF, and that is the name both
                        // fetched and saved.
                        namefileSAShip = namefileSAShip + "_" + versiontxt + ".PDF";
                        int dpdf = FTPDownload_PDF(dirFTPShip + namefileSAShip, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + namefileSAShip);
                        if (dpdf != 0)
                        {
                            intCheckError = 1;
                            strTemp = obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + namefileSAShip;
                            oTemp[iSave] = strTemp;
                        }
                    }
                    catch { }

                    iSaveCal += 2;
                    iSave++;
                }

                if (intCheckError == 1)
                {
                    string strNameZIP = "Shipping_" + Session["selectSA"].ToString() + "_" +
                        Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" +
                        Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".PDF";
                    string outFile = obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + strNameZIP;
                    MergePDFs(oTemp, outFile);
                    // readPDF sends the file and completes the request, so checkPDF stays "1" and
                    // Page_Load adds nothing more.
                    readPDF(outFile, strNameZIP);
                }
                else
                { Session["checkPDF"] = "0"; }
            }
            catch
            {
                // Any failure outside the per-pair loop, such as a missing session key or a failed
                // SAP connection, leads Page_Load to serve Not_found.pdf.
                Session["checkPDF"] = "0";
            }
        }

        /// <summary>
        /// Writes the pages of each source file, in order, into one new PDF by drawing every
        /// imported page onto a fresh page of the same size. The output starts with the size of the
        /// first page of the first file. Any exception is caught and only its message is kept in a
        /// local; an empty array throws at sourceFiles[0] into that catch.
        /// </summary>
        public void MergeFiles(string destinationFile, string[] sourceFiles)
        {
            try
            {
                int f = 0;
                PdfReader reader = new PdfReader(sourceFiles[f]);
                int n = reader.NumberOfPages;
                Document document = new Document(reader.GetPageSizeWithRotation(1));
                // FileMode.Create overwrites any existing destination file.
                PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(destinationFile, FileMode.Create));
                document.Open();
                PdfContentByte cb = writer.DirectContent;
                while (f < sourceFiles.Length)
                {
                    int i = 0;
                    while (i < n)
                    {
                        i++;
                        document.SetPageSize(reader.GetPageSizeWithRotation(i));
                        document.NewPage();
                        PdfImportedPage page = writer.GetImportedPage(reader, i);
                        int rotation = reader.GetPageRotation(i);
                        // Pages rotated by 90 or 270 degrees are drawn with the matrix (0, -1, 1,
                        // 0, 0, height), which turns the imported content a quarter turn and
                        // shifts it up by the page height so it lands inside the page. Other pages
                        // are drawn unchanged.
                        if (rotation == 90 || rotation == 270)
                        {
                            cb.AddTemplate(page, 0f, -1f, 1f, 0f, 0f, reader.GetPageSizeWithRotation(i).Height);
                        }
                        else
                        {
                            cb.AddTemplate(page, 1f, 0f, 0f, 1f, 0f, 0f);
                        }
                    }
                    f++;
                    // The next reader is opened only while files remain, so the loop ends without
                    // reading past the array.
                    if (f < sourceFiles.Length)
                    {
                        reader = new PdfReader(sourceFiles[f]);
                        n = reader.NumberOfPages;
                    }
                }
                document.Dispose();
                reader.Dispose();
            }
            catch (Exception ex)
            {
                string strResult = ex.Message;
            }
        }

        /// <summary>
        /// Appends every page of each named file, in sequence order, to targetPdf using PdfCopy,
        /// which keeps pages as they are. Null or empty names are skipped. After an exception it
        /// returns false, and the pages copied so far are still written when the document closes in
        /// finally.
        /// </summary>
        public bool MergePDFs(IEnumerable<string> fileNames, string targetPdf)
        {
            bool merged = true;
            // FileMode.Create replaces any earlier file of the same name, and the using block
            // closes the stream after the document has been closed.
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
                        if (string.IsNullOrEmpty(file))
                            continue;
                        reader = new PdfReader(file);
                        pdf.AddDocument(reader);
                        // Each reader is closed right after its pages have been copied.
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
        /// Loads the local file through WebClient, which accepts a plain path as a file URI, and
        /// sends it inline with its length and the given file name so the browser shows it in
        /// place.
        /// </summary>
        private void readPDF(string path, string filename)
        {
            WebClient client = new WebClient();
            Byte[] buffer = client.DownloadData(path);
            Response.ContentType = "application/pdf";
            Response.AddHeader("content-length", buffer.Length.ToString());
            Response.AddHeader("Content-Disposition", "inline;filename=" + filename);
            Response.BinaryWrite(buffer);
            // Not Response.End: its abort is swallowed by the callers' catch on Mono, which then appended Not_found.pdf.
            Response.Flush();
            // SuppressContent keeps the page's own HTML out of the response, and CompleteRequest
            // skips the remaining pipeline events, while the rest of Page_Load still runs.
            Response.SuppressContent = true;
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Serves the fallback PDF inline without a file name and ends the response with
        /// Response.End.
        /// </summary>
        private void readPDF_Notfound(string path)
        {
            WebClient client = new WebClient();
            Byte[] buffer = client.DownloadData(path);
            Response.ContentType = "application/pdf";
            Response.AddHeader("content-length", buffer.Length.ToString());
            Response.BinaryWrite(buffer);
            Response.End();
        }
    }
}
