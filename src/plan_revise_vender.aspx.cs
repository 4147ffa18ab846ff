/*
 * Shows the planning rows tied to one record key for review, after checking session flags.
 * Page_Load takes the key from the "DC" request value, and BindData_New looks up that record's
 * header in one of two planning tables chosen by Session["event_f"]. The header's SAKey then
 * selects every row with WorkOn 0, ordered by work date, which is bound to myRepeater.
 * Text_CheckColumn is a static formatter that, given a numeric column code and the same event
 * flag, pulls one field from a bound row and returns it as display text. Any failure during
 * loading or the access check sends the browser to Default.aspx.
 */
using System;
using System.Web.UI;
using SAP.Middleware.Connector;
using System.Data.SqlClient;
using System.Collections;

namespace edicenter
{
public partial class plan_revise_vender : System.Web.UI.Page
{
    #region "Data"
    /// <summary>
    /// Supplies the connection string through str_con() each time BindData_New opens a connection.
    /// </summary>
    Function obj_new = new Function();
    /// <summary>
    /// Replaced with a fresh connection inside BindData_New, so this initial instance is never
    /// opened.
    /// </summary>
    private SqlConnection objConn = new SqlConnection();
    private SqlCommand objCmd = new SqlCommand();
    private ArrayList dataSA = new ArrayList();
    public string flagFunc = "";

    private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
    private ArrayList PercentDiv = new ArrayList();

    private ArrayList valueSH = new ArrayList();
    private ArrayList valueBF = new ArrayList();

    RfcConfigParameters rfc = new RfcConfigParameters();
    private string index = "";
    #endregion

    /// <summary>
    /// Data is bound in the first block before the second block checks the user's role, so both
    /// blocks run on every load. Any exception in either block, such as a missing session value or
    /// request parameter, is caught and turned into a redirect to Default.aspx.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        PercentDiv.Clear();
        try
        {
            if (Session["Revise_vender"] == "1")
            {
                // If the request has no "DC" value, the indexer returns null and ToString throws,
                // which lands in the catch and redirects.
                index = Request["DC"].ToString().Trim();
                BindData_New();
            }
            else {
                Response.Redirect("Default.aspx");
            }
        }
        catch
        {
            Response.Redirect("Default.aspx");

        }
        try
        {
            // Calling ToString on a missing "USNAME" entry throws, so an absent user name falls
            // through to the catch and redirects.
            String strUSNAME = Session["USNAME"].ToString();
            // Only users whose LEVELS is "0" and whose TYPES is "P" may stay on the page; every
            // other combination is redirected.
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
    /// <summary>
    /// Single quotes in the text are escaped with a backslash so they cannot end the JavaScript
    /// string literal early. For example, can't becomes can\'t inside alert('...'). Because the
    /// script is registered under the page type and the key "MessageBox", a second call on the same
    /// request with the same key is not added again.
    /// </summary>
    public static void ShowMessage(string MessageText, Page MyPage)
    {
        MyPage.ClientScript.RegisterStartupScript
            (MyPage.GetType(), "MessageBox",
            "alert('" + MessageText.Replace("'", "\\'") + "');", true);
    }


    #region "Funtion Process Data"

    /// <summary>
    /// Runs two queries on one open connection. The first finds the header row for index, and the
    /// second uses that row's SAKey to load the detail rows. The result is bound to myRepeater and
    /// counted into lblResultSearch. If no header row is found, the connection is closed and the
    /// user is redirected.
    /// </summary>
    public void BindData_New()
    {
        myRepeater.Visible = true;
        objConn = new SqlConnection(obj_new.str_con());
        objConn.Open();
        String strSql = "";
        // "F1" reads from tb_planing_plan. Every other event value, including "F2", reads from
        // tb_planing_status, whose column names end with an underscore.
        if (Session["event_f"] == "F1")
            strSql = "SELECT SANo,Item,Vender,SAKey,Company FROM dbo.tb_planing_plan WHERE indexes = @index ";
        else
            strSql = "SELECT SANo_,Item_,VenderID_,SAKey_,Company_ FROM dbo.tb_planing_status WHERE indexes_ = @index ";
        SqlCommand objCmdSelKey = new SqlCommand(strSql, objConn);
        objCmdSelKey.Parameters.AddWithValue("@index", index);
        SqlDataReader dtrSel = objCmdSelKey.ExecuteReader();

        // Each row read adds five values in a fixed order: SANo, Item, Vender, SAKey, Company. If
        // several rows match, later rows are appended after the first, and only positions 0 to 4
        // are read below, so the first row wins.
        ArrayList dataSel = new ArrayList();
        while (dtrSel.Read())
        {
            dataSel.Add(dtrSel[0]);
            dataSel.Add(dtrSel[1]);
            dataSel.Add(dtrSel[2]);
            dataSel.Add(dtrSel[3]);
            dataSel.Add(dtrSel[4]);

        }
        dtrSel.Close();

        // An empty list means no header matched the key.
        if (dataSel.Count > 0)
        {
            // Positions follow the select order above: 4 is Company, 2 is Vender, 0 is SANo, 1 is
            // Item, and 3 (SAKey) drives the detail query.
            lblCompany.Text = dataSel[4].ToString();
            lblVender.Text = dataSel[2].ToString().Trim();
            lblSANo.Text = dataSel[0].ToString().Trim();
            lblItem.Text = dataSel[1].ToString().Trim();

            if (Session["event_f"] == "F1")
            {
                lblEvent.Text = "MP Forecast";
                // Forecast rows come from tb_planing_plan, limited to WorkOn = 0 and sorted by
                // WorkDate. GROUP BY lists every selected column, so fully identical rows collapse
                // into one.
                strSql = "SELECT indexes,SANo,Item,Sequence,Date,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,Location,WorkDate" +
                                    " FROM dbo.tb_planing_plan WHERE SAKey = @SAKey" + 
                                    " AND WorkOn = 0 GROUP BY indexes,SANo,Item,Sequence,Date,ArticleMat,MatNo,Description,Qty,Plant,Unit,StatusAck" +
                                    ",StatusModify,F1Upload,F2Upload,MRPControl,MRPName,Location,WorkDate ORDER BY WorkDate";
            }
            else if (Session["event_f"] == "F2")
            {
                // Firm rows come from tb_planing_status with the MRP firm date, quantity, unit and
                // time columns as well as the vender firm columns, again limited to WorkOn_ = 0
                // and sorted by WorkDate_.
                lblEvent.Text = "MP Firm";
                strSql = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_" +
                    ",MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_" +
                                    " FROM dbo.tb_planing_status WHERE SAKey_ = @SAKey" + 
                                    " AND WorkOn_ = 0 GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_" +
                                    ",Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_ ORDER BY WorkDate_";
            }
            else
            {
                // Any event value other than "F1" or "F2" is treated as vender firm and reads the
                // same status table columns as the F2 query.
                lblEvent.Text = "Vender Firm";
                strSql = "SELECT indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_,Status_Modify_,F1Upload_,F2Upload_" +
                    ",MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_ " +
                                    " FROM dbo.tb_planing_status WHERE SAKey_ = @SAKey" + 
                                    " AND WorkOn_ = 0 GROUP BY indexes_,SANo_,Item_,Sequence_,MRP_Firm_Date_,MatNo_,Description_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Status_" +
                                    ",Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,QtyLk_,QtyLk_,MRP_Firm_Time_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Location_,WorkDate_ " +
                                    " ORDER BY WorkDate_";
            }


            // The detail query is tied to the header through the trimmed SAKey taken from position
            // 3.
            objCmd = new SqlCommand(strSql, objConn);
            objCmd.Parameters.AddWithValue("@SAKey", dataSel[3].ToString().Trim());
            SqlDataReader dtr = objCmd.ExecuteReader();

            // The repeater binds straight from the open reader, so the reader and connection must
            // stay open until DataBind returns and can only be closed afterwards.
            myRepeater.DataSource = dtr;
            myRepeater.DataBind();
            dtr.Close();
            dtr = null;
            objConn.Close();

            // The count shown is the number of repeater items created from the reader after
            // binding.
            lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";
        }
        else
        {
            objConn.Close();
            Response.Redirect("Default.aspx");
        }
    }


    #endregion



    #region "Object"

    /// <summary>
    /// Maps a numeric code to a column and formats its value. "F1" uses the plan table's names,
    /// while "F2" and any other value use the underscored status names. The codes mean the same
    /// thing in every branch: 0 SANo, 1 Item, 2 Sequence, 3 Location, 4 Plant, 5 ArticleMat, 6
    /// Description, 8 date, 9 quantity, 10 unit, 11 indexes, 15 MRP control, 16 MRP name and 17
    /// work date. Codes a branch does not handle leave the result empty.
    /// </summary>
    protected static string Text_CheckColumn(int func, string sess, Object dataItem)
    {
        string res = "";
        if (sess == "F1")
        {
            switch (func)
            {
                case 0:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim();
                    break;
                case 1:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
                    break;
                case 2:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
                    break;
                case 3:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
                    break;
                case 4:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
                    break;
                case 5:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
                    break;
                case 6:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
                    break;
                case 8:
                    // The value is assumed to be year first. The first four characters become the
                    // year, characters 5 and 6 the month, and the last two the day, so text shaped
                    // yyyy-MM-dd comes out as dd-MM-yyyy.
                    string aaa = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
                    res = aaa.Substring(aaa.Length - 2) + "-" + aaa.Substring(5, 2) + "-" + aaa.Substring(0, 4);
                    break;
                case 9:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
                    // Adds thousands separators to the whole-number part only. Everything from the
                    // first '.' onward is kept unchanged and appended at the end.
                    String yyy = "";
                    if (res.IndexOf(".", 0) != -1)
                    {
                        yyy = res.Substring(0, res.IndexOf(".", 0));
                    }
                    else
                    {
                        yyy = res;
                    }
                    int count = 0;
                    char[] charArray = yyy.ToCharArray();
                    String HexString = "";
                    // Walks the digits from right to left, adding a comma after every third digit.
                    // The i != 0 test stops a leading comma when the digit count is a multiple of
                    // three, so 123456 gives 654,321 rather than 654,321, before reversal.
                    for (int i = yyy.Length - 1; i >= 0; --i)
                    {
                        count++;
                        HexString += charArray[i].ToString();
                        if (i != 0 && count % 3 == 0)
                        {
                            HexString += ",";
                        }
                    }
                    yyy = "";
                    // Reverses the built string back to reading order. Tracing 1234567.50: the
                    // whole part 1234567 becomes 765,432,1, then 1,234,567, and after .50 is
                    // appended the result is 1,234,567.50.
                    for (int i = HexString.Length - 1; i >= 0; --i)
                    {
                        yyy += HexString[i].ToString();
                    }
                    if (res.IndexOf(".", 0) != -1)
                    {
                        res = yyy + res.Substring(res.IndexOf(".", 0));
                    }
                    else
                    {
                        res = yyy;
                    }
                    break;
                case 10:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
                    break;
                case 11:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
                    break;
                case 15:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
                    break;
                case 16:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
                    break;
                case 17:
                    // When the text contains '/', the parts before the first and second slashes
                    // swap places, so a/b/rest becomes b/a/rest. Anything after the second slash,
                    // such as a time, is kept as it is. Text without a slash is returned trimmed
                    // but otherwise unchanged.
                    res = Convert.ToString(DataBinder.Eval(dataItem, "WorkDate")).Trim();
                    if (res.IndexOf("/", 0) != -1)
                    {
                        int f1 = res.IndexOf("/", 0);
                        string mm1 = res.Substring(0, f1);

                        int f2 = res.IndexOf("/", f1 + 1);
                        string dd1 = res.Substring(f1 + 1, f2 - (f1 + 1));
                        string yy1 = res.Substring(f2 + 1);
                        res = dd1 + "/" + mm1 + "/" + yy1;
                    }
                    break;
            }
        }
        else if(sess == "F2")
        {
            switch (func)
            {
                case 0:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
                    break;
                case 1:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                    break;
                case 2:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                    break;
                case 3:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                    break;
                case 4:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                    break;
                case 5:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                    break;
                case 6:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                    break;
                // Code 7 exists only in the status-table branches; under "F1" it returns an empty
                // string.
                case 7:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                    break;
                case 8:
                    // Uses the same year-first reshaping as the F1 date, applied to
                    // MRP_Firm_Date_.
                    string aaa = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                    res = aaa.Substring(aaa.Length - 2) + "-" + aaa.Substring(5, 2) + "-" + aaa.Substring(0, 4);
                    break;
                case 9:
                    // Uses the same comma grouping as the F1 quantity, applied to MRP_Firm_Qty_.
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                    String yyy = "";
                    if (res.IndexOf(".", 0) != -1)
                    {
                        yyy = res.Substring(0, res.IndexOf(".", 0));
                    }
                    else
                    {
                        yyy = res;
                    }
                    int count = 0;
                    char[] charArray = yyy.ToCharArray();
                    String HexString = "";
                    for (int i = yyy.Length - 1; i >= 0; --i)
                    {
                        count++;
                        HexString += charArray[i].ToString();
                        if (i != 0 && count % 3 == 0)
                        {
                            HexString += ",";
                        }
                    }
                    yyy = "";
                    for (int i = HexString.Length - 1; i >= 0; --i)
                    {
                        yyy += HexString[i].ToString();
                    }
                    if (res.IndexOf(".", 0) != -1)
                    {
                        res = yyy + res.Substring(res.IndexOf(".", 0));
                    }
                    else
                    {
                        res = yyy;
                    }
                    break;
                case 10:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                    break;
                case 11:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                    break;
                case 15:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                    break;
                case 16:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                    break;
                case 17:
                    // Uses the same slash swap as the F1 work date, applied to WorkDate_.
                    res = Convert.ToString(DataBinder.Eval(dataItem, "WorkDate_")).Trim();
                    if (res.IndexOf("/", 0) != -1)
                    {
                        int f1 = res.IndexOf("/", 0);
                        string mm1 = res.Substring(0, f1);

                        int f2 = res.IndexOf("/", f1 + 1);
                        string dd1 = res.Substring(f1 + 1, f2 - (f1 + 1));
                        string yy1 = res.Substring(f2 + 1);
                        res = dd1 + "/" + mm1 + "/" + yy1;
                    }
                    break;

            }

        }
        else  
        {
            // The fallback branch repeats the F2 mapping and adds codes 12 to 14 for the vender
            // firm time, date and quantity. These codes return an empty string under "F1" and
            // "F2".
            switch (func)
            {
                case 0:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
                    break;
                case 1:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
                    break;
                case 2:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
                    break;
                case 3:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
                    break;
                case 4:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
                    break;
                case 5:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
                    break;
                case 6:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
                    break;
                case 7:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
                    break;
                case 8:
                    string aaa = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
                    res = aaa.Substring(aaa.Length - 2) + "-" + aaa.Substring(5, 2) + "-" + aaa.Substring(0, 4);
                    break;
                case 9:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
                    String yyy = "";
                    if (res.IndexOf(".", 0) != -1)
                    {
                        yyy = res.Substring(0, res.IndexOf(".", 0));
                    }
                    else
                    {
                        yyy = res;
                    }
                    int count = 0;
                    char[] charArray = yyy.ToCharArray();
                    String HexString = "";
                    for (int i = yyy.Length - 1; i >= 0; --i)
                    {
                        count++;
                        HexString += charArray[i].ToString();
                        if (i != 0 && count % 3 == 0)
                        {
                            HexString += ",";
                        }
                    }
                    yyy = "";
                    for (int i = HexString.Length - 1; i >= 0; --i)
                    {
                        yyy += HexString[i].ToString();
                    }
                    if (res.IndexOf(".", 0) != -1)
                    {
                        res = yyy + res.Substring(res.IndexOf(".", 0));
                    }
                    else
                    {
                        res = yyy;
                    }
                    break;
                case 10:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
                    break;
                case 11:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
                    break;
                case 12:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
                    break;
                case 13:
                    // Unlike the MRP date in code 8, an empty vender firm date is skipped and the
                    // result stays empty. A non-empty value is reshaped from year-first to
                    // dd-MM-yyyy.
                    string bbb = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
                    if (!String.IsNullOrEmpty(bbb))
                        res = bbb.Substring(bbb.Length - 2) + "-" + bbb.Substring(5, 2) + "-" + bbb.Substring(0, 4);
                    break;
                case 14:
                    // Vender_Firm_Qty_ gets the same right-to-left comma grouping as code 9, using
                    // separate counters and buffers. For example, 2500 becomes 2,500.
                    res = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
                    String zzz = "";
                    if (res.IndexOf(".", 0) != -1)
                    {
                        zzz = res.Substring(0, res.IndexOf(".", 0));
                    }
                    else
                    {
                        zzz = res;
                    }
                    int count1 = 0;
                    char[] charArray1 = zzz.ToCharArray();
                    String HexString1 = "";
                    for (int i = zzz.Length - 1; i >= 0; --i)
                    {
                        count1++;
                        HexString1 += charArray1[i].ToString();
                        if (i != 0 && count1 % 3 == 0)
                        {
                            HexString1 += ",";
                        }
                    }
                    zzz = "";
                    for (int i = HexString1.Length - 1; i >= 0; --i)
                    {
                        zzz += HexString1[i].ToString();
                    }
                    if (res.IndexOf(".", 0) != -1)
                    {
                        res = zzz + res.Substring(res.IndexOf(".", 0));
                    }
                    else
                    {
                        res = zzz;
                    }
                    break;
                case 15:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
                    break;
                case 16:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
                    break;
                case 17:
                    res = Convert.ToString(DataBinder.Eval(dataItem, "WorkDate_")).Trim();
                    if (res.IndexOf("/", 0) != -1)
                    {
                        int f1 = res.IndexOf("/", 0);
                        string mm1 = res.Substring(0, f1);

                        int f2 = res.IndexOf("/", f1 + 1);
                        string dd1 = res.Substring(f1 + 1, f2 - (f1 + 1));
                        string yy1 = res.Substring(f2 + 1);
                        res = dd1 + "/" + mm1 + "/" + yy1;
                    }
                    break;
            }
        }

        // The result is an empty string when the code matches no case in the selected branch.
        return res;
    }
    #endregion
}
}
