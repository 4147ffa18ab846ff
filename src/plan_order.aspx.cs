/*
 * Shows, exports and confirms one vendor's planning lines for one SA number and item, taken from
 * the DC request value and the session, under the event in Session["event_f"]: F1 reads
 * tb_planing_plan, and every other event reads tb_planing_status. Page_Load checks the session,
 * fills the header and calls BindData_New, whose repeater rows go through the static helpers
 * below. btnDL_Click streams the same rows as an .xlsx file. For an F2 upload, SetData_Prepare
 * loads the rows into valueBF and the sheet goes into GridView1. Rows that match are passed to
 * Update_SAP, which calls SAP over rfc and marks the row F2* in both tables through the objConn
 * the upload loop already opened.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Data.OleDb;
using System.Data.SqlClient;

using System.Data;
using System.Web.UI.DataVisualization.Charting;


using System.IO;

using OfficeOpenXml;

using System.Configuration;

using SAP.Middleware.Connector;
using System.Collections;


namespace edicenter
{
    public partial class plan_order : System.Web.UI.Page
    {
        /// <summary>
        /// Shared helper instance. Its str_con, monthToTHName and SAPConnect calls supply the
        /// connection string, the Thai month label and the RFC settings used below.
        /// </summary>
        Function obj_new = new Function();

        /// <summary>
        /// Stride of the flat valueBF list and the number of sheet columns compared per row. It
        /// equals the 17 columns selected by SetData_Prepare and by the F2 export query. Offsets
        /// such as index + 13 in Update_SAP depend on that column order.
        /// </summary>
        private const int cellFirm = 17;    //หากมีการเพิ่มรายการ แก้ไขไฟล์

        /// <summary>
        /// Shared by BindData_New, SetData_Prepare, the upload loop and Update_SAP. Each of them
        /// replaces or reuses it, so Update_SAP must only run while btnUpload_Click holds it open.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();

        ArrayList dataSA = new ArrayList();

        public string flagFunc = "";

        string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");

        ArrayList PercentDiv = new ArrayList();

        /// <summary>
        /// Kept empty when it is bound. BindData_New binds it to the repeater to clear the list
        /// when no rows are found.
        /// </summary>
        ArrayList valueSH = new ArrayList();
        /// <summary>
        /// Snapshot of the database rows for the upload check, filled by SetData_Prepare. Row r,
        /// column c is at r * cellFirm + c, and Update_SAP reads the quantity, dates and time from
        /// here, not from the sheet.
        /// </summary>
        ArrayList valueBF = new ArrayList();

        /// <summary>
        /// Filled by obj_new.SAPConnect at the start of the upload loop. Update_SAP builds its RFC
        /// destination from it.
        /// </summary>
        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();

        private GridView GridView1 = new GridView();    //ใช้ส่งข้อมูล datatable จาก excel ไป compare ยังข้อมูลใน database

        /// <summary>
        /// Runs before any button handler on a postback, so the repeater is rebound and the buttons
        /// are reset on every request before btnDL, btnUpExcel or btnUpload code runs.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {            
            PercentDiv.Clear();

            // All action controls start hidden on every request. BindData_New then shows btnDL
            // when rows exist, and btnUpExcel only for F2.
            btnDL.Visible = false;
            btnUpExcel.Visible = false;
            FileUpload1.Visible = false;
            btnUpload.Visible = false;
            
            //ตรวจสอบการ Load Page ถูกต้องหรือไม่
            try
            {             
                // Records which page the session flow last passed through, for other pages that
                // read session_flow.
                Session["session_flow"] = "plan_order";

                // DC holds the SA number in its first 10 characters and the item after it. A
                // missing or shorter DC makes Substring throw, and the catch below redirects to
                // Default.aspx.
                String refresh = Request["DC"];              
                Session["refresh_plan_order"] = refresh;              

                Session["selectSA"] = refresh.Substring(0, 10);
                String x = refresh.Substring(10);

                //ใส่ 00000 ให้ครบ
                String y = x;
                // Left-pads the item with zeros to 5 characters, so "10" becomes "00010". Items of
                // 5 or more characters are kept as they are. The padded form is what the queries
                // compare with Item and Item_.
                if (y.Length < 5)
                {
                    String z1 = "";
                    for (int g = 0; g < (5 - y.Length); g++)
                    {
                        z1 += "0";
                    }
                    y = z1 + y;
                }

                // The item comes from the query string, so it is HTML-encoded before it is shown
                // in the label.
                lblItem.Text = HttpUtility.HtmlEncode(y);   //1

                Session["selectItem"] = y.ToString().Trim();

                // The header and the rows are filled only on this branch. Any other value of the
                // session flag sends the user back to Default.aspx.
                if (Session["PagePlanUpload_item"] == "1")     //1
                {
                    Session["VenderCF"] = "1";

                    //set company,vender,SAno,Item,Event Name,Buckdate,Bookdate,ResultMonth.
                    lblCompany.Text = Session["lblCompany"].ToString();
                    lblVender.Text = Session["id_vender"].ToString().Trim();

                    lblSANo.Text = HttpUtility.HtmlEncode(Session["selectSA"].ToString()); //2

                    // F1 and F2 get their own labels. Every other event value, including a missing
                    // one, is shown as the vendor-firm event, which matches how the queries treat
                    // it.
                    if (Session["event_f"] == "F1")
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

                    lblDateFrm.Text = Session["dateStr"].ToString().Trim();
                    lblDateTo.Text = Session["dateStp"].ToString().Trim();

                    // Characters 5–6 of selectMonthYear are read as the month number, so the value
                    // is expected in yyyy-MM form, the same form the F1 date range uses.
                    lblResultMonth.Text = "ขณะนี้แสดงข้อมูลในเดือน " + obj_new.monthToTHName(Convert.ToInt32(Session["selectMonthYear"].ToString().Trim().Substring(5, 2)));

                    // Binds the repeater using the session values set above, so SA number and item
                    // must be stored first.
                    BindData_New();

                    Session["BackofVdSeq"] = "1";
                    Session["startOrHome"] = "1";
                }
                else
                {
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                // Any exception in the block, for example a missing session key or a short DC
                // value, ends the request with a redirect.
                Response.Redirect("Default.aspx");
            }

            #region แสดงข้อความการยืนยันการสั่งของMP

            // CheckMP_Confirm carries a one-shot result code from an earlier request. Each known
            // code shows its alert once and is reset to "1", so a refresh does not repeat the
            // message. A missing key makes ToString throw here, outside any try.
            if (Session["CheckMP_Confirm"].ToString() == "0")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }
            else if (Session["CheckMP_Confirm"].ToString() == "L")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ยืนยันไม่สำเร็จ เพราะเลยกำหนดวันเดือนปีที่ยืนยันการสั่งสินค้าแล้ว", this.Page);
            }
            else if (Session["CheckMP_Confirm"].ToString() == "X")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("คุณใส่ยอดยืนยันจำนวนสินค้าต่ำกว่าหรือสูงกว่าจำนวนยอดที่สั่ง ถ้าหากมีความจำเป็นโปรดติดต่อ...", this.Page);
            }
            else if (Session["CheckMP_Confirm"].ToString() == "Y")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ยืนยันสำเร็จ คุณใส่ยอดจำนวนสินค้าที่ส่งต่างจากยอดจำนวนสินค้า และเกินกว่าค่า%ที่กำหนดได้ ทั้งนี้เพราะ MP... ปลดสิทธิ์ Lock Qty", this.Page);
            }
            else if (Session["CheckMP_Confirm"].ToString() == "Z")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("โปรดใส่ข้อมูลวันเดือนปีให้ถูกต้อง", this.Page);
            }
            #endregion

            // Only users with LEVELS "0" and TYPES "P" may stay. Any other value, or a missing
            // USNAME, LEVELS or TYPES key, redirects to Default.aspx.
            try
            {
                String userName = Session["USNAME"].ToString();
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
        }

        /// <summary>
        /// Shows MessageText as a browser alert after the page loads. RegisterStartupScript keeps
        /// only the first script registered for a given type and key, so if two messages are raised
        /// in one request, only the first one appears.
        /// </summary>
        public static void ShowMessage(String MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\'") + "');", true);
        }

        /// <summary>
        /// Exports the rows of the current event as an .xlsx download. The columns come from the
        /// aliases in the chosen query, and the response ends after the file is written.
        /// </summary>
        protected void btnDL_Click(object sender, EventArgs e)
        {
           
            String de = "";
            String df = "";
            // F1 covers the whole month of selectMonthYear, from yyyy-MM-01 to the month's last
            // day as given by DaysInMonth. For example, a February in a leap year ends on day 29.
            if (Session["event_f"] == "F1")
            {
                de = Session["selectMonthYear"].ToString().Trim() + "-01";

                int s0 = DateTime.DaysInMonth(Convert.ToInt16(Session["selectMonthYear"].ToString().Trim().Substring(0, 4)), Convert.ToInt16(Session["selectMonthYear"].ToString().Trim().Substring(5, 2)));

                if (s0 < 10)
                    df = Session["selectMonthYear"].ToString().Trim() + "-0" + Convert.ToString(s0);
                else
                    df = Session["selectMonthYear"].ToString().Trim() + "-" + Convert.ToString(s0);
            }
            else
            {
                // Other events use dateStr and dateStp, which are read as dd-MM-yyyy and rebuilt
                // as yyyy-MM-dd for the BETWEEN filter.
                de = Session["dateStr"].ToString().Trim().Substring(6) + "-";
                de += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
                de += Session["dateStr"].ToString().Trim().Substring(0, 2);

                df = Session["dateStp"].ToString().Trim().Substring(6) + "-";
                df += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
                df += Session["dateStp"].ToString().Trim().Substring(0, 2);
            }

            string myConnectionString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;

            // The connection string is taken from obj_new.str_con. SqlDataAdapter.Fill opens and
            // closes the connection by itself, so no explicit Open is needed.
            using (SqlConnection cn = new SqlConnection(obj_new.str_con()))
            {
                string SQL2 = "";

                //frm tb_planing_plan
                if (Session["event_f"] == "F1")
                {
                    // The three queries match the three events. F1 reads forecast rows from
                    // tb_planing_plan. F2 reads rows still waiting for the vendor (Status_ 'F2').
                    // The vendor-firm event reads rows already confirmed ('F2*'). F1 and vendor-firm
                    // also include cancelled (FC) rows, and all of them leave out rows marked W.
                    SQL2 = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Vender = @vender AND WorkOn = 1 AND (Date Between @dateFrom And @dateTo) AND (StatusAck Like '%F1*%' OR StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') AND (F0 IS NULL OR F0 <> 1) AND SANo = @saNo AND Item = @item GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,MRPControl,MRPName ORDER BY Item,Date,Sequence";
                }

               
                //frm tb_planing_status 
                else if (Session["event_f"] == "F2")
                {
                    // The columns, filter and order here are the same as in SetData_Prepare. A sheet
                    // exported for F2 and uploaded again lines up cell by cell with valueBF.
                    SQL2 = "SELECT indexes_ AS FileNo_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ Between @dateFrom And @dateTo) AND Status_ = 'F2' AND NOT (Status_ Like '%W%') AND SANo_ = @saNo AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                }               
                else
                {
                    SQL2 = "SELECT indexes_ AS FileNo_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ Between @dateFrom And @dateTo) AND (Status_ = 'F2*' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND SANo_ = @saNo AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                }


                // All user and session values go in as parameters. The date strings are passed as
                // text in yyyy-MM-dd form.
                using (SqlCommand cmd = new SqlCommand(SQL2))
                {
                    cmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@dateFrom", de);
                    cmd.Parameters.AddWithValue("@dateTo", df);
                    cmd.Parameters.AddWithValue("@saNo", Session["selectSA"].ToString());
                    cmd.Parameters.AddWithValue("@item", Session["selectItem"].ToString());

                    using (SqlDataAdapter da = new SqlDataAdapter())
                    {
                        cmd.Connection = cn;
                        da.SelectCommand = cmd;
                        using (DataTable dt = new DataTable())
                        {
                            da.Fill(dt);
                         
                            using (ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook())
                            {
                                // ClosedXML writes the table's column names as the header row of
                                // Sheet1. The F2 layout is the one btnUpload_Click later expects
                                // back.
                                wb.Worksheets.Add(dt, "Sheet1");

                                // Clears anything already buffered, such as page output, so that
                                // only the workbook bytes are sent with the spreadsheet content
                                // type.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                // The file name shows the event and the yyyy-MM-dd range that was
                                // queried.
                                if (Session["event_f"] == "F1")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Forecast_" + de + "_to_" + df + ".xlsx");
                                else if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Firm_" + de + "_to_" + df + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Vender_Firm_" + de + "_to_" + df + ".xlsx");

                                // The workbook is saved to memory first and then copied to the
                                // output stream. Response.End stops the rest of the page from
                                // rendering into the file.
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

        #region popup
        //------------------------------- POPUP -----------------------------------

        public void BindData_New()
        {
            // Loads the rows for the current vendor, SA number, item, event and date range
            // straight into myRepeater. It then updates the result count and which buttons are
            // shown. It is called from Page_Load and again after an upload, so the list shows any
            // status changes written by Update_SAP.
            myRepeater.Visible = true;

            String df = "";
            String dt = "";
            // Builds the same yyyy-MM-dd range as btnDL_Click: the whole month for F1, or the
            // dateStr to dateStp range for other events.
            if (Session["event_f"] == "F1")
            {
                df = Session["selectMonthYear"].ToString().Trim() + "-01";

                int s0 = DateTime.DaysInMonth(Convert.ToInt16(Session["selectMonthYear"].ToString().Trim().Substring(0, 4)), Convert.ToInt16(Session["selectMonthYear"].ToString().Trim().Substring(5, 2)));

                if (s0 < 10)
                    dt = Session["selectMonthYear"].ToString().Trim() + "-0" + Convert.ToString(s0);
                else
                    dt = Session["selectMonthYear"].ToString().Trim() + "-" + Convert.ToString(s0);
            }
            else
            {
                df = Session["dateStr"].ToString().Trim().Substring(6) + "-";
                df += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
                df += Session["dateStr"].ToString().Trim().Substring(0, 2);

                dt = Session["dateStp"].ToString().Trim().Substring(6) + "-";
                dt += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
                dt += Session["dateStp"].ToString().Trim().Substring(0, 2);
            }

            // The connection is closed after binding. The upload path opens its own connection.
            objConn = new SqlConnection(obj_new.str_con());
            // Opened here and closed right after binding. The repeater reads from the live
            // SqlDataReader, so DataBind must finish before the reader and connection close.
            objConn.Open();

            string strCmd = "";

            //เลือกหาจาก tb_planing_plan
            if (Session["event_f"] == "F1")
            {
                // F1 rows come from tb_planing_plan, whose column names have no trailing
                // underscore. The helpers below first try those names, and when Eval throws they
                // fall back to the underscored names of tb_planing_status.
                strCmd = "SELECT indexes,SANo,Item,Sequence,Date,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,Location,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Vender = @vender AND SANo = @saNo AND Item = @item AND WorkOn = 1 AND (Date Between @dateFrom And @dateTo) AND (StatusAck Like '%F1*%' OR StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') AND (F0 IS NULL OR F0 <> 1) GROUP BY indexes,SANo,Item,Sequence,Date,ArticleMat,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,Location,ReschedDate,ExmStr ORDER BY Item,Date,Sequence";
            }

        
            //เลือกหาจาก tb_planing_status
            else if (Session["event_f"] == "F2")
            {
                // Unlike the F2 export and SetData_Prepare, this display query also lists
                // cancelled rows (Status_ containing FC). The count shown can therefore be higher
                // than the number of rows an upload will check.
                strCmd = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @saNo AND Item_ = @item AND WorkOn_ = 1 AND (MRP_Firm_Date_ Between @dateFrom And @dateTo) AND (Status_ = 'F2' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,ReschedDate_,ExmStr_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }           
            else
            {
                strCmd = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @saNo AND Item_ = @item AND WorkOn_ = 1 AND (MRP_Firm_Date_ Between @dateFrom And @dateTo) AND (Status_ = 'F2*' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,ReschedDate_,ExmStr_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }

            objCmd = new SqlCommand(strCmd, objConn);
            objCmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@saNo", Session["selectSA"].ToString());
            objCmd.Parameters.AddWithValue("@item", Session["selectItem"].ToString());
            objCmd.Parameters.AddWithValue("@dateFrom", df);
            objCmd.Parameters.AddWithValue("@dateTo", dt);

            SqlDataReader objDR;
            objDR = objCmd.ExecuteReader();

            // Binding to the reader reads it once, forward only. Items.Count afterwards is the
            // number of rows returned.
            myRepeater.DataSource = objDR;
            myRepeater.DataBind();
            objDR.Close();
            objDR = null;
            objConn.Close();

            lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";

            // Download is offered whenever rows exist. Upload is offered only for F2, the only
            // event whose rows can still be confirmed.
            if (myRepeater.Items.Count > 0)
            {
                btnDL.Visible = true;

                if (Session["event_f"] == "F2")
                {
                    btnUpExcel.Visible = true;
                }
            }
            else
            {
                // With no rows, every action control is hidden and the repeater is rebound to the
                // empty valueSH list to clear it.
                btnDL.Visible = false;
                btnUpExcel.Visible = false;
                FileUpload1.Visible = false;
                btnUpload.Visible = false;

                lblResultSearch.Text = "พบ 0 ข้อมูล";
                valueSH.Clear();

                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();

            }
        }

        /// <summary>
        /// Splits a text of the form a-b-c at its first two dashes. Flag 0 returns c, flag 1
        /// returns b, and any other flag returns a, each trimmed.
        /// </summary>
        private String DecodeCalendar(int flag, String dat)
        {
            String toret = "";

            int firstDash = dat.IndexOf("-", 0);
            int secondDash = dat.IndexOf("-", firstDash + 1);
            if (flag == 0)
                toret = dat.Substring(secondDash + 1).Trim();
            else if (flag == 1)
                toret = dat.Substring(firstDash + 1, secondDash - (firstDash + 1)).Trim();
            else
                toret = dat.Substring(0, firstDash).Trim();

            return toret;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy texts by year, then month, then day. It returns 0 when txtFrm is
        /// later than txtTo, and 1 when it is earlier or the same day.
        /// </summary>
        private int CheckCalandar_FromTxtbox(String txtFrm, String txtTo)
        {
            int toret = 1;

            int fromD = 0; int toD = 0;

            // Convert.ToInt32 on a char gives its character code, not its digit value. Every
            // digit's code is its value plus the same offset, so these weighted sums compare in
            // the same order as the numbers.
            fromD = ((Convert.ToInt32(txtFrm[6]) * 1000) + (Convert.ToInt32(txtFrm[7]) * 100) + (Convert.ToInt32(txtFrm[8]) * 10) + Convert.ToInt32(txtFrm[9]));
            toD = ((Convert.ToInt32(txtTo[6]) * 1000) + (Convert.ToInt32(txtTo[7]) * 100) + (Convert.ToInt32(txtTo[8]) * 10) + Convert.ToInt32(txtTo[9]));
            if (fromD > toD)
            {
                toret = 0;
            }
            else if (fromD < toD)
            {
                toret = 1;
            }
            else
            {
                // Reached only when the years are equal. The month sits at positions 3–4 of
                // dd-MM-yyyy.
                fromD = ((Convert.ToInt32(txtFrm[3]) * 10) + Convert.ToInt32(txtFrm[4]));
                toD = ((Convert.ToInt32(txtTo[3]) * 10) + Convert.ToInt32(txtTo[4]));

                if (fromD > toD)
                {
                    toret = 0;
                }
                else if (fromD < toD)
                {
                    toret = 1;
                }
                else
                {                   
                    // Reached only when year and month are equal. Equal days leave toret at its
                    // start value of 1.
                    fromD = ((Convert.ToInt32(txtFrm[0]) * 10) + Convert.ToInt32(txtFrm[1]));
                    toD = ((Convert.ToInt32(txtTo[0]) * 10) + Convert.ToInt32(txtTo[1]));

                    if (fromD > toD)
                    {
                        toret = 0;
                    }
                    else if (fromD < toD)
                    {
                        toret = 1;
                    }
                }
            }

            return toret;
        }

        /// <summary>
        /// Returns the text "hidden" when the row's modify flag is "0", otherwise "button". It uses
        /// the F1 column StatusModify and falls back to Status_Modify_ when that name is not in the
        /// row.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            String torets = "button";

            try
            {
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));//StatusModify
                if (Status == "0")
                {
                    torets = "hidden";
                }
            }
            catch 
            {
                // If Status_Modify_ is also missing, this Eval throws out of the method, since the
                // catch has no handler of its own.
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));//StatusModify
                if (Status == "0")
                {
                    torets = "hidden";
                }
            }
           
            return torets;
        }

        /// <summary>
        /// Returns "button" only for status rows still waiting for vendor confirmation. F1 rows
        /// have no Status_, so Eval throws, the exception is swallowed and they stay "hidden".
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            String torets = "hidden";

            try
            {
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                // "F2" passes. "F2*" fails because it is already confirmed, and any status
                // containing W fails. For example, "F2" gives "button", while "F2*" and "F2W" give
                // "hidden".
                if (!Status.Contains("W") && !Status.Contains("F2*") && Status.Contains("F2"))
                {
                    torets = "button";
                }
            }
            catch{}

            return torets;
        }

        /// <summary>
        /// Builds the row's status caption. The try branch reads F1 columns from tb_planing_plan.
        /// When those names are missing, the catch branch reads Status_ from tb_planing_status
        /// instead.
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            String torets = "";

            try
            {
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();

                String F1U = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                String F2U = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();
                // The first four tests are exclusive and follow the F1 flow: not released, waiting
                // for approval when F1Upload contains 1, waiting for the SAP firm step when
                // F2Upload contains 1, then waiting for the vendor.
                if (!Status.Contains("F0") && Status.Contains("F1") && !Status.Contains("F1*") && !F1U.Contains("1"))
                {
                    torets = "Wait MP Release";
                }
                else if (!Status.Contains("F0") && Status.Contains("F1") && !Status.Contains("F1*") && F1U.Contains("1"))
                {
                    torets = "Wait MNGRMP Approve";
                }
                else if (!Status.Contains("F0") && Status.Contains("F1*") && F2U.Contains("1"))
                {
                    torets = "Wait MP Firm(SAP)";
                }
                else if (Status.Contains("F2") && !Status.Contains("F2*"))
                {
                    torets = "Wait Vender Confirm";
                }

                // These checks run after the chain above and override it in order, so the last
                // matching one wins. A status containing both FCMP and F2* shows "OK".
                if (Status.Contains("FCMP"))
                {
                    torets = "MP Cancel";
                }

                if (Status.Contains("FCMG"))
                {
                    torets = "MNGRMP Cancel";
                }

                if (Status.Contains("F2*"))
                {
                    torets = "OK";
                }
            }
            catch 
            {
                // Status rows use exact matches for F2 and F2*, and only look for substrings for
                // the cancel codes. A status such as "F2X" therefore gets no caption unless it
                // contains a cancel code.
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if(Status == "F2")
                {
                    torets = "Wait Vender Confirm";
                }

                if (Status.Contains("FCMP"))
                {
                    torets = "MP Cancel";
                }

                if (Status.Contains("FCVD"))
                {
                    torets = "Vender Cancel";
                }

                if (Status == "F2*")
                {
                    torets = "OK";
                }
            }

            return torets;
        }

        /// <summary>
        /// Returns display column func (0–16) for a repeater row. The try branch reads plain F1
        /// names. Any exception, usually a missing column, repeats the same choice in the catch
        /// branch with the underscored names of tb_planing_status. A func outside 0–16 returns "".
        /// </summary>
        protected static string Text_CheckColumn(int func, string eventF, object dataItem)
        {
            string torets = "";

            try
            {
                switch (func)
                {
                    case 0:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim();
                        break;
                    case 1:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3:
                        String dti = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        // Turns a yyyy-MM…dd text into dd-MM-yyyy by taking the last two
                        // characters as the day, characters 5–6 as the month and the first four as
                        // the year. A shorter text throws and falls back to the catch.
                        torets = dti.Substring(dti.Length - 2) + "-" + dti.Substring(5, 2) + "-" + dti.Substring(0, 4);
                        break;
                    case 4:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    case 5:
                        // Formats the quantity with a comma every three digits in the whole part
                        // and keeps the fraction as it is. For example, "1234567.50" becomes
                        // "1,234,567.50", while "123" stays "123".
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();

                        string realPart5 = "";
                        if (torets.IndexOf(".", 0) != -1)
                        {
                            realPart5 = torets.Substring(0, (torets.IndexOf(".", 0)));
                        }
                        else
                        {
                            realPart5 = torets;
                        }

                        int xiyy = 0;
                        char[] crystal5 = realPart5.ToCharArray();
                        String pixel5 = "";

                        // Walks the whole part from right to left, copying digits in reverse and
                        // adding a comma after every third one, but not after the leftmost.
                        // "1234567" builds "765,432,1".
                        for (int i = realPart5.Length - 1; i >= 0; i--)
                        {
                            xiyy++;
                            pixel5 += crystal5[i].ToString();
                            if (i != 0)
                            {
                                if ((xiyy % 3) == 0)
                                {
                                    pixel5 += ",";
                                }
                            }
                        }

                        realPart5 = "";
                        // Reverses the built text back into reading order, so "765,432,1" becomes
                        // "1,234,567".
                        for (int i = pixel5.Length - 1; i >= 0; i--)
                        {
                            realPart5 += pixel5[i].ToString();
                        }

                        // Appends the original fraction, dot included, when there is one.
                        if (torets.IndexOf(".", 0) != -1)
                        {
                            realPart5 = realPart5 + (torets.Substring(torets.IndexOf(".", 0)));
                        }

                        torets = realPart5;
                        break;
                    case 6:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9:
                        // The time column is filled only when the caller passes event F2 or F2*.
                        // For any other event the cell stays empty.
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            torets = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }

                        break;
                    case 10:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    case 11:                        
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 12:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 13:                       
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();                       
                        break;
                    case 14:
                        String res = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();                    
                        // ReschedDate may be empty or NULL. Only a non-empty value is reformatted
                        // to dd-MM-yyyy, otherwise the cell stays "".
                        if(!string.IsNullOrEmpty(res))
                            torets = res.Substring(res.Length - 2) + "-" + res.Substring(5, 2) + "-" + res.Substring(0, 4);
                        break;
                    case 15:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                    case 16:                       
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();                       
                        break;
                }
            }
            catch
            {
                // Same column order as the try branch, mapped to tb_planing_status names. Date and
                // quantity come from the MRP firm columns. An exception here is not caught and
                // leaves the method.
                switch (func)
                {
                    case 0:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
                        break;
                    case 1:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3:
                        String dti = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        torets = dti.Substring(dti.Length - 2) + "-" + dti.Substring(5, 2) + "-" + dti.Substring(0, 4);
                        break;
                    case 4:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5:
                        // Uses the same comma grouping as case 5 in the try branch, applied to
                        // MRP_Firm_Qty_.
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();

                        string realPart5 = "";
                        if (torets.IndexOf(".", 0) != -1)
                        {
                            realPart5 = torets.Substring(0, (torets.IndexOf(".", 0)));
                        }
                        else
                        {
                            realPart5 = torets;
                        }

                        int xiyy = 0;
                        char[] crystal5 = realPart5.ToCharArray();
                        String pixel5 = "";

                        for (int i = realPart5.Length - 1; i >= 0; i--)
                        {
                            xiyy++;
                            pixel5 += crystal5[i].ToString();
                            if (i != 0)
                            {
                                if ((xiyy % 3) == 0)
                                {
                                    pixel5 += ",";
                                }
                            }
                        }

                        realPart5 = "";
                        for (int i = pixel5.Length - 1; i >= 0; i--)
                        {
                            realPart5 += pixel5[i].ToString();
                        }

                        if (torets.IndexOf(".", 0) != -1)
                        {
                            realPart5 = realPart5 + (torets.Substring(torets.IndexOf(".", 0)));
                        }

                        torets = realPart5;
                        break;
                    case 6:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;                    
                    case 9:
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            torets = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        
                        break;
                    case 10:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 11:                        
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 12:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 13:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 14:                        
                        String res = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();      
                        if(!string.IsNullOrEmpty(res))
                            torets = res.Substring(res.Length - 2) + "-" + res.Substring(5, 2) + "-" + res.Substring(0, 4);
                        break;
                    case 15:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                    case 16:
                        torets = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                }
            }

            return torets;
        }

        /// <summary>
        /// Returns "MF" for every row, whatever the data item holds.
        /// </summary>
        protected static string Text_CheckModify(object dataItem)
        {
            String torets = "MF";

            return torets;
        }

        /// <summary>
        /// Returns the row key, indexes for F1 rows or indexes_ for status rows. It uses the same
        /// fallback order as Text_CheckColumn.
        /// </summary>
        protected static String ID_indexes(object dataItem)
        {
            String torets = "";

            try
            {
                torets = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                torets = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }

            return torets;
        }

        /// <summary>
        /// Gives the same key as ID_indexes, through the same lookup.
        /// </summary>
        protected static string Value_ID_DIV(object dataItem)
        {
            String torets = "";

            try
            {                
                torets = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                torets = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }

            return torets;
        }

        /// <summary>
        /// For a status row, shows the MRP firm time while it is F2 and the vendor's confirmed time
        /// once it is F2*. Other statuses, and F1 rows without these columns, give "".
        /// </summary>
        protected static string Value_TxtTime(object dataItem)
        {
            String torets = "";

            try
            {
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                String vdFT = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                String vdVDFT = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();

                if (Status == "F2")
                {
                    torets = vdFT;
                }
                else if (Status == "F2*")
                {
                    torets = vdVDFT;
                }
            }
            catch
            { }

            return torets;
        }

        /// <summary>
        /// Same choice as Value_TxtTime, but for the dates, each turned from yyyy-MM-dd order into
        /// dd-MM-yyyy. An exception, such as a short or empty date, is swallowed and gives "".
        /// </summary>
        protected static string Value_TxtDate(object dataItem)
        {

            String torets = "";

            try
            {
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                String vdFD = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                String vdVdFD = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();

                if (Status == "F2")
                    torets = vdFD.Substring(vdFD.Length - 2) + "-" + vdFD.Substring(5, 2) + "-" + vdFD.Substring(0, 4);

                else if (Status == "F2*")
                    torets = vdVdFD.Substring(vdVdFD.Length - 2) + "-" + vdVdFD.Substring(5, 2) + "-" + vdVdFD.Substring(0, 4);
            }
            catch
            { }

            return torets;
        }

        /// <summary>
        /// Shows the MRP quantity while the row is F2 and the vendor-confirmed quantity once it is
        /// F2*, as raw text without grouping.
        /// </summary>
        protected static string Value_TxtQty(object dataItem)
        {
            String torets = "";

            try
            {
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                String vdFQ = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                String VFQ = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

                if (Status == "F2")
                {
                    torets = vdFQ;
                }
                else if (Status == "F2*")
                {
                    torets = VFQ;
                }
            }
            catch
            { }

            return torets;
        }

        /// <summary>
        /// Returns the attribute text readonly='' unless the row is exactly F2. Only rows still
        /// waiting for the vendor get an editable quantity.
        /// </summary>
        protected static string ReadOnly_TxtQty(object dataItem)
        {
            String torets = "readonly=''";

            try
            {
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if (Status == "F2")
                {
                    torets = "";
                }
            }
            catch
            { }

            return torets;
        }

        /// <summary>
        /// Time and date stay read-only unless the row is F2 and QtyLk_ is "1". Rows without
        /// Status_ stay read-only.
        /// </summary>
        protected static string ReadOnly_TimeDate(object dataItem)
        {
            String torets = "readonly=''";

            try
            {
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if (Status == "F2")
                {
                    String ck = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();

                    if (ck == "1")
                        torets = "";
                }
            }
            catch
            { }

            return torets;
        }

        #endregion
        //---------------POPUP-----------------

        #region upload
        protected void btnUpExcel_Click(object sender, EventArgs e)
        {
            // Toggles the file picker and its button. Page_Load hides both earlier in each
            // request, so this check sees the state set during this request.
            if (FileUpload1.Visible == true)
            {
                FileUpload1.Visible = false;
                btnUpload.Visible = false;
            }
            else
            {
                
                FileUpload1.Visible = true;
                btnUpload.Visible = true;
            }
        }

        /// <summary>
        /// Checks an uploaded F2 sheet against the current database rows and confirms the rows that
        /// match. Each rejected row is counted and reported in one alert, and the repeater is then
        /// rebound.
        /// </summary>
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            // Clears any rows left in the hidden grid before the new sheet is loaded into it.
            GridView1.DataSource = null;
            GridView1.DataBind();

            if (FileUpload1.HasFile)
            {
                // Holds the valueBF start offset (row * cellFirm) of every row that failed the
                // comparison or the SAP update. Only its count is shown.
                ArrayList cancelList = new ArrayList();

                try
                {
                    // Validate file extension
                    if (Path.GetExtension(FileUpload1.FileName) == ".xlsx")
                    {

                        //stream value of new data
                        int chkF = SetData_Prepare();

                        // Zero means there are no F2 rows to confirm. SetData_Prepare has already
                        // shown its own alert, so no sheet is read.
                        if (chkF != 0)
                        {
                            // Reads the uploaded workbook and converts it to a table. Each bound
                            // grid row lines up by position with one 17-value block of valueBF.
                            ExcelPackage pck = new ExcelPackage(FileUpload1.FileContent);
                            GridView1.DataSource = pck.ToDataTable();
                            GridView1.DataBind();

                            //compare new data and old data
                            if (GridView1.Rows.Count == ((valueBF.Count) / (cellFirm)))
                            {
                                // Runs only when the sheet has exactly as many data rows as
                                // valueBF holds blocks, for example 3 rows for 51 values. The SAP
                                // settings are loaded once for all rows.
                                rfc = obj_new.SAPConnect(rfc);

                                // One connection is opened for the whole loop. Update_SAP runs its
                                // lookup and updates on it without opening its own.
                                objConn = new SqlConnection(obj_new.str_con());
                                objConn.Open();

                                // For each row, the columns are checked left to right. Setting j
                                // to cellFirm ends the row early, so Update_SAP at j == 16 runs
                                // only when every earlier compared cell matched.
                                for (int i = 0; i < GridView1.Rows.Count; i++)
                                {
                                    for (int j = 0; j < cellFirm; j++)
                                    {
                                        // The last position triggers the SAP update instead of a
                                        // comparison. Column 16 itself is never compared. A return
                                        // of 0 counts the row as failed.
                                        if (j == 16)
                                        {
                                            int result = Update_SAP(i * cellFirm);

                                            if (result == 0)
                                            {
                                                cancelList.Add((i * cellFirm));
                                                j = cellFirm;
                                            }
                                        }
                                        else
                                        {
                                            // Column 11, the reschedule date, is not compared, so
                                            // a different value in that sheet cell does not reject
                                            // the row.
                                            if (j != 11)
                                            {
                                                // GridView renders an empty cell as "&nbsp;". A
                                                // non-empty cell must match the database text after
                                                // trimming, and an empty cell is accepted only when
                                                // the database value is empty too.
                                                if (string.Compare(GridView1.Rows[i].Cells[j].Text.Trim(), "&nbsp;") != 0)
                                                {
                                                    if (string.Compare(GridView1.Rows[i].Cells[j].Text.Trim(), valueBF[(i * cellFirm) + j].ToString().Trim()) != 0)
                                                    {
                                                        cancelList.Add((i * cellFirm));
                                                        j = cellFirm;
                                                    }
                                                }
                                                else
                                                {
                                                    if (!string.IsNullOrEmpty(valueBF[(i * cellFirm) + j].ToString().Trim()))
                                                    {
                                                        cancelList.Add((i * cellFirm));
                                                        j = cellFirm;
                                                    }
                                                }
                                            }                                           
                                        }
                                    }
                                }
                                // Closed only when the loop ends normally. An exception goes to
                                // the catch below, which also closes it.
                                objConn.Close();
                            }
                            else
                            {
                                ShowMessage("error ไม่สามารถอัพโหลดไฟล์ได้ เนื่องจากจำนวนแถวของข้อมูลไม่ตรงกัน", this.Page);
                            }
                        }

                        // Shown after any row-count error. Since ShowMessage reuses one script
                        // key, only the first alert of the request is displayed.
                        if (cancelList.Count > 0)
                        {
                            string mm = "Error มีจำนวน " + cancelList.Count.ToString() + " รายการนี้ที่ไม่สามารถทำรายการได้";
                            ShowMessage(mm, this.Page);
                        }

                        // Rebinds so that rows confirmed to F2* show their new status and values.
                        BindData_New();
                    }
                    else
                    {
                        ShowMessage("ชนิดไฟล์ที่อัพโหลดต้องเป็น Excel เวอร์ชั่น 2007 ขึ้นไป", this.Page);
                    }
                }
                catch
                {
                    // Any failure, including the SAP connection or reading the sheet, closes the
                    // shared connection and shows a generic error. Rows already updated stay
                    // updated.
                    objConn.Close();
                    ShowMessage("อัพโหลดไฟล์ไม่สำเร็จ โปรดลองใหม่อีกครั้ง", this.Page);                    
                }
            }
            else
            {
                ShowMessage("คลิกปุ่ม Browse เพื่อเลือกไฟล์อัพโหลดยืนยัน", this.Page);
            }            
        }

        /// <summary>
        /// Fills valueBF with the F2 rows in the same column order and sort order as the F2 export,
        /// 17 values per row. It returns 1 and shows the upload controls when any rows exist.
        /// Otherwise it returns 0, hides them and shows an alert.
        /// </summary>
        private int SetData_Prepare()
        {
            int toret = 0;

            valueBF.Clear();

            // Always uses the dateStr to dateStp range, rebuilt from dd-MM-yyyy as yyyy-MM-dd,
            // even though the F1 export uses a whole month.
            String df = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            df += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            df += Session["dateStr"].ToString().Trim().Substring(0, 2);

            String dt = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            dt += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            dt += Session["dateStp"].ToString().Trim().Substring(0, 2);

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            // Only rows whose Status_ is exactly F2 are read. Cancelled and already confirmed rows
            // are left out, so a sheet must match exactly the F2 lines of the export.
            string strCmd = "SELECT indexes_ AS FileNo_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @saNo AND Item_ = @item AND WorkOn_ = 1 AND (MRP_Firm_Date_ Between @dateFrom And @dateTo) AND Status_ = 'F2' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";

            SqlCommand objCmd = new SqlCommand(strCmd, objConn);
            objCmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@saNo", Session["selectSA"].ToString());
            objCmd.Parameters.AddWithValue("@item", Session["selectItem"].ToString());
            objCmd.Parameters.AddWithValue("@dateFrom", df);
            objCmd.Parameters.AddWithValue("@dateTo", dt);
            SqlDataReader objDR;

            objDR = objCmd.ExecuteReader();

            // Values are appended row by row as they come from the reader, not as text. With two
            // rows, the second row's quantity (column 13) ends up at 17 + 13 = 30.
            while (objDR.Read() == true)
            {
                for (int g = 0; g < cellFirm; g++)
                {
                    valueBF.Add(objDR[g]);
                }
            }
            objDR.Close();
            objConn.Close();

            // An empty result leaves valueBF empty, so the upload compares nothing and only the
            // alert is shown.
            if (valueBF.Count > 0)
            {
                FileUpload1.Visible = true;
                btnUpload.Visible = true;
                toret = 1;
            }
            else
            {
                FileUpload1.Visible = false;
                btnUpload.Visible = false;

                ShowMessage("ไม่มีรายการใดให้ Vender Confirm", this.Page);               
            }

            return toret;
        }

        /// <summary>
        /// Confirms one sheet row, given by the offset of its block in valueBF. It checks the
        /// sheet's quantity text, looks the row up by its key and calls the SAP function. When SAP
        /// returns information rows, it writes F2* into tb_planing_status and tb_planing_plan. It
        /// returns 1 only on that success. Every other path, including any exception, returns 0.
        /// </summary>
        private int Update_SAP(int index)
        {
            int toret = 0;


            int cr8 = 1;
            int errD = 0;
            int dotCou = 0;

            try
            {
                // Turns the valueBF offset back into the grid row number. For example, offset 34
                // gives row 2.
                int indexM = index / cellFirm;

                // Sheet column 13 holds the MRP firm quantity in the F2 layout.
                int indexl = 13;

                String Tm1 = GridView1.Rows[indexM].Cells[indexl].Text.Trim();
                char[] c = GridView1.Rows[indexM].Cells[indexl].Text.Trim().ToCharArray();

                // The high nibble 3 with a low nibble of 1–9 means the first character is one of 1
                // to 9. A leading zero, a sign or a dot fails, and the row returns 0.
                if (((Convert.ToByte(c[0])) & 240) == 48 && ((Convert.ToInt32(Convert.ToByte(c[0]) & 15)) >= 1) && !((Convert.ToInt32(Convert.ToByte(c[0]) & 15)) > 9))
                {
                    // Every character must have code 0x30–0x3F or be a dot. Anything else sets cr8
                    // to 0, which makes the row return 0.
                    for (int i = 0; i < c.Length; i++)
                    {
                        if (((Convert.ToByte(c[i])) & 240) == 48)
                        {

                        }
                        else if (c[i] == '.')
                        {

                        }
                        else
                        {
                            cr8 = 0;
                            i = c.Length;
                            errD = 0;
                        }

                        // The low nibble rejects the codes 0x3A–0x3F that passed the first test,
                        // so only the digits 0–9 and the dot remain valid.
                        int kd = (Convert.ToInt32(Convert.ToByte(c[i]) & 15));
                        if (kd < 0 || kd > 9)
                        {
                            if (c[i] == '.')
                            {

                            }
                            else
                            {
                                cr8 = 0;
                                i = c.Length;
                                errD = 0;
                            }
                        }

                        if (c[i] == '.')
                        {
                            dotCou++;
                        }
                    }

                    // More than one dot, for example "1.2.3", is rejected.
                    if (dotCou > 1 && cr8 != 0)
                    {
                        cr8 = 0;
                        errD = 1;
                    }

                    if (cr8 != 0)
                    {
                        // A whole number has no dot and passes. With a dot, Length - po is 1 plus the
                        // number of decimals. For example, "12.5" gives 2 and "12.500" gives 4, so
                        // between 1 and 3 decimals are allowed.
                        int po = Tm1.IndexOf(".");
                        if (po < 0 || ((Tm1.Length - po) <= 4 && (Tm1.Length - po) >= 2))
                        {

                        }
                        else
                        {
                            if ((Tm1.Length - po) < 2)
                            {
                                cr8 = 0;
                                errD = 1;
                            }
                            else
                            {
                                cr8 = 0;
                                errD = 2;
                            }
                        }
                    }

                    if (cr8 != 0)
                    {
                        // Column 0 of the block is FileNo_, the row key indexes_ used for the
                        // lookup and the update.
                        String indexSA = valueBF[index].ToString().Trim();

                        // Re-reads the current row by key, so that SAKey_, the lock flag and the
                        // sequence come from the database at the time of the upload.
                        String CheckExit = "SELECT  SAKey_,MRP_Firm_Qty_,MRP_Firm_Date_,QtyDivDown_,QtyDivUp_,Status_Ack_,QtyLk_,Sequence_ FROM dbo.tb_planing_status WHERE indexes_ = @indexes";

                        SqlCommand objCmdA = new SqlCommand(CheckExit, objConn);
                        objCmdA.Parameters.AddWithValue("@indexes", indexSA);
                        SqlDataReader objDRA;

                        objDRA = objCmdA.ExecuteReader();

                        ArrayList AftU = new ArrayList();

                        // The eight values keep this order: key, quantity, date, the two division
                        // limits, status ack, lock flag, sequence. Later code reads them by
                        // position.
                        while (objDRA.Read() == true)
                        {
                            AftU.Add(objDRA[0]);
                            AftU.Add(objDRA[1]);
                            AftU.Add(objDRA[2]);
                            AftU.Add(objDRA[3]);
                            AftU.Add(objDRA[4]);
                            AftU.Add(objDRA[5]);//Status_Ack
                            AftU.Add(objDRA[6]);//QtyLk

                            AftU.Add(objDRA[7]);//Senquen
                        }

                        objDRA.Close();


                        // If the key is no longer found, nothing is sent and the row returns 0.
                        if (AftU.Count > 0)
                        {
                            AftU[0] = AftU[0].ToString().Trim();
                            AftU[1] = AftU[1].ToString().Trim();
                            AftU[2] = AftU[2].ToString().Trim();
                            AftU[3] = AftU[3].ToString().Trim();
                            AftU[4] = AftU[4].ToString().Trim();
                            AftU[5] = AftU[5].ToString().Trim(); //Status_Ack
                            try
                            {
                                // Keeps only the first 10 characters of the stored ack as a
                                // prefix. A shorter or NULL-derived value throws and is replaced
                                // with a fixed default prefix.
                                AftU[5] = AftU[5].ToString().Substring(0, 10);
                            }
                            catch
                            {
                                AftU[5] = "1603$1610$";
                            }

                            AftU[6] = AftU[6].ToString().Trim(); //QtyLk

                            AftU[7] = AftU[7].ToString().Trim(); //Senquen

                            // Unlocked rows (QtyLk_ not "1") are confirmed only when the sheet
                            // quantity equals the database quantity as numbers. If they differ,
                            // toret stays 0.
                            if (AftU[6].ToString() != "1")
                            {
                                if ((System.Convert.ToDouble(valueBF[index + 13])) == (System.Convert.ToDouble(Tm1)))
                                {
                                    // Sends an update to the SAP function ZMMI009_7 with status
                                    // F2*, version 2, the row's SA key and its scheduling line.
                                    SAP.Middleware.Connector.RfcDestination destination = SAP.Middleware.Connector.RfcDestinationManager.GetDestination(rfc);
                                    SAP.Middleware.Connector.IRfcFunction GetScheduleShipTable = destination.Repository.CreateFunction("ZMMI009_7");

                                    GetScheduleShipTable.SetValue("INSERT_OR_UPDATE", "U");
                                    GetScheduleShipTable.SetValue("SA_KEY", AftU[0].ToString());
                                    GetScheduleShipTable.SetValue("STATUS", "F2*");
                                    GetScheduleShipTable.SetValue("VERSION", "2");
                                    // The quantity sent always comes from the database snapshot in
                                    // valueBF, not from the sheet cell.
                                    GetScheduleShipTable.SetValue("QUANTITY", valueBF[index + 13].ToString().Trim());

                                    int ck = 0;

                                    // With no reschedule date, the MRP firm date at offset 10 is
                                    // sent. With one, the reschedule date at offset 11 is used
                                    // only if it is today or later.
                                    if (String.IsNullOrEmpty(valueBF[index + 11].ToString().Trim()))
                                    {
                                        GetScheduleShipTable.SetValue("UPDATE_DELIVERY_DATE_4_F2_STAR", valueBF[index + 10].ToString().Trim());
                                    }
                                    else
                                    {
                                        // Rebuilds the reschedule value as dd-MM-yyyy from
                                        // characters 8–9, 5–6 and 0–3. The value's text is
                                        // therefore expected in yyyy-MM-dd order.
                                        String dtt = valueBF[index + 11].ToString().Trim().Substring(8, 2) + "-";
                                        dtt += valueBF[index + 11].ToString().Trim().Substring(5, 2) + "-";
                                        dtt += valueBF[index + 11].ToString().Trim().Substring(0, 4);

                                        // Returns 1 for today or a later date. ck records which
                                        // date was sent, so the same one is saved below.
                                        int result0 = E_CheckSysDate_FromTxtbox(dtt);

                                        if (result0 != 0)
                                        {
                                            ck = 1;
                                            GetScheduleShipTable.SetValue("UPDATE_DELIVERY_DATE_4_F2_STAR", valueBF[index + 11].ToString().Trim());                                           
                                        }
                                        else
                                        {
                                            GetScheduleShipTable.SetValue("UPDATE_DELIVERY_DATE_4_F2_STAR", valueBF[index + 10].ToString().Trim());   
                                        }
                                    }


                                    // The time sent is the MRP firm time from the snapshot, offset
                                    // 9.
                                    GetScheduleShipTable.SetValue("UPDATE_TIME_4_F2_STAR", valueBF[index + 9].ToString().Trim());
                                    GetScheduleShipTable.SetValue("SCHEDULING_LINE", AftU[7].ToString());

                                    GetScheduleShipTable.Invoke(destination);

                                    IRfcTable pricingCon00 = GetScheduleShipTable.GetTable("SA_INFORMATION");

                                    // Any row in the SA_INFORMATION result table counts as
                                    // success. With no rows, the database is not changed and the
                                    // row returns 0.
                                    if (pricingCon00.RowCount > 0)
                                    {
                                        //update tb in SAS Database

                                        String firmDate = "";

                                        // Saves the same date that was sent to SAP, chosen by ck
                                        // above.
                                        if (ck == 0)
                                            firmDate = valueBF[index + 10].ToString().Trim();
                                        else
                                            firmDate = valueBF[index + 11].ToString().Trim();

                                        // Marks the status row as vendor-confirmed and stores the
                                        // quantity, date and time that were sent.
                                        String checker = "UPDATE dbo.tb_planing_status SET Status_ = 'F2*',Vender_Firm_Qty_ = @qty,Status_Ack_ = @statusAck,Vender_Firm_Date_ = @firmDate,Vender_Firm_Time_ = @firmTime  WHERE indexes_ = @indexes";

                                        SqlDataAdapter updateCmdF = new SqlDataAdapter();
                                        updateCmdF.UpdateCommand = new SqlCommand(checker, objConn);
                                        updateCmdF.UpdateCommand.Parameters.AddWithValue("@qty", valueBF[index + 13].ToString().Trim());
                                        // The new ack is the 10-character prefix with F2*
                                        // appended, for example prefix + "F2*".
                                        updateCmdF.UpdateCommand.Parameters.AddWithValue("@statusAck", AftU[5].ToString() + "F2*");
                                        updateCmdF.UpdateCommand.Parameters.AddWithValue("@firmDate", firmDate);
                                        updateCmdF.UpdateCommand.Parameters.AddWithValue("@firmTime", valueBF[index + 9].ToString().Trim());
                                        updateCmdF.UpdateCommand.Parameters.AddWithValue("@indexes", indexSA);
                                        updateCmdF.UpdateCommand.ExecuteNonQuery();

                                        // Copies the same ack to every plan row with this SA key
                                        // and sets F2Upload to 1.
                                        String uppp = "UPDATE dbo.tb_planing_plan SET StatusAck = @statusAck,F2Upload = 1 WHERE SAKey = @saKey";
                                        SqlDataAdapter updateCmdFp = new SqlDataAdapter();
                                        updateCmdFp.UpdateCommand = new SqlCommand(uppp, objConn);
                                        updateCmdFp.UpdateCommand.Parameters.AddWithValue("@statusAck", AftU[5].ToString() + "F2*");
                                        updateCmdFp.UpdateCommand.Parameters.AddWithValue("@saKey", AftU[0].ToString());
                                        updateCmdFp.UpdateCommand.ExecuteNonQuery();

                                        toret = 1;
                                    }
                                }
                            }
                            else
                            {
                                // Locked rows (QtyLk_ "1") skip the quantity comparison and always
                                // send the database quantity together with the MRP firm date.
                                SAP.Middleware.Connector.RfcDestination destination = SAP.Middleware.Connector.RfcDestinationManager.GetDestination(rfc);
                                SAP.Middleware.Connector.IRfcFunction GetScheduleShipTable = destination.Repository.CreateFunction("ZMMI009_7");

                                GetScheduleShipTable.SetValue("INSERT_OR_UPDATE", "U");
                                GetScheduleShipTable.SetValue("SA_KEY", AftU[0].ToString());
                                GetScheduleShipTable.SetValue("STATUS", "F2*");
                                GetScheduleShipTable.SetValue("VERSION", "2");
                                GetScheduleShipTable.SetValue("QUANTITY", valueBF[index + 13].ToString().Trim());
                                // The reschedule date is not considered on this branch.
                                GetScheduleShipTable.SetValue("UPDATE_DELIVERY_DATE_4_F2_STAR", valueBF[index + 10].ToString().Trim());
                                GetScheduleShipTable.SetValue("UPDATE_TIME_4_F2_STAR", valueBF[index + 9].ToString().Trim());
                                GetScheduleShipTable.SetValue("SCHEDULING_LINE", AftU[7].ToString());

                                GetScheduleShipTable.Invoke(destination);

                                IRfcTable pricingCon00 = GetScheduleShipTable.GetTable("SA_INFORMATION");

                                // Same success test and the same two database updates as the
                                // unlocked branch, except that the saved date is always the MRP
                                // firm date.
                                if (pricingCon00.RowCount > 0)
                                {
                                    //update tb in SAS Database

                                    String checker = "UPDATE dbo.tb_planing_status SET Status_ = 'F2*',Vender_Firm_Qty_ = @qty,Status_Ack_ = @statusAck,Vender_Firm_Date_ = @firmDate,Vender_Firm_Time_ = @firmTime  WHERE indexes_ = @indexes";
                                    SqlDataAdapter updateCmdF = new SqlDataAdapter();
                                    updateCmdF.UpdateCommand = new SqlCommand(checker, objConn);
                                    updateCmdF.UpdateCommand.Parameters.AddWithValue("@qty", valueBF[index + 13].ToString().Trim());
                                    updateCmdF.UpdateCommand.Parameters.AddWithValue("@statusAck", AftU[5].ToString() + "F2*");
                                    updateCmdF.UpdateCommand.Parameters.AddWithValue("@firmDate", valueBF[index + 10].ToString().Trim());
                                    updateCmdF.UpdateCommand.Parameters.AddWithValue("@firmTime", valueBF[index + 9].ToString().Trim());
                                    updateCmdF.UpdateCommand.Parameters.AddWithValue("@indexes", indexSA);
                                    updateCmdF.UpdateCommand.ExecuteNonQuery();

                                    String uppp = "UPDATE dbo.tb_planing_plan SET StatusAck = @statusAck,F2Upload = 1 WHERE SAKey = @saKey";
                                    SqlDataAdapter updateCmdFp = new SqlDataAdapter();
                                    updateCmdFp.UpdateCommand = new SqlCommand(uppp, objConn);
                                    updateCmdFp.UpdateCommand.Parameters.AddWithValue("@statusAck", AftU[5].ToString() + "F2*");
                                    updateCmdFp.UpdateCommand.Parameters.AddWithValue("@saKey", AftU[0].ToString());
                                    updateCmdFp.UpdateCommand.ExecuteNonQuery();

                                    toret = 1;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception, such as a bad index, a conversion failure or an RFC error, makes
                // the row count as failed.
                toret = 0;
            }

            return toret;
        }

        /// <summary>
        /// Compares a dd-MM-yyyy text with today's date by year, then month, then day. It returns 1
        /// when txtFrm is today or later, and 0 when it is earlier.
        /// </summary>
        private int E_CheckSysDate_FromTxtbox(String txtFrm)
        {
            String txtTo = System.DateTime.Now.ToString("dd-MM-yyyy");
            int toret = 1;

            int fromD = 0, toD = 0;

            // Each char is promoted to its character code. Since the digit codes share one offset,
            // these weighted sums keep the order of the real numbers.
            fromD = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + txtFrm[9];
            toD = (txtTo[6] * 1000) + (txtTo[7] * 100) + (txtTo[8] * 10) + txtTo[9];
            if (fromD > toD)
            {
                toret = 1;
            }
            else if (fromD < toD)
            {
                toret = 0;
            }
            else
            {
                fromD = (txtFrm[3] * 10) + txtFrm[4];
                toD = (txtTo[3] * 10) + txtTo[4];

                if (fromD > toD)
                {
                    toret = 1;
                }
                else if (fromD < toD)
                {
                    toret = 0;
                }
                else
                {
                    fromD = (txtFrm[0] * 10) + txtFrm[1];
                    toD = (txtTo[0] * 10) + txtTo[1];

                    // On equal year and month, the same day counts as not earlier and returns 1.
                    if (fromD >= toD)
                    {
                        toret = 1;
                    }
                    else if (fromD < toD)
                    {
                        toret = 0;
                    }
                }
            }

            return toret;
        }
          #endregion
    }
}
