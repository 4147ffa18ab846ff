/*
 * Shows one scheduling agreement's plan lines for approval, merged by item with summed quantity
 * and total price. Page_Load takes the agreement number from the DC query value unless a back flag
 * is set, fills the header labels either from the per-agreement session arrays or from the bf_
 * session copies, and calls BindData_New. BindData_New picks one of four queries by event_f, reads
 * 18 slots per row into a flat list, collapses it into 16 slots per distinct item in valueTB, and
 * binds the repeater to each group's first slot. The static Text_ helpers format quantities,
 * totals and status text for display.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using SAP.Middleware.Connector;

namespace edicenter
{
    public partial class plan_approve_item : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies the connection string through str_con for BindData_New.
        /// </summary>
        private Function obj_new = new Function();
        /// <summary>
        /// Replaced by a new connection on every BindData_New call.
        /// </summary>
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();
        /// <summary>
        /// Flat list of 16 slots per distinct item: index, item, article, material, description,
        /// summed qty, unit, summed total price, status, F1 and F2 upload flags, location, F0, CKD,
        /// F0 and CKD upload flags.
        /// </summary>
        public ArrayList valueTB = new ArrayList();
        /// <summary>
        /// Holds only slot 0 of each 16-slot group in valueTB; as the repeater's data source it
        /// gives one repeater row per distinct item.
        /// </summary>
        public ArrayList valueSH = new ArrayList();
        /// <summary>
        /// Reset to 0 by BindData_New before each rebuild.
        /// </summary>
        public int cntTB = 0;
        public string flagFunc = "";
        public int bfUpAll = 0;
        /// <summary>
        /// Today's date as dd-MM-yyyy, fixed when the page object is created.
        /// </summary>
        private string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");
        private RfcConfigParameters rfc = new RfcConfigParameters();

        /// <summary>
        /// Runs in a fixed order on every request: identify the agreement, fill the header and
        /// bind, show a pending failure alert, and only then check the user's access rights.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bfUpAll = 0;
            try
            {
                Session["session_flow"] = "approve_item";
                // Reading USNAME throws when nobody is logged in, and the catch turns that into a
                // redirect to Default.aspx.
                lblMGName.Text = Session["USNAME"].ToString().Trim();
                // Unless BackofAppSeq holds "1", the agreement number comes from the DC query
                // value and a missing DC throws into the redirect; with "1" the stored selectSA is
                // kept and the flag is cleared so the next load reads DC again.
                if (Session["BackofAppSeq"] != "1")
                {
                    Session["selectSA"] = Request["DC"];
                    Session["selectSA"] = Session["selectSA"].ToString().Trim();
                }
                else
                {
                    Session["BackofAppSeq"] = "0";
                }
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }

            //---------- Check for back from Upload/Approve ----------//
            try
            {
                // With PageApproveUpload at "1" the header comes from the agreement list kept in
                // session as numSANo entries, each stored as valeSA{i}_0 (agreement number), _1
                // (company) and _2 (vendor id); otherwise it is restored from the bf_ keys.
                if (Session["PageApproveUpload"] == "1")
                {
                    Session["PageApproveUpload_item"] = "1";
                    // Convert.ToInt32 turns a missing numSANo into 0, so the search loop does
                    // nothing and the company and vendor labels keep their previous text.
                    int meSep = System.Convert.ToInt32(Session["numSANo"]);
                    for (int i = 0; i < meSep; i++)
                    {
                        // The first entry whose agreement number equals selectSA supplies company
                        // and vendor; its vendor id also becomes id_vender, which the query
                        // filters on.
                        if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + i.ToString()+ "_0"].ToString()) == 0)
                        {
                            lblCompany.Text = Session["valeSA" + i.ToString()+ "_1"].ToString();
                            lblVender.Text = Session["valeSA" + i.ToString()+ "_2"].ToString();
                            Session["id_vender"] = Session["valeSA" + i.ToString()+ "_2"].ToString();
                            break;
                        }
                    }
                    // The plant shown here is id_plant, the same key BindData_New filters on.
                    lblPlant.Text = Session["id_plant"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();
                    // event_f chooses both this label and the query in BindData_New; FA, F1 and F2
                    // have their own text and any other value counts as vendor firm.
                    if (Session["event_f"] == "FA")
                        lblEvent.Text = "Approve";
                    else if (Session["event_f"] == "F1")
                        lblEvent.Text = "MP Forecast";
                    else if (Session["event_f"] == "F2")
                        lblEvent.Text = "MP Firm";
                    else
                        lblEvent.Text = "Vender Firm";
                    // Dates are kept as dd-MM-yyyy text; BindData_New slices them by position, so
                    // a shorter or differently laid out value throws and the catch redirects.
                    lblDateFrm.Text = Session["dateStr"].ToString().Trim();
                    lblDateTo.Text = Session["dateStp"].ToString().Trim();

                    BindData_New();
                    // Set only after a successful bind; an exception in BindData_New skips these
                    // and redirects instead.
                    Session["BackofAppItem"] = "1";
                    Session["swPlanOrder"] = "1";
                }
                else
                {
                    // Copies the saved search from the bf_ keys into the working keys before
                    // binding. SearchPlant is filled from bf_Plant and shown, while BindData_New
                    // still reads id_plant as it stands in session.
                    lblCompany.Text = Session["bf_Company"].ToString();
                    Session["SearchPlant"] = Session["bf_Plant"].ToString();
                    Session["id_vender"] = Session["bf_Vender"].ToString();
                    Session["selectSA"] = Session["bf_SA"].ToString();
                    Session["dateStr"] = Session["bf_dStr"].ToString();
                    Session["dateStp"] = Session["bf_dStp"].ToString();
                    Session["event_f"] = Session["bf_Event"].ToString();
                    lblPlant.Text = Session["SearchPlant"].ToString();
                    lblVender.Text = Session["id_vender"].ToString();
                    lblSANo.Text = Session["selectSA"].ToString();
                    lblDateFrm.Text = Session["dateStr"].ToString();
                    lblDateTo.Text = Session["dateStp"].ToString();
                    if (Session["event_f"] == "FA")
                        lblEvent.Text = "Approve";
                    else if (Session["event_f"] == "F1")
                        lblEvent.Text = "MP Forecast";
                    else if (Session["event_f"] == "F2")
                        lblEvent.Text = "MP Firm";
                    else
                        lblEvent.Text = "Vender Firm";

                    BindData_New();
                    Session["BackofAppItem"] = "1";
                    Session["swPlanOrder"] = "1";
                }
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }

            // When CheckMP_Confirm holds "0" one alert is shown on this load and the key is put
            // back to "1", so the alert appears only once.
            if (Session["CheckMP_Confirm"] == "0") { Session["CheckMP_Confirm"] = "1"; ShowMessage("ทำรายการไม่สำเร็จ", this.Page); }

            try
            {
                // The value is read only so that a missing USNAME throws; only LEVELS "1" together
                // with TYPES "P" may stay, everyone else goes to Default.aspx.
                string ck = Session["USNAME"].ToString();
                if (Session["LEVELS"].ToString() == "1" && Session["TYPES"].ToString() == "P")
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
        /// Registers a startup script under the fixed key MessageBox, so at most one such alert is
        /// emitted per response; the text is placed inside single quotes in a JavaScript alert
        /// call.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// Rebuilds valueTB and valueSH from the database for the current session filters and binds
        /// the repeater; with no matching rows both lists, the repeater and the result label stay
        /// as they were.
        /// </summary>
        public void BindData_New()
        {
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;
            string sql = "";

            string temp = "";
            string temp2 = "";
            // Turns dd-MM-yyyy session text into yyyy-MM-dd: Substring(6) is the year, (3,2) the
            // month and (0,2) the day, so the BETWEEN filter receives year-first values.
            temp =  Session["dateStr"].ToString().Trim().Substring(6) + "-";
            temp += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            temp += Session["dateStr"].ToString().Trim().Substring(0, 2);                 
            temp2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            temp2 += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            temp2 += Session["dateStp"].ToString().Trim().Substring(0, 2);

            // Opened here and closed right after reading, before any of the in-memory grouping
            // below.
            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
            // All four queries return 17 columns in the same order so the reading loop can index
            // by position. FA takes planing_plan lines with F1 or F0 status but no W, FC, F1* or
            // F0*, uploaded under F1 and with no CKD, F0 or F2 upload; F1 takes F1, F0 or FC lines
            // without W; F2 and the fallback read tb_planing_status for status exactly F2 or F2*
            // respectively, or any FC, filtered on the MRP firm date.
            if (Session["event_f"] == "FA")
                sql = "SELECT indexes,Item,ArticleMat,MatNo,Description,Qty,Unit,Vender,StatusAck,F1Upload,F2Upload,Location,F0,CKD,F0Upload,CKDUpload,Price FROM dbo.tb_planing_plan " +
                    "WHERE Vender = @vender AND SANo = @sano AND Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dateFrom AND @dateTo) " +
                    "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND F1Upload = 1 " +
                    "AND (CKDUpload IS NULL OR CKDUpload <> 1) AND (F0Upload IS NULL OR F0Upload <> 1) AND (F2Upload IS NULL OR F2Upload <> 1) " +
                    "GROUP BY indexes,Item,ArticleMat,MatNo,Description,Qty,Unit,Vender,StatusAck,F1Upload,F2Upload,Location,F0,CKD,F0Upload,CKDUpload,Price " +
                    "ORDER BY Item";
            else if (Session["event_f"] == "F1")
                sql = "SELECT indexes,Item,ArticleMat,MatNo,Description,Qty,Unit,Vender,StatusAck,F1Upload,F2Upload,Location,F0,CKD,F0Upload,CKDUpload,Price FROM dbo.tb_planing_plan " +
                    "WHERE Vender = @vender AND SANo = @sano AND Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dateFrom AND @dateTo) " +
                    "AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') " +
                    "GROUP BY indexes,Item,ArticleMat,MatNo,Description,Qty,Unit,Vender,StatusAck,F1Upload,F2Upload,Location,F0,CKD,F0Upload,CKDUpload,Price " +
                    "ORDER BY Item";
            else if (Session["event_f"] == "F2")
                sql = "SELECT indexes_,Item_,ArticleMat_,MatNo_,Description_,MRP_Firm_Qty_,MRP_Firm_Unit_,VenderID_,Status_,F1Upload_,F2Upload_,Location_,F0_,CKD_,F0_Upload_,CKD_Upload_,Price_ FROM dbo.tb_planing_status " +
                    "WHERE VenderID_ = @vender AND SANo_ = @sano AND Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrom AND @dateTo) " +
                    "AND (Status_ = 'F2' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') " +
                    "GROUP BY indexes_,Item_,ArticleMat_,MatNo_,Description_,MRP_Firm_Qty_,MRP_Firm_Unit_,VenderID_,Status_,F1Upload_,F2Upload_,Location_,F0_,CKD_,F0_Upload_,CKD_Upload_,Price_ " +
                    "ORDER BY Item_";
            else
                sql = "SELECT indexes_,Item_,ArticleMat_,MatNo_,Description_,MRP_Firm_Qty_,MRP_Firm_Unit_,VenderID_,Status_,F1Upload_,F2Upload_,Location_,F0_,CKD_,F0_Upload_,CKD_Upload_,Price_ FROM dbo.tb_planing_status " +
                    "WHERE VenderID_ = @vender AND SANo_ = @sano AND Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrom AND @dateTo) " +
                    "AND (Status_ = 'F2*' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') " +
                    "GROUP BY indexes_,Item_,ArticleMat_,MatNo_,Description_,MRP_Firm_Qty_,MRP_Firm_Unit_,VenderID_,Status_,F1Upload_,F2Upload_,Location_,F0_,CKD_,F0_Upload_,CKD_Upload_,Price_ " +
                    "ORDER BY Item_";

            // This local command is separate from the objCmd field. Plant and vendor are trimmed;
            // the agreement number is passed as stored.
            SqlCommand objCmd = new SqlCommand(sql, objConn);
            objCmd.Parameters.AddWithValue("@plant", Session["id_plant"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@sano", Session["selectSA"].ToString());
            objCmd.Parameters.AddWithValue("@dateFrom", temp);
            objCmd.Parameters.AddWithValue("@dateTo", temp2);
            objCmd.Parameters.AddWithValue("@vender", System.Convert.ToString(Session["id_vender"]).Trim());
            SqlDataReader MyReader = objCmd.ExecuteReader();
            // Each row becomes 18 slots: columns 0–7 at slots 0–7, an empty slot 8 reserved for
            // the row's total price, and columns 8–16 at slots 9–17, so quantity sits at slot 5
            // and price at slot 17.
            ArrayList value = new ArrayList();
            while (MyReader.Read())
            {
                value.Add(MyReader[0]);
                value.Add(MyReader[1]);
                value.Add(MyReader[2]);
                value.Add(MyReader[3]);
                value.Add(MyReader[4]);
                value.Add(MyReader[5]);
                value.Add(MyReader[6]);
                value.Add(MyReader[7]);
                value.Add("");
                value.Add(MyReader[8]);
                value.Add(MyReader[9]);
                value.Add(MyReader[10]);
                value.Add(MyReader[11]);
                value.Add(MyReader[12]);
                value.Add(MyReader[13]);
                value.Add(MyReader[14]);
                value.Add(MyReader[15]);
                value.Add(MyReader[16]);
            }
            MyReader.Close();
            objConn.Close();

            // With no rows nothing is rebound and the result label keeps its old text.
            if (value.Count > 0)
            {
                cntTB = 0;
                valueTB.Clear();
                // Row count, since every row took exactly 18 slots.
                int a = value.Count / 18;
                int searchF = 0;
                // The first row seeds both the distinct-item list and valueTB, so the loop only
                // adds items that differ from the row before and are not yet listed. Rows arrive
                // ordered by Item, so items A, A, B, B give two groups, A then B.
                string temp3 = value[searchF + 1].ToString().Trim();
                ArrayList valueMatNo = new ArrayList();
                valueMatNo.Add(value[searchF + 1].ToString().Trim());
                // The 16 group slots copy row slots 0–6, an empty total slot, then row slots 9–16;
                // the vendor at slot 7 and the price at slot 17 are not carried over.
                valueTB.Add(value[searchF].ToString().Trim());
                valueTB.Add(value[searchF + 1].ToString().Trim());
                valueTB.Add(value[searchF + 2].ToString().Trim());
                valueTB.Add(value[searchF + 3].ToString().Trim());
                valueTB.Add(value[searchF + 4].ToString().Trim());
                valueTB.Add(value[searchF + 5].ToString().Trim());
                valueTB.Add(value[searchF + 6].ToString().Trim());
                valueTB.Add("");
                valueTB.Add(value[searchF + 9].ToString().Trim());
                valueTB.Add(value[searchF + 10].ToString().Trim());
                valueTB.Add(value[searchF + 11].ToString().Trim());
                valueTB.Add(value[searchF + 12].ToString().Trim());
                valueTB.Add(value[searchF + 13].ToString().Trim());
                valueTB.Add(value[searchF + 14].ToString().Trim());
                valueTB.Add(value[searchF + 15].ToString().Trim());
                valueTB.Add(value[searchF + 16].ToString().Trim());
                for (int i = 0; i < a; i++)
                {
                    // Only a change from the previous row's item triggers the scan of valueMatNo;
                    // a run of the same item is passed over without it.
                    if (string.Compare(temp3, value[searchF + 1].ToString().Trim()) != 0)
                    {
                        int aaa = 1;
                        for (int j = 0; j < valueMatNo.Count; j++)
                        {
                            if (string.Compare(value[searchF + 1].ToString().Trim(), valueMatNo[j].ToString().Trim()) == 0)
                            {
                                aaa = 0;
                                break;
                            }
                        }
                        if (aaa == 1)
                        {
                            valueMatNo.Add(value[searchF + 1].ToString().Trim());
                            valueTB.Add(value[searchF].ToString().Trim());
                            valueTB.Add(value[searchF + 1].ToString().Trim());
                            valueTB.Add(value[searchF + 2].ToString().Trim());
                            valueTB.Add(value[searchF + 3].ToString().Trim());
                            valueTB.Add(value[searchF + 4].ToString().Trim());
                            valueTB.Add(value[searchF + 5].ToString().Trim());
                            valueTB.Add(value[searchF + 6].ToString().Trim());
                            valueTB.Add("");
                            valueTB.Add(value[searchF + 9].ToString().Trim());
                            valueTB.Add(value[searchF + 10].ToString().Trim());
                            valueTB.Add(value[searchF + 11].ToString().Trim());
                            valueTB.Add(value[searchF + 12].ToString().Trim());
                            valueTB.Add(value[searchF + 13].ToString().Trim());
                            valueTB.Add(value[searchF + 14].ToString().Trim());
                            valueTB.Add(value[searchF + 15].ToString().Trim());
                            valueTB.Add(value[searchF + 16].ToString().Trim());
                        }
                        temp3 = value[searchF + 1].ToString().Trim();
                    }
                    searchF += 18;
                }
                searchF = 0;
                // Fills slot 8 of each row with price times quantity as text, e.g. price 2.5 and
                // qty 4 give "10"; a null price reads as empty text and leaves the slot empty.
                for (int i = 0; i < a; i++)
                {
                    if (!string.IsNullOrEmpty(value[searchF + 17].ToString().Trim()))
                    {
                        double a1 = System.Convert.ToDouble(value[searchF + 17].ToString().Trim());
                        double a2 = System.Convert.ToDouble(value[searchF + 5].ToString().Trim());
                        value[searchF + 8] = System.Convert.ToString(a1 * a2);
                    }
                    else
                    {
                        value[searchF + 8] = "";
                    }
                    searchF += 18;
                }
                searchF = 0;
                // Sums per distinct item: q and r walk slot 5 (qty) and slot 7 (total) of each
                // 16-slot group, in the same order as valueMatNo. For an item with rows of qty 3
                // and 4, both priced 2, the group gets qty "7" and total "14".
                double Sx, Sy;
                int q = 5, r = 7;
                Sx = 0.0; Sy = 0.0;
                for (int j = 0; j < valueMatNo.Count; j++)
                {
                    for (int i = 0; i < a; i++)
                    {
                        if (string.Compare(valueMatNo[j].ToString().Trim(), value[searchF + 1].ToString().Trim()) == 0)
                        {
                            Sx += System.Convert.ToDouble(value[searchF + 5].ToString().Trim());
                            valueTB[q] = Sx.ToString();
                            if (!string.IsNullOrEmpty(value[searchF + 8].ToString().Trim()))
                            {
                                Sy += System.Convert.ToDouble(value[searchF + 8].ToString().Trim());
                                // Once any row of the item lacks a total the slot becomes
                                // "Unknown" and later rows cannot overwrite it, so one missing
                                // price turns the whole item's total into "Unknown".
                                if (valueTB[r].ToString() != "Unknown") valueTB[r] = Sy.ToString();
                            }
                            else
                            {
                                valueTB[r] = "Unknown";
                            }
                        }
                        searchF += 18;
                    }
                    // Both sums restart and searchF rewinds because each item scans every row
                    // again.
                    Sx = 0.0; Sy = 0.0; ;
                    searchF = 0;
                    q += 16;
                    r += 16;
                }
                //-- show table
                valueSH.Clear();
                int cnt = 0;
                // Takes the index slot of each group, giving one repeater row per item.
                for (int j = 0; j < valueTB.Count / 16; j++)
                {
                    valueSH.Add(valueTB[cnt]);
                    cnt = cnt + 16;
                }
                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();
                // The count shown equals the number of distinct items bound.
                lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";
            }
        }

        /// <summary>
        /// Inserts a comma every three digits of the part before the first dot and appends the rest
        /// unchanged: the integer part is copied backwards with a comma after each third character,
        /// then reversed again. "1234567.5" becomes "1,234,567.5", "123" stays "123" and "" returns
        /// "".
        /// </summary>
        protected static string Text_Qty(string data)
        {
            string subString = "";
            if (data.IndexOf(".", 0) != -1)
            {
                subString = (data.Substring(0, data.IndexOf(".", 0)));
            }
            else
            {
                subString = data;
            }
            int count = 0;
            char[] c = subString.ToCharArray();
            String temp1 = "";

            for (int i = subString.Length - 1; i >= 0; i--)
            {
                count++;
                temp1 = temp1 + c[i];
                // The i != 0 test keeps a comma off the front when the digit count is a multiple
                // of three, so "123456" gives "123,456".
                if (i != 0 && count % 3 == 0)
                {
                    temp1 = temp1 + ",";
                }
            }
            subString = "";
            for (int i = temp1.Length - 1; i >= 0; i--)
            {
                subString = subString + temp1[i];
            }
            if (data.IndexOf(".", 0) != -1)
            {
                data = subString + data.Substring(data.IndexOf(".", 0));
            }
            else
            {
                data = subString;
            }
            return data;
        }

        /// <summary>
        /// Same grouping as Text_Qty, but "Unknown" and empty totals are returned untouched so they
        /// display as they are.
        /// </summary>
        protected static string Text_TotalPrice(string data)
        {
            if (data != "Unknown" && data != "")
            {
                string subString = "";
                if (data.IndexOf(".", 0) != -1)
                {
                    subString = (data.Substring(0, data.IndexOf(".", 0)));
                }
                else
                {
                    subString = data;
                }
                int count = 0;
                char[] c = subString.ToCharArray();
                String temp1 = "";
                for (int i = subString.Length - 1; i >= 0; i--)
                {
                    count++;
                    temp1 = temp1 + c[i];
                    if (i != 0 && count % 3 == 0)
                    {
                        temp1 = temp1 + ",";
                    }
                }
                subString = "";
                for (int i = temp1.Length - 1; i >= 0; i--)
                {
                    subString = subString + temp1[i];
                }
                if (data.IndexOf(".", 0) != -1)
                {
                    data = subString + data.Substring(data.IndexOf(".", 0));
                }
                else
                {
                    data = subString;
                }
            }
            return data;
        }

        /// <summary>
        /// Builds a line's status text. For FA and F1 the first matching test wins: status with F0
        /// but not F1, or F1 but not F0 and not starred, gives "Wait MP Release" until its F1
        /// upload flag contains a 1 and "Wait MNGRMP Approve" after; F1* with a 1 in the F2 upload
        /// flag gives "Wait MP Firm(SAP)"; then unstarred F2, FCMP, FCMG and F2* are tried in that
        /// order.
        /// </summary>
        protected static string Text_UpStatus(string e, string stat, string statUp, string statUp2, string statF0, string statCKD)
        {
            string temp = "";

            if (e == "FA" || e == "F1")
            {
                if (!stat.Contains("F1") && stat.Contains("F0") && !stat.Contains("F1*") && !statUp.Contains("1"))
                    temp = "Wait MP Release";
                else if (!stat.Contains("F1") && stat.Contains("F0") && !stat.Contains("F1*") && statUp.Contains("1"))
                    temp = "Wait MNGRMP Approve";
                else if (stat.Contains("F1*") && statUp2.Contains("1"))
                    temp = "Wait MP Firm(SAP)";
                else if (!stat.Contains("F0") && stat.Contains("F1") && !stat.Contains("F1*") && !statUp.Contains("1"))
                    temp = "Wait MP Release";
                else if (!stat.Contains("F0") && stat.Contains("F1") && !stat.Contains("F1*") && statUp.Contains("1"))
                    temp = "Wait MNGRMP Approve";
                else if (!stat.Contains("F0") && stat.Contains("F1*") && statUp2.Contains("1"))
                    temp = "Wait MP Firm(SAP)";
                else if (stat.Contains("F2") && !stat.Contains("F2*"))
                    temp = "Wait Vender Confirm";
                else if (stat.Contains("FCMP"))
                    temp = "MP Cancel";
                else if (stat.Contains("FCMG"))
                    temp = "MNGRMP Cancel";
                else if (stat.Contains("F2*"))
                    temp = "OK";

                // An F0 flag containing 1 takes precedence over CKD; when no status test matched
                // the result is only the prefix, or empty.
                if (statF0.Contains("1"))
                    temp = "(F0) " + temp;
                else if (statCKD.Contains("1"))
                    temp = "(CKD) " + temp;
            }
            else
            {
                // Here F2 and F2* must equal the status exactly, while FCMP and FCVD may appear
                // anywhere in it; no match leaves the text empty before any prefix.
                if (stat == "F2")
                    temp = "Wait Vender Confirm";
                else if (stat.Contains("FCMP"))
                    temp = "MP Cancel";
                else if (stat.Contains("FCVD"))
                    temp = "Vender Cancel";
                else if (stat == "F2*")
                    temp = "OK";

                if (statF0.Contains("1"))
                    temp = "(F0) " + temp;
                else if (statCKD.Contains("1"))
                    temp = "(CKD) " + temp;
            }

            return temp;
        }

    }
}
