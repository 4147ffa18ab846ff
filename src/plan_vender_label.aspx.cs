/*
 * Lists the firm shipping rounds for the vendor in the session, for the SA in Session["selectSA"],
 * between the session's start and end dates. Page_Load fills the header labels from session values
 * and calls BindData_New. BindData_New reads tb_planing_status and folds its rows into rounds,
 * stored five values each in valueTB, and the repeater gets one item per round from valueSH. Any
 * failure while loading sends the user back to Default.aspx, as does a session without the
 * expected flag or user level and type. ConvertDate and Text_Qty turn a round's values into a link
 * key and a display quantity.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Web.UI;

namespace edicenter
{
    /// <summary>
    /// The vendor's counterpart of plan_pc_label: the shipping rounds (distinct firm date and time)
    /// of one SA found by the search on plan_order_home_new, with links to plan_vender_label_seql.aspx
    /// and plan_previewpdf_vender.aspx whose DC is yyyyMMdd + HHmmss + round.
    /// </summary>
    public partial class plan_vender_label : System.Web.UI.Page
    {
        Function obj_new = new Function();

        SqlConnection objConn = new SqlConnection(); SqlCommand objCmd = new SqlCommand();

        /// <summary>
        /// A flat list holding five values per round, in order; round k starts at index k*5.
        /// </summary>
        public ArrayList valueTB = new ArrayList();
        /// <summary>
        /// Holds the first value of each round in valueTB, so the repeater gets exactly one item
        /// per round.
        /// </summary>
        public ArrayList valueSH = new ArrayList();

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Session["session_flow"] = "plan_vender_label";

                // Without DC, the SA chosen on an earlier request is kept.
                if (Request["DC"] != null)
                    Session["selectSA"] = Request["DC"].Trim();

                if (Session["PagePlanUpload_item"] == "1")
                {
                    Int32 cntVen = Convert.ToInt32(Session["numSANo"]);
                    // The session holds pairs "valeSA{i}_0" (SA number) and "valeSA{i}_1"
                    // (company) for i below numSANo; when none matches, the company stored by an
                    // earlier visit is shown.
                    for (int i = 0; i < cntVen; i++)
                    {
                        if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + i.ToString() + "_0"].ToString()) == 0)
                        {
                            Session["lblCompany"] = Session["valeSA" + i.ToString() + "_1"].ToString();
                            break;
                        }
                    }

                    lblCompany.Text = Session["lblCompany"].ToString();
                    lblVender.Text = Session["id_vender"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();

                    if (Session["event_f"] == "F2")
                    {
                        lblEvent.Text = "MP Firm";
                    }
                    else
                    {
                        lblEvent.Text = "Vender Firm";
                    }

                    // dateStr and dateStp must be dd-MM-yyyy text, because BindData_New cuts them
                    // by character position.
                    lblDateFrm.Text = Session["dateStr"].ToString().Trim();
                    lblDateTo.Text = Session["dateStp"].ToString().Trim();

                    BindData_New();
                }
                else
                {
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                // Any exception above ends here, such as a missing session value or a date string
                // too short for Substring.
                Response.Redirect("Default.aspx");
            }

            // The level and type check runs after the data has been bound; a missing USNAME,
            // LEVELS or TYPES throws and also redirects.
            try
            {
                String keepid = Session["USNAME"].ToString();

                if (Session["LEVELS"].ToString() == "0" && Session["TYPES"].ToString() == "P")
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

        public void BindData_New()
        {
            String strSQL = "";

            // Reorders dd-MM-yyyy by character position into yyyy-MM-dd for the BETWEEN bounds:
            // characters 6 onward give the year, 3–4 the month and 0–1 the day.
            String selectDateStr = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            selectDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            selectDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

            String selectDateStp = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            selectDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            selectDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            // the rounds are the date and time plan_vender_label_seql lists a round by
            if (Session["event_f"] == "F2")
            {
                strSQL = "SELECT MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_ FROM dbo.tb_planing_status " +
                     "WHERE VenderID_ = @VenderID AND SANo_ = @SANo" +
                     " AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateStr AND @DateStp) AND Status_ = 'F2' AND NOT (Status_ Like '%W%')" +
                     " ORDER BY MRP_Firm_Date_,MRP_Firm_Time_";
            }
            else
            {
                // Rows are picked by MRP_Firm_Date_ in this branch too, while the date, time and
                // quantity come from the vendor firm columns.
                strSQL = "SELECT Vender_Firm_Date_,Vender_Firm_Time_,Vender_Firm_Qty_ FROM dbo.tb_planing_status " +
                        "WHERE VenderID_ = @VenderID AND SANo_ = @SANo" +
                        " AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateStr AND @DateStp) AND Status_ = 'F2*' AND NOT (Status_ Like '%W%')" +
                        " ORDER BY Vender_Firm_Date_,Vender_Firm_Time_";
            }

            SqlCommand objCmd2 = new SqlCommand(strSQL, objConn);
            objCmd2.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
            objCmd2.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
            objCmd2.Parameters.AddWithValue("@DateStr", selectDateStr);
            objCmd2.Parameters.AddWithValue("@DateStp", selectDateStp);
            SqlDataReader dr = objCmd2.ExecuteReader();

            // valueTB: 5 per round: month name, date dd-MM-yyyy, time HH:mm:ss, round of the day, qty
            valueTB.Clear();
            while (dr.Read())
            {
                String date = dr[0].ToString().Trim();
                // Expects the date column's text to start as yyyy-MM-dd and rebuilds it as
                // dd-MM-yyyy.
                String myDateString = date.Substring(8, 2) + "-" + date.Substring(5, 2) + "-" + date.Substring(0, 4);
                String time = dr[1].ToString().Trim();
                Int32 n = valueTB.Count;

                // valueTB[n-4] and [n-3] are the last round's date and time; a row sharing both is
                // added to that round's quantity at [n-1]. This merge relies on ORDER BY placing
                // equal dates and times next to each other.
                if (n > 0 && valueTB[n - 4].ToString() == myDateString && valueTB[n - 3].ToString() == time)
                {
                    valueTB[n - 1] = (Convert.ToDouble(valueTB[n - 1]) + Convert.ToDouble(dr[2].ToString())).ToString();
                }
                else
                {
                    valueTB.Add(obj_new.monthToTHName(Convert.ToInt16(date.Substring(5, 2))));
                    valueTB.Add(myDateString);
                    valueTB.Add(time);
                    // n is still the count before these Adds, so [n-4] is the previous round's
                    // date and [n-2] its number: a new time on the same date takes the next
                    // number, and a new date starts again at 1. Rows at 08:00:00 qty 10, 08:00:00
                    // qty 5 and 13:00:00 qty 7 on one date give round 1 with 15 and round 2 with
                    // 7.
                    valueTB.Add(n > 0 && valueTB[n - 4].ToString() == myDateString ? Convert.ToInt32(valueTB[n - 2]) + 1 : 1);
                    valueTB.Add(Convert.ToDouble(dr[2].ToString()).ToString());
                }
            }
            dr.Close();
            objConn.Close();

            valueSH.Clear();
            for (int ix = 0; ix < valueTB.Count / 5; ix++)
            {
                valueSH.Add(valueTB[ix * 5]);
            }

            myRepeater.DataSource = valueSH;
            myRepeater.DataBind();

            // The count shown equals the number of rounds, since valueSH has one entry per round.
            lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";
        }

        public string ConvertDate(string date, string time, string round)
        { // convert date and time for search database
            // Builds yyyyMMdd from a dd-MM-yyyy date, then HHmmss from HH:mm:ss, then appends the
            // round unchanged: time 13:05:09 with round 2 adds "1305092". A round above 9 makes
            // the key one character longer.
            string str_index = (date.Substring(6, 4) + date.Substring(3, 2) + date.Substring(0, 2));
            str_index += (time.Substring(0, 2) + time.Substring(3, 2) + time.Substring(6, 2));
            str_index += round;
            return str_index;
        }

        protected static string Text_Qty(string data)
        {
            // Shows at most three decimals with trailing zeros dropped, using the current
            // culture's group separator: 1234.5 shows as 1,234.5 where the culture groups with
            // commas, and 2 shows as 2.
            return String.Format("{0:#,0.###}", Convert.ToDouble(data));
        }
    }
}
