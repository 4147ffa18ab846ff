/*
 * An ASP.NET Web Forms page that lists one scheduling agreement's firm rows for a single ship
 * date, time and round. From that list the user can export the rows to Excel, download the
 * shipping and label PDFs as zips, preview a merged shipping PDF, or mail both PDF sets to the
 * vendor. Page_Load reads the selection from session and from the DC query value, and BindData_New
 * fills the repeater, whose rows the static helpers format. The file handlers all clear a per-user
 * scratch folder, read the distinct locations, get a version through the SAP RFC parameters, fetch
 * each PDF over FTP with retries, then zip, merge or mail the result.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using iTextSharp.text.pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mail;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace edicenter
{
    /// <summary>
    /// A new page instance is created for each request, so the ArrayList fields and bfUpAll start
    /// empty on every postback. Anything that must survive a round trip is kept in Session, under
    /// the keys that Page_Load and the handlers read.
    /// </summary>
    public class plan_mrp_label_seq : System.Web.UI.Page
    {
        /// <summary>
        /// These controls come from the page markup. The labels also carry state: the handlers
        /// build FTP file names, mail subjects and log rows from lblSANo, lblMRP, lblPlant,
        /// lblVender, lblDate and lblTime exactly as Page_Load set them.
        /// </summary>
        protected Label lblCompany;
        protected Label Label6;
        protected Label lblMRP;
        protected Label Label20;
        protected Label lblMRPName;
        protected Label Label22;
        protected Label lblPlant;
        protected Label lblVenderID;
        protected Label lblVender;
        protected Label Label23;
        protected Label lblSANo;
        protected Label lblEvent;
        protected Label lblDate;
        protected Label lblTime;
        protected Label lblRound;
        protected Label lblSend;
        protected Label lblResultSearch;
        protected Button btnDLAll;
        protected Button btnDLSH;
        protected Button btnDLLB;
        protected Button btnDLCommon;
        protected Button btnPreview;
        protected Button btnSendMailSB;
        protected Repeater myRepeater;
        /// <summary>
        /// obj_new supplies the connection string, the local scratch and FTP root paths, the FTP
        /// credentials, the SAP connection and the file version lookup used throughout the page.
        /// </summary>
        Function obj_new = new Function();
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();
        ArrayList dataSA = new ArrayList();
        /// <summary>
        /// dataLocat holds the locations recorded through SaveLocation. BindData_New clears it
        /// before binding, and CheckLocation reduces it to distinct values for the file loops.
        /// Click events run after Page_Load, which rebinds the grid, so a handler sees only the
        /// entries added during that rebinding.
        /// </summary>
        ArrayList dataLocat = new ArrayList();
        /// <summary>
        /// valueSM holds the addresses send_mail actually used. It is filled per address while the
        /// recipient list is built, then logged by InsertLogSend and listed in the success alert.
        /// SendShipLabel clears it before each send.
        /// </summary>
        ArrayList valueSM = new ArrayList();
        public string flagFunc = "";
        public int bfUpAll = 0;
        String DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        //RFC Connection Parameter
        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();

        /// <summary>
        /// Page_Load runs on every request, including postbacks, before any click handler, so each
        /// button event works on the rows just rebound by BindData_New. Exceptions in either inner
        /// block show an alert prefixed X02 or X01, and the outer catch swallows anything else.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            
            
            try
            {
                Session["session_flow"] = "plan_mrp_label_seq";
                int k = 0;
                bfUpAll = 0;
                // All action buttons start hidden. BindData_New turns them back on only when the
                // query returns rows, so an empty result leaves no actions on the page.
                btnDLAll.Visible = false;
                btnDLSH.Visible = false;
                btnDLLB.Visible = false;
                btnDLCommon.Visible = false;
                btnSendMailSB.Visible = false;
                // This adds a browser confirm dialog to the mail button. Returning false from it
                // cancels the postback, so btnSendMailSB_Click runs only after the user accepts.
                btnSendMailSB.Attributes.Add("onclick", "javascript:return confirm('Press Button Yes to Confirm?');");
                try
                {
                    
                    // A missing USNAME session value throws here and jumps to the X02 alert, which
                    // skips everything below in this block.
                    lblMRPName.Text = Session["USNAME"].ToString();

                    Session["refresh_plan_upload"] = Request["DC"];
                    // DC packs the ship date, time and round together. Characters 0–3 are the
                    // year, 4–5 the month, 6–7 the day, 8–9 the hour, 10–11 the minute and 12–13
                    // the second; everything from 14 on is the round. A missing DC or one shorter
                    // than 14 characters throws and lands in the X02 alert.
                    String dStr = Request["DC"];
                    // ShipDate is stored as yyyy-MM-dd and ShipTime as HH:mm:ss. The SQL filters,
                    // FTP folder names and file names all cut these two strings at fixed
                    // positions, so their layout must not change.
                    Session["ShipDate"] = dStr.Substring(0, 4) + "-" + dStr.Substring(4, 2) + "-" + dStr.Substring(6, 2);
                    // The displayed date uses spaced separators, dd - MM - yyyy. BindData_New and
                    // InsertLogSend remove the spaces to get the dd-MM-yyyy value kept in the
                    // round log tables.
                    String dspShipDate = dStr.Substring(6, 2) + " - " + dStr.Substring(4, 2) + " - " + dStr.Substring(0, 4);
                    Session["ShipTime"] = dStr.Substring(8, 2) + ":" + dStr.Substring(10, 2) + ":" + dStr.Substring(12, 2);
                    String dspShipTime = dStr.Substring(8, 2) + ":" + dStr.Substring(10, 2) + ":" + dStr.Substring(12, 2);
                    // The round is the tail of DC with no length limit. It is only displayed and
                    // is not part of any query or file name.
                    String dspRound = dStr.Substring(14);
                    // The page data loads only when the PagePlanUpload_item session value compares
                    // equal to "1". Any other value sends the user to Default.aspx.
                    if (Session["PagePlanUpload_item"] == "1")
                    {
                        // numSANo gives the count of stored agreement entries. Each entry is a key
                        // pair: valeSA{j}_0 holds the value compared with selectSA, and
                        // valeSA{j}_1 holds the company text. The loop takes the first matching
                        // entry and stops; with no match, lblCompany keeps whatever text it had.
                        for (int i = Convert.ToInt32(Session["numSANo"]), j = 0; j < i; j++)
                        {
                            if (String.Compare(Session["selectSA"].ToString(), Session["valeSA" + j.ToString() + "_0"].ToString()) == 0)
                            {
                                lblCompany.Text = Session["valeSA" + j.ToString() + "_1"].ToString();
                                Session["lblCompany"] = lblCompany.Text;
                                break;
                            }
                        }
                        // The search values are trimmed for display only. The queries read the
                        // same session keys again, and there only id_vender is trimmed.
                        lblMRP.Text = Session["SearchMRP"].ToString().Trim();
                        lblPlant.Text = Session["SearchPlant"].ToString().Trim();
                        lblVender.Text = Session["id_vender"].ToString().Trim();
                        lblSANo.Text = Session["selectSA"].ToString();
                        // Compares event_f with FA, F1 and F2 to choose the heading; every other
                        // value falls through to Vender Firm. The same session value later decides
                        // which status and date columns BindData_New and btnDLAll filter on.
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
                        lblDate.Text = dspShipDate;
                        lblTime.Text = dspShipTime;
                        lblRound.Text = "Round: " + dspRound.ToString();
                        // The grid is bound before the bf_ keys are written, so an exception
                        // inside BindData_New skips saving them and goes straight to the X02
                        // alert.
                        BindData_New();
                        Session["BackofUpSeq"] = "1";
                        Session["bf_Company"] = lblCompany.Text;
                        Session["bf_MRP"] = lblMRP.Text;
                        Session["bf_Plant"] = lblPlant.Text;
                        Session["bf_Vender"] = lblVender.Text;
                        Session["bf_SA"] = lblSANo.Text;
                        // dateStr and dateStp must exist in session here. If either is missing,
                        // ToString throws after the grid has already been bound.
                        Session["bf_dStr"] = Session["dateStr"].ToString().Trim();
                        Session["bf_dStp"] = Session["dateStp"].ToString().Trim();
                        Session["bf_Event"] = Session["event_f"].ToString();
                    }
                    else
                    {
                        Response.Redirect("Default.aspx");
                    }
                }
                catch (Exception er)
                {
                    // ShowMessage registers its alert under one fixed key, so when both blocks
                    // fail only the first alert, X02, reaches the browser.
                    ShowMessage("X02" + er.Message, this.Page);
                }
                try
                {
                    String u = Session["USNAME"].ToString();
                    // The page is limited to sessions with LEVELS "3" and TYPES "P"; any other
                    // pair redirects. This check runs after the data block, so the grid has
                    // already been queried by the time such a session is redirected.
                    if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P")
                    {
                    }
                    else
                    {
                        Response.Redirect("Default.aspx");
                    }
                }
                catch (Exception e1)
                {
                    ShowMessage("X01" + e1.Message, this.Page);
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Shows MessageText as a browser alert by registering a startup script on MyPage.
        /// Backslashes are escaped first, so the escapes added later for quotes and line breaks are
        /// not doubled; for example, it's becomes it\'s inside alert('...'). The fixed key
        /// MessageBox means a page renders at most one such alert per request.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(
               MyPage.GetType(),
               "MessageBox",
               "alert('" + MessageText.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "');",
               true);
        }        
        /// <summary>
        /// Exports the rows matching the current selection to an .xlsx download. It runs its own
        /// query instead of reading the repeater, using the same vendor, agreement, date, time,
        /// controller and plant filters as BindData_New but fewer columns and a date-first
        /// ordering. There is no try block, so an exception here goes to the ASP.NET error
        /// handling.
        /// </summary>
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            string strstr = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {
                String strQuery = "";
                // F2 exports the MRP firm date, time, quantity and unit. Every other event exports
                // the vendor firm columns for rows whose Status_ is 'F2*', as the grid in
                // BindData_New does.
                if (Session["event_f"] == "F2")
                {
                    // The time is matched as a prefix, so a stored value that continues past
                    // HH:mm:ss still matches the session time. The GROUP BY lists every selected
                    // column, which collapses identical rows into one.
                    strQuery = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate AND MRP_Firm_Time_ like @ShipTime + '%' AND Status_ = 'F2' AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY MRP_Firm_Date_,Item_,Sequence_";
                }
                else
                {
                    strQuery = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate AND Vender_Firm_Time_ like @ShipTime + '%' AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }
                using (SqlCommand cmd = new SqlCommand(strQuery))
                {
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = con;
                        // Parameter values come directly from session keys set before this page is
                        // reached. A missing key makes ToString throw before any query runs.
                        cmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
                        cmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
                        cmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
                        cmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString());
                        // Convert.ToString turns a missing SearchMRP into an empty string instead
                        // of throwing, which then filters on an empty controller.
                        cmd.Parameters.AddWithValue("@MRPControl", Convert.ToString(Session["SearchMRP"]));
                        cmd.Parameters.AddWithValue("@Plant", Session["SearchPlant"].ToString());
                        sda.SelectCommand = cmd;
                        using (DataTable dt = new DataTable())
                        {
                            // Fill opens the closed connection and closes it again when done, so
                            // con is never opened explicitly here.
                            sda.Fill(dt);
                            using (ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook())
                            {
                                //Add DataTable in worksheet  
                                wb.Worksheets.Add(dt, "Sheet1");
                                // The response is cleared so that no page markup comes before the
                                // workbook bytes. The sheet's column headers come from the query's
                                // column names and aliases, for example FileNo for indexes_.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                // The download name depends on the event and embeds the agreement
                                // number and the yyyy-MM-dd ship date.
                                if(Session["event_f"] == "F2")
                                    Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                else Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString() + ".xlsx");
                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    wb.SaveAs(MyMemoryStream);
                                    MyMemoryStream.WriteTo(Response.OutputStream);
                                    Response.Flush();
                                    // Response.End stops the request after the flush, so no page
                                    // rendering follows the file. On .NET Framework it does this
                                    // by throwing ThreadAbortException, which unwinds through the
                                    // using blocks and disposes them.
                                    Response.End();
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Queries the planning rows for the current selection, binds them to myRepeater, updates
        /// the row-count label and the action buttons, and looks up when this selection was last
        /// mailed. Page_Load calls it on every request, and SendShipLabel calls it again after a
        /// successful send so that the Sent label shows the log row just written.
        /// </summary>
        public void BindData_New()
        {
            Session["Revise_mrp"] = "1";
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;
            String strQuery = "";
            // This local connection shares its name with the objConn field and hides it. The using
            // block closes the connection even when a query throws.
            using (SqlConnection objConn = new SqlConnection(obj_new.str_con()))
            {

                objConn.Open();

                // The F2 branch keeps rows whose Status_ is exactly 'F2', the other branch 'F2*'.
                // The event also chooses whether the shipping date and time are matched against
                // the MRP firm fields or the vendor firm fields.
                if (Session["event_f"] == "F2")
                {
                    strQuery = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND MRP_Firm_Date_ = @ShipDate AND MRP_Firm_Time_ like @ShipTime + '%' AND Status_ = 'F2' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                }
                else
                {
                    strQuery = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND Vender_Firm_Date_ = @ShipDate AND Vender_Firm_Time_ like @ShipTime + '%' AND Status_ = 'F2*' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,UnForecast_,Location_,F0_,CKD_,CKD_Upload_,ReschedDate_,ExmStr_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
                }

                // Clearing here means dataLocat holds only the entries added through SaveLocation
                // after this point in the request.
                dataLocat.Clear();

                // Both queries below share this one open connection. The first reader is closed
                // before the second is opened, because a connection without multiple active result
                // sets allows only one open reader at a time.
                objCmd = new SqlCommand(strQuery, objConn);
                objCmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
                objCmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
                objCmd.Parameters.AddWithValue("@ShipDate", Session["ShipDate"].ToString());
                objCmd.Parameters.AddWithValue("@ShipTime", Session["ShipTime"].ToString());
                objCmd.Parameters.AddWithValue("@MRPControl", Convert.ToString(Session["SearchMRP"]));
                objCmd.Parameters.AddWithValue("@Plant", Session["SearchPlant"].ToString());
                SqlDataReader dr = objCmd.ExecuteReader();


                // The repeater reads the forward-only reader completely during DataBind, so the
                // reader can be closed right afterwards. It cannot be bound a second time.
                myRepeater.DataSource = dr;
                myRepeater.DataBind();
                dr.Close();
                dr = null;
                // Items.Count is the number of repeater items created, one per returned row, and
                // it is placed inside a fixed message text.
                lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";
                if (myRepeater.Items.Count > 0)
                {
                    btnDLAll.Visible = true;
                    btnDLSH.Visible = true;
                    btnDLLB.Visible = true;
                    btnDLCommon.Visible = true;
                    btnSendMailSB.Visible = true;
                    String plant = "";
                    // Picks the per-plant log table suffix from the plant shown on the page.
                    // Plants 1001 to 1004 each have their own suffix, and any other value,
                    // including an empty one, uses banpho. InsertLogSend uses the same mapping, so
                    // the two must be changed together.
                    if (String.Compare(lblPlant.Text.Trim(), "1001") == 0) plant = "kk"; else if (String.Compare(lblPlant.Text.Trim(), "1002") == 0) plant = "km23"; else if (String.Compare(lblPlant.Text.Trim(), "1003") == 0) plant = "mpi"; else if (String.Compare(lblPlant.Text.Trim(), "1004") == 0) plant = "rjn"; else plant = "banpho";
                    // Only the table name is concatenated; it comes from the fixed list above, and
                    // every filter value is a parameter. Style 103 formats workdate as dd/mm/yyyy,
                    // style 108 cut to five characters gives hh:mi, and TOP(1) with id_index DESC
                    // picks the newest log row.
                    strQuery = "SELECT TOP(1) CONVERT(NVARCHAR(10),workdate,103),CONVERT(VARCHAR(5),workdate, 108) FROM tb_mrp_sendshiplabel_vender_round_" + plant + " WHERE vender_id = @VenderID AND date = @Date AND time = @Time AND mrp_user = @MRPUser AND sa_no = @SANo ORDER BY id_index DESC ";
                    SqlCommand objCmd2 = new SqlCommand(strQuery, objConn);
                    objCmd2.Parameters.AddWithValue("@VenderID", lblVender.Text.Trim());
                    // The date filter is the displayed date with its spaces removed (dd-MM-yyyy),
                    // and mrp_user is the controller and plant joined as controller:P plant, for
                    // example M1:P1001. InsertLogSend writes both fields in exactly this form.
                    objCmd2.Parameters.AddWithValue("@Date", lblDate.Text.Trim().Replace(" ", ""));
                    objCmd2.Parameters.AddWithValue("@Time", lblTime.Text.Trim());
                    objCmd2.Parameters.AddWithValue("@MRPUser", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                    objCmd2.Parameters.AddWithValue("@SANo", lblSANo.Text.Trim());
                    SqlDataReader dr2 = objCmd2.ExecuteReader();
                    ArrayList val = new ArrayList();
                    // TOP(1) returns at most one row, so val ends up either empty or holding the
                    // formatted date at index 0 and the time at index 1.
                    while (dr2.Read())
                    {
                        val.Add(dr2[0].ToString().Trim());
                        val.Add(dr2[1].ToString().Trim());
                    }
                    dr2.Close();
                    if (val.Count > 0)
                    {
                        String v1 = val[0].ToString().Trim();
                        String v2 = val[1].ToString().Trim();
                        // The time is shown before the date, for example Sent : 14:05 followed by
                        // the dd/mm/yyyy date.
                        lblSend.Text = "Sent : " + v2 + " " + v1;
                    }
                    else lblSend.Text = "Sent : N/A";
                }
                else
                {
                    dataLocat.Clear();
                    btnDLAll.Visible = false;
                    btnDLSH.Visible = false;
                    btnDLLB.Visible = false;
                    btnDLCommon.Visible = false;
                    btnSendMailSB.Visible = false;
                }
                objConn.Close();
            }
        }
        /// <summary>
        /// Splits a text at its first two hyphens. Flag 0 returns the part after the second hyphen,
        /// flag 1 the part between the two, and any other flag the part before the first, each
        /// trimmed; for dd-MM-yyyy text, flags 0, 1 and 2 give the year, month and day. With fewer
        /// than two hyphens f2 is -1, so flag 0 returns the whole text and flag 1 throws on a
        /// negative length.
        /// </summary>
        private String DecodeCalendar(int flag, String dat)
        {
            String ret = "";
            int f1 = dat.IndexOf("-", 0);
            int f2 = dat.IndexOf("-", f1 + 1);
            if (flag == 0) ret = dat.Substring(f2 + 1).Trim();
            else if (flag == 1) ret = dat.Substring((f1 + 1), (f2 - (f1 + 1))).Trim();
            else ret = dat.Substring(0, f1).Trim();
            return ret;
        }
        /// <summary>
        /// Compares two dd-MM-yyyy texts and returns 0 when txtFrm is later than txtTo, and 1
        /// otherwise, including when the dates are equal. It compares the year, then the month,
        /// then the day, reading characters at fixed positions 6–9, 3–4 and 0–1. A text shorter
        /// than ten characters throws.
        /// </summary>
        private int CheckCalandar_FromTxtbox(String txtFrm, String txtTo)
        {
            int ret = 1;
            int dayFrm = 0, dayTo = 0;
            // The characters are added as their codes. Each digit's code is 48 plus its value, so
            // the weighted sum equals the four-digit number plus a constant 48×1111 = 53328, and
            // numeric order is kept.
            dayFrm = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + txtFrm[9];
            dayTo = (txtTo[6] * 1000) + (txtTo[7] * 100) + (txtTo[8] * 10) + txtTo[9];
            if (dayFrm > dayTo) // from year > to year
            {
                ret = 0;
            }
            else if (dayFrm < dayTo) //from year < to year
            {
                ret = 1;
            }
            else //from year = to year
            {
                // The two-digit month and day sums carry a constant of 48×11 = 528 on both sides
                // in the same way, so comparing them still orders by the numbers.
                dayFrm = (txtFrm[3] * 10) + txtFrm[4];
                dayTo = (txtTo[3] * 10) + txtTo[4];
                if (dayFrm > dayTo) // from month > to month
                {
                    ret = 0;
                }
                else if (dayFrm < dayTo)
                {
                    ret = 1;
                }
                else
                {
                    dayFrm = (txtFrm[0] * 10) + txtFrm[1];
                    dayTo = (txtTo[0] * 10) + txtTo[1];
                    if (dayFrm > dayTo) // from day > to day
                    {
                        ret = 0;
                    }
                    else if (dayFrm < dayTo)
                    {
                        ret = 1;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns hidden when the row's modify flag is "0" and button otherwise; a null flag
        /// becomes an empty text and gives button. DataBinder.Eval throws when the named field does
        /// not exist, so the catch retries with the underscored column name that BindData_New
        /// selects. Rows from this page's query therefore take the Status_Modify_ path.
        /// </summary>
        protected static string Button_CheckModify(object dataItem)
        {
            String vData = "button";
            try
            {
                String val = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));
                if (val == "0")
                {
                    vData = "hidden";
                }
            }
            catch
            {
                String val = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));
                if (val == "0")
                {
                    vData = "hidden";
                }
            }
            return vData;
        }
        /// <summary>
        /// Shows the button only for event F2, and then only when Status_ contains no FC; every
        /// other event hides it. There is no fallback here, so a row without Status_ makes Eval
        /// throw to the caller.
        /// </summary>
        protected static string Button_CheckQtyLk(String eventx,object dataItem)
        {
            String vData = "button";
            if (eventx != "F2")
            {
                vData = "hidden";
            }
            else
            {
                String val = Convert.ToString(DataBinder.Eval(dataItem, "Status_"));
                if (val.Contains("FC"))
                {
                    vData = "hidden";
                }
            }
            return vData;
        }
        /// <summary>
        /// Returns button only when StatusAck carries exactly one of the plain codes F1 or F0 (no
        /// F1*), and F1Upload contains no 1. Rows from BindData_New have no StatusAck field, so
        /// Eval throws, the empty catch keeps the default, and the result is hidden.
        /// </summary>
        protected static string Button_CheckVenderFirm(object dataItem)
        {
            String vData = "hidden";
            try
            {
                String val = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                String val2 = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                if ((!val.Contains("F0")) && (val.Contains("F1")) && (!val.Contains("F1*")) && (!val2.Contains("1")))
                {
                    vData = "button";
                }
                else if ((!val.Contains("F1")) && (val.Contains("F0")) && (!val.Contains("F1*")) && (!val2.Contains("1")))
                {
                    vData = "button";
                }
            }
            catch
            {
            }
            return vData;
        }
        /// <summary>
        /// With a StatusAck field, any F1, F1* or F0 code without FC gives button. Without that
        /// field, the catch checks Status_ instead: an F2 or F2* code with no FC gives button. A
        /// starred code already passes its plain test, so F2* rows succeed through the F2 check.
        /// </summary>
        protected static string Button_CancelFirm(object dataItem)
        {
            String vData = "hidden";
            try
            {
                String val = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                if ((val.Contains("F1") || val.Contains("F1*")) && !val.Contains("FC"))
                {
                    vData = "button";
                }
                else if((val.Contains("F0") || val.Contains("F1*")) && !val.Contains("FC"))
                {
                    vData = "button";
                }
            }
            catch
            {
                String dval3 = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if ((dval3.Contains("F2") || dval3.Contains("F2*")) && !dval3.Contains("FC"))
                {
                    vData = "button";
                }
            }
            return vData;
        }
        /// <summary>
        /// Builds the status text shown for a row. The try branch serves items that carry StatusAck
        /// plus the upload, F0 and CKD flags. Rows from BindData_New lack those fields, so Eval
        /// throws and the catch branch derives the text from Status_, UnForecast_, F0_ and CKD_.
        /// </summary>
        protected static string Text_CheckVenderFirm(object dataItem)
        {
            string vData = "";
            try
            {
                String val = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
                String val2 = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                String val3 = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();
                String val4 = Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
                String val5 = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();
                String val6 = Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
                String val7 = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();
                // First pass. Without a CKD flag, the text follows the StatusAck codes in the
                // order below, the first matching test wins, and an (F0) prefix is added when the
                // F0 flag contains 1. With a CKD flag, the text follows the CKD upload and F1
                // upload flags instead.
                if (val6.Contains("1") == false)
                {
                    // F1* contains F1, so each test that needs a plain F1 or F0 also excludes F1*.
                    // Starred codes fall through to the Wait MP Firm(SAP) tests, which also
                    // require the F2 upload flag.
                    if (!val.Contains("F1") && val.Contains("F0") && !val.Contains("F1*") && !val2.Contains("1"))
                    {
                        vData = "Wait MP Release";
                    }
                    else if (!val.Contains("F1") && val.Contains("F0") && !val.Contains("F1*") && val2.Contains("1"))
                    {
                        vData = "Wait MNGRMP Approve";
                    }
                    else if (val.Contains("F1*") && val3.Contains("1"))
                    {
                        vData = "Wait MP Firm(SAP)";
                    }
                    else if (!val.Contains("F0") && val.Contains("F1") && !val.Contains("F1*") && !val2.Contains("1"))
                    {
                        vData = "Wait MP Release";
                    }
                    else if (!val.Contains("F0") && val.Contains("F1") && !val.Contains("F1*") && val2.Contains("1"))
                    {
                        vData = "Wait MNGRMP Approve";
                    }
                    else if (!val.Contains("F0") && val.Contains("F1*") && val3.Contains("1"))
                    {
                        vData = "Wait MP Firm(SAP)";
                    }
                    else if (val.Contains("F2") && !val.Contains("F2*"))
                    {
                        vData = "Wait Vender Confirm";
                    }
                    else if (val.Contains("FCMP"))
                    {
                        vData = "MP Cancel";
                    }
                    else if (val.Contains("FCMG"))
                    {
                        vData = "MNGRMP Cancel";
                    }
                    else if (val.Contains("F2*"))
                    {
                        vData = "OK";
                    }
                    if (val4.Contains("1"))
                    {
                        vData = "(F0) " + vData;
                    }
                }
                else
                {
                    // CKD rows are decided mainly by the CKD upload and F1 upload flags. Only the
                    // last two upload combinations look at F1* to tell buyer approval apart from
                    // the SAP firm step.
                    if (!val7.Contains("1") && !val2.Contains("1"))
                    {
                        vData = "(CKD) Wait MP Release";
                    }
                    else if (!val7.Contains("1") && val2.Contains("1"))
                    {
                        vData = "(CKD) Wait MNGRMP Approve";
                    }
                    else if (val7.Contains("1") && val2.Contains("1") && !val.Contains("F1*"))
                    {
                        vData = "(CKD) Wait Buyer Approve";
                    }
                    else if (val7.Contains("1") && val2.Contains("1") && val.Contains("F1*"))
                    {
                        vData = "(CKD) Wait MP Firm(SAP)";
                    }
                    else if (val.Contains("F2") && !val.Contains("F2*"))
                    {
                        vData = "(CKD) Wait Vender Confirm";
                    }
                    else if (val.Contains("FCMP"))
                    {
                        vData = "(CKD) MP Cancel";
                    }
                    else if (val.Contains("FCMG"))
                    {
                        vData = "(CKD) MNGRMP Cancel";
                    }
                    else if (val.Contains("F2*"))
                    {
                        vData = "(CKD) OK";
                    }
                }
                // The second pass overwrites the first. Rows with neither flag get the same
                // unprefixed result again. Rows with the F0 flag are re-evaluated from the F0
                // upload flag; if none of those tests match, the prefixed first-pass text stays.
                // Rows with only the CKD flag keep their first-pass text.
                if (!val4.Contains("1") && !val6.Contains("1"))
                {
                    if (!val.Contains("F1") && val.Contains("F0") && !val.Contains("F1*") && !val2.Contains("1"))
                    {
                        vData = "Wait MP Release";
                    }
                    else if (!val.Contains("F1") && val.Contains("F0") && !val.Contains("F1*") && val2.Contains("1"))
                    {
                        vData = "Wait MNGRMP Approve";
                    }
                    else if (val.Contains("F1*") && val3.Contains("1"))
                    {
                        vData = "Wait MP Firm(SAP)";
                    }
                    else if (!val.Contains("F0") && val.Contains("F1") && !val.Contains("F1*") && !val2.Contains("1"))
                    {
                        vData = "Wait MP Release";
                    }
                    else if (!val.Contains("F0") && val.Contains("F1") && !val.Contains("F1*") && val2.Contains("1"))
                    {
                        vData = "Wait MNGRMP Approve";
                    }
                    else if (!val.Contains("F0") && val.Contains("F1*") && val3.Contains("1"))
                    {
                        vData = "Wait MP Firm(SAP)";
                    }
                    else if (val.Contains("F2") && !val.Contains("F2*"))
                    {
                        vData = "Wait Vender Confirm";
                    }
                    else if (val.Contains("FCMP"))
                    {
                        vData = "MP Cancel";
                    }
                    else if (val.Contains("FCMG"))
                    {
                        vData = "MNGRMP Cancel";
                    }
                    else if (val.Contains("F2*"))
                    {
                        vData = "OK";
                    }
                    if (val4.Contains("1"))
                    {
                        vData = "(F0) " + vData;
                    }
                }
                else if (val4.Contains("1"))
                {
                    if (!val5.Contains("1") && !val2.Contains("1"))
                    {
                        vData = "(F0) Wait MP Release";
                    }
                    else if (!val5.Contains("1") && val2.Contains("1"))
                    {
                        vData = "(F0) Wait MNGRMP Approve";
                    }
                    else if (val5.Contains("1") && val2.Contains("1") && !val.Contains("F0*"))
                    {
                        vData = "(F0) Wait Buyer Approve";
                    }
                    else if (val5.Contains("1") && val2.Contains("1") && val.Contains("F0*"))
                    {
                        vData = "(F0) Wait MP Firm(SAP)";
                    }
                    else if (val.Contains("F2") && !val.Contains("F2*"))
                    {
                        vData = "(F0) Wait Vender Confirm";
                    }
                    else if (val.Contains("FCMP"))
                    {
                        vData = "(F0) MP Cancel";
                    }
                    else if (val.Contains("FCMG"))
                    {
                        vData = "(F0) MNGRMP Cancel";
                    }
                    else if (val.Contains("F2*"))
                    {
                        vData = "(F0) OK";
                    }
                }
                
            }
            catch
            {
                // Catch branch for this page's rows. F2 and F2* are compared for exact equality,
                // while the cancel codes are matched as substrings, and any other status leaves an
                // empty text. Prefixes are applied afterwards: (Not App.) first, then (F0), or
                // (CKD) only when there is no F0. For example, Status_ F2* with UnForecast_ 1 and
                // F0_ 1 gives (F0) (Not App.) OK.
                String val4 = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                String val5 = Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                String vCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();
                if (val4 == "F2")
                {
                    vData = "Wait Vender Confirm";
                }
                else if (val4.Contains("FCMP"))
                {
                    vData = "MP Cancel";
                }
                else if (val4.Contains("FCVD"))
                {
                    vData = "Vender Cancel";
                }
                else if (val4 == "F2*")
                {
                    vData = "OK";
                }
                String vnf = Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();
                if (vnf.Contains("1"))
                {
                    vData = "(Not App.) " + vData;
                }
                if (val5.Contains("1"))
                {
                    vData = "(F0) " + vData;
                }
                else if(vCKD.Contains("1"))
                {
                    vData = "(CKD) " + vData;
                }
            }
            return vData;
        }
        /// <summary>
        /// Returns the formatted value of the one column chosen by func, from 1 to 19; any other
        /// func returns an empty text. Any exception in the try branch, not only a missing short
        /// field name, switches to the catch branch, which repeats the switch with the underscored
        /// names this page's query returns. An exception inside the catch branch propagates to the
        /// caller.
        /// </summary>
        protected static string Text_CheckColumn(int func, String eventF, object dataItem)
        {
            string vData = "";
            try
            {
                switch (func)
                {
                    case 1: //Item
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2: //Seq
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3: //Date
                        String val3 = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        // The date text is read at fixed positions, taking the year from 0–3, the
                        // month from 5–6 and the day from the last two characters, and is rebuilt
                        // as dd-MM-yyyy. The value must therefore end with the day and be at least
                        // seven characters long.
                        vData = val3.Substring(val3.Length - 2) + "-" + val3.Substring(5, 2) + "-" + val3.Substring(0, 4);
                        break; //end Case 3
                    case 4: //Description
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;
                    case 5: //Qty
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
                        String val50 = "";
                        // Quantity formatting: the integer part before the first dot gets a comma
                        // every three digits, and the dot and decimals are appended unchanged. For
                        // 1234567.50, the integer part 1234567 is walked from its last digit to
                        // give 765,432,1, which is then reversed to 1,234,567, so the result is
                        // 1,234,567.50.
                        if (!(vData.IndexOf(".", 0) == -1))
                        {
                            val50 = vData.Substring(0, vData.IndexOf(".", 0));
                        }
                        else
                        {
                            val50 = vData;
                        }
                        int digitcount = 0;
                        char[] charactr = val50.ToCharArray();
                        String newvalue = "";
                        for (int i = (val50.Length - 1); i >= 0; i--)
                        {
                            digitcount++;
                            newvalue += charactr[i].ToString();
                            // The i != 0 test stops a comma from being placed before the leading
                            // digit, so 123456 becomes 123,456 and not ,123,456.
                            if (i != 0 && digitcount % 3 == 0)
                            {
                                newvalue += ",";
                            }
                        }
                        val50 = "";
                        // The second loop reverses the built string back into reading order.
                        // Without it the digits would come out backwards.
                        for (int i = (newvalue.Length - 1); i >= 0; i--)
                        {
                            val50 += newvalue[i].ToString();
                        }
                        if (!(vData.IndexOf(".", 0) == -1))
                        {
                            vData = val50 + vData.Substring(vData.IndexOf(".", 0)); ;
                        }
                        else
                        {
                            vData = val50;
                        }
                        break;
                    case 6: //Unit
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 7: //Plant
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 8:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 9:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                        break;
                    case 10:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 11:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    case 12:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    case 13: //Time Fix MRP
                        // Cases 13 to 16 depend on the event passed in. The MRP firm time is shown
                        // for F2 and F2*, while the vendor firm time, date and quantity appear
                        // only for F2*; in every other case these return an empty text.
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            vData = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break; //end Case 13
                    case 14: //Time Fix Vendor
                        if (eventF == "F2*")
                        {
                            vData = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break; //end Case 14
                    case 15: //Date Fix Vendor
                        if (eventF == "F2*")
                        {
                            String val37 = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            vData = val37.Substring(val37.Length - 2) + "-" + val37.Substring(5, 2) + "-" + val37.Substring(0, 4);
                        }
                        break; //end case 15
                    case 16: //Qty Fix Vendor
                        if (eventF == "F2*")
                        {
                            vData = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            // Reuses the variables declared in case 5, which C# allows because all
                            // switch sections share one scope. Each one is assigned before use,
                            // and the vendor quantity is formatted the same way as case 5.
                            val50 = "";
                            if (!(vData.IndexOf(".", 0) == -1))
                            {
                                val50 = vData.Substring(0, vData.IndexOf(".", 0));
                            }
                            else
                            {
                                val50 = vData;
                            }
                            digitcount = 0;
                            charactr = val50.ToCharArray();
                            newvalue = "";
                            for (int i = (val50.Length - 1); i >= 0; i--)
                            {
                                digitcount++;
                                newvalue += charactr[i].ToString();
                                if (i != 0 && digitcount % 3 == 0)
                                {
                                    newvalue += ",";
                                }
                            }
                            val50 = "";
                            for (int i = (newvalue.Length - 1); i >= 0; i--)
                            {
                                val50 += newvalue[i].ToString();
                            }
                            if (!(vData.IndexOf(".", 0) == -1))
                            {
                                vData = val50 + vData.Substring(vData.IndexOf(".", 0)); ;
                            }
                            else
                            {
                                vData = val50;
                            }
                        }
                        break; //end Case 16
                    case 17: //Location
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 18: //ReschedDate
                        String val203 = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                        // An empty reschedule date returns an empty text instead of throwing on
                        // Substring; any other value is converted to dd-MM-yyyy like case 3.
                        if (!String.IsNullOrEmpty(val203))
                            vData = val203.Substring(val203.Length - 2) + "-" + val203.Substring(5, 2) + "-" + val203.Substring(0, 4);
                        break;
                    case 19: //ExmStr
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
                        break;
                } //end switch
            }
            catch
            {
                // Same layout as the try branch. Cases 3, 5 and 6 read the MRP firm date, quantity
                // and unit columns, matching what BindData_New selects.
                switch (func)
                {
                    case 1: //Item
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2: //Seq
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3: //Date
                        String val3 = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        vData = val3.Substring(val3.Length - 2) + "-" + val3.Substring(5, 2) + "-" + val3.Substring(0, 4);
                        break; //end Case 3
                    case 4: //Description
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 5: //Qty
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                        String val50 = "";
                        if (!(vData.IndexOf(".", 0) == -1))
                        {
                            val50 = vData.Substring(0, vData.IndexOf(".", 0));
                        }
                        else
                        {
                            val50 = vData;
                        }
                        int digitcount = 0;
                        char[] charactr = val50.ToCharArray();
                        String newvalue = "";
                        for (int i = (val50.Length - 1); i >= 0; i--)
                        {
                            digitcount++;
                            newvalue += charactr[i].ToString();
                            if (i != 0 && digitcount % 3 == 0)
                            {
                                newvalue += ",";
                            }
                        }
                        val50 = "";
                        for (int i = (newvalue.Length - 1); i >= 0; i--)
                        {
                            val50 += newvalue[i].ToString();
                        }
                        if (!(vData.IndexOf(".", 0) == -1))
                        {
                            vData = val50 + vData.Substring(vData.IndexOf(".", 0)); ;
                        }
                        else
                        {
                            vData = val50;
                        }
                        break;
                    case 6: //Unit
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 7: //Plant
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 8:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 9:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                        break;
                    case 10:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 11:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 12:
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 13: //Time Fix MRP
                        if (eventF == "F2" || eventF == "F2*")
                        {
                            vData = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        }
                        break; //end Case 13
                    case 14: //Time Fix Vendor
                        if (eventF == "F2*")
                        {
                            vData = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        }
                        break; //end Case 14
                    case 15: //Date Fix Vendor
                        if (eventF == "F2*")
                        {
                            String val37 = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                            vData = val37.Substring(val37.Length - 2) + "-" + val37.Substring(5, 2) + "-" + val37.Substring(0, 4);
                        }
                        break; //end case 15
                    case 16: //Qty Fix Vendor
                        if (eventF == "F2*")
                        {
                            vData = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                            val50 = "";
                            if (!(vData.IndexOf(".", 0) == -1))
                            {
                                val50 = vData.Substring(0, vData.IndexOf(".", 0));
                            }
                            else
                            {
                                val50 = vData;
                            }
                            digitcount = 0;
                            charactr = val50.ToCharArray();
                            newvalue = "";
                            for (int i = (val50.Length - 1); i >= 0; i--)
                            {
                                digitcount++;
                                newvalue += charactr[i].ToString();
                                if (i != 0 && digitcount % 3 == 0)
                                {
                                    newvalue += ",";
                                }
                            }
                            val50 = "";
                            for (int i = (newvalue.Length - 1); i >= 0; i--)
                            {
                                val50 += newvalue[i].ToString();
                            }
                            if (!(vData.IndexOf(".", 0) == -1))
                            {
                                vData = val50 + vData.Substring(vData.IndexOf(".", 0)); ;
                            }
                            else
                            {
                                vData = val50;
                            }
                        }
                        break; //end Case 16
                    case 17: //Location
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 18: //ReschedDate
                        String val203 = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                        if (!String.IsNullOrEmpty(val203))
                            vData = val203.Substring(val203.Length - 2) + "-" + val203.Substring(5, 2) + "-" + val203.Substring(0, 4);
                        break;
                    case 19: //ExmStr
                        vData = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
                        break;
                } //end switch
            }
            return vData;
        }
        /// <summary>
        /// Returns RV for every row, whatever the item holds.
        /// </summary>
        protected static string Text_CheckModify(object dataItem)
        {
            string vData = "RV";
            return vData;
        }
        /// <summary>
        /// Label for the quantity lock control: Un when the event is F2 and QtyLk_ is exactly "1"
        /// after trimming, and LK in every other case.
        /// </summary>
        protected static string Text_CheckQtyLk(String eventx, object dataItem)
        {
            String vData = "LK";
            if (eventx == "F2")
            {
                String val = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();
                if (val == "1")
                {
                    vData = "Un";
                }
            }
            return vData;
        }
        /// <summary>
        /// Turns the button-or-hidden text returned by the Button_ helpers into a flag: "1" for
        /// button and "0" for anything else.
        /// </summary>
        protected static string Text_CheckBtnUpload(String dat)
        {
            String vData = "0";
            if (dat == "button")
            {
                vData = "1";
            }
            return vData;
        }
        /// <summary>
        /// Returns the row's index value, falling back to the underscored indexes_ column when the
        /// short name is missing.
        /// </summary>
        protected static string ID_indexes(object dataItem)
        {
            string vData = "";
            try
            {
                vData = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
            }
            catch
            {
                vData = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
            }
            return vData;
        }
        /// <summary>
        /// Joins the index and the plant with no separator, so index 12 and plant 1001 give 121001.
        /// Both names fall back to their underscored columns together.
        /// </summary>
        protected static string ID_indexes_plant(object dataItem)
        {
            string vData = "";
            try
            {
                vData = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                vData += Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
            }
            catch
            {
                vData = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                vData += Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
            }
            return vData;
        }
        /// <summary>
        /// Returns the colour name for a row's text, black or red. With an F1Upload field, the text
        /// is black when that field contains F1 or F0. For this page's rows the catch reads Status_
        /// instead, and any FC code gives red.
        /// </summary>
        protected static string Text_Color(object dataItem)
        {
            string vData = "red";
            String val = "";
            try
            {
                val = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
                if (val.Contains("F1") || val.Contains("F0"))
                {
                    vData = "black";
                }
            }
            catch
            {
                val = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
                if(!val.Contains("FC"))
                    vData = "black";
            }
            return vData;
        }
        protected static string Text_Qty(String data)
        {
            return data;
        }
        /// <summary>
        /// Appends locat to dataLocat, duplicates included, and returns it unchanged. CheckLocation
        /// removes the duplicates later.
        /// </summary>
        public String SaveLocation(String locat)
        {
            dataLocat.Add(locat);
            return locat;
        }
        /// <summary>
        /// Returns the distinct trimmed locations in order of first appearance, working on a copy
        /// so the input list is left as it is. The comparison is case-sensitive, so A and a stay
        /// separate; for [A, B , A] the result is [A, B]. An empty input gives an empty list, and
        /// the file loops then do nothing.
        /// </summary>
        private ArrayList CheckLocation(ArrayList loca)
        {
            ArrayList imLoca = new ArrayList();
            for (int i = 0; i < loca.Count; i++)
            {
                imLoca.Add(loca[i]);
            }
            ArrayList backup = new ArrayList();
            int j = 0, k = 0;
            for (int i = 0; i < imLoca.Count; i++)
            {
                // j moves in step with i, and k with n, so they index the same items as the loop
                // counters.
                String val = imLoca[j].ToString().Trim();
                if (backup.Count > 0)
                {
                    k = 0;
                    int regis = 0;
                    for (int n = 0; n < backup.Count; n++)
                    {
                        int chk = 0;
                        if (String.Compare(val, backup[k].ToString().Trim()) == 0) chk = 1;
                        if (chk == 1)
                        {
                            regis = 1;
                            // Setting n to the count ends the inner scan at the first match, and
                            // regis then keeps the value from being added again.
                            n = backup.Count;
                        }
                        k++;
                    }
                    if (regis == 0)
                    {
                        backup.Add(val);
                    }
                }
                else
                {
                    backup.Add(val);
                }
                j++;
            }
            return backup;
        }
        /// <summary>
        /// Makes sure the scratch folders exist, then empties the two per-user folders:
        /// MRP_FTPDir3/id/uid for downloaded PDFs and MRP_FTPDirShip/id/uid for the mail zip. Every
        /// download, preview and mail handler calls it first, so the zips and merges built
        /// afterwards contain only files fetched in that request. Two requests for the same
        /// agreement and login share these folders.
        /// </summary>
        private void CreateDirForSaveFTP(String id, String uid)
        {
            if (!Directory.Exists(obj_new.MRP_FTPDir1))
                Directory.CreateDirectory(obj_new.MRP_FTPDir1);
            if (!Directory.Exists(obj_new.MRP_FTPDir2))
                Directory.CreateDirectory(obj_new.MRP_FTPDir2);
            if (!Directory.Exists(obj_new.MRP_FTPDir3))
                Directory.CreateDirectory(obj_new.MRP_FTPDir3);
            if (!Directory.Exists(obj_new.MRP_FTPDir3 + "/" + id))
                Directory.CreateDirectory(obj_new.MRP_FTPDir3 + "/" + id);
            if (!Directory.Exists(obj_new.MRP_FTPDirShip + "/" + id))
                Directory.CreateDirectory(obj_new.MRP_FTPDirShip + "/" + id);

            if (!Directory.Exists(obj_new.MRP_FTPDir3 + "/" + id + "/" + uid))
                Directory.CreateDirectory(obj_new.MRP_FTPDir3 + "/" + id + "/" + uid);
            System.IO.DirectoryInfo di = new DirectoryInfo(obj_new.MRP_FTPDir3 + "/" + id + "/" + uid);
            // The files and subfolders are deleted but the folder itself is kept, so the path
            // stays valid for the writes that follow.
            foreach (FileInfo file in di.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in di.GetDirectories())
            {
                subDirectory.Delete(true);
            }

            // The ship folder is emptied the same way, so an earlier mail zip is gone before a new
            // one is written.
            if (!Directory.Exists(obj_new.MRP_FTPDirShip + "/" + id + "/" + uid))
                Directory.CreateDirectory(obj_new.MRP_FTPDirShip + "/" + id + "/" + uid);
            DirectoryInfo di2 = new DirectoryInfo(obj_new.MRP_FTPDirShip + "/" + id + "/" + uid);
            foreach (FileInfo file in di2.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in di2.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        ///Call FTP Download
        protected void btnDLSH_Click(object sender, EventArgs e)
        {
            // Downloads the shipping PDFs, one per distinct location, into the per-user scratch
            // folder and sends them to the browser as a single zip. Any exception outside the
            // per-file loop, such as a missing session key, ends in the not-found alert.
            try
            {
                // Rearranges the dd-MM-yyyy dateStr and dateStp values into yyyyMMdd. Both values
                // must exist in session, or the handler goes straight to its catch.
                String fromdate = (Session["dateStr"].ToString().Trim()).Substring(8);
                fromdate += (Session["dateStr"].ToString().Trim()).Substring(3, 2);
                fromdate += (Session["dateStr"].ToString().Trim()).Substring(0, 2);
                String todate = (Session["dateStp"].ToString().Trim()).Substring(8);
                todate += (Session["dateStp"].ToString().Trim()).Substring(3, 2);
                todate += (Session["dateStp"].ToString().Trim()).Substring(0, 2);
                int flagFile = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                ArrayList l = CheckLocation(dataLocat);
                int i = 0;
                // Strips leading zeros from the vendor id to get the FTP folder name. Once a
                // non-zero character is seen, every later character is kept, so 000102 becomes 102
                // and an id made only of zeros becomes empty.
                char[] ch = Session["id_vender"].ToString().ToCharArray();
                String vd = "";
                int cx = 0;
                for (int n = 0; n < ch.Length; n++)
                {
                    if (String.Compare(ch[n].ToString(), "0") != 0) cx = 1;
                    if (cx == 1) vd += ch[n].ToString();
                }
                // RFC Connect
                rfc = obj_new.SAPConnect(rfc);
                // flagDown counts the locations whose PDF arrived. The zip is built only when at
                // least one did.
                int flagDown = 0;
                //Download File
                while (i < l.Count)
                {
                    try
                    {
                        // The remote folder is built as the shipping root, then the vendor, then
                        // /20 plus the two-digit year from ShipDate positions 2–3, then / plus the
                        // month from positions 5–6, then a closing /.
                        string _FTPDir = obj_new.FTP_Path_Ship + vd + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        // File name pattern: SL_, agreement, _, controller and location run
                        // together, _, yyMMdd, _, HHmmss, then _ version and .PDF. With agreement
                        // S1, controller M1, location L1 and time 08:30:00, the stem is
                        // SL_S1_M1L1_yyMMdd_083000.
                        string filedown = "SL_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string filename = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        // CheckVersion receives the same stem without the SL_ prefix, together
                        // with the SAP connection parameters, and its result is placed in front of
                        // the extension.
                        string vs = obj_new.CheckVersion(filename,rfc);
                        filedown += "_" + vs + ".PDF";
                        // FTPDownload_PDF returns 1 when the file was saved, 2 when the server
                        // reported 550, and 0 on any other failure. A 0 triggers up to ten more
                        // attempts, stopping at the first 1, which counts, or the first 2, which
                        // gives up. A 2 on the first try is not retried.
                        int re = FTPDownload_PDF(_FTPDir + filedown, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown);
                        if (re == 0)
                        {
                            for(int k=0;k<10;k++)
                            {
                                int kk = FTPDownload_PDF(_FTPDir + filedown, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown);
                                if(kk == 2) { k = 10;break; }
                                if (kk == 1) { flagDown++; k = 10;break; }
                            }
                        }
                        else if (re == 1)
                        {
                            flagDown++;
                        }
                    }
                    catch
                    {
                    }
                    i++;
                } // end while
                if (flagDown > 0)
                {
                    // The zip name carries the agreement, yyMMdd, HHmmss, the controller and plant
                    // joined with P, and the full vendor id with its zeros.
                    string FTPZipFile = "Shipping_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + Session["id_vender"].ToString() + ".zip";
                    // FTPDownload_ZIP zips every file in the scratch folder, which
                    // CreateDirForSaveFTP emptied at the start, and then ends the response.
                    FTPDownload_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), FTPZipFile);
                }
                else
                {
                    // The same not-found alert is used both when no file arrived and for any
                    // exception outside the loop.
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }
        protected void btnDLLB_Click(object sender, EventArgs e)
        {
            // Same flow as btnDLSH_Click, but for the label PDFs: the BC_ prefix, FTP_Path_Label
            // as the remote root, and a Label_ zip name.
            try
            {
                String fromdate = (Session["dateStr"].ToString().Trim()).Substring(8);
                fromdate += (Session["dateStr"].ToString().Trim()).Substring(3, 2);
                fromdate += (Session["dateStr"].ToString().Trim()).Substring(0, 2);
                String todate = (Session["dateStp"].ToString().Trim()).Substring(8);
                todate += (Session["dateStp"].ToString().Trim()).Substring(3, 2);
                todate += (Session["dateStp"].ToString().Trim()).Substring(0, 2);
                int flagFile = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                ArrayList l = CheckLocation(dataLocat);
                int i = 0;
                char[] ch = Session["id_vender"].ToString().ToCharArray();
                String vd = "";
                int cx = 0;
                for (int n = 0; n < ch.Length; n++)
                {
                    if (String.Compare(ch[n].ToString(), "0") != 0) cx = 1;
                    if (cx == 1) vd += ch[n].ToString();
                }
                //RFC Connect
                rfc = obj_new.SAPConnect(rfc);
                int flagDown = 0;
                //Download File
                while (i < l.Count)
                {
                    try
                    {
                        // Only the root path and the prefix differ from the shipping download.
                        string _FTPDir = obj_new.FTP_Path_Label + vd + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        // The version is looked up with the same stem as for the shipping file, so
                        // the shipping and label files for one location get the same version.
                        string filedown = "BC_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string filename = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string vs = obj_new.CheckVersion(filename,rfc);
                        filedown += "_" + vs + ".PDF";
                        int re = FTPDownload_PDF(_FTPDir + filedown, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown);
                        if (re == 0)
                        {
                            for (int k = 0; k < 10; k++)
                            {
                                int kk = FTPDownload_PDF(_FTPDir + filedown, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown);
                                if (kk == 2) { k = 10; break; }
                                if (kk == 1) { flagDown++; k = 10; break; }
                            }
                        }
                        else if (re == 1)
                        {
                            flagDown++;
                        }
                    }
                    catch
                    {
                    }
                    i++;
                } // end while
                if (flagDown > 0)
                {
                    // The zip name mirrors the shipping zip, with Label_ in front.
                    string FTPZipFile = "Label_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), FTPZipFile);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }
        protected void btnDLCommon_Click(object sender, EventArgs e)
        {
            // Downloads both the shipping and the label PDF for each location and returns them
            // together in one zip. It does so only when the two sets are complete for every
            // location where anything arrived.
            try
            {
                String fromdate = (Session["dateStr"].ToString().Trim()).Substring(8);
                fromdate += (Session["dateStr"].ToString().Trim()).Substring(3, 2);
                fromdate += (Session["dateStr"].ToString().Trim()).Substring(0, 2);
                String todate = (Session["dateStp"].ToString().Trim()).Substring(8);
                todate += (Session["dateStp"].ToString().Trim()).Substring(3, 2);
                todate += (Session["dateStp"].ToString().Trim()).Substring(0, 2);
                int flagFile = 0;
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                ArrayList l = CheckLocation(dataLocat);
                int i = 0;
                char[] ch = Session["id_vender"].ToString().ToCharArray();
                String vd = "";
                int cx = 0;
                for (int n = 0; n < ch.Length; n++)
                {
                    if (String.Compare(ch[n].ToString(), "0") != 0) cx = 1;
                    if (cx == 1) vd += ch[n].ToString();
                }
                //RFC Connect
                rfc = obj_new.SAPConnect(rfc);
                // flagdown and flagdownBC count the shipping and label files that arrived.
                // flagdownError counts locations where at least one of the two arrived, and
                // flagdownSum counts locations where both did.
                int flagdown = 0, flagdownBC = 0, flagdownError = 0, flagdownSum = 0;
                while (i < l.Count)
                {
                    try
                    {
                        string _FTPDir = obj_new.FTP_Path_Ship + vd + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        string _FTPDir2 = obj_new.FTP_Path_Label + vd + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        string filedown = "SL_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string filedown2 = "BC_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string filename = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string vs = obj_new.CheckVersion(filename,rfc);
                        filedown += "_" + vs + ".PDF";
                        filedown2 += "_" + vs + ".PDF";
                        // These are the counter values before this location, used afterwards to
                        // tell what this iteration added.
                        int flagcur = flagdown;
                        int flagcurBC = flagdownBC;
                        int re = FTPDownload_PDF(_FTPDir + filedown, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown);
                        if (re == 0)
                        {
                            for (int k = 0; k < 10; k++)
                            {
                                int kk = FTPDownload_PDF(_FTPDir + filedown, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown);
                                if (kk == 2) { k = 10; break; }
                                if (kk == 1) { flagdown++; k = 10; break; }
                            }
                        }
                        else if (re == 1)
                        {
                            flagdown++;
                        }
                        //-----BC Labeling Downloa-----
                        re = FTPDownload_PDF(_FTPDir2 + filedown2, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown2);
                        // The label file follows the same attempt-and-retry rules as the shipping
                        // file and is counted in flagdownBC.
                        if (re == 0)
                        {
                            for (int k = 0; k < 10; k++)
                            {
                                int kk = FTPDownload_PDF(_FTPDir2 + filedown2, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown2);
                                if (kk == 2) { k = 10; break; }
                                if (kk == 1) { flagdownBC++; k = 10; break; }
                            }
                        }
                        else if (re == 1)
                        {
                            flagdownBC++;
                        }
                        if (flagcur != flagdown || flagcurBC != flagdownBC)//file shiping download fail or file bc download fail
                        {
                            flagdownError++;
                        }
                        if (flagcur + 1 == flagdown && flagcurBC + 1 == flagdownBC)//file shiping download complete  or file bc download complete
                        {
                            flagdownSum++;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    i++;
                } // end while
                if (flagdownSum > 0)
                {
                    // Every location that produced any file must have produced both. With three
                    // locations, where the first gets both files, the second only the shipping
                    // file and the third nothing, the counters are 2, 1, 2 and 1 and the check
                    // fails. If the second also gets nothing, all four are 1 and the zip goes out.
                    if (flagdown == flagdownBC && flagdownError == flagdownSum)
                    {
                        string FTPZipFile = "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + Session["id_vender"].ToString() + ".zip";
                        FTPDownload_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), FTPZipFile);
                    }
                    else ShowMessage("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", this.Page);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }

            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }
        /// <summary>
        /// Streams one FTP file straight into the response as a PDF attachment named Fname. It uses
        /// the general FTP_User and FTP_Pass credentials instead of the per-site ones, and unlike
        /// FTPDownload_ZIP it does not call Response.End. Any failure shows the not-found alert
        /// instead.
        /// </summary>
        private void FTPDownloadPromt_PDF(string FTPFileName, string Fname)
        {
            try
            {
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(FTPFileName);
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpRequest.Credentials = new NetworkCredential(obj_new.FTP_User, obj_new.FTP_Pass);
                ftpRequest.UsePassive = true;
                ftpRequest.UseBinary = true;
                ftpRequest.KeepAlive = false;
                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                Stream ftpStream = response.GetResponseStream();

                Response.Clear();
                Response.Buffer = true;
                Response.Charset = "";
                Response.ContentType = "application/pdf";
                Response.AddHeader("content-disposition", "attachment;filename=" + Fname);

                // Copies the file in 2 KB blocks until Read returns 0.
                byte[] buffer = new byte[2048];
                int bytesRead = 0;
                while ((bytesRead = ftpStream.Read(buffer, 0, buffer.Length)) > 0)
                {

                    Response.OutputStream.Write(buffer, 0, bytesRead);
                }
                ftpStream.Close();
                response.Close();
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการออกไฟล์ Shipping ในระบบ SAP แล้ว", this.Page);
            }
        }
        /// <summary>
        /// Fetches one file from the FTP server into SaveToDir, which is the full local file path.
        /// It returns 1 on success, 2 when the error message contains 550 (the FTP reply for an
        /// unavailable file), and 0 on any other failure. Callers retry only on 0.
        /// </summary>
        private int FTPDownload_PDF(string FTPFileName, string SaveToDir)
        {

            int KPresult = 0;
            try
            {
                char[] ch = Session["id_vender"].ToString().ToCharArray();
                String vd = "";
                int cx = 0;
                for (int i = 0; i < ch.Length; i++)
                {
                    if (String.Compare(ch[i].ToString(), "0") != 0) cx = 1;
                    if (cx == 1) vd += ch[i].ToString();
                }
                var request = (FtpWebRequest)WebRequest.Create(FTPFileName);
                // A three-minute limit (180000 ms) applies both to getting the response and to
                // each read or write on the stream.
                request.Timeout = 180000;
                request.ReadWriteTimeout = 180000;
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                // The credentials depend on SITE_LOGIN in session, not on the plant of the data
                // shown.
                string UserLogin = FTP_User_Login();
                string PassLogin = FTP_Pass_Login();
                request.Credentials = new NetworkCredential(UserLogin, PassLogin);
                request.UsePassive = true;
                request.UseBinary = true;
                request.KeepAlive = false;

                using (var response = (FtpWebResponse)request.GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var fileStream = File.Create(SaveToDir))
                {
                    var buffer = new byte[32 * 1024];
                    int read;

                    while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, read);
                    }
                }
                KPresult = 1;
            }
            catch(Exception ex)
            {
                // Anything else, including a timeout or a missing SITE_LOGIN, leaves the result at
                // 0.
                if (ex.Message.ToString().Contains("550")) KPresult = 2;/// status : file doesn't found
            }
            return KPresult;
        }
        /// <summary>
        /// Maps SITE_LOGIN 1001 to 1005 to the matching FTP user, and any other value to the 1006
        /// user. A missing SITE_LOGIN throws, and FTPDownload_PDF turns that into 0.
        /// </summary>
        private string FTP_User_Login()
        {
            String txt = "";
            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) txt = obj_new.FTP_User_1001; else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) txt = obj_new.FTP_User_1002; else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) txt = obj_new.FTP_User_1003; else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) txt = obj_new.FTP_User_1004; else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) txt = obj_new.FTP_User_1005; else  txt = obj_new.FTP_User_1006;
            return txt;
        }
        /// <summary>
        /// Same site mapping as FTP_User_Login, but for the password; the two methods must stay in
        /// step.
        /// </summary>
        private string FTP_Pass_Login()
        {
            String txt = "";
            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) txt = obj_new.FTP_Pass_1001; else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) txt = obj_new.FTP_Pass_1002; else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) txt = obj_new.FTP_Pass_1003; else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) txt = obj_new.FTP_Pass_1004; else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) txt = obj_new.FTP_Pass_1005; else txt = obj_new.FTP_Pass_1006;
            return txt;
        }
        ///Zip file to Folder Distination
        private void FTPDownload_ZIP(string FTPDir, string zipFileName)
        {
            // Streams every file directly inside FTPDir, without its subfolders, into a zip
            // written straight to the response at compression level 3 under the given download
            // name. Each entry uses the bare file name.
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);
            byte[] buffer = new byte[4096];
            // The zip stream wraps the response output, so bytes reach the browser as they are
            // compressed rather than after the whole archive has been built.
            ZipOutputStream zipStream = new ZipOutputStream(Response.OutputStream);
            zipStream.SetLevel(3);
            try
            {
                DirectoryInfo directory = new DirectoryInfo(FTPDir);
                foreach (FileInfo fileInfo in directory.GetFiles())
                {
                    Stream fs = File.OpenRead(fileInfo.FullName);
                    ZipEntry entry = new ZipEntry(ZipEntry.CleanName(fileInfo.Name));
                    // Setting Size before PutNextEntry stores the length in the entry header.
                    entry.Size = fs.Length;
                    zipStream.PutNextEntry(entry);
                    int count = fs.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        zipStream.Write(buffer, 0, count);
                        count = fs.Read(buffer, 0, buffer.Length);
                        // If the browser has disconnected, copying of this file stops early, and
                        // the outer loop moves on to the next file.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }
                        Response.Flush();
                    }
                    fs.Close();
                }
                // Closing the zip stream writes the archive's central directory, which the zip
                // needs to be readable. Response.End then stops the request.
                zipStream.Close();
                Response.Flush();
                Response.End();
            }
            catch (Exception)
            {
                throw;
            }
        }
        //---funt of button send ship--------------------------------
        private void SendShipLabel(String filesend)
        {
            // Mails the zip at filesend to the vendor, then logs the send and refreshes the grid
            // when it succeeds. send_mail takes its recipients from tb_user_vender, not from the
            // second argument.
            String f_send = "edicenter@northwind.example";
            String t_send = "it.developer@northwind.example";
            // The body starts with the agreement, yyMMdd, the HHmmss from lblTime, the
            // controller-plant pair and the vendor id. A download note, a site line and two plant
            // name lines from obj_new follow.
            String d_send = "Northwind ShippingAndLabel " + Session["selectSA"].ToString() + " " + Session["ShipDate"].ToString().Substring(2, 2) + Session["ShipDate"].ToString().Substring(5, 2) + Session["ShipDate"].ToString().Substring(8, 2) + " " + lblTime.Text.Substring(0, 2) + lblTime.Text.Substring(3, 2) + lblTime.Text.Substring(6, 2) + " " + lblMRP.Text + "P" + lblPlant.Text + " " + Session["id_vender"].ToString() + "\r\n";
            d_send += "Please Download File attachment.\r\n\r\n";
            d_send += "Site: http://edicenter.northwind.example \r\n";
            d_send += obj_new.SummitNamePlantCen(lblPlant.Text.Trim()) + "\r\n";
            d_send += obj_new.SummitNamePlant(lblPlant.Text.Trim()) + "\r\n\r\n";
            // valueSM is cleared first, so the log and the alert list only the addresses used by
            // this send.
            valueSM.Clear();
            // send_mail returns 1 when sent, 2 when no address was found for the vendor, and 0 on
            // any failure; a send error leaves its text in Session msg_except.
            int ck = send_mail(f_send, t_send, d_send, filesend);
            if (ck == 1)
            {
                InsertLogSend(valueSM);
                // Rebinding after the log insert makes the Sent label show the round row that
                // InsertLogSend has just written.
                BindData_New();
                String chk = "ส่งถึง";
                // The success alert lists each address between a fixed leading text and a fixed
                // trailing text.
                for (int i = 0; i < valueSM.Count; i++)
                {
                    chk += "  " + valueSM[i].ToString().Trim();
                }
                chk += "   ถึงเมลล์ผู้ขายเสร็จเรียบร้อย";
                ShowMessage(chk, this.Page);
            }
            else if (ck == 2)
            {
                ShowMessage("ไม่สามารถส่งเมลล์ถึงผู้ขาย เนื่องจากไม่มีอีเมลล์แอดเดรสในฐานข้อมูล", this.Page);
            }
            else
            {
                ShowMessage("ผิดพลาด ไม่สามารถส่งเมลล์ได้ สาเหตุคือ " + Session["msg_except"].ToString(), this.Page);
            }
        }

        /// <summary>
        /// Looks up every address stored for the vendor in lblVender and sends one message to all
        /// of them with filepath attached, through System.Web.Mail and the SMTP server named in
        /// appSettings. F_mail becomes the sender and D_mail the body. Returns 1 when sent, 2 when
        /// the vendor has no rows, and 0 otherwise. Only a failure while building or sending the
        /// message stores its text in msg_except; a database failure returns 0 with msg_except left
        /// empty.
        /// </summary>
        public int send_mail(String F_mail, String T_mail, String D_mail, String filepath)
        {
            // msg_except is cleared at the start, so an error message from an earlier send does
            // not carry over.
            Session["msg_except"] = "";
            int kResult = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
                {
                    conn.Open();
                    String strSQL = "SELECT mail FROM tb_user_vender WHERE vendor_sap = @VendorSAP ";
                    SqlCommand cmd = new SqlCommand(strSQL, conn);
                    cmd.Parameters.AddWithValue("@VendorSAP", lblVender.Text.Trim());
                    SqlDataReader dr = cmd.ExecuteReader();
                    ArrayList val = new ArrayList();
                    while (dr.Read())
                    {
                        val.Add(dr[0].ToString().Trim());
                    }
                    dr.Close();
                    if (val.Count > 0)
                    {
                        try
                        {
                            String ss = "";
                            for (int i = 0; i < val.Count; i++)
                            {
                                // Spaces are removed from each address, and the addresses are
                                // joined with semicolons with none after the last one, so two rows
                                // give first;second. Each cleaned address is also added to
                                // valueSM.
                                if (i < (val.Count - 1)) ss += val[i].ToString().Trim().Replace(" ", "") + ";"; else ss += val[i].ToString().Trim().Replace(" ", "");
                                valueSM.Add(val[i].ToString().Trim().Replace(" ", ""));
                            }
                            MailMessage mail = new MailMessage();
                            mail.From = F_mail;
                            mail.To = ss;
                            mail.Body = D_mail;
                            // The subject adds by and the user name from lblMRPName to the same
                            // fields used in the first line of the body.
                            mail.Subject = "Northwind ShippingAndLabel " + Session["selectSA"].ToString() + " " + Session["ShipDate"].ToString().Substring(2, 2) + Session["ShipDate"].ToString().Substring(5, 2) + Session["ShipDate"].ToString().Substring(8, 2) + " " + lblTime.Text.Substring(0, 2) + lblTime.Text.Substring(3, 2) + lblTime.Text.Substring(6, 2) + " " + lblMRP.Text + "P" + lblPlant.Text + " " + Session["id_vender"].ToString() + " by " + lblMRPName.Text.Trim();
                            // SmtpServer is a static setting, so it applies to every SmtpMail.Send
                            // in the application.
                            SmtpMail.SmtpServer = ConfigurationManager.AppSettings["mail.northwind.example"];
                            mail.Attachments.Add(new System.Web.Mail.MailAttachment(filepath));
                            SmtpMail.Send(mail);
                            mail = null;
                            kResult = 1;
                        }
                        catch(Exception ex)
                        {
                            Session["msg_except"] = ex.Message;
                        }
                    }
                    else
                    {
                        kResult = 2;
                    }
                    conn.Close();
                }
            }
            catch
            {
            }
            return kResult;
        }
        /// <summary>
        /// Builds a zip file at zipOut from everything under zipIn, subfolders included, and
        /// returns 1 on success or 0 on any error. Entry names are made relative to zipIn: with
        /// zipIn root/S1/user, the file root/S1/user/SL_a.PDF is stored as SL_a.PDF.
        /// </summary>
        private int FTPDownloadSend_ZIP(string zipIn, string zipOut)
        {
            int KPresult = 0;
            try
            {
                FileStream ms = File.Create(zipOut);
                ZipOutputStream zipStream = new ZipOutputStream(ms);
                zipStream.SetLevel(3);
                // folderOffset skips zipIn plus one separator character. A trailing backslash on
                // zipIn already counts as that separator, so no extra character is skipped then.
                int folderOffset = zipIn.Length + (zipIn.EndsWith("\\") ? 0 : 1);

                CompressFolder(zipIn, zipStream, folderOffset);

                // IsStreamOwner makes Close also close the FileStream, which completes the zip on
                // disk before the mail attaches it.
                zipStream.IsStreamOwner = true;
                zipStream.Close();
                KPresult = 1;
            }
            catch
            {
            }
            return KPresult;
        }

        /// <summary>
        /// Adds each file in path as a zip entry named by its path after folderOffset, then
        /// recurses into each subfolder with the same offset, so nested files keep their relative
        /// folder in the name. Any failure is rethrown, and FTPDownloadSend_ZIP turns it into 0.
        /// </summary>
        private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            try
            {
                string[] files = Directory.GetFiles(path);
                foreach (string filename in files)
                {
                    FileInfo fi = new FileInfo(filename);
                    string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
                    entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
                    ZipEntry newEntry = new ZipEntry(entryName);
                    newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity
                    newEntry.Size = fi.Length;
                    // Stuff the file into the zip
                    zipStream.PutNextEntry(newEntry);
                    byte[] buffer = new byte[4096];
                    using (System.IO.FileStream streamReader = System.IO.File.OpenRead(filename))
                    {
                        // StreamUtils.Copy moves the file through the 4 KB buffer into the current
                        // entry, and CloseEntry finishes that entry before the next PutNextEntry.
                        StreamUtils.Copy(streamReader, zipStream, buffer);
                    }
                    zipStream.CloseEntry();
                }
                // Recursively compress subfolders
                string[] folders = Directory.GetDirectories(path);
                foreach (string folder in folders)
                {
                    CompressFolder(folder, zipStream, folderOffset);
                }
            }
            catch
            {
                throw;
            }
        }
        ///Mail Sending Shipping & Label
        protected void btnSendMailSB_Click(object sender, EventArgs e)
        {
            // Downloads both PDFs per location as btnDLCommon_Click does, zips them into the
            // per-user ship folder and mails the zip to the vendor. Session lockSendMailSeq must
            // be "0" to start; it is set to "1" and never reset in this class, so a later click in
            // the same session takes the locked branch. A missing lockSendMailSeq throws and shows
            // the not-found alert.
            try
            {
                if (String.Compare(Session["lockSendMailSeq"].ToString(),"0") == 0)
                {
                    // The lock is taken before the downloads, so even a failed attempt leaves it
                    // set.
                    Session["lockSendMailSeq"] = "1";
                    String fromdate = (Session["dateStr"].ToString().Trim()).Substring(8);
                    fromdate += (Session["dateStr"].ToString().Trim()).Substring(3, 2);
                    fromdate += (Session["dateStr"].ToString().Trim()).Substring(0, 2);
                    String todate = (Session["dateStp"].ToString().Trim()).Substring(8);
                    todate += (Session["dateStp"].ToString().Trim()).Substring(3, 2);
                    todate += (Session["dateStp"].ToString().Trim()).Substring(0, 2);
                    int flagFile = 0;
                    CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                    ArrayList l = CheckLocation(dataLocat);
                    int i = 0;
                    char[] ch = Session["id_vender"].ToString().ToCharArray();
                    String vd = "";
                    int cx = 0;
                    for (int n = 0; n < ch.Length; n++)
                    {
                        if (String.Compare(ch[n].ToString(), "0") != 0) cx = 1;
                        if (cx == 1) vd += ch[n].ToString();
                    }
                    //RFC Connect
                    rfc = obj_new.SAPConnect(rfc);
                    int flagdown = 0, flagdownBC = 0, flagdownError = 0, flagdownSum = 0;
                    while (i < l.Count)
                    {
                        try
                        {
                            string _FTPDir = obj_new.FTP_Path_Ship + vd + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                            string _FTPDir2 = obj_new.FTP_Path_Label + vd + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                            string filedown = "SL_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                            string filedown2 = "BC_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                            string filename = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                            string vs = obj_new.CheckVersion(filename,rfc);
                            filedown += "_" + vs + ".PDF";
                            filedown2 += "_" + vs + ".PDF";
                            int flagcur = flagdown;
                            int flagcurBC = flagdownBC;
                            int re = FTPDownload_PDF(_FTPDir + filedown, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown);
                            if (re == 0)
                            {
                                for (int k = 0; k < 10; k++)
                                {
                                    int kk = FTPDownload_PDF(_FTPDir + filedown, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown);
                                    if (kk == 2) { k = 10; break; }
                                    if (kk == 1) { flagdown++; k = 10; break; }
                                }
                            }
                            else if (re == 1)
                            {
                                flagdown++;
                            }
                            //-----BC Labeling Downloa-----
                            re = FTPDownload_PDF(_FTPDir2 + filedown2, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown2);
                            if (re == 0)
                            {
                                for (int k = 0; k < 10; k++)
                                {
                                    int kk = FTPDownload_PDF(_FTPDir2 + filedown2, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown2);
                                    if (kk == 2) { k = 10; break; }
                                    if (kk == 1) { flagdownBC++; k = 10; break; }
                                }
                            }
                            else if (re == 1)
                            {
                                flagdownBC++;
                            }
                            if (flagcur != flagdown || flagcurBC != flagdownBC)//file shiping download fail or file bc download fail
                            {
                                flagdownError++;
                            }
                            if (flagcur + 1 == flagdown && flagcurBC + 1 == flagdownBC)//file shiping download complete  or file bc download complete
                            {
                                flagdownSum++;
                            }
                        }
                        catch
                        {
                        }
                        i++;
                    } // end while
                    
                    if (flagdownSum > 0)
                    {
                        // Same completeness rule as in btnDLCommon_Click: every location that
                        // produced any file must have produced both.
                        if (flagdown == flagdownBC && flagdownError == flagdownSum)
                        {
                            Session["msg_except"] = "";
                            // The zip goes under MRP_FTPDirShip/agreement/login, which
                            // CreateDirForSaveFTP emptied at the start. Its HHmmss part comes from
                            // lblTime, whereas the download handlers use ShipTime.
                            string zipPh = obj_new.MRP_FTPDirShip + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Substring(2, 2) + Session["ShipDate"].ToString().Substring(5, 2) + Session["ShipDate"].ToString().Substring(8, 2) + "_" + lblTime.Text.Substring(0, 2) + lblTime.Text.Substring(3, 2) + lblTime.Text.Substring(6, 2) + "_" + lblMRP.Text + "P" + lblPlant.Text + "_" + Session["id_vender"].ToString() + ".zip"; 
                            // The mail is sent only when the zip file was written successfully;
                            // SendShipLabel then reports the mail result.
                            if (FTPDownloadSend_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), zipPh) == 1)
                                SendShipLabel(zipPh);
                            else ShowMessage("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", this.Page);
                        }
                        else ShowMessage("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", this.Page);
                    }
                    else
                    {
                        ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                    }
                }
                else
                {
                    // When an earlier send left an error text in msg_except, the alert shows only
                    // the ERROR prefix. Otherwise it shows a fixed message.
                    if(!String.IsNullOrEmpty(Convert.ToString(Session["msg_except"]))) ShowMessage("ERROR : ", this.Page);
                    else ShowMessage("ระบบ lock กันส่งเมลล์ซ้ำซ้อน ถ้าหากต้องการส่งเมลล์ซ้ำต้องกลับสู่หน้าก่อนหน้านี้หรือหน้าหลัก", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }
        ///Call Click button preview
        protected void btnPreview_Click(object sender, EventArgs e)
        {
            // Fetches the shipping PDF for each location and shows it inline. With one location
            // the file is shown directly; with more, the files are first merged into a single PDF.
            // The not-found alert appears only when no file arrived at all.
            try
            {
                String fromdate = (Session["dateStr"].ToString().Trim()).Substring(8);
                fromdate += (Session["dateStr"].ToString().Trim()).Substring(3, 2);
                fromdate += (Session["dateStr"].ToString().Trim()).Substring(0, 2);
                String todate = (Session["dateStp"].ToString().Trim()).Substring(8);
                todate += (Session["dateStp"].ToString().Trim()).Substring(3, 2);
                todate += (Session["dateStp"].ToString().Trim()).Substring(0, 2);
                int flagFile = 0;
                string fileshow = "";
                string filedown = "";
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());
                ArrayList l = CheckLocation(dataLocat);
                int i = 0;
                // showall has one slot per location, in the same order as l, so the merged PDF
                // follows the location order.
                String[] showall = new string[l.Count];
                char[] ch = Session["id_vender"].ToString().ToCharArray();
                String vd = "";
                int cx = 0;
                for (int n = 0; n < ch.Length; n++)
                {
                    if (String.Compare(ch[n].ToString(), "0") != 0) cx = 1;
                    if (cx == 1) vd += ch[n].ToString();
                }
                //RFC Connect
                rfc = obj_new.SAPConnect(rfc);
                //Download File
                while (i < l.Count)
                {
                    try
                    {
                        string _FTPDir = obj_new.FTP_Path_Ship + vd + "/20" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + "/" + Session["ShipDate"].ToString().Trim().Substring(5, 2) + "/";
                        filedown = "SL_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string filename = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + l[i].ToString().Trim() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "");
                        string vs = obj_new.CheckVersion(filename,rfc);
                        filedown += "_" + vs + ".PDF";
                        int re = FTPDownload_PDF(_FTPDir + filedown, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown);
                        // Only 1 (downloaded) counts here; 2 (not found) and 0 leave a null
                        // slot, which MergePDFs skips. Preview makes one attempt per file, with no
                        // retries.
                        if (re == 1)
                        {
                            // flagFile records that at least one file arrived, which is what
                            // decides between showing a PDF and showing the alert.
                            flagFile = 1;
                            fileshow = obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown;
                            showall[i] = fileshow;
                        }
                    }
                    catch
                    {
                    }
                    i++;
                } // end while
                if (flagFile == 1)
                {
                    if (l.Count == 1)
                    {
                        // With a single location, filedown still holds that location's file name
                        // from the loop.
                        fileshow = obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filedown;
                        readPDF(fileshow, filedown);
                    }
                    else
                    {
                        // The merged file is named SL_, agreement, _, yyMMdd, _, HHmmss and .PDF,
                        // and it is written into the same scratch folder as the parts.
                        string filename2 = "SL_" + Session["selectSA"].ToString() + "_" + Session["ShipDate"].ToString().Trim().Substring(2, 2) + Session["ShipDate"].ToString().Trim().Substring(5, 2) + Session["ShipDate"].ToString().Trim().Substring(8, 2) + "_" + Session["ShipTime"].ToString().Trim().Replace(":", "") + ".PDF";
                        string Savetopath = obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + filename2;
                        MergePDFs(showall, Savetopath);
                        readPDF(Savetopath, filename2);
                    }
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }
        /// <summary>
        /// Appends every page of each named PDF, in order, into targetPdf using iTextSharp's
        /// PdfCopy, skipping null or empty names. Returns false when any file fails to open or
        /// copy. targetPdf is created, or overwritten if it already exists.
        /// </summary>
        public bool MergePDFs(IEnumerable<string> fileNames, string targetPdf)
        {
            bool merged = true;
            using (FileStream stream = new FileStream(targetPdf, System.IO.FileMode.Create))
            {
                iTextSharp.text.Document document = new iTextSharp.text.Document();
                PdfCopy pdf = new PdfCopy(document, stream);
                PdfReader reader = null;
                try
                {
                    document.Open();
                    foreach (string file in fileNames)
                    {
                        if (string.IsNullOrEmpty(file)) continue;
                        reader = new PdfReader(file);
                        pdf.AddDocument(reader);
                        // Each reader is closed once its pages have been copied, so only the file
                        // being processed can still be open when an error occurs, and the catch
                        // closes that one.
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
                    // Closing the document finishes the PDF before the using block closes the
                    // FileStream.
                    if (document != null)
                    {
                        document.Close();
                    }
                }
            }
            return merged;
        }

        /// <summary>
        /// Reads the whole file at path into memory and sends it inline with the given file name,
        /// so the browser displays it rather than saving it, then ends the response. A local path
        /// is accepted here as a file URI.
        /// </summary>
        private void readPDF(string path,string filename)//readPDF
        {
            WebClient client = new WebClient();
            Byte[] buffer = client.DownloadData(path);
            Response.ContentType = "application/pdf";
            Response.AddHeader("content-length", buffer.Length.ToString());
            Response.AddHeader("Content-Disposition", "inline;filename=" + filename);
            Response.BinaryWrite(buffer);
            Response.End();
        }
        /// <summary>
        /// Same as readPDF but without a Content-Disposition header, so no file name is suggested
        /// to the browser.
        /// </summary>
        private void readPDF_Notfound(string path)//read PDF has error not found
        {
            WebClient client = new WebClient();
            Byte[] buffer = client.DownloadData(path);
            Response.ContentType = "application/pdf";
            Response.AddHeader("content-length", buffer.Length.ToString());
            Response.BinaryWrite(buffer);
            Response.End();
        }

        /// <summary>
        /// Records a completed send in two places: a row in tb_mrp_sendshiplabel_vender with the
        /// addresses used, and a row in the plant's round table, which BindData_New reads for the
        /// Sent label. When the first insert fails, the fallback stores Overmail instead of the
        /// address list. A failure in that fallback propagates out of SendShipLabel, while a
        /// failure of the round insert is ignored.
        /// </summary>
        private void InsertLogSend(ArrayList lstMail)
        {
            String mail = "";
            // Each address is followed by a space, so two addresses give first second with a
            // trailing space.
            for (int i = 0; i < lstMail.Count; i++)
            {
                mail += lstMail[i].ToString().Trim() + " ";
            }
            // dateFrm and dateTo both receive the displayed date without spaces, in dd-MM-yyyy
            // form.
            String DateF = lblDate.Text.Trim().Replace(" ", "");
            String DateT = lblDate.Text.Trim().Replace(" ", "");
            String Time = lblTime.Text.Trim();
            try
            {
                using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
                {
                    conn.Open();
                    String strSQL = "INSERT INTO tb_mrp_sendshiplabel_vender (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate) " +
                    "VALUES (@VenderID,@DateFrm,@DateTo,@Time,@MRPUser,@EventF,@SANo,@Mail,GETDATE())";
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.InsertCommand = new SqlCommand(strSQL, conn);
                    adapter.InsertCommand.Parameters.AddWithValue("@VenderID", lblVender.Text.Trim());
                    adapter.InsertCommand.Parameters.AddWithValue("@DateFrm", DateF);
                    adapter.InsertCommand.Parameters.AddWithValue("@DateTo", DateT);
                    adapter.InsertCommand.Parameters.AddWithValue("@Time", Time);
                    adapter.InsertCommand.Parameters.AddWithValue("@MRPUser", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                    adapter.InsertCommand.Parameters.AddWithValue("@EventF", Session["event_f"].ToString());
                    adapter.InsertCommand.Parameters.AddWithValue("@SANo", lblSANo.Text.Trim());
                    adapter.InsertCommand.Parameters.AddWithValue("@Mail", mail);
                    adapter.InsertCommand.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch
            {
                // The fallback insert puts the literal Overmail in the mail column and passes no
                // @Mail parameter.
                using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
                {
                    conn.Open();
                    String strSQL = "INSERT INTO tb_mrp_sendshiplabel_vender (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate) " +
                    "VALUES (@VenderID,@DateFrm,@DateTo,@Time,@MRPUser,@EventF,@SANo,'Overmail',GETDATE())";
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.InsertCommand = new SqlCommand(strSQL, conn);
                    adapter.InsertCommand.Parameters.AddWithValue("@VenderID", lblVender.Text.Trim());
                    adapter.InsertCommand.Parameters.AddWithValue("@DateFrm", DateF);
                    adapter.InsertCommand.Parameters.AddWithValue("@DateTo", DateT);
                    adapter.InsertCommand.Parameters.AddWithValue("@Time", Time);
                    adapter.InsertCommand.Parameters.AddWithValue("@MRPUser", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                    adapter.InsertCommand.Parameters.AddWithValue("@EventF", Session["event_f"].ToString());
                    adapter.InsertCommand.Parameters.AddWithValue("@SANo", lblSANo.Text.Trim());
                    adapter.InsertCommand.ExecuteNonQuery();
                    conn.Close();
                }
            }
            try
            {
                using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
                {
                    conn.Open();
                    String plant = "";
                    // Uses the same plant-to-suffix mapping as BindData_New. The round row must
                    // use the same date, time, mrp_user and sa_no forms that BindData_New filters
                    // on, or the Sent label stays N/A.
                    if (String.Compare(lblPlant.Text.Trim(), "1001") == 0) plant = "kk"; else if (String.Compare(lblPlant.Text.Trim(), "1002") == 0) plant = "km23"; else if (String.Compare(lblPlant.Text.Trim(), "1003") == 0) plant = "mpi"; else if (String.Compare(lblPlant.Text.Trim(), "1004") == 0) plant = "rjn"; else plant = "banpho";
                    // workdate comes from GETDATE() on the database server, and BindData_New shows
                    // it as the sent date and time.
                    String strSQL = "INSERT INTO tb_mrp_sendshiplabel_vender_round_" + plant + " (vender_id,date,time,mrp_user,eventF,sa_no,workdate) " +
                    "VALUES (@VenderID,@Date,@Time,@MRPUser,@EventF,@SANo,GETDATE())";
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.InsertCommand = new SqlCommand(strSQL, conn);
                    adapter.InsertCommand.Parameters.AddWithValue("@VenderID", lblVender.Text.Trim());
                    adapter.InsertCommand.Parameters.AddWithValue("@Date", lblDate.Text.Trim().Replace(" ", ""));
                    adapter.InsertCommand.Parameters.AddWithValue("@Time", lblTime.Text.Trim());
                    adapter.InsertCommand.Parameters.AddWithValue("@MRPUser", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                    adapter.InsertCommand.Parameters.AddWithValue("@EventF", Session["event_f"].ToString());
                    adapter.InsertCommand.Parameters.AddWithValue("@SANo", lblSANo.Text.Trim());
                    adapter.InsertCommand.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch
            {
            }
        }
    } ///----end class
} ///----end namespace
