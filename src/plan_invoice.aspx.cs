/*
 * Lists a vendor's planning rows that have status F2* and no invoice, lets the user download them
 * as an .xlsx workbook, and takes an edited copy back to record invoice numbers. The vendor, SA
 * number, item and date range all come from session values set before this page loads. Page_Load
 * checks the session, pads the item code and calls BindData_New to fill the repeater. On upload,
 * SetData_Prepare first re-runs the export query into valueBF as a flat snapshot. btnUpload_Click
 * then compares each uploaded row cell by cell against that snapshot and calls Update_SAP for rows
 * that match. Update_SAP needs valueBF filled and objConn already opened by btnUpload_Click.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using ClosedXML.Excel;
using System.IO;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using OfficeOpenXml;
using ClosedXML.Excel;

namespace edicenter
{
    public partial class plan_invoice : System.Web.UI.Page
    {

        /// <summary>
        /// Supplies the connection string (str_con) for every query on this page and the SAPConnect
        /// call that replaces rfc during upload.
        /// </summary>
        Function obj_new = new Function();
        #region "Property Page"

        /// <summary>
        /// Shared connection reassigned by BindData_New, SetData_Prepare and btnUpload_Click.
        /// Update_SAP opens nothing itself and runs its commands on whatever connection
        /// btnUpload_Click left open here.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();
        ArrayList dataSA = new ArrayList();
        public string flagFunc = "";
        String DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");
        ArrayList PercentDiv = new ArrayList();
        /// <summary>
        /// Only ever cleared and bound as an empty data source, to blank the repeater when a search
        /// finds no rows.
        /// </summary>
        ArrayList valueSH = new ArrayList();
        /// <summary>
        /// Flat snapshot of the export query, cellFirm values per row: row r, column c sits at r *
        /// cellFirm + c, so row 2, column 5 is at 2 * 19 + 5 = 43. Filled by SetData_Prepare and
        /// read by btnUpload_Click and Update_SAP within one postback.
        /// </summary>
        ArrayList valueBF = new ArrayList();

        /// <summary>
        /// Replaced by obj_new.SAPConnect just before the upload comparison loop starts.
        /// </summary>
        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();
        /// <summary>
        /// Created in code rather than declared in markup; used only as an in-memory grid to read
        /// the uploaded sheet's cell text. Its cells hold HTML-encoded text, and a blank cell holds
        /// "&amp;nbsp;".
        /// </summary>
        GridView GridView1 = new GridView();

        /// <summary>
        /// Column count of the export and snapshot query, FileNo_ through Invoice_. Index 18 is
        /// therefore Invoice_, the only column the upload may change.
        /// </summary>
        const int cellFirm = 19;

        #endregion

        #region "LOAD PAGE"

        /// <summary>
        /// โหลดเพจแรก ขึ้นก่อน
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {

            // Page_Load runs before any button handler on every request, so these controls start
            // hidden. BindData_New and SetData_Prepare show them again when rows exist.
            PercentDiv.Clear();
            btnDL.Visible = false;
            btnUpExcel.Visible = false;
            FileUpload1.Visible = false;
            btnUpload.Visible = false;

            try
            {
                // Records the DC query value in session alongside the flow marker before any
                // checks run.
                Session["session_flow"] = "plan_invoice";
                Session["refresh_plan_order"] = Request["DC"];

                // A missing DC parameter makes item_temp null, and the Length call below throws
                // into the catch that redirects.
                string item_temp = Request["DC"];
                // Left-pads the item code with zeros to five characters, so "12" becomes "00012".
                // Codes of five or more characters are left as they are.
                if (item_temp.Length < 5)
                {
                    string item_temp_add = "";
                    for (int a = 0; a < (5 - item_temp.Length); a++)
                    {
                        item_temp_add += "0";
                    }
                    item_temp = item_temp_add + item_temp;
                }
                // HTML-encoded because the value comes straight from the query string.
                lblItem.Text = HttpUtility.HtmlEncode(item_temp);

                // The padded code stored here is the @Item parameter for every query on this page,
                // so it must match Item_ exactly in that zero-padded form.
                Session["selectItem"] = item_temp;
                Session["selectItem"] = (string.IsNullOrEmpty(Session["selectItem"].ToString().Trim())) ? "" : Session["selectItem"].ToString().Trim();

                // The page is only populated when the upload flag is "1"; any other value sends
                // the user back to Default.aspx.
                if (Session["PagePlanUpload_item"] == "1")
                {

                    Session["VenderCF"] = "1";

                    // แปะรหัสชื่อ บริษัท 
                    for (int x = Convert.ToInt32(Session["numSANo"]), i = 0; i < x; i++)
                    {
                        if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + i.ToString() + "_0"].ToString()) == 0)
                        {
                            lblCompany.Text = (Session["valeSA" + i.ToString() + "_1"].ToString());
                            break;
                        }
                    }

                    lblVender.Text = Session["id_vender"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();

                    // Only the F2* event is handled on this page; any other value leaves lblEvent
                    // unchanged and the queries below empty.
                    if (Session["event_f"] == "F2*")
                    {
                        lblEvent.Text = "Insert invoice";

                    }

                    // dateStr and dateStp must be dd-MM-yyyy, because BindData_New and the other
                    // query methods cut them by fixed character positions.
                    lblDateFrm.Text = Session["dateStr"].ToString().Trim();
                    lblDateTo.Text = Session["dateStp"].ToString().Trim();

                    BindData_New();

                    Session["BackofVdSeq"] = "1";

                }
                else
                {
                    // กลับ หน้าหลัก
                    Response.Redirect("Default.aspx");
                }


            }
            catch
            {
                // กลับ หน้าหลัก
                Response.Redirect("Default.aspx");
            }


            // A "0" flag left by another request shows a one-time failure alert here and is reset
            // to "1" so it does not show again.
            if (Session["CheckMP_Confirm"].ToString() == "0")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }
            try
            {
                // Read only so that a missing USNAME session entry throws and falls into the catch
                // that redirects.
                String CheckHeader = Session["USNAME"].ToString();

                /// =================== สำหรับ ระดับ พนง. ========================
                if (Session["LEVELS"].ToString() == "0" && Session["TYPES"].ToString() == "P")
                {
                }
                else
                {
                    // กลับ หน้าหลัก
                    Response.Redirect("Default.aspx");
                }

            }
            catch
            {
                // กลับ หน้าหลัก
                Response.Redirect("Default.aspx");
            }
        }

        /// <summary>
        /// Because the script key is fixed to "MessageBox", only the first message registered
        /// during one request is shown; later calls on the same page are ignored by
        /// RegisterStartupScript.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            // Single quotes are backslash-escaped so the text stays inside the JavaScript
            // single-quoted string passed to alert.
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", @"\'") + "');", true);
        }

        #endregion

        #region "QUERY & EXECUTE COMMAND"

        protected void btnDL_Click(object sender, EventArgs e)
        {

            // Turns the session date from dd-MM-yyyy into yyyy-MM-dd for the SQL BETWEEN:
            // Substring(6) gives the year, Substring(3, 2) the month and Substring(0, 2) the day.
            string txtDateFrm = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            txtDateFrm += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            txtDateFrm += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string txtDateTo = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            txtDateTo += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            txtDateTo += Session["dateStp"].ToString().Trim().Substring(0, 2);

            string connectionstring = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            using (SqlConnection connection = new SqlConnection(obj_new.str_con()))
            {

                string strSql = "";

                // Builds the same query that SetData_Prepare uses, with the same column order. The
                // upload check depends on the workbook keeping exactly these 19 columns in this
                // order.
                if (Session["event_f"] == "F2*")
                {
                    // Returns rows with WorkOn_ = 1, status exactly F2*, a null Invoice_ and an
                    // MRP firm date inside the range. GROUP BY over every selected column
                    // collapses duplicate rows.
                    strSql = "SELECT indexes_ AS FileNo_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_,Invoice_ "
                          + "FROM dbo.tb_planing_status "
                          + "WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND Item_ = @Item "
                          + "AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrm AND @DateTo) AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND Invoice_ IS NULL "
                          + "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_,Invoice_  "
                          + "ORDER BY Item_,Sequence_,MRP_Firm_Date_";

                }
                
                using (SqlCommand cmd = new SqlCommand(strSql))
                {
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = connection;
                        // Parameters come from session values set by the earlier pages, and must
                        // equal the ones BindData_New used so the download matches what the
                        // repeater shows.
                        cmd.Parameters.AddWithValue("@VenderID", Convert.ToString(Session["id_vender"]).Trim());
                        cmd.Parameters.AddWithValue("@SANo", Convert.ToString(Session["selectSA"]));
                        cmd.Parameters.AddWithValue("@Item", Convert.ToString(Session["selectItem"]));
                        cmd.Parameters.AddWithValue("@DateFrm", txtDateFrm);
                        cmd.Parameters.AddWithValue("@DateTo", txtDateTo);
                        sda.SelectCommand = cmd;
                        using (DataTable dt = new DataTable())
                        {
                            sda.Fill(dt);
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                // ClosedXML writes the DataTable column names as the header row
                                // and each record below it, giving one sheet whose layout the
                                // upload later reads back.
                                wb.Worksheets.Add(dt, "Sheet1");
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                                // The file name carries both converted dates, so each downloaded
                                // file can be matched to the range it covers.
                                if (Session["event_f"] == "F2*") Response.AddHeader("content-disposition", "attachment;filename=SAS_Insert-invoice_" + txtDateFrm + "_to_" + txtDateTo + ".xlsx");

                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    wb.SaveAs(MyMemoryStream);
                                    MyMemoryStream.WriteTo(Response.OutputStream);
                                    Response.Flush();
                                    // Ends the response right after the workbook bytes, so no page
                                    // markup is appended to the download.
                                    Response.End();
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Fills the repeater from a live reader and sets the result count and button visibility.
        /// Called from Page_Load on every request and again after an upload, so rows that just
        /// received an invoice drop out through Invoice_ IS NULL.
        /// </summary>
        public void BindData_New()
        {

            myRepeater.Visible = true;


            string txtDateFrm = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            txtDateFrm += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            txtDateFrm += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string txtDateTo = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            txtDateTo += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            txtDateTo += Session["dateStp"].ToString().Trim().Substring(0, 2);

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            string strSql = "";

            if (Session["event_f"] == "F2*")
            {
                // The GROUP BY names every selected column, so it only removes exact duplicate
                // rows. This query selects Status_Modify_, QtyLk_ and the other underscored names
                // that the repeater helpers read.
                strSql = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,Invoice_ "
                      + "FROM dbo.tb_planing_status "
                      + "WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND Item_ = @Item AND WorkOn_ = 1 "
                      + "AND (MRP_Firm_Date_ BETWEEN @DateFrm AND @DateTo) AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND Invoice_ IS NULL "
                      + "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,Invoice_ "
                      + "ORDER BY Item_,Sequence_,MRP_Firm_Date_";

            }

            objCmd = new SqlCommand(strSql, objConn);
            objCmd.Parameters.AddWithValue("@VenderID", Convert.ToString(Session["id_vender"]).Trim());
            objCmd.Parameters.AddWithValue("@SANo", Convert.ToString(Session["selectSA"]));
            objCmd.Parameters.AddWithValue("@Item", Convert.ToString(Session["selectItem"]));
            objCmd.Parameters.AddWithValue("@DateFrm", txtDateFrm);
            objCmd.Parameters.AddWithValue("@DateTo", txtDateTo);
            SqlDataReader dr = objCmd.ExecuteReader();

            // The repeater reads every record during DataBind, so the reader can be closed right
            // after it.
            myRepeater.DataSource = dr;
            myRepeater.DataBind();

            dr.Close();
            dr = null;
            objConn.Close();

            // Items.Count after DataBind is the number of rows returned, and it decides whether
            // the download and upload buttons appear.
            lblResultSearch.Text = "พบ " + System.Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";
            if (myRepeater.Items.Count > 0)
            {
                btnDL.Visible = true;

                if (Session["event_f"] == "F2*")
                {
                    btnUpExcel.Visible = true;
                }
            }
            else
            {
                btnDL.Visible = false;

                btnUpExcel.Visible = false;
                FileUpload1.Visible = false;
                btnUpload.Visible = false;

                lblResultSearch.Text = "พบ 0 ข้อมูล";

                // set repeat blank
                valueSH.Clear();
                // Binding an empty list clears any items the repeater still holds from its earlier
                // state.
                this.myRepeater.DataSource = this.valueSH;
                this.myRepeater.DataBind();
            }

        }

        /// <summary>
        /// Splits text of the form "A-B-C" on its first two dashes and returns the trimmed part:
        /// flag 0 gives C, flag 1 gives B, and any other flag gives A.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string ret = "";
            int byday, bynight;
            byday = dat.IndexOf("-", 0);
            bynight = dat.IndexOf("-", byday + 1);
            if (flag == 0) ret = dat.Substring(bynight + 1).Trim();
            else if (flag == 1) ret = dat.Substring(byday + 1, bynight - (byday + 1)).Trim();
            else ret = dat.Substring(0, byday).Trim();

            return ret;
        }

        /// <summary>
        /// Compares two dd-MM-yyyy strings and returns 0 only when txtFrm is strictly later; equal
        /// dates return 1. The sums use character codes rather than digit values, which still
        /// orders correctly. Each code is the digit plus 48, so the year sum is 48 * 1111 plus the
        /// true year for both sides. The constant cancels in the comparison.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            // return 0 <==== for txtFrm > txtTo
            int ret = 1, yearFrm = 0, yearTo = 0;
            yearFrm = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + (txtFrm[9]);
            yearTo = (txtTo[6] * 1000) + (txtTo[7] * 100) + (txtTo[8] * 10) + (txtTo[9]);

            if (yearFrm > yearTo) { ret = 0; }           // year
            else if (yearFrm < yearTo) { ret = 1; }
            else
            {

                // yearFrm and yearTo are reused for the month, positions 3 and 4, which are
                // compared only when the years are equal.
                yearFrm = (txtFrm[3] * 10) + (txtFrm[4]);
                yearTo = (txtTo[3] * 10) + (txtTo[4]);

                if (yearFrm > yearTo) { ret = 0; }      // month
                else if (yearFrm < yearTo) { ret = 1; }
                else
                {

                    // The day, positions 0 and 1, is compared only when year and month are equal.
                    yearFrm = (txtFrm[0] * 10) + (txtFrm[1]);
                    yearTo = (txtTo[0] * 10) + (txtTo[1]);

                    if (yearFrm > yearTo) { ret = 0; }     // day
                    else if (yearFrm < yearTo) { ret = 1; }
                }

            }

            return ret;
        }

        #endregion

        #region "Repeater"

        /// <summary>
        /// DataBinder.Eval throws when the named field is missing, so the catch retries with the
        /// underscored column name. Rows from BindData_New carry Status_Modify_, so for them the
        /// catch path gives the answer. A value of "0" yields "hidden" and anything else yields
        /// "button".
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            string ret = "button";
            try
            {
                String StatusPurch = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));
                if (StatusPurch == "0") { ret = "hidden"; }
            }
            catch
            {
                String StatusPurch = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));
                if (StatusPurch == "0") { ret = "hidden"; }
            }
            return ret;

        }

        /// <summary>
        /// Returns "button" only for a status that contains F2 but neither F2* nor W. Rows from
        /// BindData_New all have status F2*, so for them the result is "hidden".
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            string ret = "hidden";
            try
            {
                String Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if (!Status.Contains("W") && !Status.Contains("F2*") && Status.Contains("F2"))
                {
                    ret = "button";
                }
            }
            catch
            {
            }
            return ret;

        }

        /// <summary>
        /// StatusAck and the F1Upload and F2Upload fields are not in this page's query, so Eval
        /// throws and the catch path maps Status_ instead. There, exact F2 gives "Wait Vender
        /// Confirm" and exact F2* gives "OK".
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            string ret = "";
            try
            {
                String StatusAck = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                String F1Upload = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                String F2Upload = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();

                // The branch order matters: each test excludes the starred form explicitly,
                // because "F1*" also contains "F1" and "F2*" also contains "F2".
                if (!StatusAck.Contains("F0") && StatusAck.Contains("F1") && !StatusAck.Contains("F1*") && !F1Upload.Contains("1")) // รายการ พขร. ที่ ไม่ตัด F1
                { ret = "Wait MP Release"; }
                else if (!StatusAck.Contains("F0") && StatusAck.Contains("F1") && !StatusAck.Contains("F1*") && F1Upload.Contains("1")) // รายการ พขร. ที่ ไม่ตัด F1* ไป SAP แล้ว
                { ret = "Wait MNGRMP Approve"; }
                else if (!StatusAck.Contains("F0") && StatusAck.Contains("F1*") && F2Upload.Contains("1")) // รายการ พขร. ที่ ไม่ตัด F1* ไป SAP แล้ว
                { ret = "Wait MP Firm(SAP)"; }

                else if (StatusAck.Contains("F2") && !StatusAck.Contains("F2*")) // รายการที่ F2
                { ret = "Wait Vender Confirm"; }
                else if (StatusAck.Contains("FCMP")) // รายการที่ ถูกยกเลิกโดยฌีมจัดซื้อ
                { ret = "MP Cancel"; }
                else if (StatusAck.Contains("FCMG")) // รายการที่ ถูกยกเลิกโดยผู้จัดการฌีมจัดซื้อ
                { ret = "MNGRMP Cancel"; }
                else if (StatusAck.Contains("F2*")) // รายการ กำหนดส่ง
                { ret = "OK"; }
            }
            catch
            {
                // Fallback mapping on Status_: an exact F2 or F2* match, or FCMP or FCVD anywhere
                // in the text. Any other status returns an empty string.
                String StatusPurch = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if (StatusPurch == "F2")  // รายการที่ F2
                { ret = "Wait Vender Confirm"; }
                else if (StatusPurch.Contains("FCMP")) // รายการที่ ถูกยกเลิกโดยฌีมจัดซื้อ
                { ret = "MP Cancel"; }
                else if (StatusPurch.Contains("FCVD")) // รายการที่ ถูกยกเลิกโดยผู้ขาย
                { ret = "Vender Cancel"; }
                else if (StatusPurch == "F2*") // รายการที่ F2*
                { ret = "OK"; }
            }

            return ret;

        }

        /// <summary>
        /// func picks the column to display, from 0 to 16; any other value returns an empty string.
        /// The try block uses short field names, and when one is missing Eval throws and the catch
        /// repeats the lookup with the underscored names from BindData_New.
        /// </summary>
        protected static string Text_CheckColumn(int func, string eventF, object dataItem)
        {
            string ret = "";
            try
            {

                if (func == 0) { ret = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim(); }
                if (func == 1) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim(); }
                if (func == 2) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim(); }
                if (func == 3)
                {
                    string DateTemp = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                    // Reorders text shaped like yyyy-MM-dd into dd-MM-yyyy: the day from the last
                    // two characters, the month from positions 5 and 6, and the year from the
                    // first four.
                    ret = DateTemp.Substring(DateTemp.Length - 2) + "-" + DateTemp.Substring(5, 2) + "-" + DateTemp.Substring(0, 4);
                }

                if (func == 4) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim(); }

                // Adds thousands separators to the part before the decimal point and keeps the
                // fraction as it is.
                if (func == 5)
                {
                    // qty
                    ret = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();

                    string temp = "", temp2 = "";
                    int count = 0;

                    // Only the whole-number part is grouped; the fraction starting at the first
                    // "." is added back unchanged at the end.
                    if (ret.IndexOf(".", 0) != -1)
                    {
                        temp = ret.Substring(0, ret.IndexOf(".", 0));
                    }
                    else
                    {
                        temp = ret;
                    }

                    count = 0;
                    char[] tempChar = temp.ToCharArray();
                    temp2 = "";
                    // The digits are copied from right to left with a comma after every third one
                    // unless it is the leftmost. For "1234567" this builds "765,432,1", which the
                    // next loop reverses to "1,234,567".
                    for (int z = temp.Length - 1; z >= 0; z--)
                    {

                        count++;

                        temp2 += tempChar[z].ToString();

                        if (z != 0)
                        {
                            if (count % 3 == 0)
                            {
                                temp2 += ",";
                            }
                        }
                    }
                    temp = "";

                    for (int z = temp2.Length - 1; z >= 0; z--)
                    {
                        temp += temp2[z].ToString();
                    }


                    if (ret.IndexOf(".", 0) != -1)
                    {
                        ret = temp + ret.Substring(ret.IndexOf(".", 0));
                    }
                    else
                    {
                        ret = temp;
                    }
                }

                if (func == 6) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim(); }
                if (func == 7) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim(); }

                // shot
                if (func == 8) { ret = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim(); }

                // The MRP firm time is shown only for F2 and F2* events; other events leave the
                // cell empty.
                if (func == 9) { if (eventF == "F2" || eventF == "F2*") { ret = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim(); } }
                if (func == 10) { ret = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim(); }
                if (func == 11) { ret = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim(); }
                if (func == 12) { ret = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim(); }
                if (func == 13) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim(); }
                if (func == 14) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim(); }
                if (func == 15)
                {
                    string DateTemp = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                    ret = DateTemp.Substring(DateTemp.Length - 2) + "-" + DateTemp.Substring(5, 2) + "-" + DateTemp.Substring(0, 4);
                }
                if (func == 16) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim(); }

            }
            catch
            {

                if (func == 0) { ret = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim(); }
                if (func == 1) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim(); }
                if (func == 2) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim(); }
                if (func == 3)
                {
                    string DateTemp = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                    // Same yyyy-MM-dd to dd-MM-yyyy reordering, on the underscored MRP_Firm_Date_
                    // column.
                    ret = DateTemp.Substring(DateTemp.Length - 2) + "-" + DateTemp.Substring(5, 2) + "-" + DateTemp.Substring(0, 4);
                }

                if (func == 4) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim(); }

                if (func == 5)
                {

                    // qty
                    ret = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();

                    string temp = "", temp2 = "";
                    int count = 0;

                    if (ret.IndexOf(".", 0) != -1)
                    {
                        temp = ret.Substring(0, ret.IndexOf(".", 0));
                    }
                    else
                    {
                        temp = ret;
                    }

                    count = 0;
                    char[] tempChar = temp.ToCharArray();
                    temp2 = "";
                    for (int z = temp.Length - 1; z >= 0; z--)
                    {

                        count++;

                        temp2 += tempChar[z].ToString();

                        if (z != 0)
                        {
                            if (count % 3 == 0)
                            {
                                temp2 += ",";
                            }
                        }
                    }
                    temp = "";

                    for (int z = temp2.Length - 1; z >= 0; z--)
                    {
                        temp += temp2[z].ToString();
                    }


                    if (ret.IndexOf(".", 0) != -1)
                    {
                        ret = temp + ret.Substring(ret.IndexOf(".", 0));
                    }
                    else
                    {
                        ret = temp;
                    }

                }

                if (func == 6) { ret = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim(); }
                if (func == 7) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim(); }

                // shot
                if (func == 8) { ret = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim(); }

                if (func == 9) { if (eventF == "F2" || eventF == "F2*") { ret = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim(); } }
                if (func == 10) { ret = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim(); }
                if (func == 11) { ret = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim(); }
                if (func == 12) { ret = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim(); }
                if (func == 13) { ret = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim(); }
                // In this fallback path, columns 14, 15 and 16 are passed through the same
                // digit-grouping routine as func 5, applied to their raw text.
                if (func == 14)
                {
                    ret = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();

                    string whole = "", reversed = "";
                    int digits = 0;

                    if (ret.IndexOf(".", 0) != -1)
                    {
                        whole = ret.Substring(0, ret.IndexOf(".", 0));
                    }
                    else
                    {
                        whole = ret;
                    }

                    char[] wholeChar = whole.ToCharArray();
                    for (int z = whole.Length - 1; z >= 0; z--)
                    {
                        digits++;
                        reversed += wholeChar[z].ToString();

                        // Same rule as the earlier loop: a comma after every third character
                        // counted from the right, never before the leftmost one.
                        if (z != 0 && digits % 3 == 0)
                        {
                            reversed += ",";
                        }
                    }
                    whole = "";

                    for (int z = reversed.Length - 1; z >= 0; z--)
                    {
                        whole += reversed[z].ToString();
                    }

                    if (ret.IndexOf(".", 0) != -1)
                    {
                        ret = whole + ret.Substring(ret.IndexOf(".", 0));
                    }
                    else
                    {
                        ret = whole;
                    }
                }
                if (func == 15)
                {
                    ret = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();

                    string whole = "", reversed = "";
                    int digits = 0;

                    if (ret.IndexOf(".", 0) != -1)
                    {
                        whole = ret.Substring(0, ret.IndexOf(".", 0));
                    }
                    else
                    {
                        whole = ret;
                    }

                    char[] wholeChar = whole.ToCharArray();
                    for (int z = whole.Length - 1; z >= 0; z--)
                    {
                        digits++;
                        reversed += wholeChar[z].ToString();

                        if (z != 0 && digits % 3 == 0)
                        {
                            reversed += ",";
                        }
                    }
                    whole = "";

                    for (int z = reversed.Length - 1; z >= 0; z--)
                    {
                        whole += reversed[z].ToString();
                    }

                    if (ret.IndexOf(".", 0) != -1)
                    {
                        ret = whole + ret.Substring(ret.IndexOf(".", 0));
                    }
                    else
                    {
                        ret = whole;
                    }
                }
                if (func == 16)
                {
                    ret = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

                    string whole = "", reversed = "";
                    int digits = 0;

                    if (ret.IndexOf(".", 0) != -1)
                    {
                        whole = ret.Substring(0, ret.IndexOf(".", 0));
                    }
                    else
                    {
                        whole = ret;
                    }

                    char[] wholeChar = whole.ToCharArray();
                    for (int z = whole.Length - 1; z >= 0; z--)
                    {
                        digits++;
                        reversed += wholeChar[z].ToString();

                        if (z != 0 && digits % 3 == 0)
                        {
                            reversed += ",";
                        }
                    }
                    whole = "";

                    for (int z = reversed.Length - 1; z >= 0; z--)
                    {
                        whole += reversed[z].ToString();
                    }

                    if (ret.IndexOf(".", 0) != -1)
                    {
                        ret = whole + ret.Substring(ret.IndexOf(".", 0));
                    }
                    else
                    {
                        ret = whole;
                    }
                }
            }

            return ret;

        }

        /// <summary>
        /// Returns the fixed label "MF" for every row; dataItem is not read.
        /// </summary>
        protected static string Text_CheckModify(object dataItem)
        {
            string ret = "MF";

            return ret;
        }

        /// <summary>
        /// Row key for the markup, from indexes or, when that field is missing, from indexes_.
        /// Value_ID_DIV below returns the same value.
        /// </summary>
        protected static string ID_indexes(object dataItem)
        {
            string ret = "";
            try
            {
                ret = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                ret = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }

            return ret;
        }

        protected static string Value_ID_DIV(object dataItem)
        {
            string ret = "";
            try
            {
                ret = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                ret = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }
            return ret;
        }

        /// <summary>
        /// Shows the MRP firm time while the row is F2 and the vendor firm time once it is F2*.
        /// Other statuses, or a missing column, give an empty string.
        /// </summary>
        protected static string Value_TxtTime(object dataItem)
        {
            string ret = "";

            try
            {
                string Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                string mrp_firm_time_ = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                string vender_firm_time_ = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();

                if (Status == "F2")
                {
                    ret = mrp_firm_time_;
                }
                else if (Status == "F2*")
                {
                    ret = vender_firm_time_;
                }
            }
            catch
            {
            }

            return ret;
        }

        protected static string Value_TxtDate(object dataItem)
        {
            string ret = "";
            try
            {
                string Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                string mrp_firm_date_ = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                string vender_firm_date_ = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();

                // Chooses the MRP or the vendor firm date by status, as Value_TxtTime does, and
                // reorders yyyy-MM-dd into dd-MM-yyyy. A date string too short for the substrings
                // throws and leaves the result empty.
                if (Status == "F2") ret = mrp_firm_date_.Substring(mrp_firm_date_.Length - 2) + "-" + mrp_firm_date_.Substring(5, 2) + "-" + mrp_firm_date_.Substring(0, 4);
                else if (Status == "F2*") ret = vender_firm_date_.Substring(vender_firm_date_.Length - 2) + "-" + vender_firm_date_.Substring(5, 2) + "-" + vender_firm_date_.Substring(0, 4);
            }
            catch
            {
            }

            return ret;
        }

        /// <summary>
        /// Chooses the MRP or the vendor firm quantity by status, as the two methods above do, and
        /// returns it without digit grouping.
        /// </summary>
        protected static string Value_TxtQty(object dataItem)
        {
            string ret = "";
            try
            {
                string Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                string mrp_firm_qty_ = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                string vender_firm_qty_ = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

                if (Status == "F2")
                {
                    ret = mrp_firm_qty_;
                }
                else if (Status == "F2*")
                {
                    ret = vender_firm_qty_;
                }
            }
            catch
            {
            }

            return ret;
        }

        /// <summary>
        /// Returns attribute text for the markup: readonly='' by default, and an empty string,
        /// leaving the field editable, only for an F2 row.
        /// </summary>
        protected static string ReadOnly_TxtQty(object dataItem)
        {
            string ret = "readonly=''";
            try
            {
                string Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if (Status == "F2")
                {
                    ret = "";
                }
            }
            catch
            {
            }

            return ret;
        }

        /// <summary>
        /// Time and date fields become editable only when the row is F2 and QtyLk_ is "1"; every
        /// other case, including a lookup failure, keeps readonly=''.
        /// </summary>
        protected static string ReadOnly_TimeDate(object dataItem)
        {
            string ret = "readonly=''";
            try
            {
                string Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if (Status == "F2")
                {
                    string Qtylk = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();

                    if (Qtylk == "1") ret = "";
                }
            }
            catch
            {
            }

            return ret;
        }


        #endregion

        //= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = =

        #region "Upload Excel"

        protected void btnUpExcel_Click(object sender, EventArgs e)
        {
            // Shows the file picker and its upload button when they are hidden, and hides them
            // when they are shown.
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

        //= = = เอามา เช็ค ว่า ตรงกับ หลังบ้าน ไหม
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            // Clears any grid left over from earlier use before the new workbook is read into it.
            GridView1.DataSource = null;
            GridView1.DataBind();

            if (FileUpload1.HasFile)
            {

                ArrayList ErrorValue = new ArrayList();

                try
                {
                    // The extension test is exact and case-sensitive, so only names ending in
                    // lower-case ".xlsx" are processed.
                    if (Path.GetExtension(FileUpload1.FileName) == ".xlsx")
                    {
                        // Takes a fresh snapshot of the rows still waiting for an invoice. A
                        // return of 0 means no rows, and then the workbook is not read at all.
                        int ck_set = SetData_Prepare();
                        if (ck_set != 0)
                        {
                            var package = new ExcelPackage(FileUpload1.FileContent);

                            // Loads the uploaded sheet into the in-memory grid so each cell can be
                            // read as rendered text.
                            GridView1.DataSource = package.ToDataTable();
                            GridView1.DataBind();

                            // เช็ค ความสัมพันธ์ ของ Index table ด้วย

                            if (GridView1.Rows.Count == (valueBF.Count / cellFirm))
                            {

                                // rfc is replaced before the loop, and objConn is opened here for
                                // Update_SAP to use for every row.
                                rfc = obj_new.SAPConnect(rfc);

                                objConn = new SqlConnection(obj_new.str_con());
                                objConn.Open();

                                //= = = check in GridView1

                                for (int i = 0; i < GridView1.Rows.Count; i++)
                                {
                                    // Columns are checked in ascending order, so the invoice
                                    // column, 18, is reached only after columns 0 to 17 have all
                                    // matched. Setting j to cellFirm ends the row, so a row is
                                    // added to ErrorValue at most once and a mismatched row is
                                    // never updated.
                                    for (int j = 0; j < cellFirm; j++)
                                    {
                                        if (j == 18) // column set to Invoice_ save on DB
                                        {
                                            // A GridView renders an empty cell's text as "&nbsp;",
                                            // so that string means the cell was blank.
                                            if (string.Compare(GridView1.Rows[i].Cells[j].Text.Trim(), "&nbsp;") != 0)
                                            {
                                                // i * cellFirm is the snapshot offset of the row's
                                                // first value, its FileNo_, which Update_SAP uses to
                                                // find the database row. A result of 0 marks the row
                                                // as failed.
                                                int objSet = Update_SAP(i * cellFirm);
                                                if (objSet == 0)
                                                {
                                                    ErrorValue.Add(i * cellFirm); //เก็บ indexes_
                                                    j = cellFirm;
                                                }
                                            }
                                            else
                                            {
                                                // A blank invoice cell counts as an error for that
                                                // row.
                                                ErrorValue.Add(i * cellFirm); //เก็บ indexes_
                                                j = cellFirm;
                                            }
                                        }
                                        else
                                        {
                                            if (string.Compare(GridView1.Rows[i].Cells[j].Text.Trim(), "&nbsp;") != 0)
                                            {
                                                // Cell text is HTML-decoded before comparing,
                                                // because the grid holds encoded text. It must equal
                                                // the snapshot value's ToString form exactly,
                                                // including number and date formatting.
                                                if (string.Compare(HttpUtility.HtmlDecode(GridView1.Rows[i].Cells[j].Text.Trim()), valueBF[(i * cellFirm) + j].ToString().Trim()) != 0)
                                                {
                                                    ErrorValue.Add(i * cellFirm); //เก็บ indexes_
                                                    j = cellFirm;
                                                }
                                            }
                                            else
                                            {
                                                // A blank workbook cell is accepted only when the
                                                // database value is also empty, as a null Invoice_
                                                // or other DBNull field is.
                                                if (!string.IsNullOrEmpty(valueBF[(i * cellFirm) + j].ToString().Trim()))
                                                {
                                                    ErrorValue.Add(i * cellFirm); //เก็บ indexes_
                                                    j = cellFirm;
                                                }
                                            }
                                        }
                                    }
                                }
                                //== = = =  end loop
                                objConn.Close();

                            }
                            else
                            {
                                ShowMessage("error ไม่สามารถอัพโหลดไฟล์ได้ เนื่องจากจำนวนแถวของข้อมูลไม่ตรงกัน", this.Page);
                            }
                        }

                        // Reports how many rows were rejected. Rows that were updated do not
                        // appear in the count.
                        if (ErrorValue.Count > 0)
                        {
                            string txt_Alert = "Error มีจำนวน " + ErrorValue.Count.ToString() + " รายการนี้ที่ไม่สามารถทำรายการได้";
                            ShowMessage(txt_Alert, this.Page);
                        }

                        // Rebinding re-runs the list query, so rows that now have an invoice fall
                        // out of the repeater.
                        BindData_New();
                    }
                    else
                    {
                        ShowMessage("ชนิดไฟล์ที่อัพโหลดต้องเป็น Excel เวอร์ชั่น 2007 ขึ้นไป", this.Page);
                    }
                }
                catch
                {
                    // Closing here releases the connection opened for the loop when any step,
                    // including Update_SAP's caller loop, throws.
                    objConn.Close();
                    ShowMessage("อัพโหลดไฟล์ไม่สำเร็จ โปรดลองใหม่อีกครั้ง", this.Page);
                }

            }
            else
            {
                ShowMessage("คลิกปุ่ม Browse เพื่อเลือกไฟล์อัพโหลดยืนยัน", this.Page);
            }

        }

        //= = = function รวม

        //= = = เอามา เป็น Backup
        private int SetData_Prepare()
        {
            // Refills valueBF with the same query and column order as the download, so each
            // workbook cell lines up with a snapshot value. It must run before the comparison loop
            // and Update_SAP, which both index into valueBF.
            int ret = 0;

            valueBF.Clear();
            
            // set DateFelement
            string txtDateFrm = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            txtDateFrm += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            txtDateFrm += Session["dateStr"].ToString().Trim().Substring(0, 2);

            string txtDateTo = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            txtDateTo += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            txtDateTo += Session["dateStp"].ToString().Trim().Substring(0, 2);

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            string strSql = "SELECT indexes_ AS FileNo_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_,Invoice_ "
                   + "FROM dbo.tb_planing_status "
                   + "WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND Item_ = @Item "
                   + "AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrm AND @DateTo) AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND Invoice_ IS NULL "
                   + "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_,Invoice_  "
                   + "ORDER BY Item_,Sequence_,MRP_Firm_Date_";


            SqlCommand objCmd = new SqlCommand(strSql, objConn);
            objCmd.Parameters.AddWithValue("@VenderID", Convert.ToString(Session["id_vender"]).Trim());
            objCmd.Parameters.AddWithValue("@SANo", Convert.ToString(Session["selectSA"]));
            objCmd.Parameters.AddWithValue("@Item", Convert.ToString(Session["selectItem"]));
            objCmd.Parameters.AddWithValue("@DateFrm", txtDateFrm);
            objCmd.Parameters.AddWithValue("@DateTo", txtDateTo);
            SqlDataReader dr = objCmd.ExecuteReader();

            while (dr.Read())
            {
                // = = get in database
                for (int j = 0; j < cellFirm; j++)
                    valueBF.Add(dr[j]);
            }
            dr.Close();
            objConn.Close();

            // Shows the upload controls again, since Page_Load hid them on this request, and
            // returns 1 when there is at least one row. With none it alerts and returns 0.
            if (valueBF.Count > 0)
            {
                FileUpload1.Visible = true;
                btnUpload.Visible = true;
                ret = 1;
            }
            else
            {
                FileUpload1.Visible = false;
                btnUpload.Visible = false;
                ShowMessage("ไม่มีรายการใดให้ Insert invoice", this.Page);
            }

            return ret;
        }

        /// <summary>
        /// Writes the invoice from the grid row at index / cellFirm, so index 38 means row 2, to
        /// both planning tables. It returns 1 only when both updates ran. The caller must have
        /// opened objConn, and valueBF[index] must hold that row's FileNo_.
        /// </summary>
        private int Update_SAP(int index)
        {
            int ret = 0;

            int Pass = 1;
            int Flag = 0;

            try
            {
                int forI = index / cellFirm;

                int forJ = 18; // column set Invoice_ save on DB

                // Column 18 holds Invoice_, and its grid text is decoded back to the entered value
                // before use; an empty result skips the update and returns 0.
                String getValCol = HttpUtility.HtmlDecode(GridView1.Rows[forI].Cells[forJ].Text.Trim());

                if (!string.IsNullOrEmpty(getValCol))
                {
                    // หา SAKey_ ใน DB
                    string getIndex = valueBF[index].ToString().Trim();
                    // FileNo_ in the export is indexes_, so the snapshot's first value of the row
                    // finds its SAKey_.
                    string strSql = "SELECT SAKey_ FROM dbo.tb_planing_status WHERE indexes_ = @indexes";
                    SqlCommand objCmd = new SqlCommand(strSql, objConn);
                    objCmd.Parameters.AddWithValue("@indexes", getIndex);
                    SqlDataReader dr = objCmd.ExecuteReader();

                    ArrayList dbValue = new ArrayList();
                    while (dr.Read())
                    {
                        dbValue.Add(dr[0]);
                    }
                    // The reader is closed before the updates because the same connection cannot
                    // run another command while a reader is open on it.
                    dr.Close();

                    // When no matching indexes_ row is found, nothing is written and the row
                    // counts as an error.
                    if (dbValue.Count > 0)
                    {
                        string strSql_Update = "UPDATE dbo.tb_planing_status SET Invoice_ = @Invoice  WHERE indexes_ = @indexes";
                        SqlDataAdapter Update = new SqlDataAdapter();
                        Update.UpdateCommand = new SqlCommand(strSql_Update, objConn);
                        Update.UpdateCommand.Parameters.AddWithValue("@Invoice", getValCol);
                        Update.UpdateCommand.Parameters.AddWithValue("@indexes", getIndex);
                        // The two updates run separately on objConn. If the second one throws, the
                        // first has already been applied and the method still returns 0.
                        Update.UpdateCommand.ExecuteNonQuery();

                        string strSql_Update2nd = "UPDATE dbo.tb_planing_plan SET Invoice = @Invoice WHERE SAKey = @SAKey";
                        SqlDataAdapter Update2nd = new SqlDataAdapter();
                        Update2nd.UpdateCommand = new SqlCommand(strSql_Update2nd, objConn);
                        Update2nd.UpdateCommand.Parameters.AddWithValue("@Invoice", getValCol);
                        // Only the first SAKey_ found is used to update tb_planing_plan.
                        Update2nd.UpdateCommand.Parameters.AddWithValue("@SAKey", dbValue[0].ToString().Trim());
                        Update2nd.UpdateCommand.ExecuteNonQuery();

                        ret = 1;
                    }
                }


            }
            catch
            {
                ret = 0;
            }

            return ret;
        }

        #endregion

    }
}
