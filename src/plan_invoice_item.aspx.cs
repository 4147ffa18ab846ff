/*
 * Shows the invoice-pending plan items for one scheduling agreement, using values that earlier
 * pages left in session state: the selected agreement, vendor, company list, event code and date
 * range. Page_Load copies these into header labels, then calls BindData_New. BindData_New reads
 * matching rows from tb_planing_status and merges rows that share an Item_ into one record with a
 * summed firm quantity. It binds the list of each record's indexes_ value to the repeater. Any
 * failure while reading session values or querying redirects to Default.aspx. Two static helpers
 * turn a quantity string and a set of status codes into display text.
 */
#region Using Derectives

using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

#endregion

namespace edicenter
{
    public partial class plan_invoice_item : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies the connection string through str_con() when BindData_New opens its connection.
        /// </summary>
        Function obj_new = new Function();

        /// <summary>
        /// BindData_New replaces both objConn and objCmd with new instances, so these initial
        /// objects are never opened.
        /// </summary>
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();

        /// <summary>
        /// Flat record store filled by BindData_New, with 12 values per record in the SELECT column
        /// order: index 0 is indexes_, 1 is Item_ and 5 is MRP_Firm_Qty_.
        /// </summary>
        public System.Collections.ArrayList valueTB = new System.Collections.ArrayList();
        /// <summary>
        /// Holds one entry per record in valueTB, its indexes_ value, and is the repeater's data
        /// source.
        /// </summary>
        public System.Collections.ArrayList valueSH = new System.Collections.ArrayList();

        public int cntTB = 0;

        private string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");

        public string flagFunc = "";
        public int bfUpAll = 0;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Reset on every request, since BindData_New runs again on each load.
            bfUpAll = 0;
            Session["session_flow"] = "plan_invoice_item";
            try
            {
                // Unless the BackofVdSeq flag is "1", the agreement comes from the DC query value.
                // A missing DC makes ToString throw, which leads to the redirect below.
                if (Session["BackofVdSeq"] != "1")
                {
                    Session["selectSA"] = Request["DC"];
                    Session["selectSA"] = Session["selectSA"].ToString().Trim();
                }
                else
                {
                    // Clears the flag so the next load takes DC from the query string again.
                    Session["BackofVdSeq"] = "0";
                }
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }
            try
            {
                // The page only renders when PagePlanUpload is "1"; any other value, or an
                // exception in the block, sends the user to Default.aspx.
                if (Session["PagePlanUpload"] == "1")
                {
                    Session["PagePlanUpload_item"] = "1";
                    // คำสั่ง for หา CompanyName
                    int cou_i = Convert.ToInt32(Session["numSANo"]);
                    // Scans numSANo pairs stored as valeSA{i}_0 (agreement) and valeSA{i}_1
                    // (company). For example, if selectSA equals valeSA2_0, the label shows
                    // valeSA2_1; with no match it keeps its markup text.
                    for (int ci = 0; ci < cou_i; ci++)
                    {
                        if (String.Compare(Session["selectSA"].ToString(), Session["valeSA" + ci.ToString() + "_0"].ToString()) == 0)
                        {
                            lblCompany.Text = HttpUtility.HtmlEncode(Session["valeSA" + ci.ToString() + "_1"].ToString());
                            break;
                        }
                    }
                    lblVender.Text = HttpUtility.HtmlEncode(Session["id_vender"].ToString().Trim());
                    lblSANo.Text = HttpUtility.HtmlEncode(Session["selectSA"].ToString());
                    // The event label is set only for the F2* event, the only case for which
                    // BindData_New builds a query.
                    if (Session["event_f"] == "F2*")
                    {
                        lblEvent.Text = "Insert invoice";
                    }
                    lblDateFrm.Text = HttpUtility.HtmlEncode(Session["dateStr"].ToString().Trim());
                    lblDateTo.Text = HttpUtility.HtmlEncode(Session["dateStp"].ToString().Trim());
                    // The session flags below are set only after binding succeeds, because an
                    // exception in BindData_New jumps straight to the catch.
                    BindData_New();
                    Session["BackofVdItem"] = "1";
                    Session["swPlanOrder"] = "1";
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

            // Alert Messeage
            if (Session["CheckMP_Confirm"] == "0")
            {
                // Setting the flag back to "1" first makes the failure alert appear on one load
                // only.
                Session["CheckMP_Confirm"] = "1";
                ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
            }
            #region ตรวจสอบ สิทธิ์ user
            // Access requires USNAME to exist, LEVELS to be "0" and TYPES to be "P". A missing
            // session value throws and is caught, which also redirects.
            try
            {
                String tempsession = Session["USNAME"].ToString();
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
            #endregion
        }
        //Alert Messeage function
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            // Embeds the text in a JavaScript alert that runs at page startup. Because the
            // registration key is fixed, a second call with the same key on one page is ignored.
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }

        /// <summary>
        /// Fills valueTB and valueSH and binds the repeater. When no rows match, the repeater and
        /// lblResultSearch are left unbound.
        /// </summary>
        public void BindData_New()
        {
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;
            string query = "";
            // Converts the session dates from dd-MM-yyyy to yyyy-MM-dd by substrings: the year
            // from position 6, the month from 3–4 and the day from 0–1. A shorter or differently
            // shaped string throws here.
            string dateStr = Session["dateStr"].ToString().Trim().Substring(6) + "-";
            dateStr += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
            dateStr += Session["dateStr"].ToString().Trim().Substring(0, 2);
            string dateStp = Session["dateStp"].ToString().Trim().Substring(6) + "-";
            dateStp += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
            dateStp += Session["dateStp"].ToString().Trim().Substring(0, 2);
            objConn = new SqlConnection(obj_new.str_con());
            ArrayList value = new ArrayList();
            SqlDataReader objData = null;
            try
            {
            objConn.Open();
            // Selects firm F2* rows for this vendor and agreement in the date range that have no
            // invoice yet. ORDER BY Item_ keeps equal items adjacent for the merge below.
            if (Session["event_f"] == "F2*")
            {
                query = "SELECT indexes_,Item_,ArticleMat_,MatNo_,Description_,MRP_Firm_Qty_,MRP_Firm_Unit_,Status_,F1Upload_,F2Upload_,Location_,Plant_ FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateStr AND @DateStp) AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND Invoice_ IS NULL GROUP BY indexes_,Item_,ArticleMat_,MatNo_,Description_,MRP_Firm_Qty_,MRP_Firm_Unit_,Status_,F1Upload_,F2Upload_,Location_,Plant_ ORDER BY Item_";
            }
            objCmd = new SqlCommand(query, objConn);
            objCmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
            objCmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
            objCmd.Parameters.AddWithValue("@DateStr", dateStr);
            objCmd.Parameters.AddWithValue("@DateStp", dateStp);
            objData = objCmd.ExecuteReader();
            while (objData.Read())
            {
                // The twelve reader columns are appended in SELECT order, so row r occupies
                // value[12r] to value[12r+11].
                value.Add(objData[0]);
                value.Add(objData[1]);
                value.Add(objData[2]);
                value.Add(objData[3]);
                value.Add(objData[4]);
                value.Add(objData[5]);
                value.Add(objData[6]);
                value.Add(objData[7]);
                value.Add(objData[8]);
                value.Add(objData[9]);
                value.Add(objData[10]);
                value.Add(objData[11]);
            }
            }
            finally
            {
                // Closes the reader and connection even when the query throws. The exception still
                // propagates to Page_Load's catch.
                if (objData != null)
                {
                    objData.Close();
                }
                objConn.Close();
            }
            if (value.Count > 0)
            {
                #region ค่าใน List
                cntTB = 0;
                valueTB.Clear(); //clear
                // Each query row has 12 values, so dividing by 12 gives the row count.
                int cou_row = value.Count / 12;
                int cntrow = 0;
                // The first row always opens the first record. temp tracks the previous row's
                // Item_ and valueA lists the distinct items already kept.
                string temp = value[cntrow + 1].ToString().Trim();
                ArrayList valueA = new ArrayList();
                valueA.Add(value[cntrow + 1].ToString().Trim());
                valueTB.Add(value[cntrow + 0].ToString().Trim());
                valueTB.Add(value[cntrow + 1].ToString().Trim());
                valueTB.Add(value[cntrow + 2].ToString().Trim());
                valueTB.Add(value[cntrow + 3].ToString().Trim());
                valueTB.Add(value[cntrow + 4].ToString().Trim());
                valueTB.Add(value[cntrow + 5].ToString().Trim());
                valueTB.Add(value[cntrow + 6].ToString().Trim());
                valueTB.Add(value[cntrow + 7].ToString().Trim());
                valueTB.Add(value[cntrow + 8].ToString().Trim());
                valueTB.Add(value[cntrow + 9].ToString().Trim());
                valueTB.Add(value[cntrow + 10].ToString().Trim());
                valueTB.Add(value[cntrow + 11].ToString().Trim());
                // A row starts a new record only when its Item_ differs from the previous row and
                // is not yet in valueA. For items A, A, B, A, the records kept are the first A and
                // the first B.
                for (int ck = 0; ck < cou_row; ck++)
                {
                    if (String.Compare(temp, value[cntrow + 1].ToString().Trim()) != 0)
                    {
                        int flagAL = 1;
                        for (int cn = 0; cn < valueA.Count; cn++)
                        {
                            if (String.Compare(value[cntrow + 1].ToString().Trim(), valueA[cn].ToString().Trim()) == 0)
                            {
                                flagAL = 0;
                                break;
                            }
                        }
                        if (flagAL != 0)
                        {
                            valueA.Add(value[cntrow + 1].ToString().Trim());
                            valueTB.Add(value[cntrow + 0].ToString().Trim());
                            valueTB.Add(value[cntrow + 1].ToString().Trim());
                            valueTB.Add(value[cntrow + 2].ToString().Trim());
                            valueTB.Add(value[cntrow + 3].ToString().Trim());
                            valueTB.Add(value[cntrow + 4].ToString().Trim());
                            valueTB.Add(value[cntrow + 5].ToString().Trim());
                            valueTB.Add(value[cntrow + 6].ToString().Trim());
                            valueTB.Add(value[cntrow + 7].ToString().Trim());
                            valueTB.Add(value[cntrow + 8].ToString().Trim());
                            valueTB.Add(value[cntrow + 9].ToString().Trim());
                            valueTB.Add(value[cntrow + 10].ToString().Trim());
                            valueTB.Add(value[cntrow + 11].ToString().Trim());
                        }
                        // temp is updated only on a change of item, because equal adjacent rows
                        // need no update.
                        temp = value[cntrow + 1].ToString().Trim();
                    }
                    cntrow += 12;
                }
                cntrow = 0;
                double qty = 0;
                // Index 5 is MRP_Firm_Qty_ in the first record; adding 12 moves to the same field
                // of the next record, which lines up with valueA's order.
                int qqtt = 5;
                for (int ck = 0; ck < valueA.Count; ck++)
                {
                    for (int j = 0; j < cou_row; j++)
                    {
                        // Sums the quantity of every row whose Item_ matches this record. For two
                        // A rows with 10 and 5, the A record's quantity becomes "15". A
                        // non-numeric quantity throws.
                        if (String.Compare(valueA[ck].ToString().Trim(), value[cntrow + 1].ToString().Trim()) == 0)
                        {
                            qty += Convert.ToDouble(value[cntrow + 5].ToString().Trim());
                            valueTB[qqtt] = qty.ToString();
                        }
                        cntrow += 12;
                    }
                    qty = 0;
                    cntrow = 0;
                    qqtt += 12;
                }
                valueSH.Clear();
                int cnt_sh = 0;
                // Takes every 12th value from position 0, giving one indexes_ value per merged
                // record.
                for (int ck = 0; ck < (valueTB.Count / 12); ck++)
                {
                    valueSH.Add(valueTB[cnt_sh]);
                    cnt_sh += 12;
                }
                #endregion

                // The count message reports the number of merged records, not the number of rows
                // the query returned.
                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();
                lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";
            }
        }

        /// <summary>
        /// Adds a comma every three digits to the part before the first ".", keeping the fraction
        /// as it is. For example, "1234567.50" becomes "1,234,567.50".
        /// </summary>
        protected static string Text_Qty(string data)
        {
            string A = "";
            // With no ".", the whole string is grouped and returned with no fraction.
            if (data.IndexOf(".", 0) != -1)
            {
                A = data.Substring(0, data.IndexOf(".", 0));
            }
            else
            {
                A = data;
            }
            int iii = 0;
            char[] B = A.ToCharArray();
            string C = "";
            // Builds the integer part backwards, adding a comma after each third digit. For
            // "1234567", C becomes "765,432,1", and the second loop reverses it to "1,234,567".
            for (int i = A.Length - 1; i >= 0; i--)
            {
                iii++;
                C += B[i];
                // Skipping the comma at the leftmost digit avoids a leading comma when the length
                // is a multiple of three, so "123456" gives "123,456".
                if (i != 0)
                {
                    if (iii % 3 == 0)
                    {
                        C += ",";
                    }
                }
            }
            A = "";
            for (int i = C.Length - 1; i >= 0; i--)
            {
                A += C[i];
            }
            if (data.IndexOf(".", 0) != -1)
            {
                data = A + data.Substring(data.IndexOf(".", 0));
            }
            else
            {
                data = A;
            }
            return data;
        }

        /// <summary>
        /// Maps status codes to a label. Under tpup "F1", the checks use substring matching, so
        /// their order matters: "F1*" also contains "F1" and "F2*" also contains "F2".
        /// </summary>
        protected static string Text_UpStatus(string tpup, string stat, string statUp, string statUp2)
        {
            string textResult = "";
            if (tpup == "F1")
            {
                // The first two branches differ only by whether statUp contains "1", which splits
                // a plain F1 status into a release wait or an approval wait.
                if (!stat.Contains("F0") && stat.Contains("F1") && !stat.Contains("F1*") && !statUp.Contains("1"))
                {
                    textResult = "Wait MP Release";
                }
                else if (!stat.Contains("F0") && stat.Contains("F1") && !stat.Contains("F1*") && statUp.Contains("1"))
                {
                    textResult = "Wait MNGRMP Approve";
                }
                else if (!stat.Contains("F0") && stat.Contains("F1*") && statUp2.Contains("1"))
                {
                    textResult = "Wait MP Firm(SAP)";
                }
                else if (stat.Contains("F2") && !stat.Contains("F2*"))
                {
                    textResult = "Wait Vender Confirm";
                }
                else if (stat.Contains("FCMP"))
                {
                    textResult = "MP Cancel";
                }
                else if (stat.Contains("FCMG"))
                {
                    textResult = "MNGRMP Cancel";
                }
                else if (stat.Contains("F2*"))
                {
                    textResult = "OK";
                }
            }
            else
            {
                // Other tpup values compare stat exactly, so only "F2" and "F2*" match those two
                // labels, while FCMP and FCVD may appear anywhere in the string.
                if (stat == "F2")
                {
                    textResult = "Wait Vender Confirm";
                }
                else if (stat.Contains("FCMP"))
                {
                    textResult = "MP Cancel";
                }
                else if (stat.Contains("FCVD"))
                {
                    textResult = "Vender Cancel";
                }
                else if (stat == "F2*")
                {
                    textResult = "OK";
                }
            }

            // An empty string is returned when no branch matches.
            return textResult;
        }
    }
}
