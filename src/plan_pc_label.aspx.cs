/*
 * Serves a supplier page that lists firm delivery plans for one scheduling agreement and date
 * range, and lets the user download the plan rows or the related PDF files. On each request,
 * Page_Load takes the filters from session state (either the approve-upload values or the saved
 * bf_ copies) and calls BindData_New. BindData_New groups the plan rows by date and time for the
 * repeater and keeps the raw rows in valueLocat. The download handlers run after Page_Load in the
 * same postback and read that list. They build file names, fetch the PDFs over FTP into a per-user
 * folder that is emptied first, and stream that folder back to the browser as one zip; btnDLAll
 * instead returns an Excel sheet built from a detail query.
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

using ClosedXML.Excel;


using System.Net;
using System.Net.NetworkInformation;

using System.IO;
using System.Threading;


using System.Security.Cryptography;

using ICSharpCode.SharpZipLib.Zip;






namespace edicenter
{
    public partial class plan_pc_label : System.Web.UI.Page
    {
        /// <summary>
        /// Helper that supplies the connection string, local storage folders, FTP base paths and
        /// credentials, the SAP connection and the file version lookup used below.
        /// </summary>
        Function obj_new = new Function();

        /// <summary>
        /// objConn is replaced with a new connection each time BindData_New runs and is closed
        /// there once the reader is done.
        /// </summary>
        SqlConnection objConn = new SqlConnection(); SqlCommand objCmd = new SqlCommand();

        /// <summary>
        /// Filled by BindData_New with six entries per display group: month name, dd-MM-yyyy date,
        /// 8-character time, sequence within the date, total quantity and total amount.
        /// </summary>
        public ArrayList valueTB = new ArrayList();
        /// <summary>
        /// Holds the first entry of each six-entry group in valueTB, so its count equals the number
        /// of groups; it is the repeater's data source.
        /// </summary>
        public ArrayList valueSH = new ArrayList();
        /// <summary>
        /// Flat copy of every query row, eight entries per row in BindData_New's column order.
        /// Fields start empty on each request, so the download handlers only see rows when
        /// Page_Load has already rebuilt this list during the same postback.
        /// </summary>
        public ArrayList valueLocat = new ArrayList();
        public Int32 cntTB = 0;
        public String flagFunc = "";
        public Int32 bfUpAll = 0;
        String DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");

        /// <summary>
        /// Replaced by the result of obj_new.SAPConnect inside each PDF download handler before any
        /// version lookup runs.
        /// </summary>
        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();


        /// <summary>
        /// Sets up the page on every request, postbacks included, and the download handlers rely on
        /// that because it refills valueLocat. Session data is read first, then the list is bound,
        /// and the access check runs last.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Int32 ck_session = 0;

            bfUpAll = 0;

            // The download buttons stay hidden unless BindData_New finds rows and turns them back
            // on.
            btnDLAll.Visible = false;
            btnDLSH.Visible = false;
            btnDLLB.Visible = false;
            btnDLCommon.Visible = false;


            try
            {
                Session["session_flow"] = "plan_pc_label";

                // Throws when USNAME is missing from the session; the catch below then sets
                // ck_session, which sends the next block down the restore path.
                lblMGName.Text = Session["USNAME"].ToString().Trim();

                // Except on the branch that resets BackofAppSeq to "0", the selected SA number
                // comes from the DC request value. A missing DC makes ToString throw and is
                // handled the same way as a missing session.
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
                // A failed read of the session or of the request counts as a lost session. The
                // next block then uses the saved bf_ values and does not try the approve-upload
                // path.
                ck_session = 1;
            }

            try
            {
                // Approve-upload path: looks up the company and vendor for the selected SA from
                // indexed session entries, then binds the list.
                if ((Session["PageApproveUpload"] == "1") && (ck_session != 1))
                {
                    Session["PageApproveUpload_item"] = "1";


                    // numSANo gives how many indexed SA entries exist. Each entry i has
                    // valeSA{i}_0 (SA number), _1 (company) and _2 (vendor). For example, with
                    // numSANo 3 the loop checks valeSA0_0 to valeSA2_0 and stops at the first
                    // exact match.
                    Int32 cntVen = Convert.ToInt32(Session["numSANo"]);
                    for (int i = 0; i < cntVen; i++)
                    {
                        if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + i.ToString() + "_0"].ToString()) == 0)
                        {
                            lblCompany.Text = Session["valeSA" + i.ToString() + "_1"].ToString();

                            lblVender.Text = Session["valeSA" + i.ToString() + "_2"].ToString();

                            // id_vender is stored for BindData_New and the download handlers,
                            // which read it instead of the label.
                            Session["id_vender"] = Session["valeSA" + i.ToString() + "_2"].ToString();

                            break;
                        }
                    }


                    lblPlant.Text = Session["id_plant"].ToString().Trim();
                    lblSANo.Text = Session["selectSA"].ToString();


                    // Turns the event code into the label text; any code other than FA, F1 or F2
                    // is shown as vender firm.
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

                    lblDateFrm.Text = Session["dateStr"].ToString().Trim();
                    lblDateTo.Text = Session["dateStp"].ToString().Trim();

                    // BindData_New needs dateStr, dateStp, event_f, id_vender, selectSA and
                    // id_plant to be present in the session when it is called.
                    BindData_New();

                    Session["BackofAppItem"] = "1";
                    Session["swPlanOrder"] = "1";
                }
                else
                {
                    // Restore path: copies the bf_ values into the working session keys, so the
                    // binding and later downloads use the same filters as the earlier search. The
                    // plant is copied to SearchPlant, but BindData_New filters on id_plant.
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
                // Any exception in either path, such as a missing session key or a bad date
                // string, sends the user to Default.aspx.
                Response.Redirect("Default.aspx");
            }


                try
                {
                    Session["PagePDF"] = "1";

                    String keepid = Session["USNAME"].ToString();

                    // Only a session with LEVELS "2" and TYPES "P" stays on the page. Any other
                    // value, or a missing key that makes ToString throw, redirects to
                    // Default.aspx.
                    if (Session["LEVELS"].ToString() == "2" && Session["TYPES"].ToString() == "P")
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
        /// Adds a JavaScript alert that runs when the page loads. Single quotes are escaped so the
        /// message cannot end the script string early. Because the script key is fixed, a second
        /// call in the same request does not add another alert.
        /// </summary>
        public static void ShowMessage(String MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }




        /// <summary>
        /// Reads the firm plan rows for the session filters and turns them into one display group
        /// per distinct date and time. It fills valueTB, valueSH and valueLocat, binds the repeater
        /// and shows the download buttons only when at least one row comes back.
        /// </summary>
        public void BindData_New()
        {
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;


            String strSQL = "";


            // Converts dd-MM-yyyy into yyyy-MM-dd for the BETWEEN filter: Substring(6) gives the
            // year, (3,2) the month and (0,2) the day. For example, a dd-MM-yyyy value becomes
            // yyyy-MM-dd with the same digits.
            String selectDateStr = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            selectDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            selectDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

            String selectDateStp = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            selectDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            selectDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);


            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();


            // The F2 branch reads the MRP firm date, time and quantity columns; the other branch
            // reads the vender firm ones. Both filter on MRP_Firm_Date_, and the column order must
            // stay the same because later code reads each row by position 0 to 7.
            if (Session["event_f"] == "F2")
            {

                strSQL = "SELECT indexes_,MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_,Location_,MRP_Control_,Plant_,Price_ FROM dbo.tb_planing_status " +
                     "WHERE VenderID_ = @VenderID AND SANo_ = @SANo" +
                     " AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateStr AND @DateStp) AND (Status_ = 'F2' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND (CKD_ = 1 OR F0_ = 1) AND Plant_ = @Plant" +
                     " GROUP BY indexes_,MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_,Location_,MRP_Control_,Plant_,Price_ ORDER BY MRP_Firm_Date_";

            }
            else
            {

                // This branch matches Status_ 'F2*' or any FC status, while the F2 branch matches
                // 'F2'. Both drop W statuses and need the CKD or F0 flag.
                strSQL = "SELECT indexes_,Vender_Firm_Date_,Vender_Firm_Time_,Vender_Firm_Qty_,Location_,MRP_Control_,Plant_,Price_ FROM dbo.tb_planing_status " +
                        "WHERE VenderID_ = @VenderID AND SANo_ = @SANo" +
                        " AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateStr AND @DateStp) AND (Status_ = 'F2*' OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND (CKD_ = 1 OR F0_ = 1) AND Plant_ = @Plant" +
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

            // Each row is stored as eight entries in a row: 0 index, 1 firm date, 2 firm time, 3
            // quantity, 4 location, 5 MRP control, 6 plant, 7 price. Every later loop steps by 8
            // and uses these offsets.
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

            // The reader is closed before its connection. With no rows, only the else branch at
            // the end runs, so the buttons stay hidden and the shared lists keep their field
            // initial values.
            dr.Close();
            objConn.Close();

            if (valueSC.Count > 0)
            {
                cntTB = 0;

                // Both shared lists are cleared before refilling, because BindData_New appends to
                // them.
                valueTB.Clear();

                valueLocat.Clear();

                ArrayList arrayDate = new ArrayList();

                // Seeds the distinct-date list with the first row's date so the check below has
                // something to compare with; that row then finds its own date and adds nothing.
                arrayDate.Add(valueSC[1].ToString());
                Int32 sm1 = 0;
                Int32 sm2 = 0;
                Int32 sm3 = 0;
                Int32 sw1 = 0;

                // The raw rows are copied unchanged; the download handlers read date, time,
                // location and MRP control from offsets 1, 2, 4 and 5.
                for (int i = 0; i < valueSC.Count; i++)
                {
                    valueLocat.Add(valueSC[i].ToString().Trim());
                }



                // Collects each distinct date string by exact comparison, so two rows only share a
                // date if their date text is identical.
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


                // Dates are sorted as strings. That gives date order as long as every value uses
                // the same year-first layout that the later Substring calls expect.
                arrayDate.Sort();

                sm1 = 0;


                // arrayTb2[ix] receives the total quantity of all rows on date ix. Each quantity
                // is parsed as a double and rounded to an int before it is added.
                String[] arrayTb2 = new String[arrayDate.Count];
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
                // One slot per row is enough, since there can't be more distinct keys than rows.
                // Each key is "dateIndex_time". For example, rows on date 0 at times T1, T1 and T2
                // give the two keys "0_T1" and "0_T2".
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
                            // Linear search over the filled slots; an existing key stops the
                            // search by pushing ir4 past the end.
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




                // Keys are moved into an ArrayList so they can be sorted; unused slots are null
                // and sort before the strings.
                ArrayList We1 = new ArrayList();
                for (int wr1 = 0; wr1 < valueSC.Count / 8; wr1++)
                {
                    We1.Add(arrayTp2[wr1]);
                }
                We1.Sort();

                // The array is cleared and refilled from the sorted list, skipping nulls and empty
                // strings, so the keys end up packed at the front in sorted order.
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



                // For each date, walks every key whose part before the underscore equals the date
                // index and emits one six-entry group. wr2 numbers these groups 1, 2, … within
                // that date.
                for (int ir2 = 0; ir2 < arrayDate.Count; ir2++)
                {
                    Int32 wr2 = 0;

                    for (int ir4 = 0; ir4 < arrayTp2.Length; ir4++)
                    {
                        if (!String.IsNullOrEmpty(arrayTp2[ir4]))
                        {
                            if (string.Compare(ir2.ToString(), arrayTp2[ir4].Substring(0, arrayTp2[ir4].IndexOf("_"))) == 0)
                            {
                                wr2++;
                                // The date string is taken to be yyyy-MM-dd at the start: chars
                                // 8-9 are the day, 5-6 the month and 0-3 the year, rebuilt here as
                                // dd-MM-yyyy.
                                String myDateString = arrayDate[ir2].ToString().Substring(8, 2) + @"-";
                                myDateString += arrayDate[ir2].ToString().Substring(5, 2) + @"-";
                                myDateString += arrayDate[ir2].ToString().Substring(0, 4);

                                valueTB.Add(obj_new.monthToTHName(Convert.ToInt16(arrayDate[ir2].ToString().Substring(5, 2))));
                                valueTB.Add(myDateString);
                                // Keeps exactly eight characters of the time after the underscore;
                                // a shorter time value makes Substring throw.
                                valueTB.Add(arrayTp2[ir4].Substring(arrayTp2[ir4].IndexOf("_") + 1, 8));
                                valueTB.Add(wr2);
                                sm2 = 0;

                                Int32 cnt3 = 0;
                                Int32 amt3 = 0;

                                // Adds up quantity and amount over all rows with this date and
                                // time, whatever their location or MRP control. Each row's amount
                                // is price times quantity rounded to an int. For example,
                                // quantities 10 and 5 at price 2.5 give cnt3 15 and amt3 25 + 12 =
                                // 37, because Convert.ToInt32 rounds 12.5 to the even 12.
                                for (int ix2 = 0; ix2 < valueSC.Count / 8; ix2++)
                                {
                                    if (string.Compare(valueSC[sm2 + 1].ToString(), arrayDate[ir2].ToString().Trim()) == 0
                                        && string.Compare(valueSC[sm2 + 2].ToString().Trim(), arrayTp2[ir4].Substring(arrayTp2[ir4].IndexOf("_") + 1)) == 0)
                                    {
                                        cnt3 += Convert.ToInt32(Convert.ToDouble(valueSC[sm2 + 3].ToString().Trim()));
                                        amt3 += Convert.ToInt32(Convert.ToDouble(valueSC[sm2 + 7].ToString().Trim()) * Convert.ToDouble(valueSC[sm2 + 3].ToString().Trim()));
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

                // Takes every sixth entry of valueTB, which is the month name, so the repeater
                // gets one item per group.
                for (int ix = 0; ix < valueTB.Count / 6; ix++)
                {
                    valueSH.Add(valueTB[sm3]);

                    sm3 += 6;
                }

                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();

                // Shows the number of repeater items, which is the group count, between the two
                // fixed text pieces.
                lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";

                btnDLAll.Visible = true;
                btnDLSH.Visible = true;
                btnDLLB.Visible = true;
                btnDLCommon.Visible = true;

            }
            else
            {

                btnDLAll.Visible = false;
                btnDLSH.Visible = false;
                btnDLLB.Visible = false;
                btnDLCommon.Visible = false;
            }
        }
        /// <summary>
        /// Builds a search key from a dd-MM-yyyy date, an HH:mm:ss time and a round suffix. The
        /// date becomes yyyyMMdd, the time HHmmss, and the round is appended unchanged. For
        /// example, dd-MM-yyyy with hh:mm:ss and round R gives yyyyMMddhhmmssR. Both strings must
        /// be long enough for the fixed positions.
        /// </summary>
        public string ConvertDate(string date, string time, string round)
        { // convert date and time for search database
            string str_index = (date.Substring(6, 4) + date.Substring(3, 2) + date.Substring(0, 2));
            str_index += (time.Substring(0, 2) + time.Substring(3, 2) + time.Substring(6, 2));
            str_index += round;
            return str_index;
        }


        /// <summary>
        /// Inserts a comma before every third digit from the right in the whole-number part and
        /// keeps any decimal part unchanged. It reverses the digits and adds a comma after every
        /// third one except the last, then reverses back. For example, "1234567.50" goes to
        /// "765,432,1" and then to "1,234,567.50".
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
                // No comma after the leftmost digit, so "123" stays "123" and not ",123".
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


            // The text from the first dot onward, the dot included, is added back after the
            // grouped whole part.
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

        /// <summary>
        /// Turns a status string into display text. For event F1, the F0/F1 release stages are
        /// checked first, then F2, the cancel codes and F2*, in that order. For any other event
        /// only four status values are recognised. Values that match nothing return an empty
        /// string.
        /// </summary>
        protected static string Text_UpStatus(string ev, string stat, string statUp, string statUp2)
        {
            string result = "";

            if (ev == "F1")
            {
                // When stat has F0 but no F1, statUp decides between waiting for the MP release
                // and waiting for manager approval.
                if (!stat.Contains("F1") && stat.Contains("F0") && !stat.Contains("F1*") && !statUp.Contains("1"))
                {
                    result = "Wait MP Release";
                }
                else if (!stat.Contains("F1") && stat.Contains("F0") && !stat.Contains("F1*") && statUp.Contains("1"))
                {
                    result = "Wait MNGRMP Approve";
                }
                else if (stat.Contains("F1*") && statUp2.Contains("1"))
                {
                    result = "Wait MP Firm(SAP)";
                }
                else if (!stat.Contains("F0") && stat.Contains("F1") && !stat.Contains("F1*") && !statUp.Contains("1"))
                {
                    result = "Wait MP Release";
                }
                else if (!stat.Contains("F0") && stat.Contains("F1") && !stat.Contains("F1*") && statUp.Contains("1"))
                {
                    result = "Wait MNGRMP Approve";
                }
                else if (!stat.Contains("F0") && stat.Contains("F1*") && statUp2.Contains("1"))
                {
                    result = "Wait MP Firm(SAP)";
                }


                else if (stat.Contains("F2") && !stat.Contains("F2*"))
                {
                    result = "Wait Vender Confirm";
                }
                else if (stat.Contains("FCMP"))
                {
                    result = "MP Cancel";
                }
                else if (stat.Contains("FCMG"))
                {
                    result = "MNGRMP Cancel";
                }
                else if (stat.Contains("F2*"))
                {
                    result = "OK";
                }
            }
            else
            {

                // Outside F1, "F2" and "F2*" must match the whole status, while the cancel codes
                // only need to appear somewhere in it.
                if (stat == "F2")
                {
                    result = "Wait Vender Confirm";
                }
                else if (stat.Contains("FCMP"))
                {
                    result = "MP Cancel";
                }
                else if (stat.Contains("FCVD"))
                {
                    result = "Vender Cancel";
                }
                else if (stat == "F2*")
                {
                    result = "OK";
                }
            }


            return result;
        }

        /// <summary>
        /// Works out the release text from sta and f1up, then adds a prefix for F0 or CKD. The
        /// checks go in order: F1 without F1* and no "1" in f1up; F1 with f1up; F0 without F0* with
        /// f1up; and anything else gives "Final Release".
        /// </summary>
        protected static string Text_Status(string sta, string f1up, string statF0, string statCKD)
        {
            string result = "";


            if (sta.Contains("F1") && !sta.Contains("F1*") && !f1up.Contains("1"))
            {
                result = "Wait MP Release";
            }
            else if (sta.Contains("F1") && !sta.Contains("F1*") && f1up.Contains("1"))
            {
                result = "Wait Release";
            }
            else if (sta.Contains("F0") && !sta.Contains("F0*") && f1up.Contains("1"))
            {
                result = "Wait Release";
            }
            else
            {
                result = "Final Release";
            }



            // Whenever f1up contains "1", the result is forced to "Final Release" no matter which
            // branch above was taken.
            if (f1up.Contains("1"))
            {
                result = "Final Release";
            }


            // The F0 prefix takes precedence: when both flags contain "1", only "(F0) " is added.
            if (statF0.Contains("1"))
            {
                result = "(F0) " + result;
            }
            else if (statCKD.Contains("1"))
            {
                result = "(CKD) " + result;
            }


            return result;
        }

        private Int32 CheckSysDate_FromTxtbox(String txtFrm)
        {
            String strDate = System.DateTime.Now.ToString("dd-MM-yyyy");
            Int32 cnt_Check = 1;
            int numy1 = 0;
            int numy2 = 0;

            numy1 = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + (txtFrm[9]);
            numy2 = (strDate[6] * 1000) + (strDate[7] * 100) + (strDate[8] * 10) + (strDate[9]);

            if (numy1 > numy2)
            {
                cnt_Check = 1;
            }
            else if (numy1 < numy2)
            {
                cnt_Check = 0;
            }
            else
            {
                numy1 = (txtFrm[3] * 10) + (txtFrm[4]);
                numy2 = (strDate[3] * 10) + (strDate[4]);

                if (numy1 >= numy2)
                {
                    cnt_Check = 1;
                }
                else if (numy1 < numy2)
                {
                    cnt_Check = 0;
                }
            }

            return cnt_Check;

        }







        /// <summary>
        /// Builds an Excel sheet of detail plan rows for the session filters and sends it as a
        /// download. Response.End stops the page, so no HTML is added after the file bytes.
        /// </summary>
        protected void btnDLAll_Click(object sender, EventArgs e)
        {
            // Same dd-MM-yyyy to yyyy-MM-dd conversion as in BindData_New; the converted values
            // are also used in the download file name.
            String selectDateStr = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            selectDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            selectDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

            String selectDateStp = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            selectDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            selectDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);



            string constr = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;



            // The adapter opens and closes the connection itself during Fill; the using blocks
            // dispose the connection, command, adapter, table and workbook.
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {


                String myStr = "";

                if (Session["event_f"] == "F2")
                {
                                            // Unlike BindData_New, these queries match Status_
                                            // exactly ('F2' or 'F2*') and have no CKD/F0
                                            // condition, so the sheet can contain a different set
                                            // of rows than the on-page list.
                                            myStr = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,Price_ AS PriceOfUnit,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status " +
                            "WHERE VenderID_ = @VenderID AND SANo_ = @SANo" +
                            " AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateStr AND @DateStp) AND Status_ = 'F2' AND NOT (Status_ Like '%W%') AND Plant_ = @Plant" + 
                            " GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,Price_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY MRP_Firm_Date_,Item_,Sequence_";
                }
                else
                {
                                            myStr = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Price_ AS PriceOfUnit,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status " +
                            "WHERE VenderID_ = @VenderID AND SANo_ = @SANo" +
                            " AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateStr AND @DateStp) AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND Plant_ = @Plant" + 
                            " GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Price_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }

                using (SqlCommand cmd = new SqlCommand(myStr))
                {
                    cmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
                    cmd.Parameters.AddWithValue("@DateStr", selectDateStr);
                    cmd.Parameters.AddWithValue("@DateStp", selectDateStp);
                    cmd.Parameters.AddWithValue("@Plant", Session["id_plant"].ToString().Trim());

                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = con;
                        sda.SelectCommand = cmd;
                        using (System.Data.DataTable dt = new System.Data.DataTable())
                        {
                            sda.Fill(dt);
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                // ClosedXML makes the sheet's header row from the DataTable column
                                // names, so the aliases FileNo and PriceOfUnit become column
                                // titles.
                                wb.Worksheets.Add(dt, "Sheet1");

                                // Clears any buffered page output so that only the workbook bytes
                                // reach the client.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                                // The file name has a different prefix for the F2 event and
                                // otherwise, followed by the SA number and the converted date
                                // range.
                                if(Session["event_f"] == "F2")
                                     Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + selectDateStr + "_to_" + selectDateStp + ".xlsx");
                                else
                                     Response.AddHeader("content-disposition", "attachment;filename=SAS_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + selectDateStr + "_to_" + selectDateStp + ".xlsx");



                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    // The workbook is saved to memory first and then copied to the
                                    // response stream in one write.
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
        /// Rejects a null or empty name, "." or "..", and any character that is invalid in a file
        /// name, path separators included. Each value can therefore only name one folder level
        /// under the base directories.
        /// </summary>
        private static void CheckFolderName(String name)
        {
            if (String.IsNullOrEmpty(name) || name == "." || name == ".." || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("Invalid folder name.", "name");
        }

        /// <summary>
        /// Makes sure the storage folders exist for SA id and login uid, then empties the two
        /// per-user folders. Files left over from an earlier download can't end up in the next zip.
        /// Both names are checked before any folder is touched, so a bad name throws without
        /// changing anything.
        /// </summary>
        private void CreateDirForSaveFTP(String id, String uid)
        {
            CheckFolderName(id);
            CheckFolderName(uid);

            // The three base folders are created in order, so a nested path under MGR_FTPDir3
            // always has its parent folders.
            if (!Directory.Exists(obj_new.MGR_FTPDir1))
                Directory.CreateDirectory(obj_new.MGR_FTPDir1);

            if (!Directory.Exists(obj_new.MGR_FTPDir2))
                Directory.CreateDirectory(obj_new.MGR_FTPDir2);

            if (!Directory.Exists(obj_new.MGR_FTPDir3))
                Directory.CreateDirectory(obj_new.MGR_FTPDir3);

            // Create Dir SA NO.
            if (!Directory.Exists(obj_new.MGR_FTPDir3 + "/" + id))
                Directory.CreateDirectory(obj_new.MGR_FTPDir3 + "/" + id);

            if (!Directory.Exists(obj_new.MGR_FTPDirShip + "/" + id))
                Directory.CreateDirectory(obj_new.MGR_FTPDirShip + "/" + id);

            // Create Dir SA Login ID of Vender
            if (!Directory.Exists(obj_new.MGR_FTPDir3 + "/" + id + "/" + uid))
                Directory.CreateDirectory(obj_new.MGR_FTPDir3 + "/" + id + "/" + uid);


            // Deletes every file and, recursively, every subfolder in the per-user folder under
            // MGR_FTPDir3; the handlers download into this folder and zip it afterwards.
            DirectoryInfo dir1 = new DirectoryInfo(obj_new.MGR_FTPDir3 + "/" + id + "/" + uid);
            foreach (FileInfo file1 in dir1.GetFiles())
            {
                file1.Delete();
            }

            foreach (DirectoryInfo subDir1 in dir1.GetDirectories())
            {
                subDir1.Delete(true);
            }


            if (!Directory.Exists(obj_new.MGR_FTPDirShip + "/" + id + "/" + uid))
                Directory.CreateDirectory(obj_new.MGR_FTPDirShip + "/" + id + "/" + uid);


            // The matching folder under MGR_FTPDirShip is emptied the same way.
            DirectoryInfo dir2 = new DirectoryInfo(obj_new.MGR_FTPDirShip + "/" + id + "/" + uid);
            foreach (FileInfo file21 in dir2.GetFiles())
            {
                file21.Delete();
            }

            foreach (DirectoryInfo subDir21 in dir2.GetDirectories())
            {
                subDir21.Delete(true);
            }
        }

        /// <summary>
        /// Downloads the shipping PDFs (SL_ prefix) for each distinct date, time, location and MRP
        /// control in valueLocat and sends them as one zip. If nothing was downloaded, or any step
        /// throws, the user gets an alert instead.
        /// </summary>
        protected void btnDLSH_Click(object sender, EventArgs e)
        {
            try
            {
                // Builds yyMMdd from dd-MM-yyyy for the zip name: Substring(8) gives the last two
                // year digits, then the month and the day are appended.
                String selectDateStr = Session["dateStr"].ToString().Trim().Substring(8); // Call Function FTP
                selectDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                selectDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                String selectDateStp = Session["dateStp"].ToString().Trim().Substring(8); // Call Function FTP
                selectDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                selectDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);



                int cnt3 = 0;
                // Must run before any download, because it creates and empties the folder the
                // files are saved to and the zip is read from.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());


                ArrayList arrayDate = new ArrayList();

                Int32 sm2 = 0; Int32 sm3 = 0;

                // Reduces the rows to distinct (date, time, location, MRP control) groups of four,
                // using an exact match on all four values. Several rows that differ only in
                // quantity or price give one file request.
                for (int ix = 0; ix < valueLocat.Count / 8; ix++)
                {
                    String st1 = valueLocat[sm2 + 1].ToString().Trim();
                    String st2 = valueLocat[sm2 + 2].ToString().Trim();
                    String st3 = valueLocat[sm2 + 4].ToString().Trim();
                    String st4 = valueLocat[sm2 + 5].ToString().Trim();



                    if (arrayDate.Count > 0)
                    {
                        sm3 = 0;

                        Int32 fc = 0;
                        for (int ix2 = 0; ix2 < arrayDate.Count / 4; ix2++)
                        {
                            Int32 ik = 0;
                            Int32 ik2 = 0;
                            Int32 ik3 = 0;
                            Int32 ik4 = 0;

                            if (string.Compare(st1, arrayDate[sm3].ToString().Trim()) == 0) ik = 1;
                            if (string.Compare(st2, arrayDate[sm3 + 1].ToString().Trim()) == 0) ik2 = 1;
                            if (string.Compare(st3, arrayDate[sm3 + 2].ToString().Trim()) == 0) ik3 = 1;
                            if (string.Compare(st4, arrayDate[sm3 + 3].ToString().Trim()) == 0) ik4 = 1;


                            if (ik == 1 && ik2 == 1 && ik3 == 1 && ik4 == 1)
                            {
                                fc = 1; ix2 = arrayDate.Count;
                            }

                            sm3 += 4;
                        }

                        if (fc == 0)
                        {
                            arrayDate.Add(st1);
                            arrayDate.Add(st2);
                            arrayDate.Add(st3);
                            arrayDate.Add(st4);
                        }
                    }
                    else
                    {
                        arrayDate.Add(st1);
                        arrayDate.Add(st2);
                        arrayDate.Add(st3);
                        arrayDate.Add(st4);
                    }

                    sm2 += 8;
                }



                sm2 = 0;

                // Drops leading zeros from the vendor id for the FTP folder name; zeros after the
                // first non-zero character are kept. For example, "000120034" becomes "120034".
                char[] strChar = Session["id_vender"].ToString().ToCharArray();
                String ven_char = "";

                Int32 ik5 = 0;

                for (int ix = 0; ix < strChar.Length; ix++)
                {
                    if (string.Compare(strChar[ix].ToString(), "0") != 0) ik5 = 1;
                    if (ik5 == 1) ven_char += strChar[ix].ToString();
                }



                // Connect rfc
                rfc = obj_new.SAPConnect(rfc);


                Int32 cnt2 = 0;

                // Each group is handled in its own try block, so a failed version lookup or a bad
                // date string skips only that group.
                for (int i = 0; i < arrayDate.Count / 4; i++)
                {
                    try
                    {
                        // FTP DOWNLOAD

                        // PDF File
                        String FTPDir = obj_new.FTP_Path_Ship + ven_char + "/20" + arrayDate[sm2].ToString().Trim().Substring(2, 2) + "/" + arrayDate[sm2].ToString().Trim().Substring(5, 2) + "/";
                        // The FTP folder is the ship base path plus vendor/20yy/MM/, from date
                        // chars 2-3 and 5-6. The file name is SL_{SA}_{MRP
                        // control}{location}_{yyMMdd}_{time without colons}_{version}.PDF.
                        String FTPFileName = "SL_" + lblSANo.Text.Trim() + "_" + arrayDate[sm2 + 3].ToString().Trim() +
                            arrayDate[sm2 + 2].ToString().Trim() + "_" + arrayDate[sm2].ToString().Trim().Substring(2, 2) +
                            arrayDate[sm2].ToString().Trim().Substring(5, 2) + arrayDate[sm2].ToString().Trim().Substring(8, 2) + '_' + arrayDate[sm2 + 1].ToString().Trim().Replace(":", "");


                        // The lookup key is the file name without its SL_ prefix and extension;
                        // obj_new.CheckVersion returns the version text added to the name.
                        String Zwww115v_N = lblSANo.Text.Trim() + "_" + arrayDate[sm2 + 3].ToString().Trim() +
                            arrayDate[sm2 + 2].ToString().Trim() + "_" + arrayDate[sm2].ToString().Trim().Substring(2, 2) +
                            arrayDate[sm2].ToString().Trim().Substring(5, 2) + arrayDate[sm2].ToString().Trim().Substring(8, 2) + '_' + arrayDate[sm2 + 1].ToString().Trim().Replace(":", "");


                        String Zwww115v2 = obj_new.CheckVersion(Zwww115v_N, rfc);


                        FTPFileName += "_" + Zwww115v2 + ".PDF";

                        // FTPDownload_PDF returns 1 after a complete copy and 0 on any failure. A
                        // failure is retried up to ten more times and stops at the first success;
                        // only successes raise cnt2.
                        Int32 chk_file = FTPDownload_PDF(FTPDir + FTPFileName, obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim() + '/' + FTPFileName);


                        if (chk_file == 0)
                        {
                            for (int k = 0; k < 10; k++)
                            {
                                Int32 chk_file2 = FTPDownload_PDF(FTPDir + FTPFileName, obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim() + '/' + FTPFileName);

                                if (chk_file2 == 2)
                                {
                                    k = 10; break;
                                }
                                else if (chk_file2 == 1)
                                {
                                    cnt2 += 1;
                                    k = 10; break;
                                }
                            }
                        }
                        else if (chk_file == 1)
                        {
                            cnt2 += 1;
                        }


                    }
                    catch
                    {

                    }



                    sm2 += 4;
                }


                // The zip is sent only when at least one PDF arrived; it contains everything in
                // the per-user folder, which CreateDirForSaveFTP emptied at the start.
                if (cnt2 > 0)
                {
                    String zipFileName = "Shipping_" + Session["selectSA"].ToString() + "_" + selectDateStr + "_to_" + selectDateStp + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim(), zipFileName);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", Page);
                }


            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", Page);
            }

        }


        /// <summary>
        /// Same flow as btnDLSH_Click but fetches the label PDFs (BC_ prefix) from the label FTP
        /// path. It saves them into the same per-user folder and names the zip Label_.
        /// </summary>
        protected void btnDLLB_Click(object sender, EventArgs e)
        {
            try
            {
                // Builds yyMMdd from dd-MM-yyyy for the zip name, as in the shipping handler.
                String selectDateStr = Session["dateStr"].ToString().Trim().Substring(8); // Call Function FTP
                selectDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                selectDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                String selectDateStp = Session["dateStp"].ToString().Trim().Substring(8); // Call Function FTP
                selectDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                selectDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);



                int cnt3 = 0;
                // Empties the per-user folder, so the zip later holds only the labels fetched by
                // this click.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());


                ArrayList arrayDate = new ArrayList();

                Int32 sm2 = 0; Int32 sm3 = 0;

                // Same dedupe into groups of four (date, time, location, MRP control) as in the
                // shipping handler.
                for (int ix = 0; ix < valueLocat.Count / 8; ix++)
                {
                    String st1 = valueLocat[sm2 + 1].ToString().Trim();
                    String st2 = valueLocat[sm2 + 2].ToString().Trim();
                    String st3 = valueLocat[sm2 + 4].ToString().Trim();
                    String st4 = valueLocat[sm2 + 5].ToString().Trim();



                    if (arrayDate.Count > 0)
                    {
                        sm3 = 0;

                        Int32 fc = 0;

                        for (int ix2 = 0; ix2 < arrayDate.Count / 4; ix2++)
                        {
                            Int32 ik = 0;
                            Int32 ik2 = 0;
                            Int32 ik3 = 0;
                            Int32 ik4 = 0;

                            if (string.Compare(st1, arrayDate[sm3].ToString().Trim()) == 0) ik = 1;
                            if (string.Compare(st2, arrayDate[sm3 + 1].ToString().Trim()) == 0) ik2 = 1;
                            if (string.Compare(st3, arrayDate[sm3 + 2].ToString().Trim()) == 0) ik3 = 1;
                            if (string.Compare(st4, arrayDate[sm3 + 3].ToString().Trim()) == 0) ik4 = 1;


                            if (ik == 1 && ik2 == 1 && ik3 == 1 && ik4 == 1)
                            {
                                fc = 1; ix2 = arrayDate.Count;
                            }

                            sm3 += 4;
                        }

                        if (fc == 0)
                        {
                            arrayDate.Add(st1);
                            arrayDate.Add(st2);
                            arrayDate.Add(st3);
                            arrayDate.Add(st4);
                        }
                    }
                    else
                    {
                        arrayDate.Add(st1);
                        arrayDate.Add(st2);
                        arrayDate.Add(st3);
                        arrayDate.Add(st4);
                    }

                    sm2 += 8;
                }


                sm2 = 0;

                // Drops leading zeros from the vendor id for the FTP folder path.
                char[] strChar = Session["id_vender"].ToString().ToCharArray();
                String ven_char = "";

                Int32 ik5 = 0;

                for (int ix = 0; ix < strChar.Length; ix++)
                {
                    if (string.Compare(strChar[ix].ToString(), "0") != 0) ik5 = 1;
                    if (ik5 == 1) ven_char += strChar[ix].ToString();
                }



                // Connect rfc
                rfc = obj_new.SAPConnect(rfc);

                Int32 cnt2 = 0;


                // Each group is tried on its own; an exception skips that group and the loop moves
                // on to the next one.
                for (int i = 0; i < arrayDate.Count / 4; i++)
                {
                    try
                    {
                        // FTP DOWNLOAD

                        // PDF File
                        String FTPDir = obj_new.FTP_Path_Label + ven_char + "/20" + arrayDate[sm2].ToString().Trim().Substring(2, 2) + "/" + arrayDate[sm2].ToString().Trim().Substring(5, 2) + "/";
                        String FTPFileName = "BC_" + lblSANo.Text.Trim() + "_" + arrayDate[sm2 + 3].ToString().Trim() + arrayDate[sm2 + 2].ToString().Trim() + "_" +
                            arrayDate[sm2].ToString().Trim().Substring(2, 2) + arrayDate[sm2].ToString().Trim().Substring(5, 2) + arrayDate[sm2].ToString().Trim().Substring(8, 2) + '_' + arrayDate[sm2 + 1].ToString().Trim().Replace(":", "");



                        String Zwww115v_N = lblSANo.Text.Trim() + "_" + arrayDate[sm2 + 3].ToString().Trim() + arrayDate[sm2 + 2].ToString().Trim() + "_" +
                            arrayDate[sm2].ToString().Trim().Substring(2, 2) + arrayDate[sm2].ToString().Trim().Substring(5, 2) + arrayDate[sm2].ToString().Trim().Substring(8, 2) + '_' + arrayDate[sm2 + 1].ToString().Trim().Replace(":", "");


                        String Zwww115v2 = obj_new.CheckVersion(Zwww115v_N, rfc);
                        FTPFileName += "_" + Zwww115v2 + ".PDF";

                        // One first try plus up to ten retries; cnt2 counts only the labels that
                        // were fully downloaded.
                        Int32 chk_file = FTPDownload_PDF(FTPDir + FTPFileName, obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim() + '/' + FTPFileName);


                        if (chk_file == 0)
                        {
                            for (int k = 0; k < 10; k++)
                            {
                                Int32 chk_file2 = FTPDownload_PDF(FTPDir + FTPFileName, obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim() + '/' + FTPFileName);

                                if (chk_file2 == 2)
                                {
                                    k = 10; break;
                                }
                                else if (chk_file2 == 1)
                                {
                                    cnt2 += 1;
                                    k = 10; break;
                                }
                            }
                        }
                        else if (chk_file == 1)
                        {
                            cnt2 += 1;
                        }


                    }
                    catch
                    {

                    }


                    sm2 += 4;
                }


                // Sends the label zip only if at least one label downloaded.
                if (cnt2 > 0)
                {
                    String zipFileName = "Label_" + Session["selectSA"].ToString() + "_" + selectDateStr + "_to_" + selectDateStp + "_" + Session["id_vender"].ToString() + ".zip";
                    FTPDownload_ZIP(obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim(), zipFileName);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", Page);
                }


            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", Page);
            }
        }

        /// <summary>
        /// Downloads the shipping and label PDFs for each distinct group together and zips them. It
        /// refuses to send the zip unless each group that produced any file produced both files.
        /// </summary>
        protected void btnDLCommon_Click(object sender, EventArgs e)
        {
            try
            {
                // Builds yyMMdd from dd-MM-yyyy for the zip name.
                String selectDateStr = Session["dateStr"].ToString().Trim().Substring(8); // Call Function FTP
                selectDateStr += Session["dateStr"].ToString().Trim().Substring(3, 2);
                selectDateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);

                String selectDateStp = Session["dateStp"].ToString().Trim().Substring(8); // Call Function FTP
                selectDateStp += Session["dateStp"].ToString().Trim().Substring(3, 2);
                selectDateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);

                int cnt3 = 0;
                // Empties the per-user folder that both kinds of file are downloaded into.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());



                ArrayList arrayDate = new ArrayList();

                Int32 sm2 = 0; Int32 sm3 = 0;

                // Dedupe into (date, time, location, MRP control) groups, as in the other PDF
                // handlers.
                for (int ix = 0; ix < valueLocat.Count / 8; ix++)
                {
                    String st1 = valueLocat[sm2 + 1].ToString().Trim();
                    String st2 = valueLocat[sm2 + 2].ToString().Trim();
                    String st3 = valueLocat[sm2 + 4].ToString().Trim();
                    String st4 = valueLocat[sm2 + 5].ToString().Trim();



                    if (arrayDate.Count > 0)
                    {
                        sm3 = 0;

                        Int32 fc = 0;

                        for (int ix2 = 0; ix2 < arrayDate.Count / 4; ix2++)
                        {
                            Int32 ik = 0;
                            Int32 ik2 = 0;
                            Int32 ik3 = 0;
                            Int32 ik4 = 0;

                            if (string.Compare(st1, arrayDate[sm3].ToString().Trim()) == 0) ik = 1;
                            if (string.Compare(st2, arrayDate[sm3 + 1].ToString().Trim()) == 0) ik2 = 1;
                            if (string.Compare(st3, arrayDate[sm3 + 2].ToString().Trim()) == 0) ik3 = 1;
                            if (string.Compare(st4, arrayDate[sm3 + 3].ToString().Trim()) == 0) ik4 = 1;


                            if (ik == 1 && ik2 == 1 && ik3 == 1 && ik4 == 1)
                            {
                                fc = 1; ix2 = arrayDate.Count;
                            }

                            sm3 += 4;
                        }

                        if (fc == 0)
                        {
                            arrayDate.Add(st1);
                            arrayDate.Add(st2);
                            arrayDate.Add(st3);
                            arrayDate.Add(st4);
                        }
                    }
                    else
                    {
                        arrayDate.Add(st1);
                        arrayDate.Add(st2);
                        arrayDate.Add(st3);
                        arrayDate.Add(st4);
                    }

                    sm2 += 8;
                }

                sm2 = 0;

                // Drops leading zeros from the vendor id for both FTP folder paths.
                char[] strChar = Session["id_vender"].ToString().ToCharArray();
                String ven_char = "";

                Int32 ik5 = 0;

                for (int ix = 0; ix < strChar.Length; ix++)
                {
                    if (string.Compare(strChar[ix].ToString(), "0") != 0) ik5 = 1;
                    if (ik5 == 1) ven_char += strChar[ix].ToString();
                }



                // Connect rfc
                rfc = obj_new.SAPConnect(rfc);


                // cnt2 counts shipping files and cnt4 label files. cnt6 counts groups that gave at
                // least one file, and cnt5 groups that gave both.
                Int32 cnt2 = 0;
                Int32 cnt4 = 0;
                Int32 cnt5 = 0;
                Int32 cnt6 = 0;

                for (int i = 0; i < arrayDate.Count / 4; i++)
                {
                    try
                    {
                        // FTP DOWNLOAD

                        // PDF File
                        String FTPDir = obj_new.FTP_Path_Ship + ven_char + "/20" + arrayDate[sm2].ToString().Trim().Substring(2, 2) + "/" + arrayDate[sm2].ToString().Trim().Substring(5, 2) + "/";
                        String FTPDir2 = obj_new.FTP_Path_Label + ven_char + "/20" + arrayDate[sm2].ToString().Trim().Substring(2, 2) + "/" + arrayDate[sm2].ToString().Trim().Substring(5, 2) + "/";
                        String FTPFileName = "SL_" + lblSANo.Text.Trim() + "_" + arrayDate[sm2 + 3].ToString().Trim() + arrayDate[sm2 + 2].ToString().Trim() + "_" +
                            arrayDate[sm2].ToString().Trim().Substring(2, 2) + arrayDate[sm2].ToString().Trim().Substring(5, 2) + arrayDate[sm2].ToString().Trim().Substring(8, 2) + '_' + arrayDate[sm2 + 1].ToString().Trim().Replace(":", "");
                        String FTPFileName2 = "BC_" + lblSANo.Text.Trim() + "_" + arrayDate[sm2 + 3].ToString().Trim() + arrayDate[sm2 + 2].ToString().Trim() + "_" +
                            arrayDate[sm2].ToString().Trim().Substring(2, 2) + arrayDate[sm2].ToString().Trim().Substring(5, 2) + arrayDate[sm2].ToString().Trim().Substring(8, 2) + '_' + arrayDate[sm2 + 1].ToString().Trim().Replace(":", "");



                        String Zwww115v_N = lblSANo.Text.Trim() + "_" + arrayDate[sm2 + 3].ToString().Trim() + arrayDate[sm2 + 2].ToString().Trim() + "_" +
                            arrayDate[sm2].ToString().Trim().Substring(2, 2) + arrayDate[sm2].ToString().Trim().Substring(5, 2) + arrayDate[sm2].ToString().Trim().Substring(8, 2) + '_' + arrayDate[sm2 + 1].ToString().Trim().Replace(":", "");


                        String Zwww115v2 = obj_new.CheckVersion(Zwww115v_N, rfc);
                        FTPFileName += "_" + Zwww115v2 + ".PDF";
                        FTPFileName2 += "_" + Zwww115v2 + ".PDF";

                        // The counters are saved before the downloads so the code can tell
                        // afterwards which files this group produced.
                        Int32 oldc1 = cnt2; Int32 oldc2 = cnt4;

                        Int32 chk_file = FTPDownload_PDF(FTPDir + FTPFileName, obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim() + '/' + FTPFileName);


                        if (chk_file == 0)
                        {
                            for (int k = 0; k < 10; k++)
                            {
                                Int32 chk_file2 = FTPDownload_PDF(FTPDir + FTPFileName, obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim() + '/' + FTPFileName);

                                if (chk_file2 == 2)
                                {
                                    k = 10; break;
                                }
                                else if (chk_file2 == 1)
                                {
                                    cnt2 += 1;
                                    k = 10; break;
                                }
                            }
                        }
                        else if (chk_file == 1)
                        {
                            cnt2 += 1;
                        }




                        // The label file gets its own first try and up to ten retries, separate
                        // from the shipping file's.
                        Int32 chk_file3 = FTPDownload_PDF(FTPDir2 + FTPFileName2, obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim() + '/' + FTPFileName2);


                        if (chk_file3 == 0)
                        {
                            for (int k = 0; k < 10; k++)
                            {
                                Int32 chk_file4 = FTPDownload_PDF(FTPDir2 + FTPFileName2, obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim() + '/' + FTPFileName2);

                                if (chk_file4 == 2)
                                {
                                    k = 10; break;
                                }
                                else if (chk_file4 == 1)
                                {
                                    cnt4 += 1;
                                    k = 10; break;
                                }
                            }
                        }
                        else if (chk_file3 == 1)
                        {
                            cnt4 += 1;
                        }

                        // A group that produced one or both files raises cnt6.
                        if (oldc1 != cnt2 || oldc2 != cnt4)
                        {
                            cnt6 += 1;
                        }


                        // Only a group where both counters went up by one raises cnt5.
                        if (oldc1 + 1 == cnt2 && oldc2 + 1 == cnt4)
                        {
                            cnt5 += 1;
                        }

                    }
                    catch
                    {

                    }



                    sm2 += 4;
                }


                // Needs at least one complete pair, equal shipping and label counts, and no group
                // with only one file. For example, with three groups where A gives both, B only
                // the shipping file and C nothing: cnt2 = 2, cnt4 = 1, cnt6 = 2, cnt5 = 1, so the
                // user gets the error alert and no zip.
                if (cnt5 > 0)
                {
                    if (cnt2 == cnt4 && cnt6 == cnt5)
                    {
                        String zipFileName = "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" + selectDateStr + "_to_" + selectDateStp + "_" + Session["id_vender"].ToString() + ".zip";
                        FTPDownload_ZIP(obj_new.MGR_FTPDir3 + '/' + Session["selectSA"].ToString() + '/' + Session["ULogin"].ToString().Trim(), zipFileName);
                    }
                    else
                        ShowMessage("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", Page);
                }
                else
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", Page);
                }


            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", Page);
            }

        }






        /// <summary>
        /// Copies one file from an FTP URL to a local path and returns 1 only when the whole copy
        /// finished. Any exception, including a missing remote file or a timeout, returns 0. A
        /// failed transfer can leave a partial local file, which the next attempt for the same name
        /// overwrites.
        /// </summary>
        private Int32 FTPDownload_PDF(String FTPFileName, String SaveToDir)
        {
            Int32 cnt = 0;

            try
            {



                char[] strChar = Session["id_vender"].ToString().ToCharArray();
                String ven_char = "";

                Int32 ik5 = 0;

                for (int ix = 0; ix < strChar.Length; ix++)
                {
                    if (string.Compare(strChar[ix].ToString(), "0") != 0) ik5 = 1;
                    if (ik5 == 1) ven_char += strChar[ix].ToString();
                }


                FtpWebRequest ftpClient = (FtpWebRequest)WebRequest.Create(FTPFileName);
                // Both the request timeout and the read/write timeout are 180000 ms, which is
                // three minutes each.
                ftpClient.Timeout = 180000;
                ftpClient.ReadWriteTimeout = 180000;
                ftpClient.Method = "RETR";

                // The FTP account is picked from the session's SITE_LOGIN; see FTP_User_Login and
                // FTP_Pass_Login.
                String ftpUser = FTP_User_Login();
                String ftpPass = FTP_Pass_Login();

                ftpClient.Credentials = new System.Net.NetworkCredential(ftpUser, ftpPass);
                // The file is fetched in passive binary mode with a new connection per request,
                // because KeepAlive is off.
                ftpClient.UsePassive = true;
                ftpClient.UseBinary = true;
                ftpClient.KeepAlive = false;

                // File.Create replaces an existing file with the same name, so a retry starts from
                // an empty file.
                using (FtpWebResponse response = (FtpWebResponse)ftpClient.GetResponse())
                using (Stream ftpStream = response.GetResponseStream())
                using (FileStream targetStream = File.Create(SaveToDir))
                {

                //PDF
                byte[] buffer = new byte[32 * 1024];
                int read;

                // Copies in 32 KB chunks until Read returns 0 at the end of the stream.
                while ((read = ftpStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    targetStream.Write(buffer, 0, read);
                }


                targetStream.Close();
                ftpStream.Close();
                response.Close();
                }

                // Reached only after the using blocks finish without an exception.
                cnt = 1;
            }
            catch
            {

            }


            return cnt;
        }




        /// <summary>
        /// Maps SITE_LOGIN 1001 to 1005 to the matching FTP user; every other value, including
        /// unknown codes, falls back to the 1006 user. A missing SITE_LOGIN throws, and the caller
        /// turns that into a failed download.
        /// </summary>
        private String FTP_User_Login()
        {
            String result = "";

            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                result = obj_new.FTP_User_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                result = obj_new.FTP_User_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                result = obj_new.FTP_User_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                result = obj_new.FTP_User_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                result = obj_new.FTP_User_1005;
            else
                result = obj_new.FTP_User_1006;



            return result;
        }

        /// <summary>
        /// Same SITE_LOGIN mapping as FTP_User_Login, so the user and password always come from the
        /// same site entry.
        /// </summary>
        private String FTP_Pass_Login()
        {
            String result = "";

            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                result = obj_new.FTP_Pass_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                result = obj_new.FTP_Pass_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                result = obj_new.FTP_Pass_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                result = obj_new.FTP_Pass_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                result = obj_new.FTP_Pass_1005;
            else
                result = obj_new.FTP_Pass_1006;


            return result;
        }



        /// <summary>
        /// Streams every file directly in the given folder to the browser as a zip, without
        /// subfolders. Response.End finishes the request. An exception is rethrown, so the calling
        /// handler's catch shows its alert.
        /// </summary>
        private void FTPDownload_ZIP(String FTPDir, String zipFileName)
        {
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);

            byte[] data = new byte[4096];
            ZipOutputStream zip = new ZipOutputStream(Response.OutputStream);
            // Level 3 of the 0-9 range used by the zip library.
            zip.SetLevel(3); //0-9, 9 being the highest level of compression

            try
            {
                DirectoryInfo dir1 = new DirectoryInfo(FTPDir);
                foreach (FileInfo file in dir1.GetFiles())
                {
                    Stream fs = File.OpenRead(file.FullName);


                    // CleanName gives the entry a stored name taken from the file name alone, so
                    // the archive has no folder levels.
                    ZipEntry ZipEntry = new ZipEntry(ZipEntry.CleanName(file.Name));
                    // The entry size is set from the file length before the data is written.
                    ZipEntry.Size = fs.Length;
                    zip.PutNextEntry(ZipEntry);
                    int bytesRead = fs.Read(data, 0, data.Length);
                    while (bytesRead > 0)
                    {
                        zip.Write(data, 0, bytesRead);
                        bytesRead = fs.Read(data, 0, data.Length);
                        // Stops copying this file when the browser has gone away; each chunk is
                        // flushed so the download moves while the zip is being built.
                        if (!Response.IsClientConnected) break;
                        Response.Flush();
                    }
                    fs.Close();
                }
                // Closing the zip writes the archive's central directory before the final flush
                // and the end of the request.
                zip.Close();
                Response.Flush();
                Response.End();
            }
            catch (Exception)
            {
                throw;
            }
        }





    }
}
