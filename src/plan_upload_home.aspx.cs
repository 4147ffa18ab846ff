/*
 * Lets only a level 3 planner stay on the page. Page_Load keeps or resets the planner flow's
 * session keys, then on the first load either runs a search at once or fills in a default month
 * range. Search stores the chosen dates and event in session, checks the input in a fixed order
 * and calls BindData_New. BindData_New queries the plan or status table by plant, MRP controller,
 * vendor and date range, and folds the rows into one entry per SA in valueSH and valueTB. Those
 * entries are copied into numbered session keys before the repeater is bound, and the stored
 * search lets a return visit repeat the last query.
 */
using System;
using System.Collections;
using System.Data.SqlClient;

namespace edicenter
{
    /// <summary>
    /// The MRP planner's home: the SAs of one vendor for the planner's MRP controller and plant,
    /// a date range and an event, with links to plan_upload_item.aspx?DC=SA and
    /// plan_mrp_label.aspx?DC=SA. Modelled on plan_buyer_home / plan_approve_home.
    /// </summary>
    public partial class plan_upload_home : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies the connection string through str_con.
        /// </summary>
        Function obj_new = new Function();
        SqlConnection objConn = new SqlConnection();

        // valueTB holds 4 entries per SA (SANo, Vender, Company, summed Qty); valueSH holds the
        // SANo of each SA and is the repeater source.
        public ArrayList valueTB = new ArrayList();
        /// <summary>
        /// For the SA at index i, valueTB[i*4] is the SANo, i*4+1 the Vender, i*4+2 the Company and
        /// i*4+3 the quantity sum as a double; valueSH[i] equals valueTB[i*4].
        /// </summary>
        public ArrayList valueSH = new ArrayList();

        /// <summary>
        /// Today's date as dd-MM-yyyy. The default range takes its month and year from fixed
        /// positions in this string.
        /// </summary>
        private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing USNAME throws here and the catch redirects. The same happens for any
                // level other than 3 or any type other than P.
                string test = Session["USNAME"].ToString();
                if (!(Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P"))
                    Response.Redirect("Default.aspx");
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }

            // Entering from outside the planner's flow resets the flow's session keys.
            if (Session["session_flow"] != "main" && Session["session_flow"] != "plan_home" && Session["session_flow"] != "plan_item" && Session["session_flow"] != "plan_seq" && Session["session_flow"] != "plan_mrp_label" && Session["session_flow"] != "plan_mrp_label_seq")
            {
                // Any flow value outside the six listed, including no value at all, counts as
                // entering from outside.
                ClearToPage();
            }

            // This is set after the check, so the next request from this page counts as inside the
            // flow.
            Session["session_flow"] = "plan_home";
            // Keys the item, label and line pages read: the list comes from this page, the SA is
            // taken from their DC again, and the label page's send is armed.
            Session["PagePlanUpload"] = "1";
            Session["BackofUpSeq"] = "0";
            Session["lockSendMailAll"] = "0";
            // SearchMRP and SearchPlant must already be set; a missing key throws here, outside
            // the try.
            lblMRP.Text = Session["SearchMRP"].ToString();
            lblPlant.Text = Session["SearchPlant"].ToString();

            if (!IsPostBack)
            {
                // The order fixes the mapping used by Search and by the restore branch: 0 is FA, 1
                // is F1, 2 is F2 and 3 is F2*.
                ddlF.Items.Add("Release");
                ddlF.Items.Add("MP Forecast");
                ddlF.Items.Add("MP Firm");
                ddlF.Items.Add("Vender Firm");

                if (Session["mp_login"] == "1" && Session["mp_dateFrm"] != null)
                {
                    // Opened by page_login_mp's link: vendor and dates (ddMMyyyy) are searched
                    // at once with the first event. Its page opened without a link sets none.
                    Session["mp_login"] = "0";
                    // mp_dateFrm and mp_dateTo are eight-digit ddMMyyyy strings, split below into
                    // dd-MM-yyyy.
                    string dateFrm = Session["mp_dateFrm"].ToString();
                    string dateTo = Session["mp_dateTo"].ToString();
                    // The vendor id is put in the box unpadded; BindData_New pads it.
                    txtVender.Text = Session["mp_vender"].ToString();
                    txtSearchDate.Text = dateFrm.Substring(0, 2) + "-" + dateFrm.Substring(2, 2) + "-" + dateFrm.Substring(4);
                    txtSearchDateLast.Text = dateTo.Substring(0, 2) + "-" + dateTo.Substring(2, 2) + "-" + dateTo.Substring(4);
                    Search();
                }
                else if (!String.IsNullOrEmpty(Convert.ToString(Session["dateStr"])))
                {
                    // Back from the item, line or label pages: the last search runs again.
                    string ev = Convert.ToString(Session["event_f"]);
                    // Maps the stored event back to its list position. An empty or unknown value
                    // selects Vender Firm.
                    ddlF.SelectedIndex = ev == "FA" ? 0 : ev == "F1" ? 1 : ev == "F2" ? 2 : 3;
                    // id_vender holds the padded id from the last search, so the box shows the
                    // 10-character form.
                    txtVender.Text = Convert.ToString(Session["id_vender"]);
                    txtSearchDate.Text = Session["dateStr"].ToString();
                    txtSearchDateLast.Text = Session["dateStp"].ToString();
                    Search();
                }
                else
                {
                    // The default range is the whole current month.
                    txtSearchDate.Text = "01" + DateSearch.Substring(2);
                    // Month and year are cut from positions 3 and 6 of dd-MM-yyyy. The end date
                    // keeps the month and year text and replaces the day with the month's length,
                    // such as 28 or 29 for February.
                    int mm = Convert.ToInt16(DateSearch.Substring(3, 2));
                    int yy = Convert.ToInt16(DateSearch.Substring(6));
                    txtSearchDateLast.Text = DateTime.DaysInMonth(yy, mm).ToString() + DateSearch.Substring(2);
                }
            }

            // A stored "0" is shown once as a failure alert and then reset to "1", so reloading
            // the page does not repeat the alert.
            if (Session["CheckMP_Confirm"] == "0")
            {
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }
        }

        private void ClearToPage()
        {
            // Resets the flow: id_user is copied from VENDER, the search and selection keys are
            // emptied, and the back and revise flags are set to "0". VENDER, SearchMRP,
            // SearchPlant and id_plant must exist, because ToString throws on a missing key.
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";
            if (String.IsNullOrEmpty(Session["SearchMRP"].ToString())) Session["SearchMRP"] = "";
            if (String.IsNullOrEmpty(Session["SearchPlant"].ToString())) Session["SearchPlant"] = "";
            if (String.IsNullOrEmpty(Session["id_plant"].ToString())) Session["id_plant"] = "";
            // An empty dateStr stops Page_Load's restore branch from running a search again.
            Session["dateStr"] = "";
            Session["dateStp"] = "";
            Session["event_f"] = "";
            Session["BackofUpItem"] = "0";
            Session["BackofAppItem"] = "0";
            Session["BackofVdItem"] = "0";
            Session["UploadExcelError"] = "";
            Session["config_sap"] = "0";
            Session["selectMonthYear"] = "0";
            Session["startOrHome"] = "0";
            Session["Revise_vender"] = "0";
            Session["Revise_mrp"] = "0";
            Session["Revise_mgr"] = "0";
            Session["checkPDF"] = "1";
        }

        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            // Escaping the quotes keeps the message from ending the JavaScript string literal
            // early.
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            Search();
        }

        private void Search()
        {
            // The dates and event are stored before any check, so even a rejected search is
            // restored on return and then fails the same check again.
            Session["dateStr"] = txtSearchDate.Text.Trim();
            Session["dateStp"] = txtSearchDateLast.Text.Trim();
            if (ddlF.SelectedIndex == 0) Session["event_f"] = "FA";
            else if (ddlF.SelectedIndex == 1) Session["event_f"] = "F1";
            else if (ddlF.SelectedIndex == 2) Session["event_f"] = "F2";
            else Session["event_f"] = "F2*";

            // The checks run in order: vendor, date format, start not after end, then whole months
            // for Release and Forecast. Each failure hides the results and shows its own alert.
            if (txtVender.Text.Trim() == "")
            {
                ClearRepeater();
                ShowMessage("กรุณาใส่ข้อมูลที่ต้องการค้นหา", this.Page);
            }
            else if (!IsDate(txtSearchDate.Text.Trim()) || !IsDate(txtSearchDateLast.Text.Trim()))
            {
                ClearRepeater();
                ShowMessage("โปรดใส่ข้อมูลวันเดือนปีให้ถูกต้อง", this.Page);
            }
            else if (CheckCalandar_FromTxtbox(txtSearchDate.Text.Trim(), txtSearchDateLast.Text.Trim()) == 0)
            {
                ClearRepeater();
                ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
            }
            else if ((ddlF.SelectedIndex == 0 || ddlF.SelectedIndex == 1) && !WholeMonth(txtSearchDate.Text.Trim(), txtSearchDateLast.Text.Trim()))
            {
                // Release and Forecast cover whole months, as on the sibling pages.
                ClearRepeater();
                ShowMessage("อนุญาตให้โหลด Approve หรือ Forecast เต็มเดือน", this.Page);
            }
            else
            {
                BindData_New();
            }
        }

        private static bool IsDate(string date)
        {
            DateTime parsed;
            // Only the exact dd-MM-yyyy form passes; for example, a one-digit day such as 1 fails.
            return DateTime.TryParseExact(date, "dd-MM-yyyy", null, System.Globalization.DateTimeStyles.None, out parsed);
        }

        private static bool WholeMonth(string dateFrm, string dateTo)
        {
            // A whole month means the start day is 01 and the end day equals the length of the end
            // date's month. For example, an April end on 30 passes and one on 29 does not.
            int days = DateTime.DaysInMonth(Convert.ToInt16(dateTo.Substring(6)), Convert.ToInt16(dateTo.Substring(3, 2)));
            return dateFrm.Substring(0, 2) == "01" && dateTo.Substring(0, 2) == days.ToString();
        }

        /// <summary>
        /// Returns 0 when the dd-MM-yyyy start is later than the end, else 1.
        /// </summary>
        private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
        {
            // Both dates become yyyyMMdd strings, so ordinal string order matches date order;
            // equal dates return 1.
            string frm = txtFrm.Substring(6, 4) + txtFrm.Substring(3, 2) + txtFrm.Substring(0, 2);
            string to = txtTo.Substring(6, 4) + txtTo.Substring(3, 2) + txtTo.Substring(0, 2);
            return String.CompareOrdinal(frm, to) > 0 ? 0 : 1;
        }

        private void ClearRepeater()
        {
            // Hides the repeater and empties both lists; the numbered session keys from an earlier
            // bind are not touched here.
            lblResultSearch.Text = "";
            valueTB.Clear();
            valueSH.Clear();
            myRepeater.Visible = false;
        }

        public void BindData_New()
        {
            myRepeater.Visible = true;

            // The vendor id is left-padded with zeros to 10 characters, "12345" → "0000012345".
            string vender = txtVender.Text.Trim();
            // Ids of 10 characters or more are kept as typed.
            if (vender.Length < 10) vender = new string('0', 10 - vender.Length) + vender;
            // The id is stored padded, which is the form the restore branch puts back into the
            // box.
            Session["id_vender"] = vender;

            // The stored dd-MM-yyyy dates are rearranged into yyyy-MM-dd for the BETWEEN filter.
            string dfSearch = Session["dateStr"].ToString().Substring(6) + "-" + Session["dateStr"].ToString().Substring(3, 2) + "-" + Session["dateStr"].ToString().Substring(0, 2);
            string dlSearch = Session["dateStp"].ToString().Substring(6) + "-" + Session["dateStp"].ToString().Substring(3, 2) + "-" + Session["dateStp"].ToString().Substring(0, 2);

            // The siblings' queries for this MRP controller and plant; Release (FA) lists the lines
            // still waiting for release, as plan_upload_seq does.
            string sql = "";
            if (Session["event_f"] == "FA")
            {
                sql = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price FROM dbo.tb_planing_plan " +
                      "WHERE Plant = @Plant AND MRPControl = @MRP AND Vender = @Vender AND WorkOn = 1 AND (Date BETWEEN @DateFrom AND @DateTo) " +
                      "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') " +
                      "AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND (F1Upload IS NULL OR F1Upload <> 1) " +
                      "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price ORDER BY Vender,SANo,Item";
            }
            else if (Session["event_f"] == "F1")
            {
                // F1 widens the FA filter: FC, F1* and F0* lines are kept, and F1Upload is not
                // checked.
                sql = "SELECT indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price FROM dbo.tb_planing_plan " +
                      "WHERE Plant = @Plant AND MRPControl = @MRP AND Vender = @Vender AND WorkOn = 1 AND (Date BETWEEN @DateFrom AND @DateTo) " +
                      "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') " +
                      "GROUP BY indexes,SANo,Vender,Company,Qty,MatNo,StatusAck,Item,F0Upload,CKDUpload,Price ORDER BY Vender,SANo,Item";
            }
            else
            {
                // Firm events read the status table. Its columns are selected in the same order as
                // the plan queries, so reader positions 1 to 4 mean SANo, vendor, company and
                // quantity for every event.
                sql = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ FROM dbo.tb_planing_status " +
                      "WHERE Plant_ = @Plant AND MRP_Control_ = @MRP AND VenderID_ = @Vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) " +
                      "AND (Status_ = @Status OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') " +
                      "GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,MatNo_,Status_,Item_,F0_Upload_,CKD_Upload_,Price_ ORDER BY VenderID_,SANo_,Item_";
            }

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
            SqlCommand cmd = new SqlCommand(sql, objConn);
            cmd.Parameters.AddWithValue("@Plant", Session["SearchPlant"].ToString());
            cmd.Parameters.AddWithValue("@MRP", Session["SearchMRP"].ToString());
            cmd.Parameters.AddWithValue("@Vender", vender);
            cmd.Parameters.AddWithValue("@DateFrom", dfSearch);
            cmd.Parameters.AddWithValue("@DateTo", dlSearch);
            // @Status is added for every event, but only the status-table query uses it.
            cmd.Parameters.AddWithValue("@Status", Session["event_f"].ToString());
            SqlDataReader dr = cmd.ExecuteReader();

            // One entry per SA, in the order first met; the quantities of its lines are summed.
            valueTB.Clear();
            valueSH.Clear();
            while (dr.Read())
            {
                string sa = dr[1].ToString().Trim();
                // An SA's index in valueSH is also its slot in valueTB, whose four entries start
                // at at*4.
                int at = valueSH.IndexOf(sa);
                double qty = String.IsNullOrEmpty(dr[4].ToString().Trim()) ? 0 : Convert.ToDouble(dr[4].ToString().Trim());
                if (at < 0)
                {
                    valueSH.Add(sa);
                    valueTB.Add(sa);
                    valueTB.Add(dr[2].ToString().Trim());
                    valueTB.Add(dr[3].ToString().Trim());
                    valueTB.Add(qty);
                }
                else
                {
                    // For example, an SA at index 2 with lines of 5 and 7 ends with 12 in
                    // valueTB[11].
                    valueTB[at * 4 + 3] = (double)valueTB[at * 4 + 3] + qty;
                }
            }
            dr.Close();
            objConn.Close();

            // numSANo and valeSA{i}_0/_1/_2 (SANo, Company, Vender) are read by the item, line and
            // label pages.
            Session["numSANo"] = valueSH.Count;
            // The offsets are crossed on purpose: _1 reads offset 2 (Company) and _2 reads offset
            // 1 (Vender).
            for (int i = 0; i < valueSH.Count; i++)
            {
                Session["valeSA" + i.ToString() + "_0"] = valueTB[i * 4].ToString();
                Session["valeSA" + i.ToString() + "_1"] = valueTB[i * 4 + 2].ToString();
                Session["valeSA" + i.ToString() + "_2"] = valueTB[i * 4 + 1].ToString();
            }

            // The repeater is bound to the SANo strings, one item per SA, so the count shown
            // equals numSANo.
            myRepeater.DataSource = valueSH;
            myRepeater.DataBind();
            lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";
        }
    }
}
