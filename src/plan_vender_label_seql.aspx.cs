using SAP.Middleware.Connector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ClosedXML.Excel;
using System.Configuration;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;

namespace edicenter
{
    public partial class plan_vender_labe_seql : System.Web.UI.Page
    {
        //กำหนดการเข้าถึง DB ด้วย Function
        Function obj_new = new Function();

        // การเรียกใช้ Class SqlConnection, SqlCommand
        SqlConnection objConn = new SqlConnection();
        /// <summary>
        /// BindData_New replaces this command and objConn on every call and closes the connection
        /// after binding, so neither carries state from one method to another.
        /// </summary>
        SqlCommand objCmd = new SqlCommand();


        ArrayList dataSA = new ArrayList();
        /// <summary>
        /// Locations collected through SaveLocation, index-aligned with dataMRP; CheckLocation
        /// reads entry i of both lists together, so this list must be at least as long as dataMRP.
        /// </summary>
        ArrayList dataLocat = new ArrayList();
        /// <summary>
        /// MRP controls collected through SaveMRPControl. Page fields start fresh on every request,
        /// so a click handler sees only what was collected during the same request's Page_Load
        /// binding.
        /// </summary>
        ArrayList dataMRP = new ArrayList();
        public string flagFunc = "";
        public int bfUpAll = 0;

        string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");

        /// <summary>
        /// SAP connection settings: each PDF handler passes this to obj_new.SAPConnect, keeps the
        /// returned object and hands it to obj_new.CheckVersion for every file name it builds.
        /// </summary>
        RfcConfigParameters rfc = new RfcConfigParameters();

        /// <summary>
        /// Runs on every request, postbacks included, because there is no IsPostBack test, so the
        /// repeater is rebound and the MRP and location lists are refilled before any button
        /// handler reads them. Any exception in the first block sends the user to Default.aspx.
        /// That includes a missing DC value, a DC shorter than fourteen characters or an absent
        /// session key.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // All four download buttons start hidden on each request; BindData_New turns them back
            // on only when the query returns at least one row.
            int s = 0; bfUpAll = 0; btnDLAll.Visible = false; btnDLSH.Visible = false; btnDLLB.Visible = false; btnDLCommon.Visible = false;

            try
            {
                Session["session_flow"] = "plan_vender_label_seql";

                // DC carries the ship date and time as yyyyMMddHHmmss followed by a round suffix;
                // the raw value is also kept under refresh_plan_upload.
                Session["refresh_plan_upload"] = Request["DC"].ToString();

                string rndStr = Request["DC"].ToString();

                // ShipDate in session becomes yyyy-MM-dd, the form the SQL parameters expect:
                // characters 0 to 3 are the year, 4 to 5 the month, 6 to 7 the day. The PDF
                // handlers later slice this string at positions 2, 5 and 8, so the dash layout has
                // to stay as it is.
                Session["ShipDate"] = rndStr.Substring(0, 4) + "-" + rndStr.Substring(4, 2) + "-" + rndStr.Substring(6, 2);
                // Display form dd - MM - yyyy; because the left operand is already a string, each
                // char is appended as text rather than added as a number.
                string ShipDate = rndStr.Substring(6, 2) + ' ' + '-' + ' ' + rndStr.Substring(4, 2) + ' ' + '-' + ' ' + rndStr.Substring(0, 4);

                // Characters 8 to 13 give HH:mm:ss; the queries match stored times that begin with
                // this value, and the file names use it with the colons removed.
                Session["ShipTime"] = rndStr.Substring(8, 2) + ":" + rndStr.Substring(10, 2) + ":" + rndStr.Substring(12, 2);
                string ShipTime = rndStr.Substring(8, 2) + ":" + rndStr.Substring(10, 2) + ":" + rndStr.Substring(12, 2);

                // Everything after the fourteenth character is the round, shown only in lblRound.
                string ShipF = rndStr.Substring(14);
                // The page only shows data when session PagePlanUpload_item is "1"; otherwise it
                // redirects to Default.aspx.
                if (Session["PagePlanUpload_item"] == "1")
                {
                    // Each of these session keys must exist; a missing one makes ToString throw,
                    // and the catch below redirects.
                    lblCompany.Text = Session["lblCompany"].ToString();

                    lblVender.Text = Session["id_vender"].ToString().Trim();

                    lblSANo.Text = Session["selectSA"].ToString();

                    // FA shows Release, F1 MP Forecast, F2 MP Firm, and any other value Vender
                    // Firm. The same event_f value decides which query BindData_New and
                    // btnDLAll_Click run.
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

                    // Text taken from the query value is HTML-encoded before it goes into the
                    // labels.
                    lblRound.Text = "Round: " + HttpUtility.HtmlEncode(ShipF.ToString());
                    lblDate.Text = HttpUtility.HtmlEncode(ShipDate);
                    lblTime.Text = HttpUtility.HtmlEncode(ShipTime);

                    // Loads the rows and resets the MRP and location lists; it needs id_vender,
                    // selectSA, ShipDate, ShipTime and event_f in session.
                    BindData_New();

                    // The shown selection, the session date range and the event are copied into
                    // the bf_ keys; dateStr and dateStp must exist in session, or the catch
                    // redirects.
                    Session["bf_Company"] = lblCompany.Text;
                    Session["bf_Vender"] = lblVender.Text;
                    Session["bf_SA"] = lblSANo.Text;
                    Session["bf_dStr"] = Session["dateStr"].ToString();
                    Session["bf_dStp"] = Session["dateStp"].ToString();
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
            try
            {
                // Reading USNAME throws when the key is absent, and the catch turns that into a
                // redirect.
                string USNAME = Session["USNAME"].ToString();

                // Only users with LEVELS "0" and TYPES "P" stay on the page; every other
                // combination, or a missing LEVELS or TYPES key, redirects to Default.aspx.
                if ((Session["LEVELS"].ToString() == "0") && (Session["TYPES"].ToString() == "P"))
                { }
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
        /// Queues a browser alert that runs when the page loads. The script is registered under the
        /// fixed key MessageBox for the page type, so a second call in the same request is ignored
        /// and only the first message appears.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\'") + "');", true);
        }
        //Excel
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            string constr = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            // Exports the same filtered rows that BindData_New binds as an .xlsx download. The
            // adapter's Fill opens the connection from obj_new.str_con(), reads every row and
            // closes the connection again.
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {
                string sql_con = "";
                // For event F2 the sheet holds the MRP firm time, date, quantity and unit of rows
                // whose status is exactly F2. Any other event gives the vendor firm columns of
                // rows whose status is exactly F2*. The LIKE on time matches any stored time that
                // begins with the session time, and indexes_ is exported as the FileNo column.
                if (Session["event_f"] == "F2")
                {
                    sql_con = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate AND MRP_Firm_Time_ like @ShipTime + '%' AND Status_ = 'F2' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY MRP_Firm_Date_,Item_,Sequence_";
                }
                else
                {
                    sql_con = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate AND Vender_Firm_Time_ like @ShipTime + '%' AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }
                // Vendor, agreement, date and time come from session and are bound as parameters,
                // not pasted into the SQL text.
                using (SqlCommand cmd = new SqlCommand(sql_con))
                {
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
                                // ClosedXML writes the DataTable as a table on one sheet named
                                // Sheet1, with the query's column names and aliases as the header
                                // row.
                                wb.Worksheets.Add(dt, "Sheet1");
                                // The response is cleared and buffered so that only the workbook
                                // bytes are sent, not the page markup that was about to render.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                // The file name joins the agreement and the ShipDate string,
                                // giving SAS_Shipping_Firm_<SA>_<yyyy-MM-dd>.xlsx for F2 and the
                                // Vender_Firm variant otherwise.
                                if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");

                                using (MemoryStream stream = new MemoryStream())
                                {
                                    // The workbook is saved to memory and then copied to the
                                    // response; Response.End stops the request there, so no page
                                    // HTML follows the file.
                                    wb.SaveAs(stream);
                                    stream.WriteTo(Response.OutputStream);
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
        /// Runs the row query for the current vendor, agreement, ship date and ship time and binds
        /// the result straight to myRepeater through a data reader. Each bound item therefore
        /// exposes the underscore-suffixed column names, which the static helpers read in their
        /// catch branches. It also resets dataLocat and dataMRP so each bind starts its pairs over.
        /// </summary>
        public void BindData_New()
        {
            Session["Revise_mrp"] = "1";

            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;

            string Sql_con = "";

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            // F2 lists rows with status exactly F2, filtered on MRP firm date and time; any other
            // event lists rows with status exactly F2*, filtered on vendor firm date and time.
            // Both select the same column names, ordered by item, MRP firm date and sequence, so
            // the same helpers work for either.
            if (Session["event_f"] == "F2")
            {
                Sql_con = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate AND MRP_Firm_Time_ like @ShipTime + '%' AND Status_ = 'F2' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }
            else
            {
                Sql_con = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate AND Vender_Firm_Time_ like @ShipTime + '%' AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }

            // Cleared before binding so that a rebind does not add a second copy of each row's MRP
            // control and location to the lists.
            dataLocat.Clear();
            dataMRP.Clear();

            objCmd = new SqlCommand(Sql_con, objConn);
            objCmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
            objCmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
            objCmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString());
            // DataBind reads the reader once, forward only. Afterwards the reader is closed before
            // the connection, and myRepeater.Items.Count is the only row count left.
            SqlDataReader myReader = objCmd.ExecuteReader();
            myRepeater.DataSource = myReader;
            myRepeater.DataBind();

            myReader.Close();
            myReader = null;
            objConn.Close();

            // Shows the bound row count in Thai, reading as "found N records".
            lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";

            // Downloads are offered only when at least one row was bound; with none, both lists
            // are emptied again and all four buttons stay hidden.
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
        /// Splits a dashed date at its first two dashes and trims the piece: flag 0 returns the
        /// part after the second dash, 1 the part between the dashes, any other flag the part
        /// before the first. Example: "12-3-456" gives "456", "3" and "12". With no dash at all,
        /// flag 0 returns the whole string, and the other flags throw ArgumentOutOfRangeException
        /// from Substring.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string strReturn = "";
            int indexFirst = dat.IndexOf("-", 0);
            int indexSecond = dat.IndexOf("-", indexFirst + 1);

            if (flag == 0) //dd
                strReturn = dat.Substring(indexSecond + 1).Trim();
            else if (flag == 1) //mm
                strReturn = dat.Substring(indexFirst + 1, indexSecond - (indexFirst + 1)).Trim();
            else //yyyy
                strReturn = dat.Substring(0, indexFirst).Trim();

            return strReturn;
        }
        /// <summary>
        /// Builds a weighted sum of the char values at positions 6 to 9 of each string and compares
        /// the two. On a tie it compares sums over positions 3 to 4, then 0 to 1. The first string
        /// being larger returns 0 and smaller returns 1, and a full tie also returns 1. Both
        /// strings need at least ten characters, or indexing throws.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            // 1 = pass, 0 = error
            int vFlagCheck = 1;
            int vTempFrom = 0;
            int vTempTo = 0;

            vTempFrom = txtFrm[6] * 1000 + txtFrm[7] * 100 + txtFrm[8] * 10 + txtFrm[9];
            vTempTo = txtTo[6] * 1000 + txtTo[7] * 100 + txtTo[8] * 10 + txtTo[9];

            if (vTempFrom > vTempTo)
            {
                vFlagCheck = 0;
            }
            else
            {
                if (vTempFrom < vTempTo)
                {
                    vFlagCheck = 1;
                }
                else
                {
                    vTempFrom = txtFrm[3] * 10 + txtFrm[4];
                    vTempTo = txtTo[3] * 10 + txtTo[4];

                    if (vTempFrom > vTempTo)
                    {
                        vFlagCheck = 0;
                    }
                    else
                    {
                        if (vTempFrom < vTempTo)
                        {
                            vFlagCheck = 1;
                        }
                        else
                        {
                            vTempFrom = txtFrm[0] * 10 + txtFrm[1];
                            vTempTo = txtTo[0] * 10 + txtTo[1];

                            if (vTempFrom > vTempTo)
                            {
                                vFlagCheck = 0;
                            }
                            else
                            {
                                if (vTempFrom < vTempTo)
                                {
                                    vFlagCheck = 1;
                                }
                            }
                        }

                    }
                }

            }

            return vFlagCheck;
        }

        /// <summary>
        /// Gives the visibility word for the modify button: "hidden" when the status-modify value
        /// is "0", otherwise "button". It reads StatusModify first and, when the row has no such
        /// column, Status_Modify_. A null value converts to an empty string and keeps the button.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            string flagH = "button";

            try
            {
                string vData = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));

                if (vData == "0")
                {
                    flagH = "hidden";
                }
            }
            catch
            {
                string vData = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));

                if (vData == "0")
                {
                    flagH = "hidden";
                }
            }

            return flagH;
        }

        /// <summary>
        /// Shows the quantity-lock button only for event F2 and only on rows whose Status_ does not
        /// contain FC; for every other event it returns hidden without reading the row.
        /// </summary>
        protected static string Button_CheckQtyLk(string eventx, object dataItem)
        {
            string flagH = "button";

            if (eventx != "F2")
            {
                flagH = "hidden";
            }
            else
            {
                string ck_Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_"));

                if (ck_Status.Contains("FC"))
                {
                    flagH = "hidden";
                }
            }

            return flagH;
        }
        /// <summary>
        /// Shows the vendor-firm button only when StatusAck contains exactly one of F0 or F1, does
        /// not contain F1*, and F1Upload contains no 1. If either column is missing from the row,
        /// the exception is swallowed and the button stays hidden. That is what happens for rows
        /// bound by BindData_New.
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            string flagH = "hidden";

            //F0&F1 > SAS
            try
            {
                string ck_Status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string vF1Upload = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();

                if ((!ck_Status.Contains("F0")) && (ck_Status.Contains("F1")) && (!ck_Status.Contains("F1*")) && (!vF1Upload.Contains("1")))
                {
                    flagH = "button";
                }
                else if ((!ck_Status.Contains("F1")) && (ck_Status.Contains("F0")) && (!ck_Status.Contains("F1*")) && (!vF1Upload.Contains("1")))
                {
                    flagH = "button";
                }
            }
            catch
            {

            }

            return flagH;
        }

        /// <summary>
        /// With StatusAck present, the button shows when that status contains F1 or F0 and not FC;
        /// F1* already contains F1, so its extra tests add nothing. Without StatusAck it falls back
        /// to Status_ and shows when that contains F2, again unless it contains FC.
        /// </summary>
        protected static string Button_CancelFirm(object dataItem)
        {
            string flagH = "hidden";

            try
            {
                string ck_Status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();

                if (((ck_Status.Contains("F1")) || (ck_Status.Contains("F1*"))) && (!ck_Status.Contains("FC")))
                {
                    flagH = "button";
                }
                else if (((ck_Status.Contains("F0")) || (ck_Status.Contains("F1*"))) && (!ck_Status.Contains("FC")))
                {
                    flagH = "button";
                }
            }
            catch
            {
                string ck_Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if (((ck_Status.Contains("F2")) || (ck_Status.Contains("F2*"))) && (!ck_Status.Contains("FC")))
                {
                    flagH = "button";
                }
            }

            return flagH;
        }
        /// <summary>
        /// Builds the status text of a row. The try path needs StatusAck, F1Upload, F2Upload, F0,
        /// F0Upload, CKD and CKDUpload. If any of these is missing, the catch path works from
        /// Status_, F0_, CKD_ and UnForecast_ alone, and rows from BindData_New take that path.
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            string strReturn = "";

            try
            {
                string ck_Status = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                string vF1Upload = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                string vF2Upload = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();
                string F0 = Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
                string F0_Upload = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();
                string CKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
                string CKD_Upload = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();

                //Normal Process
                if (!CKD.Contains("1"))
                {
                    // First matching branch wins. F0 or F1 without an F1 upload waits for MP
                    // release, and with the upload waits for manager approval. F1* with an F2
                    // upload waits for the SAP firm step, and plain F2 waits on the vendor. FCMP
                    // and FCMG are cancels and F2* is OK. If nothing matches, the text stays
                    // empty.
                    if ((!ck_Status.Contains("F1")) && (ck_Status.Contains("F0")) && (!ck_Status.Contains("F1*")) && (!vF1Upload.Contains("1"))) //1
                    {
                        strReturn = "Wait MP Release";
                    }
                    else if ((!ck_Status.Contains("F1")) && (ck_Status.Contains("F0")) && (!ck_Status.Contains("F1*")) && (vF1Upload.Contains("1"))) //2
                    {
                        strReturn = "Wait MNGRMP Approve";
                    }
                    else if ((ck_Status.Contains("F1*")) && (vF2Upload.Contains("1"))) //3
                    {
                        strReturn = "Wait MP Firm(SAP)";
                    }
                    else if ((!ck_Status.Contains("F0")) && (ck_Status.Contains("F1")) && (!ck_Status.Contains("F1*")) && (!vF1Upload.Contains("1"))) //1
                    {
                        strReturn = "Wait MP Release";
                    }
                    else if ((!ck_Status.Contains("F0")) && (ck_Status.Contains("F1")) && (!ck_Status.Contains("F1*")) && (vF1Upload.Contains("1"))) //2
                    {
                        strReturn = "Wait MNGRMP Approve";
                    }
                    else if ((!ck_Status.Contains("F0")) && (ck_Status.Contains("F1*")) && (vF2Upload.Contains("1"))) //3
                    {
                        strReturn = "Wait MP Firm(SAP)";
                    }
                    else if ((ck_Status.Contains("F2")) && (!ck_Status.Contains("F2*"))) //4
                    {
                        strReturn = "Wait Vender Confirm";
                    }
                    else if (ck_Status.Contains("FCMP")) //WP
                    {
                        strReturn = "MP Cancel";
                    }
                    else if (ck_Status.Contains("FCMG")) //WG
                    {
                        strReturn = "MNGRMP Cancel";
                    }
                    else if (ck_Status.Contains("F2*"))
                    {
                        strReturn = "OK";
                    }

                    // The F0 prefix is added after the stage is chosen, so a flagged row reads
                    // like "(F0) Wait MP Release".
                    if (F0.Contains("1"))
                    {
                        strReturn = "(F0) " + strReturn;
                    }
                }
                //CKD Process
                else
                {
                    // For CKD rows the upload flags decide first. With neither upload set the row
                    // waits for MP release, and with only the F1 upload it waits for manager
                    // approval. With both set it waits for buyer approval, or for the SAP firm
                    // step once the status has F1*. The F2, cancel and OK checks are reached only
                    // when the CKD upload is set but the F1 upload is not.
                    if (!CKD_Upload.Contains("1") && !vF1Upload.Contains("1"))
                    {
                        strReturn = "(CKD) Wait MP Release";
                    }
                    else
                    if (!CKD_Upload.Contains("1") && vF1Upload.Contains("1"))
                    {
                        strReturn = "(CKD) Wait MNGRMP Approve";
                    }
                    else
                    if (CKD_Upload.Contains("1") && vF1Upload.Contains("1") && !ck_Status.Contains("F1*"))
                    {
                        strReturn = "(CKD) Wait Buyer Approve";
                    }
                    else
                    if (CKD_Upload.Contains("1") && vF1Upload.Contains("1") && ck_Status.Contains("F1*"))
                    {
                        strReturn = "(CKD) Wait MP Firm(SAP)";
                    }
                    else if ((ck_Status.Contains("F2")) && (!ck_Status.Contains("F2*"))) //4
                    {
                        strReturn = "(CKD) Wait Vender Confirm";
                    }
                    else if (ck_Status.Contains("FCMP")) //WP
                    {
                        strReturn = "(CKD) MP Cancel";
                    }
                    else if (ck_Status.Contains("FCMG")) //WG
                    {
                        strReturn = "(CKD) MNGRMP Cancel";
                    }
                    else if (ck_Status.Contains("F2*"))
                    {
                        strReturn = "(CKD) OK";
                    }
                }

                //F0,CKD Process
                if ((!F0.Contains("1")) && (!CKD.Contains("1")))
                {
                    // For rows with neither F0 nor CKD set, this repeats the normal-process rules
                    // on the same inputs and overwrites the text chosen above with the same
                    // result.
                    if ((!ck_Status.Contains("F1")) && (ck_Status.Contains("F0")) && (!ck_Status.Contains("F1*")) && (!vF1Upload.Contains("1"))) //1
                    {
                        strReturn = "Wait MP Release";
                    }
                    else if ((!ck_Status.Contains("F1")) && (ck_Status.Contains("F0")) && (!ck_Status.Contains("F1*")) && (vF1Upload.Contains("1"))) //2
                    {
                        strReturn = "Wait MNGRMP Approve";
                    }
                    else if ((ck_Status.Contains("F1*")) && (vF2Upload.Contains("1"))) //3
                    {
                        strReturn = "Wait MP Firm(SAP)";
                    }
                    else if ((!ck_Status.Contains("F0")) && (ck_Status.Contains("F1")) && (!ck_Status.Contains("F1*")) && (!vF1Upload.Contains("1"))) //1
                    {
                        strReturn = "Wait MP Release";
                    }
                    else if ((!ck_Status.Contains("F0")) && (ck_Status.Contains("F1")) && (!ck_Status.Contains("F1*")) && (vF1Upload.Contains("1"))) //2
                    {
                        strReturn = "Wait MNGRMP Approve";
                    }
                    else if ((!ck_Status.Contains("F0")) && (ck_Status.Contains("F1*")) && (vF2Upload.Contains("1"))) //3
                    {
                        strReturn = "Wait MP Firm(SAP)";
                    }
                    else if ((ck_Status.Contains("F2")) && (!ck_Status.Contains("F2*"))) //4
                    {
                        strReturn = "Wait Vender Confirm";
                    }
                    else if (ck_Status.Contains("FCMP")) //WP
                    {
                        strReturn = "MP Cancel";
                    }
                    else if (ck_Status.Contains("FCMG")) //WG
                    {
                        strReturn = "MNGRMP Cancel";
                    }
                    else if (ck_Status.Contains("F2*"))
                    {
                        strReturn = "OK";
                    }

                    if (F0.Contains("1"))
                    {
                        strReturn = "(F0) " + strReturn;
                    }
                }
                else if (F0.Contains("1"))
                {
                    // F0 rows get their text here, replacing whatever the normal or CKD branch
                    // produced, so a row flagged both F0 and CKD shows the F0 wording. The ladder
                    // matches the CKD one but uses F0Upload, and F0* in the status marks the SAP
                    // firm step. The later checks run only when F0Upload is set and F1Upload is
                    // not.
                    if ((!F0_Upload.Contains("1")) && (!vF1Upload.Contains("1")))
                    {
                        strReturn = "(F0) Wait MP Release";
                    }
                    else
                    if ((!F0_Upload.Contains("1")) && (vF1Upload.Contains("1")))
                    {
                        strReturn = "(F0) Wait MNGRMP Approve";
                    }
                    else
                    if ((F0_Upload.Contains("1")) && (vF1Upload.Contains("1")) && !ck_Status.Contains("F0*"))
                    {
                        strReturn = "(F0) Wait Buyer Approve";
                    }
                    else
                    if ((F0_Upload.Contains("1")) && (vF1Upload.Contains("1")) && ck_Status.Contains("F0*"))
                    {
                        strReturn = "(F0) Wait MP Firm(SAP)";
                    }
                    else if ((ck_Status.Contains("F2")) && (!ck_Status.Contains("F2*"))) //4
                    {
                        strReturn = "(F0) Wait Vender Confirm";
                    }
                    else if (ck_Status.Contains("FCMP")) //WP
                    {
                        strReturn = "(F0) MP Cancel";
                    }
                    else if (ck_Status.Contains("FCMG")) //WG
                    {
                        strReturn = "(F0) MNGRMP Cancel";
                    }
                    else if (ck_Status.Contains("F2*"))
                    {
                        strReturn = "(F0) OK";
                    }
                }
            }
            catch
            {
                // Fallback for rows without StatusAck, which includes every row bound by
                // BindData_New. The waiting and OK texts need Status_ to equal F2 or F2* exactly,
                // while FCMP and FCVD are found anywhere in it. Any other status leaves the text
                // empty.
                string ck_Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                string F0 = Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                string CKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();

                //SAS Program
                if (ck_Status == "F2")
                {
                    strReturn = "Wait Vender Confirm";
                }
                else if (ck_Status.Contains("FCMP"))
                {
                    strReturn = "MP Cancel";
                }
                else if (ck_Status.Contains("FCVD"))
                {
                    strReturn = "Vender Cancel";
                }
                else if (ck_Status == "F2*")
                {
                    strReturn = "OK";
                }

                // Prefixes stack in this order: the not-applicable marker first, then F0 or CKD in
                // front of it. An F0 row flagged UnForecast therefore reads "(F0) (Not App.) OK",
                // and F0 wins over CKD when both flags are set.
                string vUnForecast = Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();
                if (vUnForecast.Contains("1"))
                {
                    strReturn = "(Not App.) " + strReturn;
                }
                if (F0.Contains("1"))
                {
                    strReturn = "(F0) " + strReturn;
                }
                else if (CKD.Contains("1"))
                {
                    strReturn = "(CKD) " + strReturn;
                }

            }

            return strReturn;
        }
        /// <summary>
        /// Returns the display text for column code func of a bound row; the case labels name each
        /// code, and an unknown code returns an empty string. The try block reads unsuffixed names,
        /// and the first missing name throws. The catch block then rereads the same code from the
        /// underscore-suffixed columns, where codes 3, 5 and 6 map to the MRP firm date, quantity
        /// and unit.
        /// </summary>
        protected static string Text_CheckColumn(int func, string eventF, object dataItem)
        {
            string strReturn = "";

            try //case FA
            {
                switch (func)
                {
                    case 1: //Item
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2: //Sequence
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3: //MRP_Firm_Date
                        string _Date = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        // Expects a four-digit year at the start and the month at positions 5 to
                        // 6, and takes the last two characters as the day, so "yyyy-MM-dd" becomes
                        // "dd-MM-yyyy". Text too short for these slices throws.
                        strReturn = _Date.Substring((_Date.Length - 2)) + "-" + _Date.Substring(5, 2) + "-" + _Date.Substring(0, 4);
                        break;
                    case 4: //Description
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    case 5: //Qty
                        // Adds thousands separators to the whole-number part. It walks the digits
                        // backwards, puts a comma after every third one, reverses the result and
                        // appends the fraction unchanged. Trace: "1234567.50" gives "765,432,1",
                        // reversed to "1,234,567", and the result is "1,234,567.50".
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
                        string teststr1 = "";
                        if (strReturn.IndexOf(".", 0) != -1)
                        {
                            teststr1 = strReturn.Substring(0, strReturn.IndexOf(".", 0));
                        }
                        else
                        {
                            teststr1 = strReturn;
                        }
                        int j = 0;
                        char[] teststrArr = teststr1.ToCharArray();
                        string gg = "";
                        for (int i = teststr1.Length - 1; i >= 0; i--)
                        {
                            j++;
                            gg = gg + teststrArr[i];
                            // The i != 0 test keeps a comma off the front when the digit count is
                            // a multiple of three: "123456" gives "123,456", not ",123,456".
                            if (i != 0)
                            {
                                if (j % 3 == 0)
                                {
                                    gg = gg + ",";
                                }
                            }
                        }

                        teststr1 = "";
                        for (int i = gg.Length - 1; i >= 0; i--)
                        {
                            teststr1 = teststr1 + gg[i];
                        }
                        if (strReturn.IndexOf(".", 0) != -1)
                        {
                            strReturn = teststr1 + strReturn.Substring(strReturn.IndexOf(".", 0));
                        }
                        else
                        {
                            strReturn = teststr1;
                        }
                        break;
                    case 6: //Unit
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7: //Plant
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8: //indexes
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9: //MatNo
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                        break;
                    case 10: //MRP Control
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 11: //MRP Name
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 12: // ArticleMat
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    case 13: // MP Time
                        // MP time is filled only for events F2 and F2*; for any other event the
                        // cell stays empty.
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14: // Vender Time
                        // Vendor time, date and quantity, codes 14 to 16, are filled only for
                        // event F2*.
                        if (eventF == "F2*")
                        {
                            strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15: // Vender Date
                        if (eventF == "F2*")
                        {
                            string _Date1 = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            strReturn = _Date1.Substring((_Date1.Length - 2)) + "-" + _Date1.Substring(5, 2) + "-" + _Date1.Substring(0, 4);
                        }
                        break;
                    case 16: // Vender Qty
                        // Same grouping as code 5. It reuses teststr1, j, teststrArr and gg, which
                        // are in scope here because all sections of one switch share a single
                        // block.
                        if (eventF == "F2*")
                        {
                            strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            teststr1 = "";
                            if (strReturn.IndexOf(".", 0) != -1)
                            {
                                teststr1 = strReturn.Substring(0, strReturn.IndexOf(".", 0));
                            }
                            else
                            {
                                teststr1 = strReturn;
                            }
                            j = 0;
                            teststrArr = teststr1.ToCharArray();
                            gg = "";
                            for (int i = teststr1.Length - 1; i >= 0; i--)
                            {
                                j++;
                                gg = gg + teststrArr[i];
                                if (i != 0)
                                {
                                    if (j % 3 == 0)
                                    {
                                        gg = gg + ",";
                                    }
                                }
                            }

                            teststr1 = "";
                            for (int i = gg.Length - 1; i >= 0; i--)
                            {
                                teststr1 = teststr1 + gg[i];
                            }
                            if (strReturn.IndexOf(".", 0) != -1)
                            {
                                strReturn = teststr1 + strReturn.Substring(strReturn.IndexOf(".", 0));
                            }
                            else
                            {
                                strReturn = teststr1;
                            }
                        }
                        break;
                    case 17: // Locate
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 18:
                        string sDat = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                        // An empty reschedule date returns an empty string instead of being
                        // sliced, which would throw.
                        if (!String.IsNullOrEmpty(sDat))
                            strReturn = sDat.Substring((sDat.Length - 2)) + "-" + sDat.Substring(5, 2) + "-" + sDat.Substring(0, 4);
                        break;
                    case 19: // ExmStr
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                    default:
                        break;
                }
            }
            catch //default
            {
                // Same column codes, read from the underscore-suffixed names that BindData_New
                // selects. An exception in this block is not caught here and reaches the caller.
                switch (func)
                {
                    case 1: //Item
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2: //Sequence
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3: //MRP_Firm_Date
                        string _Date = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        strReturn = _Date.Substring((_Date.Length - 2)) + "-" + _Date.Substring(5, 2) + "-" + _Date.Substring(0, 4);
                        break;
                    case 4: //Description
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5: //Qty
                        // Quantity comes from MRP_Firm_Qty_ here and goes through the same
                        // grouping as in the try block.
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                        string teststr1 = "";
                        if (strReturn.IndexOf(".", 0) != -1)
                        {
                            teststr1 = strReturn.Substring(0, strReturn.IndexOf(".", 0));
                        }
                        else
                        {
                            teststr1 = strReturn;
                        }
                        int j = 0;
                        char[] teststrArr = teststr1.ToCharArray();
                        string gg = "";
                        for (int i = teststr1.Length - 1; i >= 0; i--)
                        {
                            j++;
                            gg = gg + teststrArr[i];
                            if (i != 0)
                            {
                                if (j % 3 == 0)
                                {
                                    gg = gg + ",";
                                }
                            }
                        }

                        teststr1 = "";
                        for (int i = gg.Length - 1; i >= 0; i--)
                        {
                            teststr1 = teststr1 + gg[i];
                        }
                        if (strReturn.IndexOf(".", 0) != -1)
                        {
                            strReturn = teststr1 + strReturn.Substring(strReturn.IndexOf(".", 0));
                        }
                        else
                        {
                            strReturn = teststr1;
                        }
                        break;
                    case 6: //Unit
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7: //Plant
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8: //indexes
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 9: //MatNo
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                    case 10: //MRP Control
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 11: //MRP Name
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 12: // ArticleMat
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 13: // MP Time
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            strReturn = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break;
                    case 14: // Vender Time
                        if (eventF == "F2*")
                        {
                            strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break;
                    case 15: // Vender Date
                        if (eventF == "F2*")
                        {
                            string _Date1 = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            strReturn = _Date1.Substring((_Date1.Length - 2)) + "-" + _Date1.Substring(5, 2) + "-" + _Date1.Substring(0, 4);
                        }
                        break;
                    case 16: // Vender Qty
                        if (eventF == "F2*")
                        {

                            strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            teststr1 = "";
                            if (strReturn.IndexOf(".", 0) != -1)
                            {
                                teststr1 = strReturn.Substring(0, strReturn.IndexOf(".", 0));
                            }
                            else
                            {
                                teststr1 = strReturn;
                            }
                            j = 0;
                            teststrArr = teststr1.ToCharArray();
                            gg = "";
                            for (int i = teststr1.Length - 1; i >= 0; i--)
                            {
                                j++;
                                gg = gg + teststrArr[i];
                                if (i != 0)
                                {
                                    if (j % 3 == 0)
                                    {
                                        gg = gg + ",";
                                    }
                                }
                            }

                            teststr1 = "";
                            for (int i = gg.Length - 1; i >= 0; i--)
                            {
                                teststr1 = teststr1 + gg[i];
                            }
                            if (strReturn.IndexOf(".", 0) != -1)
                            {
                                strReturn = teststr1 + strReturn.Substring(strReturn.IndexOf(".", 0));
                            }
                            else
                            {
                                strReturn = teststr1;
                            }
                        }
                        break;
                    case 17: // Locate
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 18: // ReDate
                        string rDat = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                        if (!String.IsNullOrEmpty(rDat))
                            strReturn = rDat.Substring((rDat.Length - 2)) + "-" + rDat.Substring(5, 2) + "-" + rDat.Substring(0, 4);
                        break;
                    case 19: // ExmStr
                        strReturn = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                    default:
                        break;
                }
            }

            return strReturn;
        }
        /// <summary>
        /// Always returns RV, whatever the row holds.
        /// </summary>
        protected static string Text_CheckModify(object dataItem) //Collum Edit Qty
        {
            string strReturn = "RV";

            return strReturn;
        }
        /// <summary>
        /// Returns LK by default and Un only when the event is F2 and QtyLk_ trims to "1"; for
        /// other events the row is not read.
        /// </summary>
        protected static string Text_CheckQtyLk(string eventx, object dataItem)
        {
            string strReturn = "LK";

            if (eventx == "F2")
            {
                string _Status = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();

                if (_Status == "1")
                {
                    strReturn = "Un";
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Maps the visibility words from the Button_ helpers to flags: exactly "button" gives "1",
        /// and anything else, including "hidden", null or other letter case, gives "0".
        /// </summary>
        protected static string Text_CheckBtnUpload(string dat)
        {
            string strReturn = "0";

            if (dat == "button")
            {
                strReturn = "1";
            }

            return strReturn;
        }
        //----------------------------------------------------
        protected static string ID_indexes(object dataItem)
        {
            // Row key: indexes when the row has that column, otherwise indexes_, trimmed in both
            // cases.
            string strReturn = "";

            try
            {
                strReturn = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                strReturn = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }

            return strReturn;
        }

        /// <summary>
        /// Joins the row index and plant with no separator, so index 57 and plant P1 give "57P1".
        /// If either unsuffixed name is missing, both values are reread from the suffixed columns.
        /// </summary>
        protected static string ID_indexes_plant(object dataItem)
        {
            string strReturn = "";

            try
            {
                strReturn = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                strReturn += Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
            }
            catch
            {
                strReturn = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                strReturn += Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
            }

            return strReturn;
        }

        /// <summary>
        /// Picks the row's text colour. With an F1Upload column present, the text is black when
        /// that value contains F1 or F0 and red otherwise. Without that column, the row is red only
        /// when Status_ contains FC, the code that the cancel statuses FCMP, FCMG and FCVD share.
        /// </summary>
        protected static string Text_Color(object dataItem)
        {
            string strReturn = "red";
            string ck_Status = "";

            try
            {
                ck_Status = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();

                if ((ck_Status.Contains("F1")) || (ck_Status.Contains("F0")))
                {
                    strReturn = "black";
                }
            }
            catch
            {
                ck_Status = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if (!ck_Status.Contains("FC"))
                {
                    strReturn = "black";
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Returns its input unchanged.
        /// </summary>
        protected static string Text_Qty(string data)
        {
            return data;
        }
        //----------------------------------------------------
        public string SaveLocation(string locat)
        {
            // Records the location and returns it unchanged, so one call can both yield the value
            // and log it; CheckLocation pairs entry i here with entry i of dataMRP.
            dataLocat.Add(locat);
            return locat;
        }
        public string SaveMRPControl(string mrp)
        {
            // Same pattern for the MRP control; it has to be called once per row alongside
            // SaveLocation so the two lists stay index-aligned.
            dataMRP.Add(mrp);
            return mrp;
        }
        public string SavePlant(string plant)
        {
            // Keeps only the latest plant in session SearchPlant; each call overwrites the one
            // before.
            Session["SearchPlant"] = plant;
            return plant;
        }
        /// <summary>
        /// Reduces the per-row MRP control and location lists to distinct (MRP, location) pairs in
        /// first-seen order, returned flat as MRP, location, MRP, location. Values are trimmed and
        /// compared with String.Compare, which is case-sensitive and culture-aware. Example: mrp
        /// [A, A, B] and loca [X, X, Y] give [A, X, B, Y]. Empty input gives an empty list, and
        /// loca shorter than mrp makes indexing throw.
        /// </summary>
        private ArrayList CheckLocation(ArrayList mrp, ArrayList loca)
        {
            ArrayList temp = new ArrayList();
            ArrayList LocatLog;
            int flag = 0, index = 0;

            for (int i = 0; i < mrp.Count; i++)
            {
                // Interleaving puts each pair at positions flag and flag + 1 of temp for the scan
                // below.
                temp.Add(mrp[i]);
                temp.Add(loca[i]);
            }

            LocatLog = new ArrayList();
            flag = 0;
            index = 0;
            for (int i = 0; i < (temp.Count / 2); i++)
            {
                string log_mrp = temp[flag].ToString().Trim();
                string log_loca = temp[flag + 1].ToString().Trim();

                if (LocatLog.Count > 0)
                {
                    index = 0;

                    int flags = 0;
                    // Linear scan over the pairs kept so far; index steps by two so it always
                    // points at an MRP entry.
                    for (int j = 0; j < (LocatLog.Count / 2); j++)
                    {
                        int f1 = 0, f2 = 0;

                        if (String.Compare(log_mrp, LocatLog[index].ToString().Trim()) == 0)
                            f1 = 1;
                        if (String.Compare(log_loca, LocatLog[index + 1].ToString().Trim()) == 0)
                            f2 = 1;

                        if ((f1 == 1) && (f2 == 1))
                        {
                            flags = 1;
                            // Setting j to the list's length ends the scan at the first match;
                            // index still advances but is reset before the next use.
                            j = LocatLog.Count;
                        }

                        index += 2;
                    }

                    // Only unseen pairs are kept, so each pair leads to exactly one file name in
                    // the download loops.
                    if (flags == 0)
                    {
                        LocatLog.Add(log_mrp);
                        LocatLog.Add(log_loca);
                    }
                }
                else
                {
                    LocatLog.Add(log_mrp);
                    LocatLog.Add(log_loca);
                }

                flag += 2;
            }

            return LocatLog;
        }

        /// <summary>
        /// Prepares the local working folders and empties the per-agreement, per-user folders under
        /// VDI_FTPDir3 and VDI_FTPDirShip. Emptying matters because FTPDownload_ZIP zips every file
        /// in the VDI_FTPDir3 folder, so files left by an earlier request would otherwise end up in
        /// the new zip. Every caller passes the agreement number as id and the login name as uid.
        /// </summary>
        private void CreateDirForSaveFTP(string id,string uid)
        {
            if (!Directory.Exists(obj_new.VDI_FTPDir1))
                Directory.CreateDirectory(obj_new.VDI_FTPDir1);

            if (!Directory.Exists(obj_new.VDI_FTPDir2))
                Directory.CreateDirectory(obj_new.VDI_FTPDir2);

            if (!Directory.Exists(obj_new.VDI_FTPDir3))
                Directory.CreateDirectory(obj_new.VDI_FTPDir3);

            if (!Directory.Exists(obj_new.VDI_FTPDir3 + "/" + id))
                Directory.CreateDirectory(obj_new.VDI_FTPDir3 + "/" + id);

            if (!Directory.Exists(obj_new.VDI_FTPDirShip + "/" + id))
                Directory.CreateDirectory(obj_new.VDI_FTPDirShip + "/" + id);

            if (!Directory.Exists(obj_new.VDI_FTPDir3 + "/" + id + "/" + uid))
                Directory.CreateDirectory(obj_new.VDI_FTPDir3 + "/" + id + "/" + uid);

            // A file that cannot be deleted is skipped silently; subdirectory deletion is
            // recursive and not guarded, so its failure ends the caller's try block in the
            // not-found alert.
            DirectoryInfo downloadedMessageInfo = new DirectoryInfo(obj_new.VDI_FTPDir3 + "/" + id + "/" + uid);

            foreach (FileInfo file in downloadedMessageInfo.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch { }
            }

            foreach (DirectoryInfo subDirectory in downloadedMessageInfo.GetDirectories())
            {
                subDirectory.Delete(true);
            }

            // The matching folder under VDI_FTPDirShip is prepared and emptied the same way;
            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(obj_new.VDI_FTPDirShip + "/" + id + "/" + uid))
                Directory.CreateDirectory(obj_new.VDI_FTPDirShip + "/" + id + "/" + uid);

            DirectoryInfo downloadedMessageInfo_ship = new DirectoryInfo(obj_new.VDI_FTPDirShip + "/" + id + "/" + uid);

            foreach (FileInfo file in downloadedMessageInfo_ship.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch { }
            }

            foreach (DirectoryInfo subDirectory in downloadedMessageInfo_ship.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Downloads one shipping PDF per distinct MRP/location pair into the user's working folder
        /// and sends that folder as a zip. When no file arrives, it shows the not-found alert
        /// instead. It relies on dataMRP and dataLocat having been filled during this request's
        /// Page_Load.
        /// </summary>
        protected void btnDLSH_Click(object sender, EventArgs e)
        {
            //Edit step DL :shipping
            try
            {
                // These reorder session dateStr and dateStp: from a dd-MM-yyyy value, Substring(8)
                // takes the last two year digits, then month and day follow, giving yyMMdd. A
                // missing or shorter value throws and ends in the not-found alert.
                string dateStr = Session["dateStr"].ToString().Trim().Substring(8);
                dateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string dateStp = Session["dateStp"].ToString().Trim().Substring(8);
                dateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int flags = 0;

                // Must run before any download: it creates the target folder and removes files
                // from earlier runs that the zip step would otherwise include.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                //CheckLocation
                ArrayList LocatLog = CheckLocation(dataMRP, dataLocat);
                int index = 0;

                // Strips leading zeros from the vendor ID for the remote folder. Once a non-zero
                // character is seen, every later character is kept, so "0012030" becomes "12030",
                // and an all-zero ID gives an empty name.
                char[] vender_ftp_char = Session["id_vender"].ToString().ToCharArray();
                string vender_ftp = "";
                int leng_id = 0;
                for (int i = 0; i < vender_ftp_char.Length; i++)
                {
                    if (String.Compare(vender_ftp_char[i].ToString(), "0") != 0)
                        leng_id = 1;
                    if (leng_id == 1)
                        vender_ftp += vender_ftp_char[i].ToString();
                }

                //download
                rfc = obj_new.SAPConnect(rfc);

                // Counts PDFs saved; the zip is sent only when at least one arrived.
                int fCount = 0;

                //loopdownload
                int f = 0;
                // One pass per distinct pair; index walks LocatLog two entries at a time.
                while (f < (LocatLog.Count / 2))
                {
                    try
                    {
                        string OverAllPath_shipping;
                        string FileName_shipping, SA_MRP, verSAP;
                        int isSaveSucce;

                        // The remote folder is FTP_Path_Ship, then the trimmed vendor ID, then
                        // /20yy/MM/ taken from the yyyy-MM-dd ship date.
                        OverAllPath_shipping = obj_new.FTP_Path_Ship + vender_ftp + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        // Name pattern SL_<SA>_<MRP><location>_<yyMMdd>_<HHmmss>, completed below
                        // with the version text and .PDF; the MRP control and location are joined
                        // with no separator.
                        FileName_shipping = "SL_" + lblSANo.Text.Trim() + "_" + LocatLog[index].ToString().Trim() + LocatLog[index + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        SA_MRP = lblSANo.Text.Trim() + "_" + LocatLog[index].ToString().Trim() + LocatLog[index + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        // SA_MRP is the same key without the SL_ prefix; it goes with rfc to
                        // obj_new.CheckVersion, and the returned text becomes the last part of the
                        // file name.
                        verSAP = obj_new.CheckVersion(SA_MRP, rfc);
                        FileName_shipping = FileName_shipping + "_" + verSAP + ".PDF";

                        try
                        {
                            // First attempt; FTPDownload_PDF returns 1 once the file has been
                            // written and 0 on any failure.
                            isSaveSucce = FTPDownload_PDF(OverAllPath_shipping + FileName_shipping, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_shipping);

                            if (isSaveSucce == 0)
                            {
                                // After a failed first attempt it retries up to ten more times and
                                // stops at the first success. RepeatFile runs from 1 to 10 and the
                                // loop test fails once it reaches 10, so a file gets at most
                                // eleven attempts, each able to wait through the three-minute FTP
                                // timeouts.
                                int RepeatFile = 0;
                                do
                                {
                                    RepeatFile += 1;
                                    int isSaveAgain = FTPDownload_PDF(OverAllPath_shipping + FileName_shipping, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_shipping);

                                    if (isSaveAgain == 2)
                                    {
                                        RepeatFile = 10;
                                        break;
                                    }
                                    else if (isSaveAgain == 1)
                                    {
                                        fCount += 1;
                                        RepeatFile = 10;
                                        break;
                                    }
                                } while (RepeatFile <= 9);
                            }
                            else if (isSaveSucce == 1)
                            {
                                fCount = fCount + 1;
                            }

                        }
                        catch { }
                    }
                    catch { }

                    // Advances even when building the name or downloading threw, so one failing
                    // pair does not stop the rest.
                    index += 2;
                    f += 1;
                }

                // Every file in the working folder goes into the zip, which after
                // CreateDirForSaveFTP means only this request's downloads.
                if (fCount > 0)
                {
                    // Zip name: Shipping_<SA>_<yyMMdd>_<HHmmss>_<vendor ID with its leading
                    // zeros>.zip.
                    string file_Zip_Name_n3 = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";

                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), file_Zip_Name_n3);
                }
                else
                {
                    // The Thai alert says no file was found and asks the user to contact their
                    // coordinating staff.
                    ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
                }
            }
            catch
            {
                // Any exception above, such as a missing session key, ends in the same alert.
                ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
            }
        }

        /// <summary>
        /// Same flow as btnDLSH_Click but for label PDFs: the remote base is FTP_Path_Label, the
        /// file prefix is BC_, and the zip name starts with Label_. The version key is built
        /// exactly as for shipping, so a pair's shipping and label files carry the same version
        /// text.
        /// </summary>
        protected void btnDLLB_Click(object sender, EventArgs e)
        {
            //Edit step DL :label
            try
            {
                string dateStr = Session["dateStr"].ToString().Trim().Substring(8);
                dateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string dateStp = Session["dateStp"].ToString().Trim().Substring(8);
                dateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int flags = 0;

                // Empties the working folder before downloading so the zip holds only the labels
                // fetched now.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                //CheckLocation
                ArrayList LocatLog = CheckLocation(dataMRP, dataLocat);
                int index = 0;

                char[] vender_ftp_char = Session["id_vender"].ToString().ToCharArray();
                string vender_ftp = "";
                int leng_id = 0;
                for (int i = 0; i < vender_ftp_char.Length; i++)
                {
                    if (String.Compare(vender_ftp_char[i].ToString(), "0") != 0)
                        leng_id = 1;
                    if (leng_id == 1)
                        vender_ftp += vender_ftp_char[i].ToString();
                }
                //download
                rfc = obj_new.SAPConnect(rfc);

                int fCount = 0;

                //loopdownload
                int f = 0;
                // One pass per distinct pair, exactly as in the shipping loop.
                while (f < (LocatLog.Count / 2))
                {
                    try
                    {
                        string OverAllPath_label;
                        string FileName_label, SA_MRP, verSAP;
                        int isSaveSucce;

                        // Same /20yy/MM/ layout under the label base path.
                        OverAllPath_label = obj_new.FTP_Path_Label + vender_ftp + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        // Pattern BC_<SA>_<MRP><location>_<yyMMdd>_<HHmmss>, with _<version>.PDF
                        // appended after the lookup.
                        FileName_label = "BC_" + lblSANo.Text.Trim() + "_" + LocatLog[index].ToString().Trim() + LocatLog[index + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        SA_MRP = lblSANo.Text.Trim() + "_" + LocatLog[index].ToString().Trim() + LocatLog[index + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        // The version lookup uses SA_MRP without any prefix, the same key the
                        // shipping handler uses.
                        verSAP = obj_new.CheckVersion(SA_MRP, rfc);

                        FileName_label = FileName_label + "_" + verSAP + ".PDF";

                        try
                        {
                            isSaveSucce = FTPDownload_PDF(OverAllPath_label + FileName_label, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_label);

                            // Up to ten retries after a failed first attempt, stopping at the
                            // first success, as in the shipping handler.
                            if (isSaveSucce == 0)
                            {
                                int RepeatFile = 0;
                                do
                                {
                                    RepeatFile += 1;
                                    int isSaveAgain = FTPDownload_PDF(OverAllPath_label + FileName_label, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_label);

                                    if (isSaveAgain == 2)
                                    {
                                        RepeatFile = 10;
                                        break;
                                    }
                                    else if (isSaveAgain == 1)
                                    {
                                        fCount += 1;
                                        RepeatFile = 10;
                                        break;
                                    }
                                } while (RepeatFile <= 9);
                            }
                            else if (isSaveSucce == 1)
                            {
                                fCount = fCount + 1;
                            }

                        }
                        catch { }
                    }
                    catch { }

                    index += 2;
                    f += 1;
                }
                // A single saved label is enough to send the zip; pairs whose label failed are
                // simply absent from it.
                if (fCount > 0)
                {
                    // Zip name: Label_<SA>_<yyMMdd>_<HHmmss>_<vendor ID>.zip.
                    string file_Zip_Name_n3 = "Label_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";

                    FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), file_Zip_Name_n3);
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
        /// Downloads both the shipping and the label PDF of each distinct pair into one working
        /// folder and zips them together. The zip goes out only when at least one pair got both
        /// files and every pair that got any file got both.
        /// </summary>
        protected void btnDLCommon_Click(object sender, EventArgs e)
        {
            //Edit step DL :shipping && label
            try
            {
                string dateStr = Session["dateStr"].ToString().Trim().Substring(8);
                dateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string dateStp = Session["dateStp"].ToString().Trim().Substring(8);
                dateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int flags = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                //CheckLocation
                ArrayList LocatLog = CheckLocation(dataMRP, dataLocat);
                int index = 0;

                char[] vender_ftp_char = Session["id_vender"].ToString().ToCharArray();
                string vender_ftp = "";
                int leng_id = 0;
                for (int i = 0; i < vender_ftp_char.Length; i++)
                {
                    if (String.Compare(vender_ftp_char[i].ToString(), "0") != 0)
                        leng_id = 1;
                    if (leng_id == 1)
                        vender_ftp += vender_ftp_char[i].ToString();
                }

                //download
                rfc = obj_new.SAPConnect(rfc);

                // fC_Sh and fC_Lb count saved shipping and label files; fCP_Bf counts pairs that
                // saved at least one file, and fCP_Af pairs that saved both.
                int fC_Sh = 0, fC_Lb = 0, fCP_Bf = 0, fCP_Af = 0;

                //loopdownload
                int f = 0;
                while (f < (LocatLog.Count / 2))
                {
                    try
                    {
                        string OverAllPath_shipping, OverAllPath_label;
                        string FileName_shipping, FileName_label, SA_MRP, verSAP;
                        int isSaveSucce;

                        // Both remote folders use the same vendor and /20yy/MM/ layout and differ
                        // only in their base path.
                        OverAllPath_shipping = obj_new.FTP_Path_Ship + vender_ftp + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        OverAllPath_label = obj_new.FTP_Path_Label + vender_ftp + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        // Shipping and label names share everything after their SL_ or BC_ prefix.
                        FileName_shipping = "SL_" + lblSANo.Text.Trim() + "_" + LocatLog[index].ToString().Trim() + LocatLog[index + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        FileName_label = "BC_" + lblSANo.Text.Trim() + "_" + LocatLog[index].ToString().Trim() + LocatLog[index + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        SA_MRP = lblSANo.Text.Trim() + "_" + LocatLog[index].ToString().Trim() + LocatLog[index + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        // One version lookup per pair, shared by both file names.
                        verSAP = obj_new.CheckVersion(SA_MRP, rfc);

                        FileName_shipping = FileName_shipping + "_" + verSAP + ".PDF";
                        FileName_label = FileName_label + "_" + verSAP + ".PDF";

                        // Counter values before this pair, compared after both attempts to tell
                        // which files this pair saved.
                        int fCP_AfShip = fC_Sh;
                        int fCP_AfLabel = fC_Lb;

                        //try download shipping
                        try
                        {
                            isSaveSucce = FTPDownload_PDF(OverAllPath_shipping + FileName_shipping, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_shipping);

                            if (isSaveSucce == 0)
                            {
                                int RepeatFile = 0;
                                do
                                {
                                    RepeatFile += 1;
                                    int isSaveAgain = FTPDownload_PDF(OverAllPath_shipping + FileName_shipping, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_shipping);

                                    if (isSaveAgain == 2)
                                    {
                                        RepeatFile = 10;
                                        break;
                                    }
                                    else if (isSaveAgain == 1)
                                    {
                                        fC_Sh += 1;
                                        RepeatFile = 10;
                                        break;
                                    }
                                } while (RepeatFile <= 9);
                            }
                            else if (isSaveSucce == 1)
                            {
                                fC_Sh = fC_Sh + 1;
                            }
                        }
                        catch { }

                        //try download label
                        try
                        {
                            // The label attempt runs whatever happened to the shipping file, with
                            // the same retry rule.
                            isSaveSucce = FTPDownload_PDF(OverAllPath_label + FileName_label, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_label);

                            if (isSaveSucce == 0)
                            {
                                int RepeatFile = 0;
                                do
                                {
                                    RepeatFile += 1;
                                    int isSaveAgain = FTPDownload_PDF(OverAllPath_label + FileName_label, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_label);

                                    if (isSaveAgain == 2)
                                    {
                                        RepeatFile = 10;
                                        break;
                                    }
                                    else if (isSaveAgain == 1)
                                    {
                                        fC_Lb += 1;
                                        RepeatFile = 10;
                                        break;
                                    }
                                } while (RepeatFile <= 9);
                            }
                            else if (isSaveSucce == 1)
                            {
                                fC_Lb = fC_Lb + 1;
                            }

                        }
                        catch { }

                        //กรณีสถานะยังไม่ถูกโหลด 2 ไฟล์ (shipping and label)
                        if ((fCP_AfShip != fC_Sh) || (fCP_AfLabel != fC_Lb)) { fCP_Bf += 1; }

                        //กรณีโหลด success 2 ไฟล์
                        if (((fCP_AfShip + 1) == fC_Sh) && ((fCP_AfLabel + 1) == fC_Lb)) { fCP_Af += 1; }
                    }
                    catch { }

                    // Moves on to the next pair whatever happened above.
                    index += 2;
                    f += 1;
                }

                // Example with three pairs: both files for the first, none for the second, only
                // the shipping file for the third. That gives fC_Sh = 2, fC_Lb = 1, fCP_Bf = 2 and
                // fCP_Af = 1. fCP_Af > 0 passes, but the counts differ, so the incomplete-files
                // alert shows instead of a zip. A pair with neither file does not block the zip.
                if (fCP_Af > 0)
                {
                    // The else alert says the file count is incomplete and asks the user to try
                    // again.
                    if ((fC_Lb == fC_Sh) && (fCP_Bf == fCP_Af)) //ส่ง zip เมื่อ file โหลดครบ
                    {
                        // Zip name: ShippingAndLabel_<SA>_<yyMMdd>_<HHmmss>_<vendor ID>.zip.
                        string file_Zip_Name_n1 = "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";

                        FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), file_Zip_Name_n1);
                    }
                    else
                        ShowMessage("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", this.Page);
                }
                else
                {
                    // No pair saved both files, so the not-found alert shows even if some single
                    // files were saved.
                    ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
                }

            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
            }
        }

        /// <summary>
        /// Downloads one file from a full FTP URL to a local path. It returns 1 once the whole
        /// stream is written and 0 if anything throws, such as a file missing on the server, a
        /// login failure, a timeout or a missing SITE_LOGIN in session. The local file is created
        /// only after the server has answered.
        /// </summary>
        private int FTPDownload_PDF(string FTPFileName, string SaveToDir)
        {
            // 0 = error object
            // 1 = download success
            int SvData = 0;

            try
            {
                char[] vender_ftp_char = Session["id_vender"].ToString().ToCharArray();
                string vender_ftp = "";
                int leng_id = 0;
                for (int i = 0; i < vender_ftp_char.Length; i++)
                {
                    if (String.Compare(vender_ftp_char[i].ToString(), "0") != 0)
                        leng_id = 1;
                    if (leng_id == 1)
                        vender_ftp += vender_ftp_char[i].ToString();
                }

                // Timeouts of 180000 ms, three minutes, apply to getting the response and to each
                // read from its stream.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(FTPFileName);
                request.Timeout = 180000;
                request.ReadWriteTimeout = 180000;
                request.Method = WebRequestMethods.Ftp.DownloadFile;

                // User and password depend on the SITE_LOGIN session value; see FTP_User_Login.
                string ftpUser = FTP_User_Login();
                string ftpPass = FTP_Pass_Login();
                request.Credentials = new NetworkCredential(ftpUser, ftpPass);
                // Passive mode, binary transfer, and the control connection is closed after each
                // file.
                request.UsePassive = true;
                request.UseBinary = true;
                request.KeepAlive = false;

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (FileStream fs = File.Create(SaveToDir))
                {
                // Copies in 32 KB chunks until Read returns 0, which marks the end of the remote
                // file.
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
                // Reached only after the full copy, so 1 means the local file is complete.
                SvData = 1;
            }
            catch { }

            return SvData;
        }

        /// <summary>
        /// Picks the FTP user for the login site: 1001 to 1005 each have their own entry, and any
        /// other value falls through to the 1006 user. A null SITE_LOGIN throws here, and
        /// FTPDownload_PDF turns that into a failed download.
        /// </summary>
        private string FTP_User_Login()
        {
            string user = "";
            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(),"1001") == 0)
                user = obj_new.FTP_User_1001;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                user = obj_new.FTP_User_1002;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                user = obj_new.FTP_User_1003;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                user = obj_new.FTP_User_1004;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                user = obj_new.FTP_User_1005;
            else
                user = obj_new.FTP_User_1006;

            return user;

        }
        /// <summary>
        /// Same site mapping as FTP_User_Login, in the same order, so user and password always come
        /// from the same site entry.
        /// </summary>
        private string FTP_Pass_Login()
        { 
            string pass = "";
            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                pass = obj_new.FTP_Pass_1001;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                pass = obj_new.FTP_Pass_1002;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                pass = obj_new.FTP_Pass_1003;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                pass = obj_new.FTP_Pass_1004;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                pass = obj_new.FTP_Pass_1005;
            else
                pass = obj_new.FTP_Pass_1006;

            return pass;
        }

        /// <summary>
        /// Streams every file directly inside FTPDir, not its subfolders, to the browser as one zip
        /// named zipFileName. The archive is compressed while it is sent rather than built on disk
        /// first. Response.End at the end stops the page from writing its own HTML after the zip.
        /// </summary>
        private void FTPDownload_ZIP(string FTPDir,string zipFileName)
        {
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);

            byte[] buffer = new byte[4096];

            // The zip writer wraps the response stream, so archive bytes reach the client as they
            // are produced.
            ZipOutputStream zipoutputstream = new ZipOutputStream((Response.OutputStream));

            // Compression level 3 on SharpZipLib's 0 to 9 scale.
            zipoutputstream.SetLevel(3);

            try
            {
                DirectoryInfo downloadedMessageInfo = new DirectoryInfo(FTPDir);

                foreach (FileInfo file in downloadedMessageInfo.GetFiles())
                {
                    Stream fs = File.OpenRead(file.FullName);

                    // CleanName removes any drive or leading slash and uses forward slashes, so
                    // entries hold bare file names.
                    ZipEntry entry = new ZipEntry(ZipEntry.CleanName(file.Name));

                    entry.Size = fs.Length;

                    zipoutputstream.PutNextEntry(entry);

                    int count = fs.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        zipoutputstream.Write(buffer, 0, count);
                        count = fs.Read(buffer, 0, buffer.Length);
                        // Stops copying the current file once the browser has gone, and the outer
                        // loop moves on to the next file. Flushing after each chunk sends data
                        // while larger files are still being read.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }
                        Response.Flush();
                    }
                    fs.Close();
                }
                // Close writes the zip's central directory; an archive without it cannot be
                // opened.
                zipoutputstream.Close();

                Response.Flush();
                Response.End();

            }
            catch (Exception)
            {

                // The exception is rethrown unchanged to the calling click handler.
                throw;
            }
        }

        /// <summary>
        /// Fetches only the shipping PDFs, with one attempt per pair and no retries, merges the
        /// ones that arrived into a single PDF in the working folder, and sends it for display in
        /// the browser. concatF holds one slot per distinct pair, and a failed download leaves its
        /// slot null, which MergePDFs skips.
        /// </summary>
        protected void btnPreview_Click(object sender, EventArgs e)
        {
            try
            {
                string dateStr = Session["dateStr"].ToString().Trim().Substring(8);
                dateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                dateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                string dateStp = Session["dateStp"].ToString().Trim().Substring(8);
                dateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                dateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                // Set to 1 once any file has been saved; the merge runs only then.
                int isLoad = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                //CheckLocation
                ArrayList LocatLog = CheckLocation(dataMRP, dataLocat);
                int index = 0;
                String AfSv = "";
                // Sized to the number of distinct pairs so that slot f matches loop pass f.
                string[] concatF = new string[LocatLog.Count/2];

                char[] vender_ftp_char = Session["id_vender"].ToString().ToCharArray();
                string vender_ftp = "";
                int leng_id = 0;
                for (int i = 0; i < vender_ftp_char.Length; i++)
                {
                    if (String.Compare(vender_ftp_char[i].ToString(), "0") != 0)
                        leng_id = 1;
                    if (leng_id == 1)
                        vender_ftp += vender_ftp_char[i].ToString();
                }

                //download
                rfc = obj_new.SAPConnect(rfc);

                //loopdownload
                int f = 0;
                while (f < (LocatLog.Count / 2))
                {
                    try
                    {
                        string OverAllPath_shipping;
                        string FileName_shipping, SA_MRP,verSAP;
                        int isSaveSucce;

                        OverAllPath_shipping = obj_new.FTP_Path_Ship + vender_ftp + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";

                        FileName_shipping = "SL_" + lblSANo.Text.Trim() + "_" + LocatLog[index].ToString().Trim() + LocatLog[index + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        SA_MRP = lblSANo.Text.Trim() + "_" + LocatLog[index].ToString().Trim() + LocatLog[index + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");

                        verSAP = obj_new.CheckVersion(SA_MRP, rfc);

                        FileName_shipping = FileName_shipping + "_" + verSAP + ".PDF";

                        try
                        {
                            // A single attempt per file; unlike the download handlers there is no
                            // retry loop here.
                            isSaveSucce = FTPDownload_PDF(OverAllPath_shipping + FileName_shipping, obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_shipping);

                            // Any non-zero result counts as saved; the local path goes into this
                            // pair's slot.
                            if (isSaveSucce != 0) //กรณีโหลด สำเร็จ
                            {
                                isLoad = 1;
                                AfSv = (obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FileName_shipping);
                                concatF[f] = AfSv;
                            }
                        }
                        catch { }
                    }
                    catch { }

                    index += 2;
                    f += 1;
                }

                if (isLoad == 1) //จะเข้าเมื่อมีไฟล์ที่โหลดสำเร็จอย่างน้อย 1 ไฟล์
                {
                    // Named like the shipping zip but ending in .PDF; it is written into the same
                    // working folder as the downloaded files.
                    string file_Zip_Name_n3 = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".PDF";

                    // Full local path of the merged file, which both the merge and the read use.
                    string filesAll = obj_new.VDI_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + file_Zip_Name_n3;

                    //merge
                    MergePDFs(concatF, filesAll); //itextsharp

                    //read
                    readPDF(filesAll, file_Zip_Name_n3);

                }
                else //กรณีไม่พบไฟล์
                {
                    // No pair downloaded, so the not-found alert is shown.
                    ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
                }

            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", this.Page);
            }
        }

        /// <summary>
        /// Writes all pages of the source PDFs, in order, into destinationFile. Pages with a
        /// rotation of 90 or 270 are drawn through a matrix that turns the content a quarter turn
        /// and shifts it up by the page height, so it lands inside the rotated page. An empty
        /// sourceFiles array or any read or write error ends in the catch, which keeps only the
        /// message.
        /// </summary>
        public void MergeFiles(string destinationFile, string[] sourceFiles)
        {
            try
            {
                int f = 0;
                // The first reader also supplies the initial document size from its page 1.
                iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(sourceFiles[f]);

                int n = reader.NumberOfPages;

                iTextSharp.text.Document document = new iTextSharp.text.Document(reader.GetPageSizeWithRotation(1));

                iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, new FileStream(destinationFile, FileMode.Create));
                document.Open();

                iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;

                while (f < sourceFiles.Length)
                {

                    iTextSharp.text.pdf.PdfImportedPage page;
                    int rotation;

                    int i = 0;
                    while (i < n)
                    {
                        i++;
                        // Each output page takes the rotation-adjusted size of its source page
                        // before NewPage, so mixed page sizes are kept.
                        document.SetPageSize(reader.GetPageSizeWithRotation(i));
                        document.NewPage();
                        page = writer.GetImportedPage(reader, i);
                        rotation = reader.GetPageRotation(i);
                        // Example: a page stored with rotation 90 is drawn with matrix (0, -1, 1,
                        // 0) and raised by its rotated height; rotation 0 or 180 uses the plain
                        // identity matrix.
                        if (rotation == 90 || rotation == 270)
                        {
                            cb.AddTemplate(page, 0, -1f, 1f, 0, 0, reader.GetPageSizeWithRotation(i).Height);
                        }
                        else
                        {
                            cb.AddTemplate(page, 1f, 0, 0, 1, 0, 0);
                        }
                    }

                    // The next reader opens only after every page of the current one has been
                    // imported; the loop ends once f passes the last file.
                    ++f;
                    if (f < sourceFiles.Length)
                    {
                        reader = new iTextSharp.text.pdf.PdfReader(sourceFiles[f]);
                        n = reader.NumberOfPages;
                    }
                }
                document.Dispose();
                reader.Dispose();
            }
            catch (Exception ex)
            {
                string error = ex.Message;
            }
        }

        /// <summary>
        /// Appends the pages of each named PDF, in order, to targetPdf with PdfCopy, skipping null
        /// or empty names. Returns false if any file fails to open or copy. The document is closed
        /// in finally either way, and the file stream by its using block.
        /// </summary>
        public bool MergePDFs(IEnumerable<string> fileNames, string targetPdf)
        {
            bool merged = true;
            using (FileStream stream = new FileStream(targetPdf, FileMode.Create))
            {
                iTextSharp.text.Document document = new iTextSharp.text.Document();
                iTextSharp.text.pdf.PdfCopy pdf = new iTextSharp.text.pdf.PdfCopy(document, stream);
                iTextSharp.text.pdf.PdfReader reader = null;
                try
                {
                    document.Open();
                    foreach (string file in fileNames)
                    {
                        // Null slots left by failed downloads in btnPreview_Click are skipped
                        // here.
                        if (String.IsNullOrEmpty(file))
                            continue;
                        reader = new iTextSharp.text.pdf.PdfReader(file);
                        pdf.AddDocument(reader);
                        // Each reader is closed right after its pages are added, so source files
                        // are not held open during the rest of the merge.
                        reader.Close();
                    }
                }
                catch (Exception)
                {
                    // On failure the open reader is closed and false returned; the exception
                    // itself is not passed on.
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
        /// Reads the file at path fully into memory through WebClient and sends it as
        /// application/pdf, and Response.End finishes the request there.
        /// </summary>
        private void readPDF(string path, string filename) //Over read
        {
            WebClient client = new WebClient();
            Byte[] buffer = client.DownloadData(path);

            if (buffer != null)
            {
                Response.ContentType = "application/pdf";
                Response.AddHeader("content-length", buffer.Length.ToString());
                // inline asks the browser to display the PDF, with filename as the name suggested
                // if the user saves it.
                Response.AddHeader("Content-Disposition", "inline;filename=" + filename + "");
                Response.BinaryWrite(buffer);
                Response.End();
            }
        }
        /// <summary>
        /// Same as readPDF but without a Content-Disposition header, so no file name is suggested.
        /// </summary>
        private void readPDF_Notfound(string path)
        {
            WebClient client = new WebClient();
            Byte[] buffer = client.DownloadData(path);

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
