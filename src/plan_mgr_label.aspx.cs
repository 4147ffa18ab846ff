/*
 * Shows one scheduling agreement's firm delivery lines grouped by date and then by time, with
 * summed quantity and amount per group. Page_Load resolves the agreement and header labels either
 * from the valeSA session arrays or from the bf_ session copies, calls BindData_New, and checks
 * access rights last. BindData_New reads MRP firm or vendor firm columns depending on event_f,
 * collects the distinct dates, builds one key per date index and time, and writes six slots per
 * key into valueTB; the repeater binds to the first slot of each group. ConvertDate and Text_Qty
 * format values.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace edicenter
{
    public partial class plan_mgr_label : System.Web.UI.Page
    {
        /// <summary>
        /// Provides str_con for the connection and monthToTHName for the month slot.
        /// </summary>
        Function obj_new = new Function();

        /// <summary>
        /// objConn is replaced by a new connection in BindData_New.
        /// </summary>
        SqlConnection objConn = new SqlConnection(); SqlCommand objCmd = new SqlCommand();

        /// <summary>
        /// Six slots per date-and-time group: the monthToTHName result, the date as dd-MM-yyyy, the
        /// first 8 characters of the time, a running number within the date starting at 1, the
        /// summed quantity, and the summed price times quantity.
        /// </summary>
        public ArrayList valueTB = new ArrayList();
        /// <summary>
        /// Slot 0 of each six-slot group, one repeater row per group.
        /// </summary>
        public ArrayList valueSH = new ArrayList();
        /// <summary>
        /// Copy of every trimmed value read by BindData_New, 8 per row, in query order.
        /// </summary>
        public ArrayList valueLocat = new ArrayList();
        public Int32 cntTB = 0;
        public String flagFunc = "";
        public Int32 bfUpAll = 0;
        String DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");

        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();

        /// <summary>
        /// A failure while reading the user or the DC value does not redirect here; it only sets
        /// ck_session, which forces the bf_ branch below.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Int32 ck_session = 0;

            bfUpAll = 0;

            try
            {
                Session["session_flow"] = "plan_mgr_label";

                lblMGName.Text = Session["USNAME"].ToString().Trim();

                // Unless BackofAppSeq holds "1", selectSA comes from the DC query value and a
                // missing DC throws; with "1" the stored selectSA stays and the flag is cleared.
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
                ck_session = 1;
            }

            try
            {
                // The lookup path needs both PageApproveUpload at "1" and a successful first step;
                // otherwise header and filters are restored from the bf_ keys.
                if ((Session["PageApproveUpload"] == "1") && (ck_session != 1))
                {
                    Session["PageApproveUpload_item"] = "1";

                    // A missing numSANo converts to 0, so no entry is searched and the company and
                    // vendor labels keep their previous text.
                    Int32 cntVen = Convert.ToInt32(Session["numSANo"]);
                    for (int i = 0; i < cntVen; i++)
                    {
                        // The first matching agreement number sets company, vendor label and
                        // id_vender, which the query filters on.
                        if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + i.ToString() + "_0"].ToString()) == 0)
                        {
                            lblCompany.Text = Session["valeSA" + i.ToString() + "_1"].ToString();

                            lblVender.Text = Session["valeSA" + i.ToString() + "_2"].ToString();

                            Session["id_vender"] = Session["valeSA" + i.ToString() + "_2"].ToString();

                            break;
                        }
                    }

                    lblPlant.Text = Session["id_plant"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();

                    // event_f only picks the label here; BindData_New distinguishes F2 from every
                    // other value.
                    if (Session["event_f"] == "FA")
                    {
                        lblEvent.Text = "Approve";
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

                    // These dd-MM-yyyy values are sliced by position in BindData_New.
                    lblDateFrm.Text = Session["dateStr"].ToString().Trim();
                    lblDateTo.Text = Session["dateStp"].ToString().Trim();

                    BindData_New();

                    // Set only when binding succeeds; an exception skips them and redirects to
                    // Default.aspx.
                    Session["BackofAppItem"] = "1";
                    Session["swPlanOrder"] = "1";
                }
                else
                {
                    // Restores the saved search into the working keys; the query still reads
                    // id_plant, not the SearchPlant value shown here.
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
                    {
                        lblEvent.Text = "Approve";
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

                    BindData_New();

                    Session["BackofAppItem"] = "1";
                    Session["swPlanOrder"] = "1";
                }
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }

                try
                {
                    // Written before the access check, so it is set even for users who are then
                    // redirected.
                    Session["PagePDF"] = "1";

                    String keepid = Session["USNAME"].ToString();

                    // Only LEVELS "1" with TYPES "P" stay on the page; reading USNAME first makes
                    // a logged-out session throw and redirect.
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
        /// Reads the firm lines for the current filters and regroups them into valueTB; with no
        /// rows every list, the repeater and the result label stay as they were.
        /// </summary>
        public void BindData_New()
        {
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;

            String strSQL = "";

            // dd-MM-yyyy session text becomes yyyy-MM-dd by position for the BETWEEN filter.
            String selectDateStr = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            selectDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            selectDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

            String selectDateStp = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            selectDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            selectDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            // F2 reads the MRP firm date, time and quantity of lines with status F2 or FC; any
            // other event reads the vendor firm date, time and quantity of lines with F2* or FC.
            // Both filter the range on MRP_Firm_Date_.
            if (Session["event_f"] == "F2")
            {

                strSQL = "SELECT indexes_,MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_,Location_,MRP_Control_,Plant_,Price_ FROM dbo.tb_planing_status " +
                     "WHERE VenderID_ = @VenderID AND SANo_ = @SANo" +
                     " AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateStr AND @DateStp) AND (Status_ = 'F2' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND Plant_ = @Plant" +
                     " GROUP BY indexes_,MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_,Location_,MRP_Control_,Plant_,Price_ ORDER BY MRP_Firm_Date_";

            }
            else
            {

                strSQL = "SELECT indexes_,Vender_Firm_Date_,Vender_Firm_Time_,Vender_Firm_Qty_,Location_,MRP_Control_,Plant_,Price_ FROM dbo.tb_planing_status " +
                        "WHERE VenderID_ = @VenderID AND SANo_ = @SANo" +
                        " AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateStr AND @DateStp) AND (Status_ = 'F2*' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND Plant_ = @Plant" +
                        " GROUP BY indexes_,Vender_Firm_Date_,Vender_Firm_Time_,Vender_Firm_Qty_,Location_,MRP_Control_,Plant_,Price_ ORDER BY Vender_Firm_Date_";
            }

            SqlCommand objCmd2 = new SqlCommand(strSQL, objConn);
            objCmd2.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
            objCmd2.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
            objCmd2.Parameters.AddWithValue("@DateStr", selectDateStr);
            objCmd2.Parameters.AddWithValue("@DateStp", selectDateStp);
            objCmd2.Parameters.AddWithValue("@Plant", Session["id_plant"].ToString());
            SqlDataReader dr = objCmd2.ExecuteReader();

            ArrayList valueSC = new ArrayList();

            // Each row adds 8 trimmed strings: index, date, time, qty, location, MRP control,
            // plant, price; nulls become empty text.
            while (dr.Read())
            {

                valueSC.Add(dr[0].ToString().Trim());
                valueSC.Add(dr[1].ToString().Trim());
                valueSC.Add(dr[2].ToString().Trim());
                valueSC.Add(dr[3].ToString().Trim());
                valueSC.Add(dr[4].ToString().Trim());
                valueSC.Add(dr[5].ToString().Trim());
                valueSC.Add(dr[6].ToString().Trim());
                valueSC.Add(dr[7].ToString().Trim());
            }

            dr.Close();

            if (valueSC.Count > 0)
            {
                cntTB = 0;

                valueTB.Clear();

                valueLocat.Clear();

                ArrayList arrayDate = new ArrayList();

                // Seeds the distinct-date list with the first row; the loop still visits that row,
                // finds it listed and skips it.
                arrayDate.Add(valueSC[1].ToString());
                Int32 sm1 = 0;
                Int32 sm2 = 0;
                Int32 sm3 = 0;
                Int32 sw1 = 0;

                for (int i = 0; i < valueSC.Count; i++)
                {
                    valueLocat.Add(valueSC[i].ToString().Trim());
                }

                for (int ix = 0; ix < valueSC.Count / 8; ix++)
                {
                    Int32 ck = 1;
                    for (int it = 0; it < arrayDate.Count; it++)
                    {
                        if (string.Compare(arrayDate[it].ToString(), valueSC[sm1 + 1].ToString()) == 0)
                        {
                            ck = 0; it = arrayDate.Count;
                        }
                    }
                    if (ck == 1) arrayDate.Add(valueSC[sm1 + 1].ToString());

                    sm1 += 8;
                }

                // Sorted as text, so the groups follow date order when the date text begins with
                // the year.
                arrayDate.Sort();

                sm1 = 0;

                String[] arrayTb2 = new String[arrayDate.Count];
                // Per sorted date, arrayTb2 holds the sum of that date's quantities; each qty is
                // parsed as double and rounded to an int before adding, so 2.6 adds 3.
                for (int ix = 0; ix < arrayDate.Count; ix++)
                {
                    sm1 = 0;
                    Int32 sm25 = 0;

                    for (int ix2 = 0; ix2 < valueSC.Count / 8; ix2++)
                    {
                        if (string.Compare(arrayDate[ix].ToString(), valueSC[sm1 + 1].ToString()) == 0)
                        {
                            sm25 += Convert.ToInt32(Convert.ToDouble(valueSC[sm1 + 3]));
                        }
                        sm1 += 8;

                    }
                    arrayTb2[ix] = sm25.ToString();
                }

                sm1 = 0;
                // One key per distinct date-and-time pair, written as dateIndex_time, e.g.
                // "0_08:30:00" for the first sorted date; the array has one cell per row, so the
                // distinct keys always fit.
                String[] arrayTp2 = new String[valueSC.Count / 8];
                sw1 = 0;

                for (int ir2 = 0; ir2 < arrayDate.Count; ir2++)
                {
                    sm1 = 0;
                    for (int ir3 = 0; ir3 < valueSC.Count / 8; ir3++)
                    {
                        if (string.Compare(arrayDate[ir2].ToString(), valueSC[sm1 + 1].ToString()) == 0)
                        {
                            Int32 fc = 1;
                            // Linear scan for the same key; setting ir4 to the length ends the
                            // scan.
                            for (int ir4 = 0; ir4 < arrayTp2.Length; ir4++)
                            {
                                if (!String.IsNullOrEmpty(arrayTp2[ir4]))
                                {
                                    if (string.Compare(arrayTp2[ir4], ir2.ToString() + "_" + valueSC[sm1 + 2].ToString()) == 0)
                                    {
                                        fc = 0; ir4 = arrayTp2.Length;
                                    }
                                }
                            }

                            if (fc == 1)
                            {
                                arrayTp2[sw1++] = ir2.ToString() + "_" + valueSC[sm1 + 2].ToString();
                            }
                        }

                        sm1 += 8;
                    }
                }

                // Copies all cells, nulls included, sorts them as text and writes the non-empty
                // keys back to the front, leaving null cells at the tail. Text order can put "10_"
                // before "2_", which does not matter because the loop below selects keys by date
                // index, not by position; within one date the keys end up ordered by their time
                // text.
                ArrayList We1 = new ArrayList();
                for (int wr1 = 0; wr1 < valueSC.Count / 8; wr1++)
                {
                    We1.Add(arrayTp2[wr1]);
                }
                We1.Sort();

                for (int wr1 = 0; wr1 < valueSC.Count / 8; wr1++)
                {
                    arrayTp2[wr1] = null;
                }

                sw1 = 0;
                for (int wr1 = 0; wr1 < We1.Count; wr1++)
                {
                    if (We1[wr1] != null && We1[wr1] != "")
                    {
                        arrayTp2[sw1++] = We1[wr1].ToString().Trim();
                    }
                }

                // For each sorted date, every key with that date index adds one six-slot group;
                // wr2 numbers the groups within the date from 1.
                for (int ir2 = 0; ir2 < arrayDate.Count; ir2++)
                {
                    Int32 wr2 = 0;

                    for (int ir4 = 0; ir4 < arrayTp2.Length; ir4++)
                    {
                        if (!String.IsNullOrEmpty(arrayTp2[ir4]))
                        {
                            // The date index is the text before the first underscore, compared
                            // with ir2 as text.
                            if (string.Compare(ir2.ToString(), arrayTp2[ir4].Substring(0, arrayTp2[ir4].IndexOf("_"))) == 0)
                            {
                                wr2++;
                                // Expects the date text to carry the year at positions 0–3, the
                                // month at 5–6 and the day at 8–9, and rebuilds it as dd-MM-yyyy;
                                // shorter text throws.
                                String myDateString = arrayDate[ir2].ToString().Substring(8, 2) + @"-";
                                myDateString += arrayDate[ir2].ToString().Substring(5, 2) + @"-";
                                myDateString += arrayDate[ir2].ToString().Substring(0, 4);

                                valueTB.Add(obj_new.monthToTHName(Convert.ToInt16(arrayDate[ir2].ToString().Substring(5, 2))));
                                valueTB.Add(myDateString);
                                // Shows the first eight characters after the underscore; a time
                                // text shorter than that throws.
                                valueTB.Add(arrayTp2[ir4].Substring(arrayTp2[ir4].IndexOf("_") + 1, 8));
                                valueTB.Add(wr2);
                                sm2 = 0;

                                Int32 cnt3 = 0;
                                Int32 amt3 = 0;

                                // Sums the rows whose date and full time text match this key:
                                // quantity into cnt3 and price times quantity into amt3, each
                                // value rounded to an int first, so price 12.4 and qty 3 add 36.
                                for (int ix2 = 0; ix2 < valueSC.Count / 8; ix2++)
                                {
                                    if (string.Compare(valueSC[sm2 + 1].ToString(), arrayDate[ir2].ToString().Trim()) == 0
                                        && string.Compare(valueSC[sm2 + 2].ToString().Trim(), arrayTp2[ir4].Substring(arrayTp2[ir4].IndexOf("_") + 1)) == 0)
                                    {
                                        cnt3 += Convert.ToInt32(Convert.ToDouble(valueSC[sm2 + 3].ToString().Trim()));
                                        amt3 += Convert.ToInt32(Convert.ToDouble(valueSC[sm2 + 7].ToString().Trim()))*Convert.ToInt32(Convert.ToDouble(valueSC[sm2 + 3].ToString().Trim()));
                                    }
                                    sm2 += 8;
                                }
                                valueTB.Add(cnt3.ToString());
                                valueTB.Add(amt3.ToString());
                            }
                        }
                    }
                }

                valueSH.Clear();
                sm3 = 0;

                // Takes slot 0 of every six-slot group, the month value, so the repeater has one
                // row per date-and-time group.
                for (int ix = 0; ix < valueTB.Count / 6; ix++)
                {
                    valueSH.Add(valueTB[sm3]);

                    sm3 += 6;
                }

                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();

                lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";

            }
            else
            {

            }
        }
        /// <summary>
        /// Builds a search key from dd-MM-yyyy date text, time text with two-digit parts at
        /// positions 0, 3 and 6, and a round suffix: year, month and day digits, then hour, minute
        /// and second digits, then round. A time of 08:30:15 contributes "083015".
        /// </summary>
        public string ConvertDate(string date, string time, string round)
        { // convert date and time for search database
            string str_index = (date.Substring(6, 4) + date.Substring(3, 2) + date.Substring(0, 2));
            str_index += (time.Substring(0, 2) + time.Substring(3, 2) + time.Substring(6, 2));
            str_index += round;
            return str_index;
        }

        /// <summary>
        /// Same comma grouping as the approve page's Text_Qty: "9876543" gives "9,876,543", and
        /// everything from the first dot onward is appended unchanged.
        /// </summary>
        protected static string Text_Qty(string data)
        {
            string s = "";

            if (data.IndexOf(".", 0) != -1)
            {
                s = data.Substring(0, data.IndexOf(".", 0));
            }
            else
            {
                s = data;
            }

            int strIn = 0;
            char[] strChar = s.ToCharArray();
            string strout1 = "";
            for (int i = s.Length - 1; i >= 0; i--)
            {
                strIn += 1;
                strout1 += strChar[i].ToString();
                // The i != 0 test keeps a comma off the front when the digit count is a multiple
                // of three.
                if (i != 0)
                {
                    if (strIn % 3 == 0)
                    {
                        strout1 += ",";
                    }
                }
            }
            s = "";
            for (int i = strout1.Length - 1; i >= 0; i--)
            {
                s += strout1[i].ToString();
            }

            if (data.IndexOf(".", 0) != -1)
            {
                data = s + data.Substring(data.IndexOf(".", 0));
            }
            else
            {
                data = s;
            }

            return data;
        }
    }
}
