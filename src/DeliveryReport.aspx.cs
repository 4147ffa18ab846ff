/*
 * Builds a report page that counts delivery-order send rows over a date range and shows the counts
 * as pie charts, one share per plant or one share per vendor. Page_Load checks the session's flow
 * marker and access level and, on the first request, fills the plant list and the cascading vendor
 * and material lists. A change to the plant, MRP or vendor list reloads the lists below it:
 * SelectAll_Vender rebuilds ddlVender from the per-plant send tables, and SelectAll_Mat then
 * builds its material query from the vendors that ddlVender now holds, so the vendor list must be
 * refilled first. The overview search counts rows in each of the five plant tables into Chart1,
 * and the filtered search counts rows per vendor under the chosen filters into Chart2. Dates are
 * kept in the text boxes as dd-MM-yyyy and are rebuilt as yyyy.MM.dd for comparison with workdate
 * in SQL.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Data.SqlTypes;


namespace edicenter
{
    public class DeliveryReport : System.Web.UI.Page
    {
        /// <summary>
        /// Two search groups share the page: the overview group (date boxes ending in 2, calendars
        /// 3 and 4, Chart1) and the filtered group (plant, MRP, vendor and material lists,
        /// calendars 1 and 2, Chart2).
        /// </summary>
        protected UpdatePanel UpdatePanel2;
        protected Label lblHeadOverview;
        protected Label lblFrom2;
        protected TextBox txtSearchDate2;
        protected ImageButton imgCalendar3;
        protected System.Web.UI.WebControls.Calendar Calendar3;
        protected Label lblTo2;
        protected TextBox txtSearchDateLast2;
        protected ImageButton imgCalendar4;
        protected System.Web.UI.WebControls.Calendar Calendar4;
        protected Button btnSearchOverview;
        protected Button btnClearOverview;
        protected Label lblResult1;
        protected System.Web.UI.DataVisualization.Charting.Chart Chart1;
        protected Label lblOV_KK;
        protected Label lblOV_KM23;
        protected Label lblOV_MPI;
        protected Label lblOV_RJN;
        protected Label lblOV_Banpho;
        protected UpdatePanel UpdatePanel3;
        protected Label lblHeadBy;
        protected Label lblPlant;
        protected DropDownList ddlPlant;
        protected Label lblMRP;
        protected DropDownList ddlMRP;
        protected Label lblVender;
        protected DropDownList ddlVender;
        protected Label lblMat;
        protected DropDownList ddlMat;
        protected UpdatePanel UpdatePanel1;
        protected Label lblFrom;
        protected TextBox txtSearchDate;
        protected ImageButton imgCalendar;
        protected System.Web.UI.WebControls.Calendar Calendar;
        protected Label lblTo;
        protected TextBox txtSearchDateLast;
        protected ImageButton imgCalendar2;
        protected System.Web.UI.WebControls.Calendar Calendar2;
        protected Button btnSearchBy;
        protected Label lblResult2;
        protected System.Web.UI.DataVisualization.Charting.Chart Chart2;
        protected Microsoft.Reporting.WebForms.ReportViewer ReportViewer1;

        /// <summary>
        /// Used here only for str_con(), the connection string that each querying method passes to
        /// a new SqlConnection.
        /// </summary>
        Function obj_new = new Function();
        /// <summary>
        /// Each querying method replaces this with a new connection, opens it and closes it before
        /// returning, so no connection is carried from one handler to the next.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();

        /// <summary>
        /// Today's date, computed for each page instance and used as the default in all four date
        /// boxes; the dd-MM-yyyy shape matters because the date check and both searches slice the
        /// text at fixed positions 0-2, 3-5 and 6-10.
        /// </summary>
        String DateSearch = DateTime.Now.ToString("dd-MM-yyyy");


        protected void Page_Load(object sender, EventArgs e)
        {
            // The calendars are hidden on every request; the image-button and month-change
            // handlers run after this and show the one in use, so a calendar stays open only for
            // the postback that asked for it.
            Calendar.Visible = false;
            Calendar2.Visible = false;
            Calendar3.Visible = false;
            Calendar4.Visible = false;

            try
            {
                // Coming from any page other than the main page or this one resets the shared
                // session keys; the marker is then set so later postbacks on this page skip the
                // reset.
                if ((string)Session["session_flow"] != "main" && (string)Session["session_flow"] != "report_delivery_order")
                {
                    // ClearToPage reads several session entries with ToString, so a session
                    // missing any of them throws here and the catch sends the user to
                    // Default.aspx.
                    ClearToPage();
                }
                Session["session_flow"] = "report_delivery_order";


                // Only the first request fills the lists; on postbacks the lists keep the items
                // and selections restored from view state.
                if (!IsPostBack)
                {
                    // The order of these items is relied on elsewhere: index 1 to 5 maps to plant
                    // codes 1001 to 1005 and to the same positions in the table array of
                    // btnSearchBy_Click, and the first four characters of an item are cut out as
                    // the plant code.
                    ddlPlant.Items.Clear();
                    ddlPlant.Items.Add("ALL");
                    ddlPlant.Items.Add("1001 : KK");
                    ddlPlant.Items.Add("1002 : KM23");
                    ddlPlant.Items.Add("1003 : MPI");
                    ddlPlant.Items.Add("1004 : RJN");
                    ddlPlant.Items.Add("1005 : Banpho");

                    // MRP and vendor lists start with ALL only; the vendor list is rebuilt for all
                    // plants a few lines below.
                    ddlMRP.Items.Clear();
                    ddlMRP.Items.Add("ALL");

                    ddlVender.Items.Clear();
                    ddlVender.Items.Add("ALL");

                    lblResult1.Visible = false;
                    lblResult2.Visible = false;

                    // Both ranges default to a single day, today to today, which the date check
                    // accepts because equal dates pass.
                    txtSearchDate.Text = DateSearch;
                    txtSearchDateLast.Text = DateSearch;

                    txtSearchDate2.Text = DateSearch;
                    txtSearchDateLast2.Text = DateSearch;



                    // The vendor list must be filled before the material list, since SelectAll_Mat
                    // builds its vendor filter from the items in ddlVender.
                    SelectAll_Vender("ALL", "");
                    SelectAll_Mat("ALL", "", "");





                    // Charts and per-plant labels stay hidden until a search produces results.
                    Chart1.Visible = false;
                    Chart2.Visible = false;

                    lblOV_KK.Visible = false;                   //Kingkawe ส่ง Delivery order จำนวน 0 เอกสาร
                    lblOV_KM23.Visible = false;                 //KM23 ส่ง Delivery order จำนวน 0 เอกสาร
                    lblOV_MPI.Visible = false;                  //MPI ส่ง Delivery order จำนวน 0 เอกสาร
                    lblOV_RJN.Visible = false;                  //Rojana ส่ง Delivery order จำนวน 0 เอกสาร
                    lblOV_Banpho.Visible = false;               //Banpho ส่ง Delivery order จำนวน 0 เอกสาร

                    ReportViewer1.Visible = false;
                    btnClearOverview.Visible = false;
                }
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }
            // Access check runs on every request, postbacks included.
            try
            {
                //Session[name] เก็บข้อมูลเข้าระบบ
                String by = Session["USNAME"].ToString();

                // Only type "P" with level 1, 2 or 3 may stay; any other combination, or a missing
                // LEVELS or TYPES entry, sends the user to Default.aspx.
                if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P") { }
                else if (Session["LEVELS"].ToString() == "2" && Session["TYPES"].ToString() == "P") { }
                else if (Session["LEVELS"].ToString() == "1" && Session["TYPES"].ToString() == "P") { }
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
        /// Shows a browser alert after the page loads; single quotes in the text are escaped with a
        /// backslash so they do not end the JavaScript string, and the fixed key means a second
        /// call with the same page type on one request registers nothing new.
        /// </summary>
        public static void ShowMessage(String MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }

        /// <summary>
        /// Resets the session keys shared with other pages to their starting values when the user
        /// arrives from elsewhere.
        /// </summary>
        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";

            // Requires VENDER in the session; a missing entry throws and the caller redirects.
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";

            Session["selectSA"] = "";
            Session["selectItem"] = "";

            // Existing values are kept; these checks mainly require the keys to be present, since
            // ToString on a missing entry throws.
            if (String.IsNullOrEmpty(Session["SearchMRP"].ToString())) { Session["SearchMRP"] = ""; }
            if (String.IsNullOrEmpty(Session["SearchPlant"].ToString())) { Session["SearchPlant"] = ""; }


            if (String.IsNullOrEmpty(Session["id_plant"].ToString())) { Session["id_plant"] = ""; }

            Session["dateStr"] = "";
            Session["dateStp"] = "";

            //หน้าอัพไฟล์
            Session["event_f"] = "";
            Session["BackofUpItem"] = "0";
            Session["BackofAppItem"] = "0";
            Session["BackofVdItem"] = "0";
            Session["UploadExcelError"] = "";
            Session["config_sap"] = "0";

            //หน้า Graph
            Session["selectMonthYear"] = "0";
            Session["startOrHome"] = "0";


            Session["swPlanOrder"] = "1";
            Session["Revise_vender"] = "0";
            Session["Revise_mrp"] = "0";
            Session["Revise_mgr"] = "0";
            Session["checkPDF"] = "1";
        }



        /// <summary>
        /// Each image button opens its own calendar: imgCalendar for txtSearchDate, imgCalendar2
        /// for txtSearchDateLast, imgCalendar3 for txtSearchDate2 and imgCalendar4 for
        /// txtSearchDateLast2; the charts are hidden so an old result is not shown beside dates
        /// being changed.
        /// </summary>
        protected void imgCalendar_Click(object sender, ImageClickEventArgs e)
        {
            Chart1.Visible = false;
            Chart2.Visible = false;

            Calendar.Visible = true;
        }

        protected void imgCalendar2_Click(object sender, ImageClickEventArgs e)
        {
            Chart1.Visible = false;
            Chart2.Visible = false;

            Calendar2.Visible = true;
        }

        protected void imgCalendar3_Click(object sender, ImageClickEventArgs e)
        {
            Chart1.Visible = false;
            Chart2.Visible = false;

            Calendar3.Visible = true;
        }

        protected void imgCalendar4_Click(object sender, ImageClickEventArgs e)
        {
            Chart1.Visible = false;
            Chart2.Visible = false;

            Calendar4.Visible = true;
        }



        /// <summary>
        /// The picked date is written in dd-MM-yyyy, the shape the date check and searches expect;
        /// the calendar is not shown again, so Page_Load's hiding closes it after the pick.
        /// </summary>
        protected void Calendar_SelectionChanged(object sender, EventArgs e)
        {
            Chart1.Visible = false;
            Chart2.Visible = false;

            txtSearchDate.Text = Calendar.SelectedDate.ToString("dd-MM-yyyy");
        }

        protected void Calendar2_SelectionChanged(object sender, EventArgs e)
        {
            Chart1.Visible = false;
            Chart2.Visible = false;

            txtSearchDateLast.Text = Calendar2.SelectedDate.ToString("dd-MM-yyyy");
        }

        protected void Calendar3_SelectionChanged(object sender, EventArgs e)
        {
            Chart1.Visible = false;
            Chart2.Visible = false;

            txtSearchDate2.Text = Calendar3.SelectedDate.ToString("dd-MM-yyyy");
        }

        protected void Calendar4_SelectionChanged(object sender, EventArgs e)
        {
            Chart1.Visible = false;
            Chart2.Visible = false;

            txtSearchDateLast2.Text = Calendar4.SelectedDate.ToString("dd-MM-yyyy");
        }

        /// <summary>
        /// Moving to another month posts back and Page_Load hides the calendar, so it is shown
        /// again here to stay open while the user browses.
        /// </summary>
        protected void Calendar_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {
            Calendar.Visible = true;
        }

        protected void Calendar2_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {
            Calendar2.Visible = true;
        }

        /// <summary>
        /// Unlike the handlers for calendars 1 and 2, the overview calendars also hide Chart1 when
        /// the month changes.
        /// </summary>
        protected void Calendar3_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {
            Chart1.Visible = false;

            Calendar3.Visible = true;
        }

        protected void Calendar4_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {
            Chart1.Visible = false;

            Calendar4.Visible = true;
        }



        /// <summary>
        /// Refills the MRP list with the planning users of the chosen plant and narrows the vendor
        /// and material lists to that plant; ALL restores the lists for every plant.
        /// </summary>
        protected void ddlPlant_SelectedIndexChanged(object sender, EventArgs e)
        {
            Chart1.Visible = false;
            Chart2.Visible = false;

            ddlMRP.Items.Clear();          
            String plant = "";

            // The plant code comes from the item position, for example index 3 gives "1003"; any
            // index above 4 gives "1005".
            if (ddlPlant.SelectedIndex > 0)
            {
                if (ddlPlant.SelectedIndex == 1) { plant = "1001"; }
                else if (ddlPlant.SelectedIndex == 2) { plant = "1002"; }
                else if (ddlPlant.SelectedIndex == 3) { plant = "1003"; }
                else if (ddlPlant.SelectedIndex == 4) { plant = "1004"; }
                else { plant = "1005"; }

                //ddlMRP
                ddlMRP.Items.Clear();
                objConn = new SqlConnection(obj_new.str_con());
                objConn.Open();
                // User names containing the plant code become MRP entries, except names containing
                // MGR or F0; the plant code is a parameter, placed inside the wildcards by SQL
                // string concatenation.
                String strSql1 = "SELECT user_name,name_us FROM tb_useracess WHERE user_name like '%' + @plant + '%' AND user_name NOT like '%MGR%' AND user_name NOT like '%F0%'"
                            + "ORDER BY user_name ASC";
                SqlCommand objCm1 = new SqlCommand(strSql1, objConn);
                objCm1.Parameters.AddWithValue("@plant", plant);
                SqlDataReader objReader1 = objCm1.ExecuteReader();
                // Each row adds two entries, user_name then name_us, so the list holds pairs and
                // is read two at a time below.
                ArrayList arrText = new ArrayList();
                while (objReader1.Read())
                {
                    arrText.Add(objReader1[0].ToString().Trim());
                    arrText.Add(objReader1[1].ToString().Trim());
                }
                objReader1.Close();
                objConn.Close();

                if (arrText.Count > 0)
                {
                    ddlMRP.Items.Add("ALL");
                    int idx = 0;
                    for (int i = 0; i < arrText.Count / 2; i++)
                    {
                        // The item shows the first three characters of the user name and the
                        // display name; those three characters are later joined with ":P" and the
                        // plant code to match mrp_user, and a user name shorter than three
                        // characters would make Substring throw.
                        ddlMRP.Items.Add(arrText[idx].ToString().Substring(0,3) + " : " + arrText[idx + 1].ToString().Trim());
                        idx = idx + 2;
                    }
                    // With a plant chosen and no MRP yet, vendors and materials are narrowed to
                    // the plant only.
                    SelectAll_Vender(plant, "");
                    SelectAll_Mat(plant, "", "");
                }
                else
                {
                    // A plant with no matching users leaves the MRP list empty and sends the user
                    // to Default.aspx.
                    Response.Redirect("Default.aspx");
                }
                //จบ ddlMRP 
            }
            else
            {
                // Back to ALL: one MRP entry and vendor and material lists for all plants.
                ddlMRP.Items.Add("ALL");
                SelectAll_Vender("ALL", "");
                SelectAll_Mat("ALL", "", "");
            }
        }

        /// <summary>
        /// Rebuilds ddlVender from the send tables of one plant, or all five for "ALL", optionally
        /// only rows of one mrp_user; IDs are merged without duplicates, sorted, and shown with
        /// leading zeros removed next to a company name.
        /// </summary>
        private void SelectAll_Vender(String plant, String user)
        {
            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
            String strSql = "";
            SqlCommand objCm;
            SqlDataReader objReader;
            ArrayList arrText1 = new ArrayList();
            ArrayList arrText2 = new ArrayList();
            ArrayList arrText3 = new ArrayList();
            ArrayList arrText4 = new ArrayList();
            ArrayList arrText5 = new ArrayList();
            ArrayList vender_dis = new ArrayList();


            //1001
            if (String.Compare(plant, "ALL") == 0 || String.Compare(plant, "1001") == 0)
            {
                // An empty user reads every vendor in the table; otherwise only vendors whose rows
                // carry that mrp_user, written as the three-character MRP prefix, ":P" and the
                // plant code.
                if (String.IsNullOrEmpty(user))
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_kk ORDER BY vender_id ASC ";
                else
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_kk WHERE mrp_user = @user ORDER BY vender_id ASC ";
                objCm = new SqlCommand(strSql, objConn);
                // The parameter is added in both branches; the query without WHERE does not refer
                // to it.
                objCm.Parameters.AddWithValue("@user", user ?? "");
                objReader = objCm.ExecuteReader();
                while (objReader.Read())
                {
                    arrText1.Add(objReader[0].ToString().Trim());
                }
                objReader.Close();
                if (arrText1.Count > 0)
                {
                    // Merges this table's IDs into vender_dis by a linear scan; setting dis1 to
                    // the count ends the scan at the first match, and dis stays 0 only when the ID
                    // is new. The blocks for the other plants repeat this merge, so a vendor found
                    // in several plant tables appears once.
                    if (vender_dis.Count > 0)
                    {
                        for (int idx = 0; idx < arrText1.Count; idx++)
                        {
                            int dis = 0;
                            for (int dis1 = 0; dis1 < vender_dis.Count; dis1++)
                            {
                                if (String.Compare(vender_dis[dis1].ToString().Trim(), arrText1[idx].ToString().Trim()) == 0)
                                { dis = 1; dis1 = vender_dis.Count; }
                            }
                            if (dis == 0) vender_dis.Add(arrText1[idx].ToString().Trim());
                        }
                    }
                    else
                    {
                        // When vender_dis is still empty the IDs are copied straight in; within
                        // one table the query's DISTINCT already removes repeats.
                        for (int idx = 0; idx < arrText1.Count; idx++)
                        {
                            vender_dis.Add(arrText1[idx].ToString().Trim());
                        }
                    }
                }
            }


            //1002
            if (String.Compare(plant, "ALL") == 0 || String.Compare(plant, "1002") == 0)
            {
                if (String.IsNullOrEmpty(user))
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_km23 ORDER BY vender_id ASC ";
                else
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_km23 WHERE mrp_user = @user ORDER BY vender_id ASC ";
                objCm = new SqlCommand(strSql, objConn);
                objCm.Parameters.AddWithValue("@user", user ?? "");
                objReader = objCm.ExecuteReader();
                while (objReader.Read())
                {
                    arrText2.Add(objReader[0].ToString().Trim());
                }
                objReader.Close();
                if (arrText2.Count > 0)
                {
                    if (vender_dis.Count > 0)
                    {
                        for (int idx = 0; idx < arrText2.Count; idx++)
                        {
                            int dis = 0;
                            for (int dis1 = 0; dis1 < vender_dis.Count; dis1++)
                            {
                                if (String.Compare(vender_dis[dis1].ToString().Trim(), arrText2[idx].ToString().Trim()) == 0)
                                { dis = 1; dis1 = vender_dis.Count; }
                            }
                            if (dis == 0) vender_dis.Add(arrText2[idx].ToString().Trim());
                        }
                    }
                    else
                    {
                        for (int idx = 0; idx < arrText2.Count; idx++)
                        {
                            vender_dis.Add(arrText2[idx].ToString().Trim());
                        }
                    }
                }
            }


            //1003
            if (String.Compare(plant, "ALL") == 0 || String.Compare(plant, "1003") == 0)
            {
                if (String.IsNullOrEmpty(user))
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_mpi ORDER BY vender_id ASC ";
                else
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_mpi WHERE mrp_user = @user ORDER BY vender_id ASC ";
                objCm = new SqlCommand(strSql, objConn);
                objCm.Parameters.AddWithValue("@user", user ?? "");
                objReader = objCm.ExecuteReader();
                while (objReader.Read())
                {
                    arrText3.Add(objReader[0].ToString().Trim());
                }
                objReader.Close();
                if (arrText3.Count > 0)
                {
                    if (vender_dis.Count > 0)
                    {
                        for (int idx = 0; idx < arrText3.Count; idx++)
                        {
                            int dis = 0;
                            for (int dis1 = 0; dis1 < vender_dis.Count; dis1++)
                            {
                                if (String.Compare(vender_dis[dis1].ToString().Trim(), arrText3[idx].ToString().Trim()) == 0)
                                { dis = 1; dis1 = vender_dis.Count; }
                            }
                            if (dis == 0) vender_dis.Add(arrText3[idx].ToString().Trim());
                        }
                    }
                    else
                    {
                        for (int idx = 0; idx < arrText3.Count; idx++)
                        {
                            vender_dis.Add(arrText3[idx].ToString().Trim());
                        }
                    }
                }
            }




            //1004
            if (String.Compare(plant, "ALL") == 0 || String.Compare(plant, "1004") == 0)
            {
                if (String.IsNullOrEmpty(user))
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_rjn ORDER BY vender_id ASC ";
                else
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_rjn WHERE mrp_user = @user ORDER BY vender_id ASC ";
                objCm = new SqlCommand(strSql, objConn);
                objCm.Parameters.AddWithValue("@user", user ?? "");
                objReader = objCm.ExecuteReader();
                while (objReader.Read())
                {
                    arrText4.Add(objReader[0].ToString().Trim());
                }
                objReader.Close();
                if (arrText4.Count > 0)
                {
                    if (vender_dis.Count > 0)
                    {
                        for (int idx = 0; idx < arrText4.Count; idx++)
                        {
                            int dis = 0;
                            for (int dis1 = 0; dis1 < vender_dis.Count; dis1++)
                            {
                                if (String.Compare(vender_dis[dis1].ToString().Trim(), arrText4[idx].ToString().Trim()) == 0)
                                { dis = 1; dis1 = vender_dis.Count; }
                            }
                            if (dis == 0) vender_dis.Add(arrText4[idx].ToString().Trim());
                        }
                    }
                    else
                    {
                        for (int idx = 0; idx < arrText4.Count; idx++)
                        {
                            vender_dis.Add(arrText4[idx].ToString().Trim());
                        }
                    }
                }
            }


            //1005
            if (String.Compare(plant, "ALL") == 0 || String.Compare(plant, "1005") == 0)
            {
                if (String.IsNullOrEmpty(user))
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_banpho ORDER BY vender_id ASC ";
                else
                    strSql = "SELECT DISTINCT vender_id FROM tb_mrp_sendshiplabel_vender_round_banpho WHERE mrp_user = @user ORDER BY vender_id ASC ";
                objCm = new SqlCommand(strSql, objConn);
                objCm.Parameters.AddWithValue("@user", user ?? "");
                objReader = objCm.ExecuteReader();
                while (objReader.Read())
                {
                    arrText5.Add(objReader[0].ToString().Trim());
                }
                objReader.Close();
                if (arrText5.Count > 0)
                {
                    if (vender_dis.Count > 0)
                    {
                        for (int idx = 0; idx < arrText5.Count; idx++)
                        {
                            int dis = 0;
                            for (int dis1 = 0; dis1 < vender_dis.Count; dis1++)
                            {
                                if (String.Compare(vender_dis[dis1].ToString().Trim(), arrText5[idx].ToString().Trim()) == 0)
                                { dis = 1; dis1 = vender_dis.Count; }
                            }
                            if (dis == 0) vender_dis.Add(arrText5[idx].ToString().Trim());
                        }
                    }
                    else
                    {
                        for (int idx = 0; idx < arrText5.Count; idx++)
                        {
                            vender_dis.Add(arrText5[idx].ToString().Trim());
                        }
                    }
                }
            }

            // The vendor list is replaced only after all chosen tables have been read, so ALL
            // stays the first item and the list reflects every plant queried.
            if (vender_dis.Count > 0)
            {
                // Sorting happens on the stored IDs, leading zeros still present, so padded IDs of
                // the same length sort in numeric order.
                vender_dis.Sort();
                //ddlVender
                ddlVender.Items.Clear();
                ddlVender.Items.Add("ALL");
                for (int idx = 0; idx < vender_dis.Count; idx++)
                {
                    ArrayList arrText6 = new ArrayList();
                    // Takes the company name from any one planning row for the vendor. With no
                    // row, the item shows the vendor ID with an empty name, keeping the " : " the
                    // handlers cut the ID at.
                    strSql = "SELECT TOP(1) Company_ FROM tb_planing_status WHERE VenderID_ = @vender ";
                    objCm = new SqlCommand(strSql, objConn);
                    objCm.Parameters.AddWithValue("@vender", vender_dis[idx].ToString().Trim());
                    objReader = objCm.ExecuteReader();
                    while (objReader.Read())
                    {
                        arrText6.Add(objReader[0].ToString().Trim());
                    }
                    objReader.Close();
                    // VenderID_DISTINC_Zero removes the leading zeros for display, for example
                    // "0000012345" shows as "12345"; the handlers pad the part before the first
                    // space back to 10 characters, which restores the stored ID only when it was
                    // 10 characters long.
                    if (arrText6.Count > 0)
                        ddlVender.Items.Add(VenderID_DISTINC_Zero(vender_dis[idx].ToString().Trim())+ " : " + arrText6[0].ToString().Trim());
                    else
                        ddlVender.Items.Add(VenderID_DISTINC_Zero(vender_dis[idx].ToString().Trim()) + " : ");
                    //จบ ddlVender 
                }

            }
            else
            {
                // With no vendor the list holds only "None", which has no " : "; SelectAll_Mat
                // skips item 0 and, seeing one item, uses its fixed literal instead of cutting any
                // vendor text.
                ddlVender.Items.Clear();
                ddlVender.Items.Add("None");
            }
            objConn.Close();
        }

        /// <summary>
        /// Rebuilds ddlMat from tb_planing_status, choosing the WHERE clause by which of plant, MRP
        /// and vendor are filled; the plant and plant-plus-MRP cases also limit rows to the vendors
        /// currently in ddlVender.
        /// </summary>
        private void SelectAll_Mat(String plant, String mrp, String vender)
        {
            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
            String strSql = "";
            SqlCommand objCm = new SqlCommand();
            // "ALL" limits materials only by the vendor list, which SelectAll_Vender has just
            // filled for all plants.
            if (String.Compare(plant, "ALL") == 0)
            {
                strSql = "SELECT DISTINCT MatNo_,Description_ FROM tb_planing_status WHERE (";
                // Items from index 1 on, skipping "ALL", become numbered parameters @vender1 to
                // @venderN joined by OR inside the parentheses; with three listed vendors the
                // clause reads "( VenderID_ = @vender1 OR VenderID_ = @vender2 OR VenderID_ =
                // @vender3)".
                if (ddlVender.Items.Count > 1)
                {
                    for (int i = 1; i < ddlVender.Items.Count; i++)
                    {
                        if (i == 1)
                            strSql = strSql + " VenderID_ = @vender" + i;
                        else
                            strSql = strSql + " OR VenderID_ = @vender" + i;
                        // Each listed vendor is cut at the first space and padded back to 10
                        // digits.
                        objCm.Parameters.AddWithValue("@vender" + i, VenderID_ADD_Zero(ddlVender.Items[i].ToString().Trim().Substring(0, ddlVender.Items[i].ToString().Trim().IndexOf(" "))));
                    }
                }
                else
                    strSql += " VenderID_ = 'XXXXXXXXXXX'";
                strSql += ") ORDER BY MatNo_ ASC ";  
            }
            else
            {
                // Plant only: materials of that plant, for the vendors now listed.
                if(!String.IsNullOrEmpty(plant)&& String.IsNullOrEmpty(mrp) && String.IsNullOrEmpty(vender))
                { strSql = "SELECT DISTINCT MatNo_,Description_ FROM tb_planing_status WHERE Plant_ = @plant AND (";
                    objCm.Parameters.AddWithValue("@plant", plant);
                    if (ddlVender.Items.Count > 1)
                    {
                        for (int i = 1; i < ddlVender.Items.Count; i++)
                        {
                            if (i == 1)
                                strSql = strSql + " VenderID_ = @vender" + i;
                            else
                                strSql = strSql + " OR VenderID_ = @vender" + i;
                            objCm.Parameters.AddWithValue("@vender" + i, VenderID_ADD_Zero(ddlVender.Items[i].ToString().Trim().Substring(0, ddlVender.Items[i].ToString().Trim().IndexOf(" "))));
                        }
                    }
                    else
                        strSql += " VenderID_ = 'XXXXXXXXXXX'";
                    strSql += ") ORDER BY MatNo_ ASC "; }
                else if (!String.IsNullOrEmpty(plant) && !String.IsNullOrEmpty(mrp) && String.IsNullOrEmpty(vender))
                {
                    strSql = "SELECT DISTINCT MatNo_,Description_ FROM tb_planing_status WHERE Plant_ = @plant AND MRP_Control_ = @mrp AND (";
                    objCm.Parameters.AddWithValue("@plant", plant);
                    objCm.Parameters.AddWithValue("@mrp", mrp);
                    if (ddlVender.Items.Count > 1)
                    {
                        for (int i = 1; i < ddlVender.Items.Count; i++)
                        {
                            if (i == 1)
                                strSql = strSql + " VenderID_ = @vender" + i;
                            else
                                strSql = strSql + " OR VenderID_ = @vender" + i;
                            objCm.Parameters.AddWithValue("@vender" + i, VenderID_ADD_Zero(ddlVender.Items[i].ToString().Trim().Substring(0, ddlVender.Items[i].ToString().Trim().IndexOf(" "))));
                        }
                    }
                    else
                        strSql += " VenderID_ = 'XXXXXXXXXXX'";
                    strSql += ") ORDER BY MatNo_ ASC ";
                }
                else if (String.IsNullOrEmpty(plant) && String.IsNullOrEmpty(mrp) && !String.IsNullOrEmpty(vender))
                { strSql = "SELECT DISTINCT MatNo_,Description_ FROM tb_planing_status WHERE ";
                    if (ddlVender.Items.Count > 1)
                        strSql = strSql + "VenderID_ = @vender ";
                    else
                        strSql += "VenderID_ = 'XXXXXXXXXXX'";
                    objCm.Parameters.AddWithValue("@vender", vender);
                    strSql += " ORDER BY MatNo_ ASC "; }
                else if (!String.IsNullOrEmpty(plant) && String.IsNullOrEmpty(mrp) && !String.IsNullOrEmpty(vender))
                {
                    strSql = "SELECT DISTINCT MatNo_,Description_ FROM tb_planing_status WHERE Plant_ = @plant AND ";
                    objCm.Parameters.AddWithValue("@plant", plant);
                    if (ddlVender.Items.Count > 1)
                        strSql = strSql + "VenderID_ = @vender ";
                    else
                        strSql += "VenderID_ = 'XXXXXXXXXXX'";
                    objCm.Parameters.AddWithValue("@vender", vender);
                    strSql += " ORDER BY MatNo_ ASC ";
                }
                else
                { strSql = "SELECT DISTINCT MatNo_,Description_ FROM tb_planing_status WHERE Plant_ = @plant AND MRP_Control_ = @mrp AND ";
                    objCm.Parameters.AddWithValue("@plant", plant ?? "");
                    objCm.Parameters.AddWithValue("@mrp", mrp ?? "");
                    if (ddlVender.Items.Count > 1)
                        strSql = strSql + "VenderID_ = @vender ";
                    else
                        strSql += "VenderID_ = 'XXXXXXXXXXX'";
                    objCm.Parameters.AddWithValue("@vender", vender ?? "");
                    strSql += " ORDER BY MatNo_ ASC "; }
            }
            // Text and connection are attached after the parameters because the query text is
            // assembled in pieces above.
            objCm.CommandText = strSql;
            objCm.Connection = objConn;
            SqlDataReader objReader = objCm.ExecuteReader();
            // Each row adds MatNo_ then Description_, so the list is read in pairs below.
            ArrayList arrText = new ArrayList();
            while (objReader.Read())
            {
                arrText.Add(objReader[0].ToString().Trim());
                arrText.Add(objReader[1].ToString().Trim());
            }
            objReader.Close();
            objConn.Close();

            if (arrText.Count > 0)
            {
                ddlMat.Items.Clear();
                ddlMat.Items.Add("ALL");
                int idx = 0;
                for (int i = 0; i < arrText.Count/2; i++)
                { 
                    // Items read "MatNo : Description"; the filtered search cuts the material
                    // number at the first space, so the number itself must not contain one.
                    ddlMat.Items.Add(arrText[idx].ToString().Trim() + " : " + arrText[idx + 1].ToString().Trim());
                    idx = idx + 2;
                }
            }          
            else
            {
                // No material found leaves only "None" in the list.
                ddlMat.Items.Clear();
                ddlMat.Items.Add("None");
            }
        }

        /// <summary>
        /// Shows or hides every input of the overview search group at once.
        /// </summary>
        private void Search1_ONOFF(Boolean sta)
        {
            lblHeadOverview.Visible = sta;
            lblFrom2.Visible = sta;
            lblTo2.Visible = sta;
            lblResult1.Visible = sta;
            txtSearchDate2.Visible = sta;
            txtSearchDateLast2.Visible = sta;
            imgCalendar3.Visible = sta;
            imgCalendar4.Visible = sta;
            btnSearchOverview.Visible = sta;
        }
        /// <summary>
        /// Shows or hides every input of the filtered search group; the overview search hides it
        /// while its chart is shown, and the clear button shows it again.
        /// </summary>
        private void Search2_ONOFF(Boolean sta)
        {
            lblHeadBy.Visible = sta;
            lblPlant.Visible = sta;
            lblMRP.Visible = sta;
            lblVender.Visible = sta;
            lblMat.Visible = sta;
            lblFrom.Visible = sta;
            lblTo.Visible = sta;
            lblResult2.Visible = sta;
            ddlPlant.Visible = sta;
            ddlMRP.Visible = sta;
            ddlVender.Visible = sta;
            ddlMat.Visible = sta;
            txtSearchDate.Visible = sta;
            txtSearchDateLast.Visible = sta;
            imgCalendar.Visible = sta;
            imgCalendar2.Visible = sta;
            btnSearchBy.Visible = sta;
        }




        //ddlMRP
        protected void ddlMRP_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the MRP hides stale charts before the vendor and material lists are
            // rebuilt.
            Chart1.Visible = false;
            Chart2.Visible = false;

            if (ddlMRP.SelectedIndex > 0)
            {
                // Builds the mrp_user form stored in the send tables: the MRP item's first three
                // characters, ":P", then the plant code, for example prefix "A01" with plant
                // "1002" gives "A01:P1002".
                String mrpUs = ddlMRP.Items[ddlMRP.SelectedIndex].ToString().Trim().Substring(0, 3) + ":P" + ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4);
                SelectAll_Vender(ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4), mrpUs);
                // The material query takes the bare three-character prefix, which is compared with
                // MRP_Control_ in tb_planing_status.
                SelectAll_Mat(ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4), ddlMRP.Items[ddlMRP.SelectedIndex].ToString().Trim().Substring(0, 3), "");
            }
            else
            {
                // MRP back to ALL: vendors and materials for the whole selected plant.
                SelectAll_Vender(ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4),"");
                SelectAll_Mat(ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4), "", "");

            }
        }
        //จบ ddlMRP

        protected void ddlVender_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking a vendor only narrows the material list; the vendor list itself is left as
            // it is.
            Chart1.Visible = false;
            Chart2.Visible = false;

            // The vendor ID is the item text before its first space, padded back to 10 characters:
            // "12345 : name" gives "0000012345". The " : " added in SelectAll_Vender keeps a space
            // even when the company name is empty.
            if (ddlVender.SelectedIndex > 0)
            {
                if (ddlPlant.SelectedIndex > 0)
                {
                    if (ddlMRP.SelectedIndex > 0)
                        SelectAll_Mat(ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4),
                        ddlMRP.Items[ddlMRP.SelectedIndex].ToString().Trim().Substring(0, 3),
                        VenderID_ADD_Zero(ddlVender.Items[ddlVender.SelectedIndex].ToString().Trim().Substring(0,
                        ddlVender.Items[ddlVender.SelectedIndex].ToString().Trim().IndexOf(" "))));
                    else
                        SelectAll_Mat(ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4), "",
                        VenderID_ADD_Zero(ddlVender.Items[ddlVender.SelectedIndex].ToString().Trim().Substring(0,
                        ddlVender.Items[ddlVender.SelectedIndex].ToString().Trim().IndexOf(" "))));
                }
                else
                    SelectAll_Mat("", "", VenderID_ADD_Zero(ddlVender.Items[ddlVender.SelectedIndex].ToString().Trim().Substring(0,
                    ddlVender.Items[ddlVender.SelectedIndex].ToString().Trim().IndexOf(" "))));
            }
            else
            {
                // Vendor back to ALL: materials follow the plant and MRP selection, or all plants
                // when the plant is ALL.
                if (ddlPlant.SelectedIndex > 0)
                {
                    if (ddlMRP.SelectedIndex > 0)
                        SelectAll_Mat(ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4),
                        ddlMRP.Items[ddlMRP.SelectedIndex].ToString().Trim().Substring(0, 3), "");
                    else
                        SelectAll_Mat(ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4), "", "");
                }
                else
                    SelectAll_Mat("ALL", "", "");
            }
        }



        /// <summary>
        /// Drops leading zeros by copying characters only from the first one that is not "0":
        /// "0000012345" gives "12345", "00010200" gives "10200", and an all-zero ID gives an empty
        /// string.
        /// </summary>
        private String VenderID_DISTINC_Zero(String dat)
        {
            char[] cKK = dat.ToCharArray();
            String VenderID = "";
            int con2 = 0;
            for (int idx = 0; idx < cKK.Length; idx++)
            {
                if (String.Compare(cKK[idx].ToString().Trim(), "0") != 0) con2 = 1;
                if (con2 == 1) VenderID = VenderID + cKK[idx].ToString();
            }
            return VenderID;
        }

        /// <summary>
        /// Left-pads with zeros to 10 characters; text of 10 or more characters is returned
        /// unchanged. "12345" gives "0000012345" and an empty string gives ten zeros.
        /// </summary>
        private String VenderID_ADD_Zero(String dat)
        {
            char[] cKK = dat.ToCharArray();
            String VenderID = "";
            if (cKK.Length < 10)
            {
                String con = "";
                for (int idx = 0; idx < 10 - cKK.Length; idx++)
                {
                    con = con + "0";
                }
                VenderID = con + dat;
            }
            else
            {
                VenderID = dat;
            }
            return VenderID;
        }

        /// <summary>
        /// Returns 0 when the start date is after the end date and 1 otherwise, equal dates
        /// included. Both texts must be dd-MM-yyyy, since year (6-9), month (3-4) and day (0-1) are
        /// cut by position; other text makes Substring or Convert throw.
        /// </summary>
        private int CheckCalandar_FromTxtbox(String txtFrm, String txtTo)
        {
            String txtLast = txtTo;
            int day = 1;
            int split1 = 0;
            int split2 = 0;
            split1 = Convert.ToInt32(txtFrm.Substring(6, 4));
            split2 = Convert.ToInt32(txtLast.Substring(6, 4));
            // Years decide first; only equal years fall through to the month, and only equal
            // months to the day. With equal years and month 3 against month 4, the result is 1
            // without the days being read.
            if (split1 > split2) { day = 0; }
            else if (split1 < split2) { day = 1; }
            else
            {
                split1 = Convert.ToInt32(txtFrm.Substring(3, 2));
                split2 = Convert.ToInt32(txtLast.Substring(3, 2));
                if (split1 > split2) { day = 0; }
                else if (split1 < split2) { day = 1; }
                else
                {
                    split1 = Convert.ToInt32(txtFrm.Substring(0, 2));
                    split2 = Convert.ToInt32(txtTo.Substring(0, 2));
                    if (split1 > split2) { day = 0; }
                    else { day = 1; }
                }
            }
            return day;
        }

        //btnClearOverview   from Overview
        protected void btnClearOverview_Click(object sender, EventArgs e)
        {
            // Restores both search groups and clears results, undoing the hiding done by a
            // successful overview search.
            Search1_ONOFF(true);
            Search2_ONOFF(true);

            lblResult1.Visible = false;
            lblResult2.Visible = false;

            Chart1.Visible = false;
            Chart2.Visible = false;
            btnClearOverview.Visible = false;
        }
        //btnSearch
        protected void btnSearchOverview_Click(object sender, EventArgs e)
        {
            // Counts the send rows of each of the five plant tables in the date range and shows
            // each plant's share of the total in Chart1.
            Chart1.Visible = false;
            Chart2.Visible = false;

            String txtFrm = ""; String txtFdm = "";
            int day = 1;
            // Rebuilds the dd-MM-yyyy text as yyyy.MM.dd, the text that CONVERT style 102 makes of
            // workdate; fixed-width year-month-day strings order the same as the dates, so BETWEEN
            // on the text is a date range including both ends.
            txtFrm = txtSearchDate2.Text.Trim().Substring(6, 4) + "." + txtSearchDate2.Text.Trim().Substring(3, 2) + "." + txtSearchDate2.Text.Trim().Substring(0, 2);
            txtFdm = txtSearchDateLast2.Text.Trim().Substring(6, 4) + "." + txtSearchDateLast2.Text.Trim().Substring(3, 2) + "." + txtSearchDateLast2.Text.Trim().Substring(0, 2);
            // Validates with the original dd-MM-yyyy text, not the rebuilt form.
            day = CheckCalandar_FromTxtbox(txtSearchDate2.Text, txtSearchDateLast2.Text);
            if (day == 0)
            {
                btnClearOverview.Visible = false;
                lblResult1.ForeColor = System.Drawing.Color.Red;
                lblResult1.Text = "คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา";
                lblResult1.Visible = true;

                // On an invalid range the filtered search group is shown again in case an earlier
                // overview had hidden it.
                Search2_ONOFF(true);
            }
            else
            {
                ArrayList arrText = new ArrayList();
                int w1 = 0; int w2 = 0; int w3 = 0; int w4 = 0; int w5 = 0;
                // A valid range shows the clear button and hides the filtered group while the
                // overview is on screen.
                btnClearOverview.Visible = true;
                Search2_ONOFF(false);
                objConn = new SqlConnection(obj_new.str_con());
                objConn.Open();
                ///Kingkawe
                String strSql = "SELECT id_index FROM tb_mrp_sendshiplabel_vender_round_kk WHERE (CONVERT(VARCHAR(10),workdate,102) BETWEEN @from AND @to) ";
                SqlCommand objCm = new SqlCommand(strSql, objConn);
                objCm.Parameters.AddWithValue("@from", txtFrm);
                objCm.Parameters.AddWithValue("@to", txtFdm);
                SqlDataReader objReader = objCm.ExecuteReader();
                arrText.Clear();
                while (objReader.Read())
                {
                    arrText.Add(objReader[0]);
                }
                objReader.Close();
                // A plant with no rows in the range keeps its count at 0.
                if (arrText.Count > 0) w1 = arrText.Count;
                ///KM23
                strSql = "SELECT id_index FROM tb_mrp_sendshiplabel_vender_round_km23 WHERE (CONVERT(VARCHAR(10),workdate,102) BETWEEN @from AND @to) ";
                objCm = new SqlCommand(strSql, objConn);
                objCm.Parameters.AddWithValue("@from", txtFrm);
                objCm.Parameters.AddWithValue("@to", txtFdm);
                objReader = objCm.ExecuteReader();
                arrText.Clear();
                while (objReader.Read())
                {
                    arrText.Add(objReader[0]);
                }
                objReader.Close();
                if (arrText.Count > 0) w2 = arrText.Count;
                ///MPI
                strSql = "SELECT id_index FROM tb_mrp_sendshiplabel_vender_round_mpi WHERE (CONVERT(VARCHAR(10),workdate,102) BETWEEN @from AND @to) ";
                objCm = new SqlCommand(strSql, objConn);
                objCm.Parameters.AddWithValue("@from", txtFrm);
                objCm.Parameters.AddWithValue("@to", txtFdm);
                objReader = objCm.ExecuteReader();
                arrText.Clear();
                while (objReader.Read())
                {
                    arrText.Add(objReader[0]);
                }
                objReader.Close();
                if (arrText.Count > 0) w3 = arrText.Count;
                ///Rojana
                strSql = "SELECT id_index FROM tb_mrp_sendshiplabel_vender_round_rjn WHERE (CONVERT(VARCHAR(10),workdate,102) BETWEEN @from AND @to) ";
                objCm = new SqlCommand(strSql, objConn);
                objCm.Parameters.AddWithValue("@from", txtFrm);
                objCm.Parameters.AddWithValue("@to", txtFdm);
                objReader = objCm.ExecuteReader();
                arrText.Clear();
                while (objReader.Read())
                {
                    arrText.Add(objReader[0]);
                }
                objReader.Close();
                if (arrText.Count > 0) w4 = arrText.Count;
                ///Banpho
                strSql = "SELECT id_index FROM tb_mrp_sendshiplabel_vender_round_banpho WHERE (CONVERT(VARCHAR(10),workdate,102) BETWEEN @from AND @to) ";
                objCm = new SqlCommand(strSql, objConn);
                objCm.Parameters.AddWithValue("@from", txtFrm);
                objCm.Parameters.AddWithValue("@to", txtFdm);
                objReader = objCm.ExecuteReader();
                arrText.Clear();
                while (objReader.Read())
                {
                    arrText.Add(objReader[0]);
                }
                objReader.Close();
                objConn.Close();
                if (arrText.Count > 0) w5 = arrText.Count;
                lblResult1.Visible = false;
                // Zero rows across all five plants skips the chart and shows the no-data message
                // instead.
                int sum = w1 + w2 + w3 + w4 + w5;
                if (sum > 0)
                {
                    // The five counts and labels are in the same plant order as the table queries,
                    // and the point colors below are set by that same position.
                    Double[] yValues = { w1, w2, w3, w4, w5 };

                    String[] xValues = { "Kingkawe send order: " + w1, "KM23 send order: " + w2, "MPI send order: " + w3, "Rojana send order: " + w4, "Banpho send order: " + w5 };
                    Chart1.Titles[0].TextStyle = System.Web.UI.DataVisualization.Charting.TextStyle.Default;
                    Chart1.Titles[0].Text = "แสดงจำนวนการส่ง Delivery order และคิดเป็นเปอร์เซ็นต์ในการส่งของแต่ละ plant จากจำนวนครั้งในการส่งทั้งหมดรวมทุก plant";
                    Chart1.Series["Default"].Points.DataBindXY(xValues, yValues);

                    foreach (System.Web.UI.DataVisualization.Charting.DataPoint p in Chart1.Series["Default"].Points)
                    {
                        // #PERCENT shows the point's share of the series total and #VALX its x
                        // text; counts of 3, 1, 0, 0 and 0 make the first slice 75%.
                        p.Label = "#PERCENT\n#VALX";
                    }

                    Chart1.Series["Default"].Points[0].Color = System.Drawing.Color.LawnGreen;
                    Chart1.Series["Default"].Points[1].Color = System.Drawing.Color.MediumSeaGreen;
                    Chart1.Series["Default"].Points[2].Color = System.Drawing.Color.Yellow;
                    Chart1.Series["Default"].Points[3].Color = System.Drawing.Color.Pink;
                    Chart1.Series["Default"].Points[4].Color = System.Drawing.Color.BlueViolet;
                    Chart1.Series["Default"].ChartType = System.Web.UI.DataVisualization.Charting.SeriesChartType.Pie;
                    Chart1.Series["Default"]["PieLabelStyle"] = "Inside";
                    Chart1.Series["Default"].IsValueShownAsLabel = true;
                    Chart1.ChartAreas["ChartArea1"].Area3DStyle.Enable3D = true;
                    Chart1.Legends[0].Enabled = true;
                    Chart1.Visible = true;

                    //--Kingkawe
                    if (w1 == 0)
                    {
                        lblOV_KK.Text = "Kingkawe" + "\n" + "ส่ง Delivery order จำนวน 0 เอกสาร";
                    }
                }
                else
                {
                    // No data is reported in black, unlike the red date-range error.
                    lblResult1.ForeColor = System.Drawing.Color.Black;
                    lblResult1.Text = "ช่วงระหว่างเดือนที่ค้นหาไม่มีข้อมูล";
                    lblResult1.Visible = true;
                }
            }
        }

        //click
        protected void btnSearchBy_Click(object sender, EventArgs e)
        {

            // The filtered search clears the overview's clear button and draws only into Chart2.
            btnClearOverview.Visible = false;

            int day = 1;

            // An end date before the start date stops the search with a red message and no query.
            day = CheckCalandar_FromTxtbox(txtSearchDate.Text, txtSearchDateLast.Text);

            if (day == 0)
            {
                Chart1.Visible = false;
                lblResult2.ForeColor = System.Drawing.Color.Red;
                lblResult2.Text = "คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา";
                lblResult2.Visible = true;
            }
            else
            {
                // The result label is shown in black and then filled with the table list or the
                // no-data message.
                lblResult1.Visible = false;
                Chart1.Visible = false;
                Chart2.Visible = false;
                lblResult2.ForeColor = System.Drawing.Color.Black;
                lblResult2.Visible = true;

                // The delivery-order rows of the chosen plant's table (all five for ALL) in the date
                // range, compared as the overview does, narrowed by the MRP, vendor and material
                // chosen; one point per vendor with its number of rows.
                String[] tables = { "tb_mrp_sendshiplabel_vender_round_kk", "tb_mrp_sendshiplabel_vender_round_km23", "tb_mrp_sendshiplabel_vender_round_mpi",
                                    "tb_mrp_sendshiplabel_vender_round_rjn", "tb_mrp_sendshiplabel_vender_round_banpho" };
                // A chosen plant keeps just its own table, by the same position as the ddlPlant
                // items: index 2 keeps the second table.
                if (ddlPlant.SelectedIndex > 0) tables = new String[] { tables[ddlPlant.SelectedIndex - 1] };
                // Dates are rebuilt as yyyy.MM.dd to match workdate converted with style 102, as
                // in the overview search.
                String txtFrm = txtSearchDate.Text.Trim().Substring(6, 4) + "." + txtSearchDate.Text.Trim().Substring(3, 2) + "." + txtSearchDate.Text.Trim().Substring(0, 2);
                String txtFdm = txtSearchDateLast.Text.Trim().Substring(6, 4) + "." + txtSearchDateLast.Text.Trim().Substring(3, 2) + "." + txtSearchDateLast.Text.Trim().Substring(0, 2);
                // Counts per vendor ID without leading zeros, kept in key order so the chart
                // points come out sorted; as strings "12345" sorts before "9".
                System.Collections.Generic.SortedDictionary<String, int> sends = new System.Collections.Generic.SortedDictionary<String, int>();
                objConn = new SqlConnection(obj_new.str_con());
                objConn.Open();
                foreach (String table in tables)
                {
                    // Only a name from the fixed table array is joined into the SQL text; every
                    // filter value goes in as a parameter.
                    String strSql = "SELECT vender_id FROM " + table + " WHERE (CONVERT(VARCHAR(10),workdate,102) BETWEEN @from AND @to) ";
                    SqlCommand objCm = new SqlCommand(strSql, objConn);
                    objCm.Parameters.AddWithValue("@from", txtFrm);
                    objCm.Parameters.AddWithValue("@to", txtFdm);
                    if (ddlMRP.SelectedIndex > 0)
                    {
                        // The MRP filter uses the mrp_user form of the MRP prefix, ":P" and the
                        // plant code, built as in ddlMRP_SelectedIndexChanged; an MRP can only be
                        // picked once a plant is chosen.
                        objCm.CommandText += "AND mrp_user = @mrp ";
                        objCm.Parameters.AddWithValue("@mrp", ddlMRP.Items[ddlMRP.SelectedIndex].ToString().Trim().Substring(0, 3) + ":P" + ddlPlant.Items[ddlPlant.SelectedIndex].ToString().Trim().Substring(0, 4));
                    }
                    if (ddlVender.SelectedIndex > 0)
                    {
                        objCm.CommandText += "AND vender_id = @vender ";
                        // The vendor filter pads the listed ID back to 10 characters, as the
                        // material list does.
                        objCm.Parameters.AddWithValue("@vender", VenderID_ADD_Zero(ddlVender.Items[ddlVender.SelectedIndex].ToString().Trim().Substring(0, ddlVender.Items[ddlVender.SelectedIndex].ToString().Trim().IndexOf(" "))));
                    }
                    if (ddlMat.SelectedIndex > 0)
                    {
                        // A material is matched through its SA numbers: rows count only when sa_no
                        // is one of the SANo_ values of that material in tb_planing_status.
                        objCm.CommandText += "AND sa_no IN (SELECT SANo_ FROM tb_planing_status WHERE MatNo_ = @mat) ";
                        // The material number is the item text before its first space.
                        objCm.Parameters.AddWithValue("@mat", ddlMat.Items[ddlMat.SelectedIndex].ToString().Trim().Substring(0, ddlMat.Items[ddlMat.SelectedIndex].ToString().Trim().IndexOf(" ")));
                    }
                    SqlDataReader objReader = objCm.ExecuteReader();
                    while (objReader.Read())
                    {
                        String vender = VenderID_DISTINC_Zero(objReader[0].ToString().Trim());
                        // Rows for one vendor from several plant tables add up under the same key,
                        // since the zeros are removed before counting.
                        sends[vender] = (sends.ContainsKey(vender) ? sends[vender] : 0) + 1;
                    }
                    objReader.Close();
                }
                objConn.Close();
                // No rows under the filters leaves both charts hidden and shows the no-data
                // message.
                if (sends.Count == 0)
                {
                    lblResult2.Text = "ช่วงระหว่างเดือนที่ค้นหาไม่มีข้อมูล";
                    return;
                }
                // The result label lists the tables that were searched.
                lblResult2.Text = "Table : " + String.Join(", ", tables);

                // Values and keys are both read from the same sorted dictionary, so each y value
                // lines up with its x label.
                Double[] yValues = sends.Values.Select(n => (Double)n).ToArray();
                String[] xValues = sends.Select(v => v.Key + " send order: " + v.Value).ToArray();

                Chart2.Series["Default"].Points.DataBindXY(xValues, yValues);

                // Colors repeat every three points: the fourth point gets MediumSeaGreen again and
                // the fifth PaleGreen.
                System.Drawing.Color[] colors = { System.Drawing.Color.MediumSeaGreen, System.Drawing.Color.PaleGreen, System.Drawing.Color.LawnGreen };
                for (int i = 0; i < Chart2.Series["Default"].Points.Count; i++)
                    Chart2.Series["Default"].Points[i].Color = colors[i % 3];
                Chart2.Series["Default"].ChartType = System.Web.UI.DataVisualization.Charting.SeriesChartType.Pie;
                // Slices carry no labels here; the legend lists each vendor's x text with its
                // count.
                Chart2.Series["Default"]["PieLabelStyle"] = "Disabled";
                Chart2.ChartAreas["ChartArea1"].Area3DStyle.Enable3D = true;
                Chart2.Legends[0].Enabled = true;
                Chart2.Visible = true;
            }
        }
    }
}
