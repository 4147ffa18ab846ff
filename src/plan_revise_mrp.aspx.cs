/*
 * Looks up one planning record by the DC query value and lists all open rows that share its SAKey
 * in a repeater. Page_Load checks session flags, stores DC in the index field and then calls
 * BindData_New, which needs that field already set. BindData_New runs two queries: the first reads
 * header values, the second binds the matching rows to myRepeater. Session["event_f"] chooses the
 * source. F1 reads dbo.tb_planing_plan, and any other value reads dbo.tb_planing_status.
 * Text_CheckColumn turns one data item into display text by column number and the same event code,
 * and it reformats dates and quantities.
 */
using ClosedXML.Excel;
using SAP.Middleware.Connector;
using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace edicenter
{
    public partial class plan_revise_mrp : System.Web.UI.Page
    {
        #region Member Variable
        /// <summary>
        /// Supplies the connection string through str_con when BindData_New opens its connection.
        /// </summary>
        Function obj_new = new Function();
        /// <summary>
        /// Replaced by a new connection on each BindData_New call, and that method closes it in its
        /// finally block.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        /// <summary>
        /// Reassigned in BindData_New to run the row query by SAKey.
        /// </summary>
        SqlCommand objCmd = new SqlCommand();
        #endregion //Member Variable

        #region Member ArrayList
        ArrayList dataSA = new ArrayList();
        public string flagFunc = "";
        /// <summary>
        /// Captured once when the page object is built, as day-month-year with dashes.
        /// </summary>
        string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// Emptied at the start of every Page_Load.
        /// </summary>
        ArrayList PercentDiv = new ArrayList();
        ArrayList valueSH = new ArrayList();
        ArrayList valueBF = new ArrayList();
        #endregion //Member ArrayList

        #region Object RFC Connector
        RfcConfigParameters rfc = new RfcConfigParameters();
        private string index = "";
        #endregion //Object RFC Connector

        #region Object Control
        /// <summary>
        /// The header labels below are filled from the first record found by BindData_New. lblEvent
        /// names the event type, and lblResultSearch shows how many rows were bound.
        /// </summary>
        protected Label lblCompany;
        protected Label lblVenderID;
        protected Label lblVender;
        protected Label Label23;
        protected Label lblSANo;
        protected Label Label13;
        protected Label lblItem;
        protected Label lblEvent;
        protected Label lblResultSearch;
        /// <summary>
        /// Bound directly to an open SqlDataReader in BindData_New.
        /// </summary>
        protected Repeater myRepeater;
        #endregion //Object Control



        #region Page Load Part
        /// <summary>
        /// Runs two gates in order. First, Session["Revise_mrp"] is compared with "1", and only
        /// then is DC read and the grid bound. Second, the session must hold USNAME, with LEVELS
        /// "3" and TYPES "P". Any exception in either block, such as a missing key or query value
        /// whose ToString is called on null, falls into its catch and redirects to Default.aspx.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            PercentDiv.Clear();
            try
            {
                // Any other value, null included, goes to Default.aspx without touching the
                // database.
                if (Session["Revise_mrp"] == "1")
                {
                    
                        // Must come before BindData_New, which filters the first query by index.
                        index = Request["DC"].ToString().Trim();
                        BindData_New();
                    
                }
                else
                {
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                // Also reached when BindData_New throws, for example on a failed query or an
                // absent DC parameter.
                Response.Redirect("Default.aspx");
            }

            try
            {
                // Reading USNAME throws when the key is absent, and the catch below turns that
                // into a redirect.
                string USNAME = Session["USNAME"].ToString();
                // The branch is empty, so only a level or type mismatch acts.
                if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P")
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


        #endregion

      

        #region Method Part

        /// <summary>
        /// Registers a startup alert script on the given page. Single quotes in the text are
        /// escaped so the JavaScript string literal stays closed. Because the type and the key
        /// "MessageBox" are fixed, a second call with the same page type in one request is not
        /// registered again.
        /// </summary>
        public static void ShowMessage(string MessageText, Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(
               MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }
        /// <summary>
        /// Uses one connection for two queries. The first finds the record whose index equals the
        /// index field and yields SANo, Item, vendor, SAKey and company. The second binds every row
        /// with that SAKey and WorkOn = 0. Table and column names follow Session["event_f"]. Once
        /// the connection is open, the finally block closes it, also when the method redirects.
        /// </summary>
        public void BindData_New()
        {

            myRepeater.Visible = true;
            objConn = new SqlConnection(obj_new.str_con());
            // Opened before the try, so a failure here skips the finally and propagates to
            // Page_Load's catch.
            objConn.Open();
            try
            {
            string Strsql = "";
            // F1 reads the plan table. Every other value, null included, reads the status table,
            // whose column names end in an underscore.
            if (Session["event_f"] == "F1")
                Strsql = "SELECT SANo,Item,Vender,SAKey,Company FROM dbo.tb_planing_plan WHERE indexes = @index ";
            else
                Strsql = "SELECT SANo_,Item_,VenderID_,SAKey_,Company_ FROM dbo.tb_planing_status WHERE indexes_ = @index ";

            SqlCommand cmd = new SqlCommand(Strsql, objConn);
            cmd.Parameters.AddWithValue("@index", index);
            SqlDataReader rd = cmd.ExecuteReader();


            // Flat list with five values per row in select order: SANo, Item, vendor, SAKey,
            // company. Only indices 0 to 4 are read below, so with several matches only the first
            // row counts.
            ArrayList ar = new ArrayList();
            while (rd.Read())
            {
                ar.Add(rd[0]);
                ar.Add(rd[1]);
                ar.Add(rd[2]);
                ar.Add(rd[3]);
                ar.Add(rd[4]);
            }
            // Closed before the second command runs, because a connection allows only one open
            // reader at a time unless multiple active result sets are enabled.
            rd.Close();

            // With no match, the user is sent to the login page and nothing is bound.
            if (ar.Count > 0)
            {
                lblCompany.Text = ar[4].ToString();
                lblVender.Text = ar[2].ToString().Trim();
                lblSANo.Text = ar[0].ToString().Trim();
                lblItem.Text = ar[1].ToString().Trim();

                // Chooses the event label and the row query. F2 and any other value both read the
                // firm and vendor columns of the status table with the same filter and order.
                if (Session["event_f"] == "F1")
                {
                    lblEvent.Text = "MP Forecast";
                    // GROUP BY over every selected column drops duplicate rows, as DISTINCT would,
                    // and rows come back in WorkDate order.
                    Strsql = "SELECT indexes,SANo,Item,Sequence,Date,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,Location,WorkDate FROM dbo.tb_planing_plan WHERE SAKey = @SAKey AND WorkOn = 0 GROUP BY indexes,SANo,Item,Sequence,Date,ArticleMat,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,Location,WorkDate ORDER BY WorkDate";
                }
                else if (Session["event_f"] == "F2")
                {
                    lblEvent.Text = "MP Firm";
                    Strsql = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_ FROM dbo.tb_planing_status WHERE SAKey_ = @SAKey AND WorkOn_ = 0 GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_ ORDER BY WorkDate_";
                }
                else
                {
                    lblEvent.Text = "Vender Firm";
                    Strsql = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_  FROM dbo.tb_planing_status WHERE SAKey_ = @SAKey AND WorkOn_ = 0 GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_  ORDER BY WorkDate_";
                }
                objCmd = new SqlCommand(Strsql, objConn);
                // The SAKey comes from the first lookup, trimmed of padding.
                objCmd.Parameters.AddWithValue("@SAKey", ar[3].ToString().Trim());
                SqlDataReader objReader;
                objReader = objCmd.ExecuteReader();

                // The repeater pulls rows from the reader during DataBind, so the reader stays
                // open until DataBind returns and is closed right after.
                myRepeater.DataSource = objReader;
                myRepeater.DataBind();
                objReader.Close();
                objReader = null;

                // Shows the number of repeater items after binding, which equals the number of
                // rows the second query returned.
                lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";

            }
            else
            {
                // Reached when no record matches index. The finally block below still closes the
                // connection.
                Response.Redirect("page_login.aspx");
            }
            }
            finally
            {
                objConn.Close();
            }


        }



        /// <summary>
        /// Returns one display string for a bound row. func picks the column, and sess picks the
        /// naming scheme. F1 uses the plan column names, and F2 uses the status names for MRP firm
        /// values. Any other value uses the same status names plus func 12 to 14 for vendor firm
        /// values. A func with no case in the chosen set returns an empty string, and plain values
        /// are trimmed.
        /// </summary>
        protected static string Text_CheckColumn(int func, string sess, object dataItem)
        {
            string result = "";
            if (sess == "F1")
            {
                #region row case Forecast

                // The forecast set has no case 7 and no cases 12 to 14, so those numbers return
                // "".
                switch (func)
                {
                    case 0:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim());
                        break;
                    case 1:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim());
                        break;
                    case 2:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim());
                        break;
                    case 3:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim());
                        break;
                    case 4:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim());
                        break;
                    case 5:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim());
                        break;
                    case 6:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim());
                        break;
                    case 8:
                        // Takes the year from the first four characters, the month from positions
                        // 5 and 6 and the day from the last two, so "yyyy-MM-dd" becomes
                        // "dd-MM-yyyy". A string shorter than seven characters throws
                        // ArgumentOutOfRangeException.
                        string DateF = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                        result = DateF.Substring((DateF.Length - 2)) + "-" + DateF.Substring(5, 2) + "-" + DateF.Substring(0, 4);
                        break;
                    case 9:
                        // Adds thousands separators to the integer part and keeps everything from
                        // the first dot unchanged. For "1234567.50", the integer part "1234567" is
                        // walked right to left into "765,432,1" and reversed to "1,234,567", then
                        // ".50" is appended, giving "1,234,567.50".
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim());
                        string numb = "";
                        if (result.IndexOf(".", 0) != -1)
                        {
                            numb = result.Substring(0, result.IndexOf(".", 0));
                        }
                        else
                        {
                            numb = result;
                        }
                        // i counts the digits copied so far, so a comma follows every third one.
                        int i = 0;
                        char[] array = numb.ToCharArray();
                        string reverse = "";
                        for (int a = numb.Length - 1; a >= 0; --a)
                        {
                            i++;
                            reverse = reverse + array[a].ToString();
                            // The a != 0 test prevents a leading comma when the digit count is a
                            // multiple of three, so "123456" becomes "123,456" and not ",123,456".
                            if (a != 0 && i % 3 == 0)
                            {
                                reverse = reverse + ",";
                            }

                        }
                        numb = "";
                        // The second pass reverses the built string back into left-to-right order.
                        for (int a = reverse.Length - 1; a >= 0; --a)
                        {
                            numb = numb + reverse[a].ToString();
                        }
                        // Without a dot, the value has no fraction to append and the separated
                        // integer is the whole result.
                        if (result.IndexOf(".", 0) != -1)
                        {
                            result = numb + result.Substring(result.IndexOf(".", 0));
                        }
                        else
                        {
                            result = numb;
                        }
                        break;
                    case 10:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim());
                        break;
                    case 11:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim());
                        break;
                    case 15:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim());
                        break;
                    case 16:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim());
                        break;
                    case 17:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "WorkDate")).Trim());
                        // Swaps the first two slash-separated parts and keeps the rest, so "A/B/C"
                        // becomes "B/A/C". A value with no slash is returned unchanged. A value
                        // with exactly one slash throws, because m is then -1 and the length is
                        // negative.
                        if (result.IndexOf("/", 0) != -1)
                        {
                            int f = result.IndexOf("/", 0);
                            string d = result.Substring(0, f);
                            int m = result.IndexOf("/", f + 1);
                            string dt = result.Substring(f + 1, (m - (f + 1)));
                            string y = result.Substring((m + 1));

                            result = dt + "/" + d + "/" + y;
                        }
                        break;

                }

                #endregion
            }
            else if (sess == "F2")
            {
                #region row case Firm

                // Uses the same column numbers as the forecast set but reads the MRP firm date,
                // quantity and unit, and case 7 adds the MRP firm time.
                switch (func)
                {
                    case 0:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim());
                        break;
                    case 1:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim());
                        break;
                    case 2:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim());
                        break;
                    case 3:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim());
                        break;
                    case 4:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim());
                        break;
                    case 5:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim());
                        break;
                    case 6:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim());
                        break;
                    case 7:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim());
                        break;
                    case 8:
                        // Uses the same fixed-position slicing as the forecast date, so the same
                        // length rule applies.
                        string DateF = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        result = DateF.Substring((DateF.Length - 2)) + "-" + DateF.Substring(5, 2) + "-" + DateF.Substring(0, 4);
                        break;
                    case 9:
                        // Applies the same separator insertion as the forecast quantity, for
                        // example "2500" becomes "2,500".
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim());
                        string numb = "";
                        if (result.IndexOf(".", 0) != -1)
                        {
                            numb = result.Substring(0, result.IndexOf(".", 0));
                        }
                        else
                        {
                            numb = result;
                        }
                        int i = 0;
                        char[] array = numb.ToCharArray();
                        string reverse = "";
                        for (int a = numb.Length - 1; a >= 0; --a)
                        {
                            i++;
                            reverse = reverse + array[a].ToString();
                            if (a != 0 && i % 3 == 0)
                            {
                                reverse = reverse + ",";
                            }

                        }
                        numb = "";
                        for (int a = reverse.Length - 1; a >= 0; --a)
                        {
                            numb = numb + reverse[a].ToString();
                        }
                        if (result.IndexOf(".", 0) != -1)
                        {
                            result = numb + result.Substring(result.IndexOf(".", 0));
                        }
                        else
                        {
                            result = numb;
                        }
                        break;
                    case 10:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim());
                        break;
                    case 11:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim());
                        break;
                    case 15:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim());
                        break;
                    case 16:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim());
                        break;
                    case 17:
                        // Uses the same first-two-part swap as the forecast WorkDate.
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "WorkDate_")).Trim());
                        if (result.IndexOf("/", 0) != -1)
                        {
                            int f = result.IndexOf("/", 0);
                            string d = result.Substring(0, f);
                            int m = result.IndexOf("/", f + 1);
                            string dt = result.Substring(f + 1, (m - (f + 1)));
                            string y = result.Substring((m + 1));

                            result = dt + "/" + d + "/" + y;
                        }
                        break;
                }

                #endregion
            }
            else
            {
                #region row case Vender

                // Cases 0 to 11 and 15 to 17 match the firm set, and cases 12 to 14 add vendor
                // firm time, date and quantity.
                switch (func)
                {
                    case 0:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim());
                        break;
                    case 1:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim());
                        break;
                    case 2:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim());
                        break;
                    case 3:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim());
                        break;
                    case 4:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim());
                        break;
                    case 5:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim());
                        break;
                    case 6:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim());
                        break;
                    case 7:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim());
                        break;
                    case 8:
                        string DateF = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                        result = DateF.Substring((DateF.Length - 2)) + "-" + DateF.Substring(5, 2) + "-" + DateF.Substring(0, 4);
                        break;
                    case 9:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim());
                        string numb = "";
                        if (result.IndexOf(".", 0) != -1)
                        {
                            numb = result.Substring(0, result.IndexOf(".", 0));
                        }
                        else
                        {
                            numb = result;
                        }
                        int i = 0;
                        char[] array = numb.ToCharArray();
                        string reverse = "";
                        for (int a = numb.Length - 1; a >= 0; --a)
                        {
                            i++;
                            reverse = reverse + array[a].ToString();
                            if (a != 0 && i % 3 == 0)
                            {
                                reverse = reverse + ",";
                            }

                        }
                        numb = "";
                        for (int a = reverse.Length - 1; a >= 0; --a)
                        {
                            numb = numb + reverse[a].ToString();
                        }
                        if (result.IndexOf(".", 0) != -1)
                        {
                            result = numb + result.Substring(result.IndexOf(".", 0));
                        }
                        else
                        {
                            result = numb;
                        }
                        break;
                    case 10:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim());
                        break;
                    case 11:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim());
                        break;
                    case 12:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim());
                        break;
                    case 13:
                        // Applies the same fixed-position slicing to the vendor firm date, giving
                        // "dd-MM-yyyy" from "yyyy-MM-dd".
                        string DateF2 = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                        result = DateF2.Substring((DateF2.Length - 2)) + "-" + DateF2.Substring(5, 2) + "-" + DateF2.Substring(0, 4);
                        break;
                    case 14:
                        // Repeats the separator insertion with its own variables, so "10000.5"
                        // becomes "10,000.5".
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim());
                        string numb2 = "";
                        if (result.IndexOf(".", 0) != -1)
                        {
                            numb2 = result.Substring(0, result.IndexOf(".", 0));
                        }
                        else
                        {
                            numb2 = result;
                        }
                        int i2 = 0;
                        char[] array2 = numb2.ToCharArray();
                        string reverse2 = "";
                        for (int a = numb2.Length - 1; a >= 0; --a)
                        {
                            i2++;
                            reverse2 = reverse2 + array2[a].ToString();
                            if (a != 0 && i2 % 3 == 0)
                            {
                                reverse2 = reverse2 + ",";
                            }

                        }
                        numb2 = "";
                        for (int a = reverse2.Length - 1; a >= 0; --a)
                        {
                            numb2 = numb2 + reverse2[a].ToString();
                        }
                        if (result.IndexOf(".", 0) != -1)
                        {
                            result = numb2 + result.Substring(result.IndexOf(".", 0));
                        }
                        else
                        {
                            result = numb2;
                        }
                        break;
                    case 15:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim());
                        break;
                    case 16:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim());
                        break;
                    case 17:
                        result = (Convert.ToString(DataBinder.Eval(dataItem, "WorkDate_")).Trim());
                        if (result.IndexOf("/", 0) != -1)
                        {
                            int f = result.IndexOf("/", 0);
                            string d = result.Substring(0, f);
                            int m = result.IndexOf("/", f + 1);
                            string dt = result.Substring(f + 1, (m - (f + 1)));
                            string y = result.Substring((m + 1));

                            result = dt + "/" + d + "/" + y;
                        }
                        break;
                }

                #endregion
            }



            // Stays "" when func matched no case of the chosen set.
            return result;
        }


        #endregion





    }
}
