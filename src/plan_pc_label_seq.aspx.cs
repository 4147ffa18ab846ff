/*
 * Serves a page for a user whose session holds LEVELS "2" and TYPES "P". It lists the firm
 * shipping plan rows of one scheduling agreement, vendor, plant, ship date and ship time, and lets
 * the user fetch the related files. Page_Load reads the ship date, time and round from the DC
 * request value, fills the header labels from session values set before this page, and binds the
 * repeater through BindData_New on every request, postbacks included. During binding, the static
 * Text_, Button_ and ID_ helpers format each row, and the Save helpers, wherever they are called,
 * collect MRP controller and location values into instance lists. The download handlers turn those
 * lists into distinct MRP-location pairs, build SAP-versioned PDF names, fetch the PDFs over FTP
 * into a per-user folder and return them as a ZIP or a merged inline PDF; btnDLAll instead returns
 * an Excel sheet built straight from the database.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Configuration;
using OfficeOpenXml;
using ClosedXML.Excel;
using SAP.Middleware.Connector;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Web.UI;

namespace edicenter
{
    public partial class plan_pc_label_seq : System.Web.UI.Page
    {
        /// <summary>
        /// Source of the SQL connection string, the local and FTP folder paths, the per-site FTP
        /// credentials, and the SAP connection and version lookup that the handlers below depend
        /// on.
        /// </summary>
        private Function obj_new = new Function();
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();
        ArrayList dataSA = new ArrayList();
        /// <summary>
        /// dataLocat and dataMRP are parallel lists: SaveLocation and SaveMRPControl each append
        /// one entry, and CheckLocation pairs them by index. Both must therefore grow in step and
        /// in the same row order. Being instance fields, they start empty on each request until
        /// binding refills them.
        /// </summary>
        ArrayList dataLocat = new ArrayList();
        ArrayList dataMRP = new ArrayList();
        public string flagFunc = "";
        public int bfUpAll = 0;
        string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// Replaced with the result of obj_new.SAPConnect at the start of each download or preview
        /// handler, before CheckVersion uses it to look up file versions.
        /// </summary>
        RfcConfigParameters rfc = new RfcConfigParameters();

        /// <summary>
        /// Runs in full on every request, including button postbacks, so the header, the repeater
        /// and the MRP/location lists are rebuilt before any click handler reads them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            int k = 0;

            bfUpAll = 0;

            // The four download buttons start hidden; only BindData_New shows them again, and only
            // when it finds rows. A redirect or an empty result therefore leaves them hidden.
            btnDLAll.Visible = false;
            btnDLSH.Visible = false;
            btnDLLB.Visible = false;
            btnDLCommon.Visible = false;

            try
            {
                Session["session_flow"] = "plan_pc_label_seq";
                lblMGName.Text = Session["USNAME"].ToString();
                Session["refresh_plan_approve"] = Request["DC"];

                // DC is positional: chars 0-3 year, 4-5 month, 6-7 day, 8-9 hour, 10-11 minute,
                // 12-13 second, then the round. For example, a time part of "083000" gives
                // ShipTime "08:30:00". ShipDate comes out as yyyy-MM-dd for the SQL parameters and
                // file names, while showDate uses "dd - MM - yyyy" for display.
                string url = Request["DC"];
                Session["ShipDate"] = url.Substring(0, 4) + "-" + url.Substring(4, 2) + "-" + url.Substring(6, 2);
                string showDate = url.Substring(6, 2) + " - " + url.Substring(4, 2) + " - " + url.Substring(0, 4);

                Session["ShipTime"] = url.Substring(8, 2) + ":" + url.Substring(10, 2) + ":" + url.Substring(12, 2);
                string showTime = url.Substring(8, 2) + ":" + url.Substring(10, 2) + ":" + url.Substring(12, 2);

                // The round is the whole remainder after the 14 fixed characters, so it may be
                // more than one digit. A DC shorter than 14 characters throws, and the catch below
                // then redirects.
                string RDate = url.Substring(14);
                if (Session["PageApproveUpload_item"] == "1")
                {
                    // Scans the session pairs valeSA{k}_0 (agreement number) and valeSA{k}_1
                    // (company) for k from 0 up to numSANo, and stops at the first whose _0 equals
                    // selectSA. For example, a match at k = 3 reads valeSA3_1. If nothing matches,
                    // lblCompany and Session["lblCompany"] are left untouched.
                    for (int j = Convert.ToInt32(Session["numSANo"]); k < j; k++)
                    {
                        if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + k.ToString() + "_0"].ToString()) == 0)
                        {
                            lblCompany.Text = Session["valeSA" + k.ToString() + "_1"].ToString();
                            Session["lblCompany"] = lblCompany.Text;
                            break;
                        }
                    }
                    lblPlant.Text = Session["id_plant"].ToString().Trim();
                    lblVender.Text = Session["id_vender"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();

                    // Maps the event code to a display name: FA is Release, F1 is MP Forecast, F2
                    // is MP Firm, and any other value, including a missing one, falls through to
                    // Vender Firm. The same event_f value also picks the SQL query in BindData_New
                    // and btnDLAll_Click.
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

                    lblRound.Text = "Round: " + RDate.ToString();
                    lblDate.Text = showDate;
                    lblTime.Text = showTime;

                    // Binding happens here, before any click event in the page lifecycle, so the
                    // download handlers read the dataMRP and dataLocat entries filled during this
                    // binding.
                    BindData_New();

                    // Copies the header values, the search dates and the event code into bf_
                    // session keys. dateStr and dateStp must exist in the session, or ToString
                    // throws and the catch below redirects to Default.aspx.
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
                // Any missing session key, a malformed DC or a failure inside BindData_New (such
                // as a database error) ends here as a redirect to Default.aspx.
                Response.Redirect("Default.aspx");
            }

            try
            {
                string Username = Session["USNAME"].ToString();

                // Second gate: the page stays open only when LEVELS is "2" and TYPES is "P". Any
                // other value, or a missing key (which throws), sends the user to Default.aspx.
                if ((Session["LEVELS"].ToString() == "2") && (Session["TYPES"].ToString() == "P"))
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
        /// Emits a startup alert script on the given page. The script key "MessageBox" is fixed, so
        /// when a page registers more than one message of this type during the same request, only
        /// the first is rendered.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript
             (MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }
        /// <summary>
        /// Exports the header rows for the current agreement, vendor, plant, ship date and ship
        /// time as an .xlsx download. It reads the database directly rather than the bound
        /// repeater, so it is not limited to CKD or F0 rows the way BindData_New is.
        /// </summary>
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            string conString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {
                string view1 = "";
                // F2 selects MRP-firm rows with Status_ exactly 'F2' and their MRP firm date,
                // time, quantity and unit. Any other event selects vendor-firm rows with Status_
                // exactly 'F2*' and the vendor firm columns. Both drop statuses containing W and
                // sort by date, item and sequence.
                if (Session["event_f"] == "F2")
                {
                    view1 = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,Price_ AS PriceOfUnit,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status " +
                    "WHERE VenderID_ = @VenderID " +
                    "AND SANo_ = @SANo " +
                    "AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate " +
                    "AND MRP_Firm_Time_ like @ShipTime " +
                    "AND Status_ = 'F2' " +
                    "AND NOT (Status_ Like '%W%') " +
                    "AND Plant_ = @Plant " +
                    "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,Price_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                    "ORDER BY MRP_Firm_Date_,Item_,Sequence_";

                }
                else
                {
                    view1 = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Price_ AS PriceOfUnit,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status " +
                    "WHERE VenderID_ = @VenderID " +
                    "AND SANo_ = @SANo " +
                    "AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate " +
                    "AND Vender_Firm_Time_ like @ShipTime " +
                    "AND Status_ = 'F2*' " +
                    "AND NOT (Status_ Like '%W%') " +
                    "AND Plant_ = @Plant " +
                    "GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Price_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                    "ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }
                using (SqlCommand cmd = new SqlCommand(view1))
                {
                    cmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
                    cmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
                    // ShipTime gets a trailing % so LIKE does a prefix match. For example,
                    // "08:30:00" becomes "08:30:00%" and also matches stored times that carry
                    // fractional seconds after the seconds.
                    cmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString() + "%");
                    cmd.Parameters.AddWithValue("@Plant", Session["id_plant"].ToString());

                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = con;
                        sda.SelectCommand = cmd;
                        using (DataTable dt = new DataTable())
                        {
                            sda.Fill(dt);
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                // ClosedXML turns the DataTable into a sheet named Sheet1, using
                                // the query's column names, such as FileNo and PriceOfUnit, as
                                // headers.
                                wb.Worksheets.Add(dt, "Sheet1");

                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                                // The file name records the flow (Firm for F2, Vender_Firm
                                // otherwise), the agreement number and the yyyy-MM-dd ship date.
                                if (Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");

                                // The workbook is saved to memory first and then copied to the
                                // response. Response.End stops the request after Flush, so nothing
                                // of the page markup is appended to the file.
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
        /// Loads the rows shown in myRepeater for the session's vendor, ship date, ship time, plant
        /// and agreement. It resets the MRP/location lists and sets the download buttons'
        /// visibility from the row count. Page_Load calls it on every request.
        /// </summary>
        public void BindData_New()
        {

            Session["Revise_mrp"] = "1";

            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;
            string view1 = "";
            // This connection is stored in a field and is closed once the repeater is bound.
            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            // Same event split as in btnDLAll_Click (MRP firm date/time with 'F2', or vendor firm
            // date/time with 'F2*'), but only rows flagged CKD_ = 1 or F0_ = 1 are listed. The
            // column names keep their trailing underscores, which is why the helpers' catch
            // branches are the ones that read these rows.
            if (Session["event_f"] == "F2")
            {
                view1 = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ FROM dbo.tb_planing_status " +
                " WHERE VenderID_ = @VenderID" +
                " AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate" +
                " AND Status_ = 'F2' " +
                " AND MRP_Firm_Time_ like @ShipTime " +
                " AND Plant_ = @Plant" +
                " AND SANo_ = @SANo" +
                " AND (CKD_ = 1 OR F0_ = 1) " +
                "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }
            else
            {
                view1 = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ FROM dbo.tb_planing_status " +
                " WHERE VenderID_ = @VenderID" +
                " AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate" +
                " AND Status_ = 'F2*' " +
                " AND Vender_Firm_Time_ like @ShipTime " +
                " AND Plant_ = @Plant" +
                " AND SANo_ = @SANo" +
                " AND (CKD_ = 1 OR F0_ = 1) " +
                "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_,Price_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
            }

            // Both lists are emptied before DataBind so that binding, which may call SaveLocation
            // and SaveMRPControl once per row, rebuilds them in row order without leftovers.
            dataLocat.Clear();
            dataMRP.Clear();

            objCmd = new SqlCommand(view1, objConn);
            objCmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
            objCmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString() + "%");
            objCmd.Parameters.AddWithValue("@Plant", Convert.ToString(Session["id_plant"]));
            objCmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
            SqlDataReader rdr = objCmd.ExecuteReader();
            // The repeater reads the data reader forward once during DataBind. Items.Count is
            // taken afterwards, because the reader cannot report a row count itself.
            myRepeater.DataSource = rdr;
            myRepeater.DataBind();
            rdr.Close();
            rdr = null;
            objConn.Close();

            // Shows the number of bound rows. Zero rows hide all four download buttons and clear
            // the lists again; one or more rows show them.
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
                dataLocat.Clear();
                dataMRP.Clear();
                btnDLAll.Visible = false;
                btnDLSH.Visible = false;
                btnDLLB.Visible = false;
                btnDLCommon.Visible = false;
            }
        }
        /// <summary>
        /// Splits text of the form A-B-C at its first two hyphens. flag 0 returns C, flag 1 returns
        /// B, any other flag returns A, each trimmed. For example, "dd-MM-yyyy" with flag 0 gives
        /// "yyyy". Text with fewer than two hyphens makes Substring throw.
        /// </summary>
        private string DecodeCalendar(int flag, string dat)
        {
            string dd = "";
            int a = dat.IndexOf("-", 0);
            int b = dat.IndexOf("-", a + 1);

            if (flag == 0)
                dd = dat.Substring(b + 1).Trim();
            else if (flag == 1)
                dd = dat.Substring(a + 1, b - (a + 1)).Trim();
            else
                dd = dat.Substring(0, a).Trim();

            return dd;
        }
        /// <summary>
        /// Returns 0 when the first string ranks above the second and 1 otherwise, equality
        /// included. It compares weighted char values at positions 6-9 first, then 3-4, then 0-1,
        /// and moves on only when the earlier group ties. Both strings need at least 10 characters.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            int flag = 1;
            int tempA = 0;
            int tempB = 0;

            tempA = txtFrm[6] * 1000 + txtFrm[7] * 100 + txtFrm[8] * 10 + txtFrm[9];
            tempB = txtTo[6] * 1000 + txtTo[7] * 100 + txtTo[8] * 10 + txtTo[9];

            if (tempA > tempB)
            {
                flag = 0;
            }
            else if (tempA < tempB)
            {
                flag = 1;
            }
            else
            {
                tempA = txtFrm[3] * 10 + txtFrm[4];
                tempB = txtTo[3] * 10 + txtTo[4];

                if (tempA > tempB)
                {
                    flag = 0;
                }
                else if (tempA < tempB)
                {
                    flag = 1;
                }
                else
                {
                    tempA = txtFrm[0] * 10 + txtFrm[1];
                    tempB = txtTo[0] * 10 + txtTo[1];

                    if (tempA > tempB)
                    {
                        flag = 0;
                    }
                    else if (tempA < tempB)
                    {
                        flag = 1;
                    }
                }
            }

            return flag;
        }
        /// <summary>
        /// Returns the CSS value "hidden" when the row's modify status is "0" and "button"
        /// otherwise. DataBinder.Eval throws when a row lacks the StatusModify property, so the
        /// catch retries with the Status_Modify_ column name used by BindData_New's query.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            String SayHello = "button";

            try
            {
                String status = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));

                if (status == "0")
                {
                    SayHello = "hidden";
                }
            }
            catch
            {
                String status = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));

                if (status == "0")
                {
                    SayHello = "hidden";
                }
            }

            return SayHello;
        }
        /// <summary>
        /// The quantity-lock button shows only for event F2 and only when the row's Status_ does
        /// not contain FC. Every other event, and every row with FC, gets "hidden".
        /// </summary>
        protected static string Button_CheckQtyLk(string eventx, object dataItem)
        {
            String SayHello = "button";

            if (eventx != "F2")
            {
                SayHello = "hidden";
            }
            else
            {
                String status = Convert.ToString(DataBinder.Eval(dataItem, "Status_"));
                if (status.Contains("FC"))
                {
                    SayHello = "hidden";
                }
            }

            return SayHello;
        }
        /// <summary>
        /// Shows the vendor-firm button only for rows whose StatusAck has F1 without F0 (or F0
        /// without F1), no F1*, and an F1Upload without a 1. Rows that lack those fields make Eval
        /// throw, the empty catch runs and the button stays hidden.
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            String SayHello = "hidden";

            try
            {
                String tempStatus = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                String tempF1 = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();

                if (tempStatus.Contains("F0") == false && tempStatus.Contains("F1") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == false)
                {
                    SayHello = "button";
                }
                else if (tempStatus.Contains("F1") == false && tempStatus.Contains("F0") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == false)
                {
                    SayHello = "button";
                }
            }
            catch
            {
            }

            return SayHello;
        }
        /// <summary>
        /// Shows the cancel button while the status holds F1, F1* or F0 but no FC. Rows lacking
        /// StatusAck, such as those from BindData_New, fall to the catch, which shows the button
        /// for Status_ containing F2 or F2* but no FC.
        /// </summary>
        protected static string Button_CancelFirm(object dataItem)
        {
            String SayHello = "hidden";

            try
            {
                String tempStatus = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();

                if ((tempStatus.Contains("F1") == true || tempStatus.Contains("F1*") == true) && tempStatus.Contains("FC") == false)
                {
                    SayHello = "button";
                }
                else if ((tempStatus.Contains("F0") == true || tempStatus.Contains("F1*") == true) && tempStatus.Contains("FC") == false)
                {
                    SayHello = "button";
                }
            }
            catch
            {
                String tempStatus = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if ((tempStatus.Contains("F2") == true || tempStatus.Contains("F2*") == true) && tempStatus.Contains("FC") == false)
                {
                    SayHello = "button";
                }
            }

            return SayHello;
        }
        /// <summary>
        /// Builds the status text for a row. The try branch reads StatusAck together with the F1,
        /// F2, F0 and CKD upload flags and walks ordered if-chains, where the first matching test
        /// wins. The later F0/CKD chain overwrites the earlier result whenever one of its tests
        /// matches. Rows without those fields go to the catch branch.
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            String SayHello = "";

            try
            {
                String tempStatus = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                String tempF1 = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                String tempF2 = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();
                String tempF0 = Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
                String tempF0Upload = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();
                String tempCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
                String tempCKDUpload = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();
 
                if (tempCKD.Contains("1") == false)
                {
                    if (tempStatus.Contains("F1") == false && tempStatus.Contains("F0") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == false)
                    {
                        SayHello = "Wait MP Release";
                    }
                    else if (tempStatus.Contains("F1") == false && tempStatus.Contains("F0") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == true)
                    {
                        SayHello = "Wait MNGRMP Approve";
                    }
                    else if (tempStatus.Contains("F1*") == true && tempF2.Contains("1") == true)
                    {
                        SayHello = "Wait MP Firm(SAP)";
                    }
                    else if (tempStatus.Contains("F0") == false && tempStatus.Contains("F1") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == false)
                    {
                        SayHello = "Wait MP Release";
                    }
                    else if (tempStatus.Contains("F0") == false && tempStatus.Contains("F1") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == true)
                    {
                        SayHello = "Wait MNGRMP Approve";
                    }
                    else if (tempStatus.Contains("F0") == false && tempStatus.Contains("F1*") == true && tempF2.Contains("1") == true)
                    {
                        SayHello = "Wait MP Firm(SAP)";
                    }
                    else if (tempStatus.Contains("F2") == true && tempStatus.Contains("F2*") == false)
                    {
                        SayHello = "Wait Vender Confirm";
                    }
                    else if (tempStatus.Contains("FCMP") == true)
                    {
                        SayHello = "MP Cancel";
                    }
                    else if (tempStatus.Contains("FCMG") == true)
                    {
                        SayHello = "MNGRMP Cancel";
                    }
                    else if (tempStatus.Contains("F2*") == true)
                    {
                        SayHello = "OK";
                    }

                    if (tempF0.Contains("1") == true)
                    {
                        SayHello = "(F0) " + SayHello;
                    }
                }
                else
                {
                    if (tempCKDUpload.Contains("1") == false && tempF1.Contains("1") == false)
                    {
                        SayHello = "(CKD) Wait MP Release";
                    }
                    else if (tempCKDUpload.Contains("1") == false && tempF1.Contains("1") == true)
                    {
                        SayHello = "(CKD) Wait MNGRMP Approve";
                    }
                    else if (tempCKDUpload.Contains("1") == true && tempF1.Contains("1") == true && tempStatus.Contains("F1*") == false)
                    {
                        SayHello = "(CKD) Wait Buyer Approve";
                    }
                    else if (tempCKDUpload.Contains("1") == true && tempF1.Contains("1") == true && tempStatus.Contains("F1*") == true)
                    {
                        SayHello = "(CKD) Wait MP Firm(SAP)";
                    }
                    else if (tempStatus.Contains("F2") == true && tempStatus.Contains("F2*") == false)
                    {
                        SayHello = "(CKD) Wait Vender Confirm";
                    }
                    else if (tempStatus.Contains("FCMP") == true)
                    {
                        SayHello = "(CKD) MP Cancel";
                    }
                    else if (tempStatus.Contains("FCMG") == true)
                    {
                        SayHello = "(CKD) MNGRMP Cancel";
                    }
                    else if (tempStatus.Contains("F2*") == true)
                    {
                        SayHello = "(CKD) OK";
                    }

                }

                // This chain runs after the one above and takes over its result for plain rows
                // (neither F0 nor CKD) and for F0 rows. F0 rows get "(F0) " texts driven by
                // F0Upload and F0* in place of the earlier result.
                if (tempF0.Contains("1") == false && tempCKD.Contains("1") == false)
                {
                    if (tempStatus.Contains("F1") == false && tempStatus.Contains("F0") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == false)
                    {
                        SayHello = "Wait MP Release";
                    }
                    else if (tempStatus.Contains("F1") == false && tempStatus.Contains("F0") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == true)
                    {
                        SayHello = "Wait MNGRMP Approve";
                    }
                    else if (tempStatus.Contains("F1*") == true && tempF2.Contains("1") == true)
                    {
                        SayHello = "Wait MP Firm(SAP)";
                    }
                    else if (tempStatus.Contains("F0") == false && tempStatus.Contains("F1") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == false)
                    {
                        SayHello = "Wait MP Release";
                    }
                    else if (tempStatus.Contains("F0") == false && tempStatus.Contains("F1") == true && tempStatus.Contains("F1*") == false && tempF1.Contains("1") == true)
                    {
                        SayHello = "Wait MNGRMP Approve";
                    }
                    else if (tempStatus.Contains("F0") == false && tempStatus.Contains("F1*") == true && tempF2.Contains("1") == true)
                    {
                        SayHello = "Wait MP Firm(SAP)";
                    }
                    else if (tempStatus.Contains("F2") == true && tempStatus.Contains("F2*") == false)
                    {
                        SayHello = "Wait Vender Confirm";
                    }
                    else if (tempStatus.Contains("FCMP") == true)
                    {
                        SayHello = "MP Cancel";
                    }
                    else if (tempStatus.Contains("FCMG") == true)
                    {
                        SayHello = "MNGRMP Cancel";
                    }
                    else if (tempStatus.Contains("F2*") == true)
                    {
                        SayHello = "OK";
                    }

                    if (tempF0.Contains("1") == true)
                    {
                        SayHello = "(F0) " + SayHello;
                    }
                }
                else if(tempF0.Contains("1") == true)
                {
                    if (tempF0Upload.Contains("1") == false && tempF1.Contains("1") == false)
                    {
                        SayHello = "(F0) Wait MP Release";
                    }
                    else if (tempF0Upload.Contains("1") == false && tempF1.Contains("1") == true)
                    {
                        SayHello = "(F0) Wait MNGRMP Approve";
                    }
                    else if (tempF0Upload.Contains("1") == true && tempF1.Contains("1") == true && tempStatus.Contains("F0*") == false)
                    {
                        SayHello = "(F0) Wait Buyer Approve";
                    }
                    else if (tempF0Upload.Contains("1") == true && tempF1.Contains("1") == true && tempStatus.Contains("F0*") == true)
                    {
                        SayHello = "(F0) Wait MP Firm(SAP)";
                    }
                    else if (tempStatus.Contains("F2") == true && tempStatus.Contains("F2*") == false)
                    {
                        SayHello = "(F0) Wait Vender Confirm";
                    }
                    else if (tempStatus.Contains("FCMP") == true)
                    {
                        SayHello = "(F0) MP Cancel";
                    }
                    else if (tempStatus.Contains("FCMG") == true)
                    {
                        SayHello = "(F0) MNGRMP Cancel";
                    }
                    else if (tempStatus.Contains("F2*") == true)
                    {
                        SayHello = "(F0) OK";
                    }

                }
            }
            catch
            {
                // Rows from BindData_New land here. Status_ exactly "F2" or "F2*", or containing
                // FCMP or FCVD, gives the base text; other statuses leave it empty. "(Not App.) "
                // is added when UnForecast_ has a 1, then "(F0) " or else "(CKD) ". For example,
                // F2 with UnForecast_ 1 and F0_ 1 gives "(F0) (Not App.) Wait Vender Confirm".
                String tempStatus = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                String tempF0 = Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                String tempCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();

                if (tempStatus == "F2")
                {
                    SayHello = "Wait Vender Confirm";
                }
                else if (tempStatus.Contains("FCMP") == true)
                {
                    SayHello = "MP Cancel";
                }
                else if (tempStatus.Contains("FCVD") == true)
                {
                    SayHello = "Vender Cancel";
                }
                else if (tempStatus == "F2*")
                {
                    SayHello = "OK";
                }

                String tempUnForecast = Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();
                if (tempUnForecast.Contains("1"))
                {
                    SayHello = "(Not App.) " + SayHello;
                }

                if (tempF0.Contains("1"))
                {
                    SayHello = "(F0) " + SayHello;
                }
                else if (tempCKD.Contains("1"))
                {
                    SayHello = "(CKD) " + SayHello;
                }
            }

            return SayHello;
        }
        /// <summary>
        /// Returns one display column, chosen by func 1 to 20 as marked beside each branch. The try
        /// branch uses property names without underscores; when Eval throws because a row lacks
        /// them, the catch repeats the same choices with the underscored column names from
        /// BindData_New. An unknown func returns "".
        /// </summary>
        protected static string Text_CheckColumn(int func, string eventF, object dataItem)
        {
            String SayHello = "";

            try
            {
                if (func == 1) //Item
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                }
                else if (func == 2) //Sequence
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                }
                else if (func == 3) //Date
                {
                    String MRP_Firm_Date_ = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                    // Expects text shaped yyyy-MM-dd: it takes the last two chars as the day,
                    // chars 5-6 as the month and chars 0-3 as the year, so "yyyy-MM-dd" becomes
                    // "dd-MM-yyyy". Text shorter than 7 characters makes Substring throw and falls
                    // into the catch branch.
                    SayHello = MRP_Firm_Date_.Substring(MRP_Firm_Date_.Length - 2) + "-" + MRP_Firm_Date_.Substring(5, 2) + "-" + MRP_Firm_Date_.Substring(0, 4);
                }
                else if (func == 4) // Description
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                }
                else if (func == 5) //Qty
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();

                    String frontNumber = "";
                    int count = 0;
                    if (SayHello.IndexOf(".", 0) != -1)
                    {
                        frontNumber = SayHello.Substring(0, SayHello.IndexOf(".", 0));
                    }
                    else
                    {
                        frontNumber = SayHello;
                    }

                    // Adds thousands separators to the integer part. It copies the digits
                    // backwards, inserting a comma after every third one unless it is the last,
                    // then reverses the result. For example, "1234567.50" gives "765,432,1",
                    // reversed to "1,234,567", and the ".50" tail is put back unchanged.
                    count = 0;
                    char[] tempChar = frontNumber.ToCharArray();
                    String strCommar = "";
                    for (int i = frontNumber.Length - 1; i >= 0; i--)
                    {
                        count++;
                        strCommar = strCommar + tempChar[i];
                        if ((i != 0) && ((count) % 3 == 0))
                        {
                            strCommar = strCommar + ",";
                        }
                    }

                    frontNumber = "";
                    for (int i = strCommar.Length - 1; i >= 0; i--)
                    {
                        frontNumber = frontNumber + strCommar[i];
                    }

                    if (SayHello.IndexOf(".", 0) != -1)
                    {
                        SayHello = frontNumber + SayHello.Substring(SayHello.IndexOf(".", 0));
                    }
                    else
                    {
                        SayHello = frontNumber;
                    }
                }
                else if (func == 6) //Unit
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                }
                else if (func == 7) //Plant
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                }
                else if (func == 8) //FileNo
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                }
                else if (func == 9) //Material Number
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                }
                else if (func == 10) //MRP Control
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                }
                else if (func == 11) //MRP Name
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                }
                else if (func == 12) //Material Article
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                }
                else if (func == 13) //MRP_Firm_Time_
                {
                    // Columns 13 to 16 are gated by eventF: MRP firm time shows for F2 or F2*, and
                    // vendor firm time, date and quantity show only for F2*. Otherwise they return
                    // "".
                    if (eventF == "F2" || eventF == "F2*")
                    {
                        SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                    }
                }
                else if (func == 14) //Vender_Firm_Time_
                {
                    if (eventF == "F2*")
                    {
                        SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                    }
                }
                else if (func == 15) //Vender_Firm_Date_
                {
                    if (eventF == "F2*")
                    {
                        String MRP_Firm_Date_ = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                        SayHello = MRP_Firm_Date_.Substring(MRP_Firm_Date_.Length - 2) + "-" + MRP_Firm_Date_.Substring(5, 2) + "-" + MRP_Firm_Date_.Substring(0, 4);
                    }
                }
                else if (func == 16) //Vender_Firm_Qty_
                {
                    if (eventF == "F2*")
                    {
                        SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

                        String frontNumber = "";
                        int count = 0;
                        if (SayHello.IndexOf(".", 0) != -1)
                        {
                            frontNumber = SayHello.Substring(0, SayHello.IndexOf(".", 0));
                        }
                        else
                        {
                            frontNumber = SayHello;
                        }

                        count = 0;
                        char[] tempChar = frontNumber.ToCharArray();
                        String strCommar = "";
                        for (int i = frontNumber.Length - 1; i >= 0; i--)
                        {
                            count++;
                            strCommar = strCommar + tempChar[i];
                            if ((i != 0) && ((count) % 3 == 0))
                            {
                                strCommar = strCommar + ",";
                            }
                        }

                        frontNumber = "";
                        for (int i = strCommar.Length - 1; i >= 0; i--)
                        {
                            frontNumber = frontNumber + strCommar[i];
                        }

                        if (SayHello.IndexOf(".", 0) != -1)
                        {
                            SayHello = frontNumber + SayHello.Substring(SayHello.IndexOf(".", 0));
                        }
                        else
                        {
                            SayHello = frontNumber;
                        }
                    }
                }
                else if (func == 17) //Location
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                }
                else if (func == 18) // Resched Date
                {
                    String Resched_Date = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                    // An empty reschedule date yields "" without slicing; a non-empty one is
                    // reordered from yyyy-MM-dd to dd-MM-yyyy, as the date column is.
                    if (!string.IsNullOrEmpty(Resched_Date))
                        SayHello = Resched_Date.Substring(Resched_Date.Length - 2) + "-" + Resched_Date.Substring(5, 2) + "-" + Resched_Date.Substring(0, 4);
                }
                else if (func == 19) // EXMSTR
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                }
                else if (func == 20) //Price
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Price")).Trim();
                }
            }
            catch
            {
                // Fallback for rows that lack the un-underscored names. It reads quantity and unit
                // from the MRP_Firm_ columns, which both queries in BindData_New select whatever
                // the event is.
                if (func == 1) //Item
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                }
                else if (func == 2) //Sequence
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                }
                else if (func == 3) //Date
                {
                    String MRP_Firm_Date_ = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                    SayHello = MRP_Firm_Date_.Substring(MRP_Firm_Date_.Length - 2) + "-" + MRP_Firm_Date_.Substring(5, 2) + "-" + MRP_Firm_Date_.Substring(0, 4);
                }
                else if (func == 4) // Description
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                }
                else if (func == 5) //Qty
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();

                    String frontNumber = "";
                    int count = 0;
                    if (SayHello.IndexOf(".", 0) != -1)
                    {
                        frontNumber = SayHello.Substring(0, SayHello.IndexOf(".", 0));
                    }
                    else
                    {
                        frontNumber = SayHello;
                    }

                    count = 0;
                    char[] tempChar = frontNumber.ToCharArray();
                    String strCommar = "";
                    for (int i = frontNumber.Length - 1; i >= 0; i--)
                    {
                        count++;
                        strCommar = strCommar + tempChar[i];
                        if ((i != 0) && ((count) % 3 == 0))
                        {
                            strCommar = strCommar + ",";
                        }
                    }

                    frontNumber = "";
                    for (int i = strCommar.Length - 1; i >= 0; i--)
                    {
                        frontNumber = frontNumber + strCommar[i];
                    }

                    if (SayHello.IndexOf(".", 0) != -1)
                    {
                        SayHello = frontNumber + SayHello.Substring(SayHello.IndexOf(".", 0));
                    }
                    else
                    {
                        SayHello = frontNumber;
                    }
                }
                else if (func == 6) //Unit
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                }
                else if (func == 7) //Plant
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                }
                else if (func == 8) //FileNo
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                }
                else if (func == 9) //Material Number
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                }
                else if (func == 10) //MRP Control
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                }
                else if (func == 11) //MRP Name
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                }
                else if (func == 12) //Material Article
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                }
                else if (func == 13) //MRP_Firm_Time_
                {
                    if (eventF == "F2" || eventF == "F2*")
                    {
                        SayHello = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                    }
                }
                else if (func == 14) //Vender_Firm_Time_
                {
                    if (eventF == "F2*")
                    {
                        SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                    }
                }
                else if (func == 15) //Vender_Firm_Date_
                {
                    if (eventF == "F2*")
                    {
                        String MRP_Firm_Date_ = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                        SayHello = MRP_Firm_Date_.Substring(MRP_Firm_Date_.Length - 2) + "-" + MRP_Firm_Date_.Substring(5, 2) + "-" + MRP_Firm_Date_.Substring(0, 4);
                    }
                }
                else if (func == 16) //Vender_Firm_Qty_
                {
                    if (eventF == "F2*")
                    {
                        SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

                        String frontNumber = "";
                        int count = 0;
                        if (SayHello.IndexOf(".", 0) != -1)
                        {
                            frontNumber = SayHello.Substring(0, SayHello.IndexOf(".", 0));
                        }
                        else
                        {
                            frontNumber = SayHello;
                        }

                        count = 0;
                        char[] tempChar = frontNumber.ToCharArray();
                        String strCommar = "";
                        for (int i = frontNumber.Length - 1; i >= 0; i--)
                        {
                            count++;
                            strCommar = strCommar + tempChar[i];
                            if ((i != 0) && ((count) % 3 == 0))
                            {
                                strCommar = strCommar + ",";
                            }
                        }

                        frontNumber = "";
                        for (int i = strCommar.Length - 1; i >= 0; i--)
                        {
                            frontNumber = frontNumber + strCommar[i];
                        }

                        if (SayHello.IndexOf(".", 0) != -1)
                        {
                            SayHello = frontNumber + SayHello.Substring(SayHello.IndexOf(".", 0));
                        }
                        else
                        {
                            SayHello = frontNumber;
                        }
                    }
                }
                else if (func == 17) //Location
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                }
                else if (func == 18) // Resched Date_
                {
                    String Resched_Date = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                    if (!string.IsNullOrEmpty(Resched_Date))
                        SayHello = Resched_Date.Substring(Resched_Date.Length - 2) + "-" + Resched_Date.Substring(5, 2) + "-" + Resched_Date.Substring(0, 4);
                }
                else if (func == 19) // EXMSTR
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                }
                else if (func == 20) //Price
                {
                    SayHello = Convert.ToString(DataBinder.Eval(dataItem, "Price_")).Trim();
                }
            }

            return SayHello;
        }
        /// <summary>
        /// Returns "RV" for every row; dataItem is not read.
        /// </summary>
        protected static string Text_CheckModify(object dataItem)
        {
            return "RV";
        }
        /// <summary>
        /// Label for the quantity-lock button: "Un" only when the event is F2 and QtyLk_ is exactly
        /// "1", otherwise "LK". It reads QtyLk_ only for F2, so other events need no such column.
        /// </summary>
        protected static string Text_CheckQtyLk(string eventx, object dataItem)
        {
            String SayHello = "LK";

            if (eventx == "F2")
            {
                String qtyLk = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();
                if (qtyLk == "1")
                {
                    SayHello = "Un";
                }
            }

            return SayHello;
        }
        /// <summary>
        /// Turns a Button_ helper result into a flag: "button" gives "1", and anything else,
        /// including "hidden", gives "0".
        /// </summary>
        protected static string Text_CheckBtnUpload(string dat)
        {
            String SayHello = "0";

            if (dat == "button")
            {
                SayHello = "1";
            }

            return SayHello;
        }
        /// <summary>
        /// Returns the row key from indexes, falling back to indexes_ when the first lookup throws.
        /// </summary>
        protected static string ID_indexes(object dataItem)
        {
            string ID = "";

            try
            {
                ID = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                ID = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }

            return ID;
        }
        /// <summary>
        /// Joins the row key and the plant with no separator. For example, index "123" and plant
        /// "P1" give "123P1". The catch switches to the underscored column names used by
        /// BindData_New.
        /// </summary>
        protected static string ID_indexes_plant(object dataItem)
        {
            string ID = "";

            try
            {
                ID = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                ID = ID + Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
            }
            catch
            {
                ID = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                ID = ID + Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
            }

            return ID;
        }
        /// <summary>
        /// Defaults to red. With an F1Upload field, the row is black when it contains F1 or F0.
        /// Rows from BindData_New fall to the catch, where they are black unless Status_ contains
        /// FC, so cancelled rows stay red.
        /// </summary>
        protected static string Text_Color(object dataItem)
        {
            string SayHello = "red";

            string tempStr = "";

            try
            {
                tempStr = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();

                if (tempStr.Contains("F1") || tempStr.Contains("F0"))
                {
                    SayHello = "black";
                }
            }
            catch
            {
                tempStr = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();

                if (tempStr.Contains("FC") == false)
                {
                    SayHello = "black";
                }
            }



            return SayHello;
        }
        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        protected static string Text_Qty(string data)
        {
            return data;
        }
        /// <summary>
        /// Same grouping as the quantity columns in Text_CheckColumn, for a raw string. For
        /// example, "12345" gives "12,345", and "999.5" stays "999.5" because three digits need no
        /// comma.
        /// </summary>
        protected static string Text_QtySum(string data)
        {
            String frontNumber = "";
            int count = 0;
            if (data.IndexOf(".", 0) != -1)
            {
                frontNumber = data.Substring(0, data.IndexOf(".", 0));
            }
            else
            {
                frontNumber = data;
            }

            count = 0;
            char[] tempChar = frontNumber.ToCharArray();
            String strCommar = "";
            for (int i = frontNumber.Length - 1; i >= 0; i--)
            {
                count++;
                strCommar = strCommar + tempChar[i];
                if ((i != 0) && ((count) % 3 == 0))
                {
                    strCommar = strCommar + ",";
                }
            }

            frontNumber = "";
            for (int i = strCommar.Length - 1; i >= 0; i--)
            {
                frontNumber = frontNumber + strCommar[i];
            }

            if (data.IndexOf(".", 0) != -1)
            {
                data = frontNumber + data.Substring(data.IndexOf(".", 0));
            }
            else
            {
                data = frontNumber;
            }

            return data;
        }
        /// <summary>
        /// Multiplies price by quantity as doubles and returns the product's default string form.
        /// For example, "2.5" and "4" give "10". Parsing follows the current culture, and empty or
        /// non-numeric text throws FormatException.
        /// </summary>
        public string SumPrice(string price, string qty)
        {
            return (Convert.ToDouble(price) * Convert.ToDouble(qty)).ToString();
        }

        /// <summary>
        /// Stores the plant in Session["SearchPlant"] and returns it unchanged, so a call can sit
        /// inline where the value is printed.
        /// </summary>
        public string SavePlant(string plant)
        {
            Session["SearchPlant"] = plant;
            return plant;
        }

        /// <summary>
        /// Appends a location to dataLocat and returns it unchanged. It must be called once per
        /// row, in the same order as SaveMRPControl, for CheckLocation's pairing to hold.
        /// </summary>
        public string SaveLocation(string locat)
        {
            dataLocat.Add(locat);
            return locat;
        }

        /// <summary>
        /// Appends an MRP controller to dataMRP and returns it unchanged; it is the partner of
        /// SaveLocation.
        /// </summary>
        public string SaveMRPControl(string mrp)
        {
            dataMRP.Add(mrp);
            return mrp;
        }

        /// <summary>
        /// Builds a flat list of distinct (MRP controller, location) pairs in first-seen order:
        /// even slots hold controllers and odd slots hold locations. For example, MRP [A, A, B]
        /// with locations [L1, L1, L2] gives [A, L1, B, L2]. Values are trimmed before comparing,
        /// and loca needs at least as many entries as mrp or indexing throws.
        /// </summary>
        private ArrayList CheckLocation(ArrayList mrp, ArrayList loca)
        {
            ArrayList data = new ArrayList();
            ArrayList tempLocation;
            int i = 0;
            int j = 0;

            for (int k = 0; k < mrp.Count; k++)
            {
                data.Add(mrp[k]);
                data.Add(loca[k]);
            }

            tempLocation = new ArrayList();
            i = 0;
            j = 0;
            for (int k = 0; k < data.Count / 2; k++)
            {
                string LocTest1 = data[i].ToString().Trim();
                string LocTest2 = data[i + 1].ToString().Trim();

                if (tempLocation.Count > 0)
                {
                    j = 0;
                    int flMatch = 0;
                    for (int l = 0; l < tempLocation.Count / 2; l++)
                    {
                        int que1 = 0;
                        int que2 = 0;

                        // A pair counts as a duplicate only when both the controller and the
                        // location match the same stored pair. Setting l to the list count ends
                        // the scan at the first match.
                        if (string.Compare(LocTest1, tempLocation[j].ToString().Trim()) == 0)
                            que1 = 1;
                        if (string.Compare(LocTest2, tempLocation[j + 1].ToString().Trim()) == 0)
                            que2 = 1;
                        if (que1 == 1 && que2 == 1)
                        {
                            flMatch = 1;
                            l = tempLocation.Count;
                        }

                        j = j + 2;
                    }

                    if (flMatch == 0)
                    {
                        tempLocation.Add(LocTest1);
                        tempLocation.Add(LocTest2);
                    }
                }
                else
                {
                    tempLocation.Add(LocTest1);
                    tempLocation.Add(LocTest2);
                }

                i = i + 2;
            }

            return tempLocation;
        }

        /// <summary>
        /// Removes, in place, entries whose trimmed text equals another entry's, and returns the
        /// same list object it was given, so the caller's list is changed too.
        /// </summary>
        private ArrayList CheckMRP(ArrayList dat)
        {
            if (dat.Count > 0)
            {
                for (int i = 0; i < dat.Count; i++)
                {
                    string Loctemp = dat[i].ToString().Trim();
                    for (int j = 0; j < dat.Count; j++)
                    {
                        if (j != i)
                        {
                            if (string.Compare(Loctemp, dat[j].ToString().Trim()) == 0)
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
        /// Makes sure the fixed work folders and the per-agreement and per-user folders under
        /// MGR_FTPDir3 and MGR_FTPDirShip exist. It then empties both per-user folders.
        /// </summary>
        private void CreateDirForSaveFTP(string id, string uid)
        {
            if (!Directory.Exists(obj_new.MGR_FTPDir1))
                System.IO.Directory.CreateDirectory(obj_new.MGR_FTPDir1);

            if (!Directory.Exists(obj_new.MGR_FTPDir2))
                System.IO.Directory.CreateDirectory(obj_new.MGR_FTPDir2);

            if (!Directory.Exists(obj_new.MGR_FTPDir3))
                System.IO.Directory.CreateDirectory(obj_new.MGR_FTPDir3);

            if (!Directory.Exists(obj_new.MGR_FTPDir3 + "/" + id))
                System.IO.Directory.CreateDirectory(obj_new.MGR_FTPDir3 + "/" + id);

            if (!Directory.Exists(obj_new.MGR_FTPDirShip + "/" + id))
                System.IO.Directory.CreateDirectory(obj_new.MGR_FTPDirShip + "/" + id);


            if (!Directory.Exists(obj_new.MGR_FTPDir3 + "/" + id + "/" + uid))
                System.IO.Directory.CreateDirectory(obj_new.MGR_FTPDir3 + "/" + id + "/" + uid);

            // Emptying the per-user folder matters because FTPDownload_ZIP zips every file in it.
            // Without this, PDFs left from an earlier download by the same user and agreement
            // would end up in the new archive.
            DirectoryInfo TempFolder;
            TempFolder = new DirectoryInfo(obj_new.MGR_FTPDir3 + "/" + id + "/" + uid);
            foreach (System.IO.FileInfo file in TempFolder.GetFiles())
            {
                file.Delete();
            }
            foreach (System.IO.DirectoryInfo subDirectory in TempFolder.GetDirectories())
            {
                subDirectory.Delete(true);
            }

            if (!Directory.Exists(obj_new.MGR_FTPDirShip + "/" + id + "/" + uid))
                System.IO.Directory.CreateDirectory(obj_new.MGR_FTPDirShip + "/" + id + "/" + uid);

            DirectoryInfo TempFolder2;
            TempFolder2 = new DirectoryInfo(obj_new.MGR_FTPDirShip + "/" + id + "/" + uid);
            foreach (System.IO.FileInfo file in TempFolder2.GetFiles())
            {
                file.Delete();
            }
            foreach (System.IO.DirectoryInfo subDirectory in TempFolder2.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }
        /// <summary>
        /// Downloads the shipping PDF for each distinct MRP-location pair into the per-user folder
        /// and returns all files found as one ZIP. If no file is obtained, it shows an alert
        /// instead.
        /// </summary>
        protected void btnDLSH_Click(object sender, EventArgs e)
        {
            try
            {
                string dateFrom = Session["dateStr"].ToString().Trim().Substring(8); // 2017
                dateFrom = dateFrom + Session["dateStr"].ToString().Trim().Substring(3, 2); // 07
                dateFrom = dateFrom + Session["dateStr"].ToString().Trim().Substring(0, 2); // 14

                string dateStop = Session["dateStp"].ToString().Trim().Substring(8);
                dateStop = dateStop + Session["dateStp"].ToString().Trim().Substring(3, 2);
                dateStop = dateStop + Session["dateStp"].ToString().Trim().Substring(0, 2);

                int IndexFile = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                ArrayList dataTemp = CheckLocation(dataMRP, dataLocat);
                int i = 0;

                // Drops leading zeros from the vendor id for use in FTP paths; zeros after the
                // first non-zero digit are kept. For example, "0000120450" becomes "120450", and
                // an all-zero id becomes "".
                char[] tempID = Session["id_vender"].ToString().ToCharArray();
                String id_vender = "";
                int flvd = 0;
                for (int j = 0; j < tempID.Length; j++)
                {
                    if ((string.Compare(tempID[j].ToString(), "0") != 0)) flvd = 1;

                    if (flvd == 1)
                        id_vender = id_vender + tempID[j].ToString();
                }

                rfc = obj_new.SAPConnect(rfc);

                // One pass per pair. dataTemp[i] is the controller and dataTemp[i + 1] the
                // location, with i advancing by 2. An exception in one pair is swallowed so the
                // remaining pairs are still tried.
                for (int k = 0; k < dataTemp.Count / 2; k++)
                {
                    try
                    {
                        // The remote folder is vendor/20yy/MM taken from ShipDate. The file is SL_
                        // + agreement + "_" + controller and location run together + "_" + yyMMdd
                        // + "_" + HHmmss (for example "083000"), then "_" + the SAP version from
                        // CheckVersion + ".PDF".
                        string SaveToPath = obj_new.FTP_Path_Ship + id_vender + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        String FTPFileName1 = "SL_" + lblSANo.Text.Trim() + "_" + dataTemp[i].ToString().Trim() + dataTemp[i + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        String LogisticVer = lblSANo.Text.Trim() + "_" + dataTemp[i].ToString().Trim() + dataTemp[i + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string LVersion = obj_new.CheckVersion(LogisticVer, rfc);
                        FTPFileName1 = FTPFileName1 + "_" + LVersion + ".PDF";
                        int flCheck = FTPDownload_PDF(SaveToPath + FTPFileName1, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName1);

                        // A first failure leads to up to ten more attempts, stopping at the first
                        // success, which is counted once. A file that never arrives leaves
                        // IndexFile unchanged.
                        if (flCheck == 0)
                        {
                            for (int refresh = 0; refresh < 10; refresh++)
                            {
                                int flag = FTPDownload_PDF(SaveToPath + FTPFileName1, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName1);
                                if (flag == 2)
                                {
                                    refresh = 10;
                                    break;
                                }
                                else if (flag == 1)
                                {
                                    IndexFile = IndexFile + 1;
                                    refresh = 10;
                                    break;
                                }
                            }
                        }
                        else if (flCheck == 1)
                        {
                            IndexFile = IndexFile + 1;
                        }
                    }
                    catch
                    {
                    }

                    i = i + 2;
                }

                // The archive name carries the agreement, yyMMdd, HHmmss and the untrimmed vendor
                // id. The ZIP holds every file in the per-user folder, which CreateDirForSaveFTP
                // emptied at the start.
                if (IndexFile > 0)
                {
                    string FTPFileName = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), FTPFileName);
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
        /// Same flow as btnDLSH_Click, but it reads from the FTP label path, uses the BC_ file
        /// prefix and names the archive Label_. The alert text shown when nothing is found is the
        /// same.
        /// </summary>
        protected void btnDLLB_Click(object sender, EventArgs e)
        {
            try
            {
                string dateFrom = Session["dateStr"].ToString().Trim().Substring(8); // 2017
                dateFrom = dateFrom + Session["dateStr"].ToString().Trim().Substring(3, 2); // 07
                dateFrom = dateFrom + Session["dateStr"].ToString().Trim().Substring(0, 2); // 14

                string dateStop = Session["dateStp"].ToString().Trim().Substring(8);
                dateStop = dateStop + Session["dateStp"].ToString().Trim().Substring(3, 2);
                dateStop = dateStop + Session["dateStp"].ToString().Trim().Substring(0, 2);

                int IndexFile = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                ArrayList dataTemp = CheckLocation(dataMRP, dataLocat);
                int i = 0;

                char[] tempID = Session["id_vender"].ToString().ToCharArray();
                String id_vender = "";
                int flvd = 0;
                for (int j = 0; j < tempID.Length; j++)
                {
                    if ((string.Compare(tempID[j].ToString(), "0") != 0)) flvd = 1;

                    if (flvd == 1)
                        id_vender = id_vender + tempID[j].ToString();
                }

                rfc = obj_new.SAPConnect(rfc);

                for (int k = 0; k < dataTemp.Count / 2; k++)
                {
                    try
                    {
                        string SaveToPath = obj_new.FTP_Path_Label + id_vender + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        String FTPFileName1 = "BC_" + lblSANo.Text.Trim() + "_" + dataTemp[i].ToString().Trim() + dataTemp[i + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        String LogisticVer = lblSANo.Text.Trim() + "_" + dataTemp[i].ToString().Trim() + dataTemp[i + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string LVersion = obj_new.CheckVersion(LogisticVer, rfc);
                        FTPFileName1 = FTPFileName1 + "_" + LVersion + ".PDF";
                        int flCheck = FTPDownload_PDF(SaveToPath + FTPFileName1, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName1);

                        if (flCheck == 0)
                        {
                            for (int refresh = 0; refresh < 10; refresh++)
                            {
                                int flag = FTPDownload_PDF(SaveToPath + FTPFileName1, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName1);

                                if (flag == 2)
                                {
                                    refresh = 10;
                                    break;
                                }
                                else if (flag == 1)
                                {
                                    IndexFile = IndexFile + 1;
                                    refresh = 10;
                                    break;
                                }
                            }
                        }
                        else if (flCheck == 1)
                        {
                            IndexFile = IndexFile + 1;
                        }
                    }
                    catch
                    {
                    }

                    i = i + 2;
                }

                if (IndexFile > 0)
                {
                    string FTPFileName = "Label_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), FTPFileName);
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
        /// Fetches both the shipping (SL_) and label (BC_) PDF for each pair, sharing one SAP
        /// version per pair. It sends the ZIP only when every pair that produced any file produced
        /// both.
        /// </summary>
        protected void btnDLCommon_Click(object sender, EventArgs e)
        {
            try
            {
                string dateFrom = Session["dateStr"].ToString().Trim().Substring(8); // 2017
                dateFrom = dateFrom + Session["dateStr"].ToString().Trim().Substring(3, 2); // 07
                dateFrom = dateFrom + Session["dateStr"].ToString().Trim().Substring(0, 2); // 14

                string dateStop = Session["dateStp"].ToString().Trim().Substring(8);
                dateStop = dateStop + Session["dateStp"].ToString().Trim().Substring(3, 2);
                dateStop = dateStop + Session["dateStp"].ToString().Trim().Substring(0, 2);

                int IndexFile = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList dataTemp = CheckLocation(dataMRP, dataLocat);
                int i = 0;

                char[] tempID = Session["id_vender"].ToString().ToCharArray();
                String id_vender = "";
                int flvd = 0;
                for (int j = 0; j < tempID.Length; j++)
                {
                    if ((string.Compare(tempID[j].ToString(), "0") != 0)) flvd = 1;

                    if (flvd == 1)
                        id_vender = id_vender + tempID[j].ToString();
                }
                rfc = obj_new.SAPConnect(rfc);

                int IndexShipping = 0;
                int IndexLabel = 0;
                int IndexError = 0;
                int en1 = 0;

                for (int k = 0; k < dataTemp.Count / 2; k++)
                {
                    try
                    {
                        string SaveToPath1 = obj_new.FTP_Path_Ship + id_vender + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        string SaveToPath2 = obj_new.FTP_Path_Label + id_vender + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        String FTPFileName1 = "SL_" + lblSANo.Text.Trim() + "_" + dataTemp[i].ToString().Trim() + dataTemp[i + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        String FTPFileName2 = "BC_" + lblSANo.Text.Trim() + "_" + dataTemp[i].ToString().Trim() + dataTemp[i + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        String LogisticVer = lblSANo.Text.Trim() + "_" + dataTemp[i].ToString().Trim() + dataTemp[i + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string LVersion = obj_new.CheckVersion(LogisticVer, rfc);
                        FTPFileName1 = FTPFileName1 + "_" + LVersion + ".PDF";
                        FTPFileName2 = FTPFileName2 + "_" + LVersion + ".PDF";

                        // The counters are captured before this pair's downloads so the checks
                        // below can tell what this pair added.
                        int TempIndexShipping = IndexShipping;
                        int TempIndexLabel = IndexLabel;

                        int flCheck1 = FTPDownload_PDF(SaveToPath1 + FTPFileName1, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName1);

                        if (flCheck1 == 0)
                        {
                            for (int refresh = 0; refresh < 10; refresh++)
                            {
                                int flag = FTPDownload_PDF(SaveToPath1 + FTPFileName1, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName1);

                                if (flag == 2)
                                {
                                    refresh = 10;
                                    break;
                                }
                                else if (flag == 1)
                                {
                                    IndexShipping = IndexShipping + 1;
                                    refresh = 10;
                                    break;
                                }
                            }
                        }
                        else if (flCheck1 == 1)
                        {
                            IndexShipping = IndexShipping + 1;
                        }

                        int flCheck2 = FTPDownload_PDF(SaveToPath2 + FTPFileName2, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName2);

                        if (flCheck2 == 0)
                        {
                            for (int refresh = 0; refresh < 10; refresh++)
                            {
                                int flag = FTPDownload_PDF(SaveToPath2 + FTPFileName2, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName2);

                                if (flag == 2)
                                {
                                    refresh = 10;
                                    break;
                                }
                                else if (flag == 1)
                                {
                                    IndexLabel = IndexLabel + 1;
                                    refresh = 10;
                                    break;
                                }
                            }
                        }
                        else if (flCheck2 == 1)
                        {
                            IndexLabel = IndexLabel + 1;
                        }


                        // IndexError counts pairs that produced at least one file, and en1 counts
                        // pairs that produced both. A pair with neither file changes none of the
                        // counters.
                        if (TempIndexShipping != IndexShipping || TempIndexLabel != IndexLabel)
                            IndexError = IndexError + 1;

                        if (TempIndexShipping + 1 == IndexShipping && TempIndexLabel + 1 == IndexLabel)
                            en1 = en1 + 1;
                    }
                    catch
                    {
                    }

                    i = i + 2;
                }

                // For example, with three pairs all complete, IndexShipping = IndexLabel =
                // IndexError = en1 = 3 and the ZIP is sent. If one pair gets only its shipping
                // PDF, the counts become 3 and 2, so the incomplete-files alert is shown. With en1
                // at 0, the not-found alert is shown.
                if (en1 > 0)
                {
                    if (IndexShipping == IndexLabel && IndexError == en1)
                    {
                        string FTPFileName = "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".zip";
                        FTPDownload_ZIP(obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), FTPFileName);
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
        /// Downloads one FTP file to a local path and returns 1 on success. Any exception, such as
        /// a missing remote file, a bad login or a timeout, is swallowed and returns 0.
        /// </summary>
        private int FTPDownload_PDF(string FTPFileName, string SaveToDir)
        {
            int isflag = 0;
            try
            {
                char[] tempID = Session["id_vender"].ToString().ToCharArray();
                String id_vender = "";
                int flvd = 0;
                for (int j = 0; j < tempID.Length; j++)
                {
                    if ((string.Compare(tempID[j].ToString(), "0") != 0)) flvd = 1;

                    if (flvd == 1)
                        id_vender = id_vender + tempID[j].ToString();
                }

                // The request targets a full ftp URI. Each of the two timeouts is 180000 ms;
                // passive, binary mode is used so PDFs arrive unchanged, and KeepAlive off closes
                // the control connection after the transfer.
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(FTPFileName);
                reqFTP.Timeout = 180000; // 3 minutes
                reqFTP.ReadWriteTimeout = 180000; //3 minutes
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;

                // The credentials depend on the session's SITE_LOGIN, so a session without that
                // key fails here and the method returns 0.
                string loginFTP = FTP_User_Login();
                string passFTP = FTP_Pass_Login();

                reqFTP.Credentials = new NetworkCredential(loginFTP, passFTP);
                reqFTP.UsePassive = true;
                reqFTP.UseBinary = true;
                reqFTP.KeepAlive = false;
                // File.Create overwrites any existing local file. The copy runs in 32 KB chunks
                // until Read returns 0, and the using blocks close the streams even when an error
                // occurs mid-copy.
                using (FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream fs = File.Create(SaveToDir))
                {

                byte[] buffer = new byte[32 * 1024];
                int read;

                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, read);
                }
                fs.Close();
                stream.Close();
                response.Close();
                }
                isflag = 1;
            }
            catch
            {

            }

            return isflag;
        }
        /// <summary>
        /// Picks the FTP user for the session's SITE_LOGIN site code 1001 to 1005; any other code
        /// falls back to the 1006 account. A missing SITE_LOGIN throws.
        /// </summary>
        private string FTP_User_Login()
        {
            string log_usr = "";

            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                log_usr = obj_new.FTP_User_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                log_usr = obj_new.FTP_User_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                log_usr = obj_new.FTP_User_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                log_usr = obj_new.FTP_User_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                log_usr = obj_new.FTP_User_1005;
            else
                log_usr = obj_new.FTP_User_1006;

            return log_usr;
        }
        /// <summary>
        /// Mirror of FTP_User_Login for the password, with the same site codes and the same
        /// fallback to 1006.
        /// </summary>
        private string FTP_Pass_Login()
        {
            string pwd_usr = "";

            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                pwd_usr = obj_new.FTP_Pass_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                pwd_usr = obj_new.FTP_Pass_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                pwd_usr = obj_new.FTP_Pass_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                pwd_usr = obj_new.FTP_Pass_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                pwd_usr = obj_new.FTP_Pass_1005;
            else
                pwd_usr = obj_new.FTP_Pass_1006;

            return pwd_usr;
        }
        /// <summary>
        /// Streams a ZIP of every file directly in FTPDir to the response, compressing at level 3
        /// on SharpZipLib's 0-9 scale. The headers are set before any bytes are written, and
        /// Response.End finishes the request, so the calling handler sends nothing after it.
        /// </summary>
        private void FTPDownload_ZIP(string FTPDir, string zipFileName)
        {
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);

            byte[] buffer = new byte[4096];

            ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipoutputstream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(Response.OutputStream);
            zipoutputstream.SetLevel(3); //0 -9   

            try
            {
                DirectoryInfo dinfo = new DirectoryInfo(FTPDir);

                // Each file becomes one entry under its cleaned bare name, with its size declared
                // up front. Subfolders are not included.
                foreach (System.IO.FileInfo fi in dinfo.GetFiles())
                {
                    Stream fs = System.IO.File.OpenRead(fi.FullName);
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(fi.Name));
                    entry.Size = fs.Length;
                    zipoutputstream.PutNextEntry(entry);

                    int count = fs.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        zipoutputstream.Write(buffer, 0, count);
                        count = fs.Read(buffer, 0, buffer.Length);
                        // Copying of the current file stops once the client disconnects. Flushing
                        // after every 4 KB chunk sends the archive progressively instead of
                        // buffering it whole.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }
                        Response.Flush();
                    }
                    fs.Close();
                }

                // Closing the zip stream writes the archive's central directory, so it must come
                // before the final Flush and End, or the client receives a truncated file.
                zipoutputstream.Close();
                Response.Flush();
                Response.End();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches only the shipping PDFs for each MRP-location pair, merges those found into one
        /// PDF in the per-user folder and shows it inline in the browser. If nothing is found, it
        /// shows an alert.
        /// </summary>
        protected void btnPreview_Click(object sender, EventArgs e)
        {
            try
            {
                string dateFrom = Session["dateStr"].ToString().Trim().Substring(8); // 2017
                dateFrom = dateFrom + Session["dateStr"].ToString().Trim().Substring(3, 2); // 07
                dateFrom = dateFrom + Session["dateStr"].ToString().Trim().Substring(0, 2); // 14

                string dateStop = Session["dateStp"].ToString().Trim().Substring(8);
                dateStop = dateStop + Session["dateStp"].ToString().Trim().Substring(3, 2);
                dateStop = dateStop + Session["dateStp"].ToString().Trim().Substring(0, 2);




                int check = 0;
                string dir_temp = "";
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                ArrayList dataTemp = CheckLocation(dataMRP, dataLocat);

                int i = 0;
                int k = 0;
                String FTPFileName1 = "";
                // One slot per pair. Slots for pairs whose PDF was not obtained stay null, and
                // MergePDFs skips them.
                string[] temp_dir = new string[dataTemp.Count / 2];

                char[] tempID = Session["id_vender"].ToString().ToCharArray();
                String id_vender = "";
                int flvd = 0;
                for (int j = 0; j < tempID.Length; j++)
                {
                    if ((string.Compare(tempID[j].ToString(), "0") != 0)) flvd = 1;

                    if (flvd == 1)
                        id_vender = id_vender + tempID[j].ToString();
                }

                rfc = obj_new.SAPConnect(rfc);
                // k counts the pairs, while en is the slot in temp_dir for the same pair. Both
                // advance together with i, which moves by 2 through the controller and location
                // pairs.
                for (int en = 0; k < dataTemp.Count / 2; k++)
                {
                    try
                    {
                        string SaveToPath1 = obj_new.FTP_Path_Ship + id_vender + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        FTPFileName1 = "SL_" + lblSANo.Text.Trim() + "_" + dataTemp[i].ToString().Trim() + dataTemp[i + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        String LogisticVer = lblSANo.Text.Trim() + "_" + dataTemp[i].ToString().Trim() + dataTemp[i + 1].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string LVersion = obj_new.CheckVersion(LogisticVer, rfc);
                        FTPFileName1 = FTPFileName1 + "_" + LVersion + ".PDF";
                        int flCheck = FTPDownload_PDF(SaveToPath1 + FTPFileName1, obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName1);

                        if (flCheck != 0)
                        {
                            check = 1;
                            dir_temp = obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName1;
                            temp_dir[en] = dir_temp;
                        }
                    }
                    catch
                    {

                    }

                i = i + 2;
                    en = en + 1;
                }

                // check becomes 1 as soon as any pair's PDF arrives. The merged file is named
                // Shipping_ + agreement + yyMMdd + HHmmss + vendor id and is saved beside the
                // source PDFs before being sent.
                if (check == 1)
                {
                    String FTPFileName = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + Session["id_vender"].ToString() + ".PDF";
                    string DestinationPDF = obj_new.MGR_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + FTPFileName;
                    MergePDFs(temp_dir, DestinationPDF);

                    readPDF(DestinationPDF, FTPFileName);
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
        /// Appends every page of each listed PDF, in list order, into targetPdf, replacing that
        /// file. Returns false if any step throws, after closing the open reader. The document is
        /// closed in finally, which finishes writing the output.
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
                        // Null or empty names are skipped, which lets callers pass arrays with
                        // unfilled slots.
                        if (string.IsNullOrEmpty(file))
                            continue;
                        reader = new iTextSharp.text.pdf.PdfReader(file);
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
        /// Reads the whole file into memory through WebClient and writes it as application/pdf with
        /// a Content-Disposition of inline, so the browser displays it rather than saving it.
        /// Response.End stops further page output.
        /// </summary>
        void readPDF(string path, string filename)
        {
            WebClient client = new WebClient();
            Byte[] buffer = client.DownloadData(path);

            Response.ContentType = "application/pdf";
            Response.AddHeader("content-length", buffer.Length.ToString());
            Response.AddHeader("Content-Disposition", "inline;filename=" + filename + "");
            Response.BinaryWrite(buffer);
            Response.End();
        }
        /// <summary>
        /// Same as readPDF, but without a Content-Disposition header, so the browser decides how to
        /// show it and which name to give it.
        /// </summary>
        void readPDF_Notfound(string path)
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
