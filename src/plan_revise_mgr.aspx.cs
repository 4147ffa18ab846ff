/*
 * Shows a read-only list of plan lines for one scheduling-agreement key and turns each column of
 * each line into display text. Page_Load checks session values, reads the row id from the DC
 * request value into index, and calls BindData_New. BindData_New finds the header row for that id
 * and fills the header labels. It then binds every line with the same SAKey and WorkOn = 0 to the
 * repeater, reading from tb_planing_plan or tb_planing_status depending on Session["event_f"]. The
 * static helpers Text_CheckColumn, Text_Price and Text_TotalPrice each take one bound row and
 * return text, using plain or underscore-suffixed column names to match the table the rows came
 * from. When a row has no stored price, the price helpers call the ZMMI009_9 RFC function through
 * the SAP connector and take the price from its GT_OUTPUT table.
 */
using System;
using System.Text;
using System.Collections;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SAP.Middleware.Connector;

namespace edicenter
{
    public partial class plan_revise_mgr : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies the SQL connection string through str_con(); BindData_New builds a fresh
        /// connection from it each time it runs.
        /// </summary>
        Function obj_new = new Function();
        /// <summary>
        /// Replaced by BindData_New with a connection built from obj_new.str_con(), then closed by
        /// it on both the found and the not-found path.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        /// <summary>
        /// Reassigned in BindData_New to run the line query chosen by the event code.
        /// </summary>
        SqlCommand objCmd = new SqlCommand();
        ArrayList dataSA = new ArrayList();
        public string flagFunc = "";
        /// <summary>
        /// Today's date as day-month-year text, fixed when the page object is constructed for the
        /// request.
        /// </summary>
        private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// Emptied at the start of each Page_Load.
        /// </summary>
        private ArrayList PercentDiv = new ArrayList();
        ArrayList valueSH = new ArrayList();
        ArrayList valueBF = new ArrayList();
        private RfcConfigParameters rfc = new RfcConfigParameters();
        private string index = "";

        /// <summary>
        /// Runs two separate checks in order. The first binds data only when the Revise_mgr session
        /// flag is set and a DC value is present. The second sends the user back unless the session
        /// holds a user name, LEVELS "1" and TYPES "P". An exception in either block, such as a
        /// missing session key or request value, also ends in a redirect to Default.aspx.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            PercentDiv.Clear();

            try
            {
                // The grid is bound only when this session flag matches "1"; any other value, or
                // no flag at all, sends the user to Default.aspx.
                if (Session["Revise_mgr"] == "1")
                {
                    // When there is no DC value, Request["DC"] is null, ToString throws, and the
                    // catch below redirects. Spaces are trimmed before the value is used as the
                    // lookup key.
                    index = Request["DC"].ToString().Trim();
                    // index must already hold the trimmed DC value here, because BindData_New
                    // reads it as its only input.
                    BindData_New();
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

            // This check runs after the data has been bound. Reading USNAME, LEVELS or TYPES
            // throws when the key is absent, and the catch turns that into a redirect.
            try
            {
                // Read so that a session with no user name throws and is redirected; the value is
                // not used afterwards.
                string usname = Session["USNAME"].ToString();

                // Only LEVELS "1" together with TYPES "P" passes. The empty branch means such
                // users simply stay on the page.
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
        /// Queues a browser alert with the given text to run when the page loads on the client.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            // Single quotes are backslash-escaped so a message containing an apostrophe does not
            // end the JavaScript string literal early. Because the type and the key "MessageBox"
            // are fixed, a second call in the same request is not registered again.
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }

        #region "Function InitialWebControl"

        #endregion

        #region "Function DataGrid"

        /// <summary>
        /// Runs two queries on one connection. The first resolves the header row from index. The
        /// second loads the lines that share that row's SAKey. If no header row exists, the
        /// connection is closed and the user is redirected to Default.aspx without binding
        /// anything.
        /// </summary>
        public void BindData_New()
        {
            // Made visible before any query runs, so the repeater is shown even when the bound
            // result has no rows.
            myRepeater.Visible = true;
            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            //หาคีย์การค้นหา
            string strSQL = "";

            // FA and F1 read the header from tb_planing_plan. Every other event code, including a
            // missing one, reads tb_planing_status, whose column names end in an underscore.
            if (Session["event_f"] == "FA" || Session["event_f"] == "F1")
                strSQL = "SELECT SANo,Item,Vender,SAKey,Company FROM dbo.tb_planing_plan WHERE indexes = @index ";
            else
                strSQL = "SELECT SANo_,Item_,VenderID_,SAKey_,Company_ FROM dbo.tb_planing_status WHERE indexes_ = @index ";

            // The row id goes in as a parameter rather than being joined into the SQL text.
            SqlCommand cmdKey = new SqlCommand(strSQL, objConn);
            cmdKey.Parameters.AddWithValue("@index", index);
            SqlDataReader objReader = cmdKey.ExecuteReader();

            // A flat list holding five values per matching row, in SELECT order: SA number, item,
            // vendor, SAKey, company. When several rows match, only the first five entries, which
            // come from the first row, are read below.
            ArrayList values = new ArrayList();

            while (objReader.Read())
            {
                values.Add(objReader[0]);
                values.Add(objReader[1]);
                values.Add(objReader[2]);
                values.Add(objReader[3]);
                values.Add(objReader[4]);
            }
            objReader.Close();

            // An empty list means no row carries this index.
            if (values.Count > 0)
            {
                // Company is the only header value shown without trimming.
                lblCompany.Text = values[4].ToString();
                lblVender.Text = values[2].ToString().Trim();
                lblSANo.Text = values[0].ToString().Trim();
                lblItem.Text = values[1].ToString().Trim();

                // The event code chooses both the label text and the line query. FA shows Approve
                // and F1 shows MP Forecast, both reading tb_planing_plan. F2 shows MP Firm and any
                // other code shows Vender Firm, both reading tb_planing_status.
                if (Session["event_f"] == "FA" || Session["event_f"] == "F1")
                {
                    if (Session["event_f"] == "FA")
                        lblEvent.Text = "Approve";
                    else
                        lblEvent.Text = "MP Forecast";

                    // WorkOn = 0 keeps only lines whose flag is zero. Grouping by every selected
                    // column returns each distinct line once, and the lines come back in work-date
                    // order.
                    strSQL = "SELECT indexes,SANo,Item,Sequence,Date,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,Location,WorkDate,Price,Vender "
                        + "FROM dbo.tb_planing_plan WHERE SAKey = @saKey AND WorkOn = 0 "
                        + "GROUP BY indexes,SANo,Item,Sequence,Date,ArticleMat,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,Location,WorkDate,Price,Vender "
                        + "ORDER BY WorkDate";
                }
                else if (Session["event_f"] == "F2")
                {
                    lblEvent.Text = "MP Firm";
                    // Built like the plan query but on the status table. The MRP firm date,
                    // quantity, unit and time take the place of the plain Date, Qty and Unit, and
                    // the vendor firm time, date and quantity are selected as well.
                    strSQL = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_,Price_,VenderID_ "
                        + "FROM dbo.tb_planing_status WHERE SAKey_ = @saKey AND WorkOn_ = 0 "
                        + "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_,Price_,VenderID_ "
                        + "ORDER BY WorkDate_";
                }
                else
                {
                    lblEvent.Text = "Vender Firm";
                    // Selects the same fields as the F2 query, so only the label differs between
                    // the two. Text_CheckColumn reads the vendor-firm fields (func 12 to 14) only
                    // for event codes other than FA, F1 and F2.
                    strSQL = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_,Price_,VenderID_  "
                        + "FROM dbo.tb_planing_status WHERE SAKey_ = @saKey AND WorkOn_ = 0 "
                        + "GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_,Price_,VenderID_  "
                        + "ORDER BY WorkDate_";
                }

                objCmd = new SqlCommand(strSQL, objConn);
                // The fourth header value, SAKey, links the header row to its lines.
                objCmd.Parameters.AddWithValue("@saKey", values[3].ToString().Trim());
                SqlDataReader objReader_2 = objCmd.ExecuteReader();
                // The repeater reads straight from the open reader during DataBind. The reader and
                // the connection may only be closed after binding has finished; closing them first
                // would leave nothing to read.
                myRepeater.DataSource = objReader_2;
                myRepeater.DataBind();
                objReader_2.Close();
                objReader_2 = null;
                objConn.Close();

                // The item count after binding equals the number of distinct lines returned, and
                // is shown inside fixed surrounding text.
                lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";
            }
            else
            {
                // With no header row, the connection is closed first because Response.Redirect
                // ends the response.
                objConn.Close();
                Response.Redirect("Default.aspx");
            }
        }

        /// <summary>
        /// Returns display text for one column of a bound line. func picks the column: 0 SA number,
        /// 1 item, 2 sequence, 3 location, 4 plant, 5 ArticleMat, 6 description, 7 time, 8 date, 9
        /// quantity, 10 unit, 11 row id, 12 to 14 vendor firm time, date and quantity, 15 and 16
        /// MRP controller code and name, 17 work date. sess picks the set of names: plain for FA
        /// and F1, underscore-suffixed for everything else. A func with no case returns an empty
        /// string. That includes 7 for FA and F1, and 12 to 14 for FA, F1 and F2.
        /// </summary>
        protected static string Text_CheckColumn(int func, string sess, object dataItem)
        {
            string returnValue = "";
            string ymd = "";

            // These plain names exist only on rows from tb_planing_plan. DataBinder.Eval throws
            // when a name is not a column of the row, so sess must match the event code
            // BindData_New used.
            if (sess == "FA" || sess == "F1")
            {
                switch (func)
                {
                    case 0://SANO
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim();
                        break;
                    case 1://ITEM
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                        break;
                    case 2://SEQUENCE
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                        break;
                    case 3://LOCATION
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                        break;
                    case 4://PLANT
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                        break;
                    case 5://AREACLE
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                        break;
                    case 6://DESCRIPTION
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                        break;                    
                    // Expects year-month-day text: four year characters, a separator, two month
                    // characters at index 5, and the day as the last two characters.
                    case 8://DATE
                        ymd = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        // Rebuilds the value as day-month-year with hyphens: ABCD-EF-GH becomes
                        // GH-EF-ABCD. Text shorter than seven characters makes Substring(5, 2)
                        // throw.
                        returnValue = ymd.Substring((ymd.Length - 2)) + "-" + ymd.Substring(5, 2) + "-" + ymd.Substring(0, 4);
                        break;
                    // Adds a comma before every third digit of the integer part and keeps any
                    // fraction exactly as written. Worked through: 1234567.5 becomes 1,234,567.5,
                    // and 123456 becomes 123,456.
                    case 9://QTY
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
                        
                        string kin1 = "";
                        // Only the text before the first dot is grouped; with no dot, the whole
                        // value is grouped.
                        if (returnValue.IndexOf(".", 0) != -1)
                        {
                            kin1 = returnValue.Substring(0, returnValue.IndexOf(".", 0));
                        }
                        else
                        {
                            kin1 = returnValue;
                        }
                        int cnt1 = 0;
                        char[] char1 = kin1.ToCharArray();
                        string dum1 = "";
                        // Walks the integer digits from right to left and builds them reversed,
                        // adding a comma after each third digit. For 123456 that gives 654,321.
                        // The i != 0 test stops a comma after the leftmost digit, which would
                        // otherwise give ,123,456 for a six-digit number.
                        for (int i = (kin1.Length - 1); i >= 0; i--)
                        {
                            cnt1++;
                            dum1 += char1[i].ToString();
                            if (i != 0 && cnt1 % 3 == 0)
                            {
                                dum1 += ",";
                            }
                        }
                        kin1 = "";
                        // Reverses the built string back into reading order, so 654,321 becomes
                        // 123,456.
                        for (int i = (dum1.Length - 1); i >= 0; i--)
                        {
                            kin1 += dum1[i].ToString();
                        }
                        // Puts the original fraction, including its dot, back after the grouped
                        // digits.
                        if (returnValue.IndexOf(".", 0) != -1)
                        {
                            returnValue = kin1 + returnValue.Substring(returnValue.IndexOf(".", 0));
                        }
                        else
                        {
                            returnValue = kin1;
                        }
                        break;
                    case 10://UNIT
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                        break;
                    case 11://UUID
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                        break;
                    case 15://MRPCONTROLLER
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                        break;
                    case 16://MRPCONTROLLERNAME
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                        break;
                    // Work dates with slashes are read as month/day/rest and rewritten as
                    // day/month/rest. Text without a slash is returned trimmed but otherwise
                    // unchanged.
                    case 17://WORKDATE
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "WorkDate")).Trim();
                        if (returnValue.IndexOf("/", 0) != -1)
                        {
                            int fws1 = returnValue.IndexOf("/", 0);
                            string mon1 = returnValue.Substring(0, fws1);
                            int lws1 = returnValue.IndexOf("/", fws1 + 1);
                            // The day is the text between the two slashes. year1 keeps everything
                            // after the second slash, so any time of day stays after the year.
                            // This step needs a second slash: with only one, lws1 is -1 and
                            // Substring throws.
                            string day1 = returnValue.Substring((fws1 + 1), lws1 - (fws1 + 1));
                            string year1 = returnValue.Substring(lws1 + 1);
                            returnValue = day1 + "/" + mon1 + "/" + year1;
                        }
                        break;
                }
            }
            else if (sess == "F2")
            {
                // The same mapping read from the status table's underscore names. Date, quantity
                // and unit come from the MRP firm fields, and case 7 returns the MRP firm time.
                switch (func)
                {
                    case 0://SANO
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
                        break;
                    case 1://ITEM
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2://SEQUENCE
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3://LOCATION
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 4://PLANT
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 5://AREACLE
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 6://DESCRIPTION
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 7://TIME
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        break;
                    case 8://DATE
                        ymd = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        // Reordered to day-month-year exactly as in the FA/F1 date case.
                        returnValue = ymd.Substring((ymd.Length - 2)) + "-" + ymd.Substring(5, 2) + "-" + ymd.Substring(0, 4);
                        break;
                    case 9://QTY
                        // Grouped with commas the same way as the FA/F1 quantity; only the source
                        // column differs.
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();

                        string kin2 = "";
                        if (returnValue.IndexOf(".", 0) != -1)
                        {
                            kin2 = returnValue.Substring(0, returnValue.IndexOf(".", 0));
                        }
                        else
                        {
                            kin2 = returnValue;
                        }
                        int cnt2 = 0;
                        char[] char2 = kin2.ToCharArray();
                        string dum2 = "";
                        for (int i = (kin2.Length - 1); i >= 0; i--)
                        {
                            cnt2++;
                            dum2 += char2[i].ToString();
                            if (i != 0 && cnt2 % 3 == 0)
                            {
                                dum2 += ",";
                            }
                        }
                        kin2 = "";
                        for (int i = (dum2.Length - 1); i >= 0; i--)
                        {
                            kin2 += dum2[i].ToString();
                        }
                        if (returnValue.IndexOf(".", 0) != -1)
                        {
                            returnValue = kin2 + returnValue.Substring(returnValue.IndexOf(".", 0));
                        }
                        else
                        {
                            returnValue = kin2;
                        }
                        break;
                    case 10://UNIT
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 11://UUID
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 15://MRPCONTROLLER
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 16://MRPCONTROLLERNAME
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 17://WORKDATE
                        // Same month/day to day/month swap as the FA/F1 work date, read from
                        // WorkDate_.
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "WorkDate_")).Trim();
                        if (returnValue.IndexOf("/", 0) != -1)
                        {
                            int fws1 = returnValue.IndexOf("/", 0);
                            string mon1 = returnValue.Substring(0, fws1);
                            int lws1 = returnValue.IndexOf("/", fws1 + 1);
                            string day1 = returnValue.Substring((fws1 + 1), lws1 - (fws1 + 1));
                            string year1 = returnValue.Substring(lws1 + 1);
                            returnValue = day1 + "/" + mon1 + "/" + year1;
                        }
                        break;
                }
            }
            else
            {
                // Used for every event code other than FA, F1 and F2. It matches the F2 mapping
                // and adds cases 12 to 14 for the vendor firm time, date and quantity.
                switch (func)
                {
                    case 0://SANO
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
                        break;
                    case 1://ITEM
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                        break;
                    case 2://SEQUENCE
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                        break;
                    case 3://LOCATION
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                        break;
                    case 4://PLANT
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                        break;
                    case 5://AREACLE
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                        break;
                    case 6://DESCRIPTION
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                        break;
                    case 7://TIME
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                        break;
                    case 8://DATE
                        ymd = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        returnValue = ymd.Substring((ymd.Length - 2)) + "-" + ymd.Substring(5, 2) + "-" + ymd.Substring(0, 4);
                        break;
                    case 9://QTY
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();

                        string kin3 = "";
                        if (returnValue.IndexOf(".", 0) != -1)
                        {
                            kin3 = returnValue.Substring(0, returnValue.IndexOf(".", 0));
                        }
                        else
                        {
                            kin3 = returnValue;
                        }
                        int cnt3 = 0;
                        char[] char3 = kin3.ToCharArray();
                        string dum3 = "";
                        for (int i = (kin3.Length - 1); i >= 0; i--)
                        {
                            cnt3++;
                            dum3 += char3[i].ToString();
                            if (i != 0 && cnt3 % 3 == 0)
                            {
                                dum3 += ",";
                            }
                        }
                        kin3 = "";
                        for (int i = (dum3.Length - 1); i >= 0; i--)
                        {
                            kin3 += dum3[i].ToString();
                        }
                        if (returnValue.IndexOf(".", 0) != -1)
                        {
                            returnValue = kin3 + returnValue.Substring(returnValue.IndexOf(".", 0));
                        }
                        else
                        {
                            returnValue = kin3;
                        }
                        break;
                    case 10://UNIT
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                        break;
                    case 11://UUID
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                        break;
                    case 12://VENFIRM_TIME
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                        break;
                    case 13://VENFIRM_DATE
                        ymd = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                        // The vendor firm date is reordered to day-month-year the same way as the
                        // MRP firm date.
                        returnValue = ymd.Substring((ymd.Length - 2)) + "-" + ymd.Substring(5, 2) + "-" + ymd.Substring(0, 4);
                        break;
                    case 14://VENFIRM_QTY
                        // The vendor firm quantity is grouped with commas the same way as the
                        // other quantities.
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                        string kin4 = "";
                        if (returnValue.IndexOf(".", 0) != -1)
                        {
                            kin4 = returnValue.Substring(0, returnValue.IndexOf(".", 0));
                        }
                        else
                        {
                            kin4 = returnValue;
                        }
                        int cnt4 = 0;
                        char[] char4 = kin4.ToCharArray();
                        string dum4 = "";
                        for (int i = (kin4.Length - 1); i >= 0; i--)
                        {
                            cnt4++;
                            dum4 += char4[i].ToString();
                            if (i != 0 && cnt4 % 3 == 0)
                            {
                                dum4 += ",";
                            }
                        }
                        kin4 = "";
                        for (int i = (dum4.Length - 1); i >= 0; i--)
                        {
                            kin4 += dum4[i].ToString();
                        }
                        if (returnValue.IndexOf(".", 0) != -1)
                        {
                            returnValue = kin4 + returnValue.Substring(returnValue.IndexOf(".", 0));
                        }
                        else
                        {
                            returnValue = kin4;
                        }
                        break;
                    case 15://MRPCONTROLLER
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                        break;
                    case 16://MRPCONTROLLERNAME
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                        break;
                    case 17://WORKDATE
                        returnValue = Convert.ToString(DataBinder.Eval(dataItem, "WorkDate_")).Trim();
                        if (returnValue.IndexOf("/", 0) != -1)
                        {
                            int fws1 = returnValue.IndexOf("/", 0);
                            string mon1 = returnValue.Substring(0, fws1);
                            int lws1 = returnValue.IndexOf("/", fws1 + 1);
                            string day1 = returnValue.Substring((fws1 + 1), lws1 - (fws1 + 1));
                            string year1 = returnValue.Substring(lws1 + 1);
                            returnValue = day1 + "/" + mon1 + "/" + year1;
                        }
                        break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the unit price as comma-grouped text that always has a fraction. The outer try
        /// reads plain names, which fit tb_planing_plan rows. When Eval throws because Price is not
        /// a column, the catch repeats the same steps with underscore names for tb_planing_status
        /// rows. A stored, non-empty price is formatted directly. An empty one starts a ZMMI009_9
        /// RFC lookup; if that call fails or finds no matching item, the result is an empty string.
        /// </summary>
        protected static string Text_Price(object dataItem)
        {
            string returnValue = "";

            try
            {
                string isPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price")).Trim();

                // A price that is null in the database turns into an empty string through
                // Convert.ToString and takes the RFC path.
                if (!string.IsNullOrEmpty(isPrice))
                {
                    // Holds the fraction digits after the dot and defaults to "0". A whole price
                    // of 1500 therefore shows as 1,500.0, while 12.50 keeps its own fraction and
                    // shows as 12.50.
                    string willBeNull = "0";
                    string prNoLoopComma = isPrice;
                    if (prNoLoopComma.IndexOf(".", 0) != -1)
                    {
                        returnValue = prNoLoopComma.Substring(0, prNoLoopComma.IndexOf(".", 0));
                        willBeNull = prNoLoopComma.Substring(prNoLoopComma.IndexOf(".", 0) + 1);
                    }
                    else
                    {
                        returnValue = prNoLoopComma;
                    }

                    // Same reverse, insert and reverse grouping as the quantity columns in
                    // Text_CheckColumn, applied to the integer part only.
                    int cnt = 0;
                    char[] charArr = returnValue.ToCharArray();
                    string dum = "";
                    for (int i = (returnValue.Length - 1); i >= 0; i--)
                    {
                        cnt++;
                        dum += charArr[i].ToString();
                        if (i != 0 && cnt % 3 == 0)
                        {
                            dum += ",";
                        }
                    }
                    returnValue = "";
                    for (int i = (dum.Length - 1); i >= 0; i--)
                    {
                        returnValue += dum[i].ToString();
                    }
                    // The dot and the fraction are always appended, so every formatted price has a
                    // fraction.
                    returnValue = returnValue + "." + willBeNull;
                }
                else
                {
                    //get price
                    string Purchasing = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim();
                    // SA number, material, vendor and item of this row become the RFC filter and
                    // the match key.
                    string matNo = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                    string vendor = Convert.ToString(DataBinder.Eval(dataItem, "Vender")).Trim();
                    string sanoItem = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();

                    // An error anywhere in the remote call or in reading its table is swallowed by
                    // the empty catch, and the price stays an empty string.
                    try
                    {
                        // The connection settings are built again on every call, so each row
                        // without a stored price makes its own remote call.
                        Function cf = new Function();
                        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();
                        rfc = cf.SAPConnect(rfc);

                        // Resolves the destination from the parameters filled by SAPConnect, then
                        // creates the function from that destination's repository by name.
                        RfcDestination rfcdes = RfcDestinationManager.GetDestination(rfc);
                        IRfcFunction rfcfm = rfcdes.Repository.CreateFunction("ZMMI009_9");
                        // From and to carry the same value for the SA document and for the vendor,
                        // so each range covers exactly one document and one vendor.
                        rfcfm.SetValue("SA_DOC_FROM", Purchasing);
                        rfcfm.SetValue("SA_DOC_TO", Purchasing);
                        rfcfm.SetValue("MATERIAL_FROM", matNo);
                        rfcfm.SetValue("MATERIAL_FROM", matNo);
                        rfcfm.SetValue("VENDOR_FROM", vendor);
                        rfcfm.SetValue("VENDOR_TO", vendor);
                        rfcfm.Invoke(rfcdes);

                        // Rows of the returned GT_OUTPUT table are searched for the one whose item
                        // matches this line.
                        IRfcTable tabOutPut = rfcfm.GetTable("GT_OUTPUT");

                        if (tabOutPut.Count > 0)
                        {
                            for (int j = 0; j < tabOutPut.Count; j++)
                            {
                                // Field 1 of each output row is compared with the line's item
                                // number after trimming, and only the first row that matches is
                                // used.
                                if (tabOutPut[j].GetString(1).ToString().Trim() == sanoItem.Trim())
                                {
                                    string willBeNull = "0";
                                    // Field 4 of the matching row is taken as the price text and
                                    // formatted like a stored price.
                                    string prNoLoopComma = tabOutPut[j].GetString(4).ToString().Trim();
                                    if (prNoLoopComma.IndexOf(".", 0) != -1)
                                    {
                                        returnValue = prNoLoopComma.Substring(0, prNoLoopComma.IndexOf(".", 0));
                                        willBeNull = prNoLoopComma.Substring(prNoLoopComma.IndexOf(".", 0) + 1);
                                    }
                                    else
                                    {
                                        returnValue = prNoLoopComma;
                                    }

                                    int cnt = 0;
                                    char[] charArr = returnValue.ToCharArray();
                                    string dum = "";
                                    for (int i = (returnValue.Length - 1); i >= 0; i--)
                                    {
                                        cnt++;
                                        dum += charArr[i].ToString();
                                        if (i != 0 && cnt % 3 == 0)
                                        {
                                            dum += ",";
                                        }
                                    }
                                    returnValue = "";
                                    for (int i = (dum.Length - 1); i >= 0; i--)
                                    {
                                        returnValue += dum[i].ToString();
                                    }
                                    returnValue = returnValue + "." + willBeNull;

                                    // Setting j to Count ends the loop after the first match.
                                    j = tabOutPut.Count;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // Reached when a plain-name Eval throws, as it does for status-table rows. The
                // same steps follow with Price_, SANo_, MatNo_, VenderID_ and Item_. If these
                // names are missing too, the exception leaves the method.
                string isPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price_")).Trim();

                if (!string.IsNullOrEmpty(isPrice))
                {
                    string willBeNull = "0";
                    string prNoLoopComma = isPrice;
                    if (prNoLoopComma.IndexOf(".", 0) != -1)
                    {
                        returnValue = prNoLoopComma.Substring(0, prNoLoopComma.IndexOf(".", 0));
                        willBeNull = prNoLoopComma.Substring(prNoLoopComma.IndexOf(".", 0) + 1);
                    }
                    else
                    {
                        returnValue = prNoLoopComma;
                    }

                    int cnt = 0;
                    char[] charArr = returnValue.ToCharArray();
                    string dum = "";
                    for (int i = (returnValue.Length - 1); i >= 0; i--)
                    {
                        cnt++;
                        dum += charArr[i].ToString();
                        if (i != 0 && cnt % 3 == 0)
                        {
                            dum += ",";
                        }
                    }
                    returnValue = "";
                    for (int i = (dum.Length - 1); i >= 0; i--)
                    {
                        returnValue += dum[i].ToString();
                    }
                    returnValue = returnValue + "." + willBeNull;
                }
                else
                {
                    //get price
                    string Purchasing = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
                    string matNo = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                    string vendor = Convert.ToString(DataBinder.Eval(dataItem, "VenderID_")).Trim();
                    string sanoItem = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();

                    // As in the plain-name branch, any RFC error leaves the price as an empty
                    // string.
                    try
                    {
                        Function cf = new Function();
                        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();
                        rfc = cf.SAPConnect(rfc);

                        RfcDestination rfcdes = RfcDestinationManager.GetDestination(rfc);
                        IRfcFunction rfcfm = rfcdes.Repository.CreateFunction("ZMMI009_9");
                        rfcfm.SetValue("SA_DOC_FROM", Purchasing);
                        rfcfm.SetValue("SA_DOC_TO", Purchasing);
                        rfcfm.SetValue("MATERIAL_FROM", matNo);
                        rfcfm.SetValue("MATERIAL_FROM", matNo);
                        rfcfm.SetValue("VENDOR_FROM", vendor);
                        rfcfm.SetValue("VENDOR_TO", vendor);
                        rfcfm.Invoke(rfcdes);

                        IRfcTable tabOutPut = rfcfm.GetTable("GT_OUTPUT");

                        if (tabOutPut.Count > 0)
                        {
                            for (int j = 0; j < tabOutPut.Count; j++)
                            {
                                if (tabOutPut[j].GetString(1).ToString().Trim() == sanoItem.Trim())
                                {
                                    string willBeNull = "0";
                                    // The same output field 4 is used as the price for
                                    // status-table rows.
                                    string prNoLoopComma = tabOutPut[j].GetString(4).ToString().Trim();
                                    if (prNoLoopComma.IndexOf(".", 0) != -1)
                                    {
                                        returnValue = prNoLoopComma.Substring(0, prNoLoopComma.IndexOf(".", 0));
                                        willBeNull = prNoLoopComma.Substring(prNoLoopComma.IndexOf(".", 0) + 1);
                                    }
                                    else
                                    {
                                        returnValue = prNoLoopComma;
                                    }

                                    int cnt = 0;
                                    char[] charArr = returnValue.ToCharArray();
                                    string dum = "";
                                    for (int i = (returnValue.Length - 1); i >= 0; i--)
                                    {
                                        cnt++;
                                        dum += charArr[i].ToString();
                                        if (i != 0 && cnt % 3 == 0)
                                        {
                                            dum += ",";
                                        }
                                    }
                                    returnValue = "";
                                    for (int i = (dum.Length - 1); i >= 0; i--)
                                    {
                                        returnValue += dum[i].ToString();
                                    }
                                    returnValue = returnValue + "." + willBeNull;

                                    j = tabOutPut.Count;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns price times quantity as comma-grouped whole-number text. The fractional part is
        /// cut off rather than rounded, so 12.5 × 3 = 37.5 shows as 37, with no dot. Like
        /// Text_Price, it tries plain names first and falls back to underscore names in the catch,
        /// and it fetches the unit price over RFC when the stored price is empty. eventF only
        /// matters in the fallback branch.
        /// </summary>
        protected static string Text_TotalPrice(string eventF, object dataItem)
        {
            string returnValue = "";
            try
            {
                string isPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price")).Trim();
                // The quantity is read before the price test because the RFC path below multiplies
                // by it as well.
                string isQty = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();

                if (!string.IsNullOrEmpty(isPrice))
                {
                    double prPrice = Convert.ToDouble(isPrice);
                    double prQty = Convert.ToDouble(isQty);
                    // The product is turned into text, and only the characters before the first
                    // dot are kept below.
                    string totalPrice = Convert.ToString(prPrice * prQty);

                    if (totalPrice.IndexOf(".", 0) != -1)
                    {
                        returnValue = totalPrice.Substring(0, totalPrice.IndexOf(".", 0));
                    }
                    else
                    {
                        returnValue = totalPrice;
                    }

                    // The whole-number text is grouped by the same reverse, insert and reverse
                    // steps used for prices and quantities, but no fraction is added afterwards.
                    int cnt = 0;
                    char[] charArr = returnValue.ToCharArray();
                    string dum = "";
                    for (int i = (returnValue.Length - 1); i >= 0; i--)
                    {
                        cnt++;
                        dum += charArr[i].ToString();
                        if (i != 0 && cnt % 3 == 0)
                        {
                            dum += ",";
                        }
                    }
                    returnValue = "";
                    for (int i = (dum.Length - 1); i >= 0; i--)
                    {
                        returnValue += dum[i].ToString();
                    }
                }
                else
                {
                    //get price
                    string Purchasing = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim();
                    string matNo = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
                    string vendor = Convert.ToString(DataBinder.Eval(dataItem, "Vender")).Trim();
                    string sanoItem = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();

                    // A failed call, an unmatched item or an unparsable RFC price leaves the total
                    // empty, because the catch below is empty.
                    try
                    {
                        Function cf = new Function();
                        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();
                        rfc = cf.SAPConnect(rfc);

                        RfcDestination rfcdes = RfcDestinationManager.GetDestination(rfc);
                        IRfcFunction rfcfm = rfcdes.Repository.CreateFunction("ZMMI009_9");
                        rfcfm.SetValue("SA_DOC_FROM", Purchasing);
                        rfcfm.SetValue("SA_DOC_TO", Purchasing);
                        rfcfm.SetValue("MATERIAL_FROM", matNo);
                        rfcfm.SetValue("MATERIAL_FROM", matNo);
                        rfcfm.SetValue("VENDOR_FROM", vendor);
                        rfcfm.SetValue("VENDOR_TO", vendor);
                        rfcfm.Invoke(rfcdes);

                        IRfcTable tabOutPut = rfcfm.GetTable("GT_OUTPUT");

                        if (tabOutPut.Count > 0)
                        {
                            for (int j = 0; j < tabOutPut.Count; j++)
                            {
                                if (tabOutPut[j].GetString(1).ToString().Trim() == sanoItem.Trim())
                                {
                                    // The unit price comes from field 4 of the matching output row
                                    // and is multiplied by the stored plan quantity.
                                    double prPrice = Convert.ToDouble(tabOutPut[j].GetString(4).ToString().Trim());
                                    double prQty = Convert.ToDouble(isQty);
                                    string totalPrice = Convert.ToString(prPrice * prQty);

                                    if (totalPrice.IndexOf(".", 0) != -1)
                                    {
                                        returnValue = totalPrice.Substring(0, totalPrice.IndexOf(".", 0));
                                    }
                                    else
                                    {
                                        returnValue = totalPrice;
                                    }

                                    int cnt = 0;
                                    char[] charArr = returnValue.ToCharArray();
                                    string dum = "";
                                    for (int i = (returnValue.Length - 1); i >= 0; i--)
                                    {
                                        cnt++;
                                        dum += charArr[i].ToString();
                                        if (i != 0 && cnt % 3 == 0)
                                        {
                                            dum += ",";
                                        }
                                    }
                                    returnValue = "";
                                    for (int i = (dum.Length - 1); i >= 0; i--)
                                    {
                                        returnValue += dum[i].ToString();
                                    }

                                    // Ends the search after the first output row whose item
                                    // matches.
                                    j = tabOutPut.Count;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // The fallback for status-table rows, whose price and quantity columns end in an
                // underscore.
                string isPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price_")).Trim();
                string isQty = "";
                // An event code of exactly "F2*" multiplies by the vendor firm quantity. Any other
                // value, including "F2", uses the MRP firm quantity.
                if (eventF == "F2*")
                {
                    isQty = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                }
                else
                {
                    isQty = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                }
                


                // A non-empty stored price is multiplied directly. Otherwise the RFC lookup below
                // supplies it, using the quantity chosen above.
                if (!string.IsNullOrEmpty(isPrice))
                {
                    double prPrice = Convert.ToDouble(isPrice);
                    double prQty = Convert.ToDouble(isQty);
                    // Cut at the first dot and grouped, as in the plain-name branch: 1000 × 2.5 =
                    // 2500 shows as 2,500.
                    string totalPrice = Convert.ToString(prPrice * prQty);

                    if (totalPrice.IndexOf(".", 0) != -1)
                    {
                        returnValue = totalPrice.Substring(0, totalPrice.IndexOf(".", 0));
                    }
                    else
                    {
                        returnValue = totalPrice;
                    }

                    int cnt = 0;
                    char[] charArr = returnValue.ToCharArray();
                    string dum = "";
                    for (int i = (returnValue.Length - 1); i >= 0; i--)
                    {
                        cnt++;
                        dum += charArr[i].ToString();
                        if (i != 0 && cnt % 3 == 0)
                        {
                            dum += ",";
                        }
                    }
                    returnValue = "";
                    for (int i = (dum.Length - 1); i >= 0; i--)
                    {
                        returnValue += dum[i].ToString();
                    }
                }
                else
                {
                    //get price
                    string Purchasing = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
                    string matNo = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
                    string vendor = Convert.ToString(DataBinder.Eval(dataItem, "VenderID_")).Trim();
                    string sanoItem = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();

                    // As above, a failed remote call or a price that cannot be parsed leaves the
                    // total empty.
                    try
                    {
                        Function cf = new Function();
                        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();
                        rfc = cf.SAPConnect(rfc);

                        RfcDestination rfcdes = RfcDestinationManager.GetDestination(rfc);
                        IRfcFunction rfcfm = rfcdes.Repository.CreateFunction("ZMMI009_9");
                        rfcfm.SetValue("SA_DOC_FROM", Purchasing);
                        rfcfm.SetValue("SA_DOC_TO", Purchasing);
                        rfcfm.SetValue("MATERIAL_FROM", matNo);
                        rfcfm.SetValue("MATERIAL_FROM", matNo);
                        rfcfm.SetValue("VENDOR_FROM", vendor);
                        rfcfm.SetValue("VENDOR_TO", vendor);
                        rfcfm.Invoke(rfcdes);

                        IRfcTable tabOutPut = rfcfm.GetTable("GT_OUTPUT");

                        if (tabOutPut.Count > 0)
                        {
                            for (int j = 0; j < tabOutPut.Count; j++)
                            {
                                if (tabOutPut[j].GetString(1).ToString().Trim() == sanoItem.Trim())
                                {
                                    // The RFC unit price times the quantity chosen by eventF.
                                    double prPrice = Convert.ToDouble(tabOutPut[j].GetString(4).ToString().Trim());
                                    double prQty = Convert.ToDouble(isQty);
                                    string totalPrice = Convert.ToString(prPrice * prQty);

                                    if (totalPrice.IndexOf(".", 0) != -1)
                                    {
                                        returnValue = totalPrice.Substring(0, totalPrice.IndexOf(".", 0));
                                    }
                                    else
                                    {
                                        returnValue = totalPrice;
                                    }

                                    int cnt = 0;
                                    char[] charArr = returnValue.ToCharArray();
                                    string dum = "";
                                    for (int i = (returnValue.Length - 1); i >= 0; i--)
                                    {
                                        cnt++;
                                        dum += charArr[i].ToString();
                                        if (i != 0 && cnt % 3 == 0)
                                        {
                                            dum += ",";
                                        }
                                    }
                                    returnValue = "";
                                    for (int i = (dum.Length - 1); i >= 0; i--)
                                    {
                                        returnValue += dum[i].ToString();
                                    }

                                    j = tabOutPut.Count;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Empty when no price could be found, either stored or over RFC.
            return returnValue;
        }

        #endregion
    }
}
