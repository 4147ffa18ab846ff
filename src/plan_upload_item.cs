/*
 * Shows the items of one scheduling agreement (SA) for a vendor, event and date range, and loads
 * that SA's plan lines. Only a logged-in user at level 3 with type P may use it; anyone else is
 * redirected to Default.aspx. Page_Load takes the SA from the DC request value or from Session,
 * then resolves the company and vendor from Session arrays or from the saved bf_ values. It fills
 * the header labels and calls BindData_New to list the items in the repeater. SearchData later
 * reads its filters back from those labels, so it depends on Page_Load having run first, and all
 * state passes through Session keys.
 */
using System;
using System.Data.SqlClient;

namespace edicenter {
  public partial class plan_upload_item : System.Web.UI.Page {
    Function obj_new = new Function();
    SqlConnection objConn = new SqlConnection();
    SqlCommand objCmd = new SqlCommand();
    public System.Collections.ArrayList valueTB = new System.Collections.ArrayList();
    public System.Collections.ArrayList valueSH = new System.Collections.ArrayList();
    System.Collections.ArrayList valueSM = new System.Collections.ArrayList();
    public int cntTB = 0;
    public string flagFunc = "";
    public int bfUpAll = 0;
    /// <summary>
    /// Captured when the page object is built, in the same dd-MM-yyyy form used by the Session date
    /// strings.
    /// </summary>
    string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");

    protected void Page_Load(object sender, EventArgs e)
    {
      try
      {
        // The value is never used; reading it throws when the session has no USNAME, so the catch
        // below also turns a missing login into a redirect.
        string USout = Session["USNAME"].ToString();
        if ((Session["LEVELS"].ToString() != "3") || (Session["TYPES"].ToString() != "P"))
          Response.Redirect("Default.aspx");
      }
      catch { Response.Redirect("Default.aspx"); }
      try
      {
        Session["session_flow"] = "plan_item";
        // Unless the back-navigation marker is seen, the SA comes from the DC query value;
        // otherwise the SA already in Session is kept and the marker is cleared.
        if (Session["BackofUpSeq"] != "1")
          Session["selectSA"] = Request["DC"].Trim();
        else
          Session["BackofUpSeq"] = "0";
        if (Session["PagePlanUpload"] == "1")
        {
          Session["PagePlanUpload_item"] = "1";
          // Scans the numSANo entries stored under valeSA{j}_0/_1/_2, which hold SA number,
          // company and vendor. The first entry matching the SA wins. With no match, lblCompany
          // stays empty and id_vender keeps its previous value.
          for (int j = 0; j < Convert.ToInt32(Session["numSANo"]); j++)
          {
            if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + j.ToString() + "_0"].ToString()) == 0)
            {
              lblCompany.Text = Session["valeSA" + j.ToString() + "_1"].ToString();
              Session["id_vender"] = Session["valeSA" + j.ToString() + "_2"].ToString();
              break;
            }
          }
        }
        else
        {
          // Restores the filters saved under the bf_ keys; if any of them is missing, ToString
          // throws and the outer catch redirects.
          lblCompany.Text = Session["bf_Company"].ToString();
          Session["SearchMRP"] = Session["bf_MRP"].ToString();
          Session["SearchPlant"] = Session["bf_Plant"].ToString();
          Session["id_vender"] = Session["bf_Vender"].ToString();
          Session["selectSA"] = Session["bf_SA"].ToString();
          Session["dateStr"] = Session["bf_dStr"].ToString();
          Session["dateStp"] = Session["bf_dStp"].ToString();
          Session["event_f"] = Session["bf_Event"].ToString();
        }
        lblMRP.Text = Session["SearchMRP"].ToString().Trim();
        lblPlant.Text = Session["SearchPlant"].ToString().Trim();
        lblVender.Text = Session["id_vender"].ToString().Trim();
        lblSANo.Text = Session["selectSA"].ToString();
        // Any event code other than FA, F1 or F2 is shown as Vender Firm.
        if (Session["event_f"] == "FA")
          lblEvent.Text = "Release";
        else if (Session["event_f"] == "F1")
          lblEvent.Text = "MP Forecast";
        else if (Session["event_f"] == "F2")
          lblEvent.Text = "MP Firm";
        else
          lblEvent.Text = "Vender Firm";
        lblDateFrm.Text = Session["dateStr"].ToString().Trim();
        lblDateTo.Text = Session["dateStp"].ToString().Trim();
        BindData_New();
        Session["BackofUpItem"] = "1";
        Session["swPlanOrder"] = "1";
      }
      catch { Response.Redirect("Default.aspx"); }
    }

    /// <summary>
    /// The SA's items for the event and dates of the home page, with the filters plan_upload_seq
    /// lists each item's lines by.
    /// </summary>
    public void BindData_New()
    {
      // Reorders dd-MM-yyyy into yyyy-MM-dd by position: characters 6 onward give the year, 3–4
      // the month and 0–1 the day. A shorter or differently shaped string throws, and Page_Load
      // then redirects.
      string dateF = Session["dateStr"].ToString().Trim().Substring(6) + "-" + Session["dateStr"].ToString().Trim().Substring(3, 2) + "-" + Session["dateStr"].ToString().Trim().Substring(0, 2);
      string dateT = Session["dateStp"].ToString().Trim().Substring(6) + "-" + Session["dateStp"].ToString().Trim().Substring(3, 2) + "-" + Session["dateStp"].ToString().Trim().Substring(0, 2);
      string sql;
      if (Session["event_f"] == "FA")
        sql = @"SELECT Item,MatNo,ArticleMat,Description,Unit FROM dbo.tb_planing_plan WHERE Vender = @vender AND SANo = @sano
                AND WorkOn = 1 AND (Date BETWEEN @dateF AND @dateT) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%')
                AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%')
                AND (F1Upload IS NULL OR F1Upload <> 1) AND MRPControl = @mrp AND Plant = @plant
                GROUP BY Item,MatNo,ArticleMat,Description,Unit ORDER BY Item";
      else if (Session["event_f"] == "F1")
        sql = @"SELECT Item,MatNo,ArticleMat,Description,Unit FROM dbo.tb_planing_plan WHERE Vender = @vender AND SANo = @sano
                AND WorkOn = 1 AND (Date BETWEEN @dateF AND @dateT) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FC%')
                AND NOT (StatusAck Like '%W%') AND MRPControl = @mrp AND Plant = @plant
                GROUP BY Item,MatNo,ArticleMat,Description,Unit ORDER BY Item";
      else
        sql = @"SELECT Item_ AS Item,MatNo_ AS MatNo,ArticleMat_ AS ArticleMat,Description_ AS Description,MRP_Firm_Unit_ AS Unit
                FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sano AND WorkOn_ = 1
                AND (MRP_Firm_Date_ BETWEEN @dateF AND @dateT) AND (Status_ = @status OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%')
                AND MRP_Control_ = @mrp AND Plant_ = @plant
                GROUP BY Item_,MatNo_,ArticleMat_,Description_,MRP_Firm_Unit_ ORDER BY Item_";
      using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
      {
        conn.Open();
        SqlCommand cmd = new SqlCommand(sql, conn);
        cmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
        cmd.Parameters.AddWithValue("@sano", Session["selectSA"].ToString());
        cmd.Parameters.AddWithValue("@dateF", dateF);
        cmd.Parameters.AddWithValue("@dateT", dateT);
        cmd.Parameters.AddWithValue("@mrp", Convert.ToString(Session["SearchMRP"]));
        cmd.Parameters.AddWithValue("@plant", Session["SearchPlant"].ToString());
        // Only the status-table query refers to @status. It matches F2 exactly for the F2 event
        // and the literal F2* for others, plus anything containing FC.
        cmd.Parameters.AddWithValue("@status", Session["event_f"] == "F2" ? "F2" : "F2*");
        SqlDataReader reader = cmd.ExecuteReader();
        // The repeater binds straight from the open reader, so binding must finish before the
        // reader and connection close.
        myRepeater.DataSource = reader;
        myRepeater.DataBind();
        reader.Close();
      }
      // The count is the number of rows bound, one per distinct item group.
      lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";
    }

    protected void btnLoadA1_Click(object sender, EventArgs e)
    {
      ExcelLoadA1();
    }

    protected void btnLoadA2_Click(object sender, EventArgs e)
    {
      ExcelLoadA2();
    }

    public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
    {
      // Single quotes are escaped so the text stays inside the JavaScript string literal of the
      // alert.
      MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
    }

    /// <summary>
    /// 1 when the dd-MM-yyyy text lies in the current month or later, 0 when it is earlier.
    /// </summary>
    private int CheckSysDate_FromTxtbox(string txtFrm)
    {
      string SysDate = System.DateTime.Now.ToString("dd-MM-yyyy");
      // Digits are combined as character codes, not numeric values. Every code carries the same
      // offset, so two years built this way still order correctly. The text must be at least 10
      // characters, with the year at 6–9 and the month at 3–4.
      int Datefrm = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + txtFrm[9];
      int DateTo = (SysDate[6] * 1000) + (SysDate[7] * 100) + (SysDate[8] * 10) + SysDate[9];
      if (Datefrm != DateTo)
        return Datefrm > DateTo ? 1 : 0;
      // With equal years, the month decides, in the same way. The current month itself returns 1.
      return (txtFrm[3] * 10) + txtFrm[4] >= (SysDate[3] * 10) + SysDate[4] ? 1 : 0;
    }

    /// <summary>
    /// The SA's plan lines of the event chosen on the home page, from the first day of the
    /// dateStr month to the end of the third month after it, ordered by material. Ten entries
    /// per line: material, unit, plant, description, quantity, date (yyyy-MM-dd), reschedule
    /// date, SA item, vendor material and reschedule code.
    /// </summary>
    private System.Collections.ArrayList SearchData()
    {
      // Only month and year are parsed, so the window starts on day 1 of the dateStr month
      // whatever its day part.
      System.DateTime first = System.DateTime.ParseExact(Session["dateStr"].ToString().Trim().Substring(3), "MM-yyyy",
                                                         System.Globalization.CultureInfo.InvariantCulture);
      string sql;
      // The F2 event reads status rows with exactly F2. All other events read plan rows
      // acknowledged F1 or F0 without W.
      if (Session["event_f"] == "F2")
        sql = @"SELECT MatNo_,MRP_Firm_Unit_,Plant_,Description_,MRP_Firm_Qty_,MRP_Firm_Date_,ReschedDate_,Item_,ArticleMat_,ExmStr_
                FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND SANo_ = @sano AND WorkOn_ = 1
                AND (MRP_Firm_Date_ BETWEEN @dateF AND @dateT) AND Status_ = 'F2' AND MRP_Control_ = @mrp AND Plant_ = @plant
                ORDER BY MatNo_,Item_,MRP_Firm_Date_,Sequence_";
      else
        sql = @"SELECT MatNo,Unit,Plant,Description,Qty,Date,ReschedDate,Item,ArticleMat,ExmStr
                FROM dbo.tb_planing_plan WHERE Vender = @vender AND SANo = @sano AND WorkOn = 1
                AND (Date BETWEEN @dateF AND @dateT) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%')
                AND NOT (StatusAck Like '%W%') AND MRPControl = @mrp AND Plant = @plant
                ORDER BY MatNo,Item,Date,Sequence";
      System.Collections.ArrayList data = new System.Collections.ArrayList();
      using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
      {
        conn.Open();
        SqlCommand cmd = new SqlCommand(sql, conn);
        // Filters come from the labels Page_Load filled, not from Session.
        cmd.Parameters.AddWithValue("@vender", lblVender.Text.Trim());
        cmd.Parameters.AddWithValue("@sano", lblSANo.Text.Trim());
        cmd.Parameters.AddWithValue("@dateF", first.ToString("yyyy-MM-dd"));
        // Four months forward less one day gives the last day of the third month after the start.
        // Starting on the 1st of month M, the window runs through the end of M+3.
        cmd.Parameters.AddWithValue("@dateT", first.AddMonths(4).AddDays(-1).ToString("yyyy-MM-dd"));
        cmd.Parameters.AddWithValue("@mrp", lblMRP.Text.Trim());
        cmd.Parameters.AddWithValue("@plant", lblPlant.Text.Trim());
        SqlDataReader reader = cmd.ExecuteReader();
        // Rows are flattened with no separator, so row r's column k sits at index r*10+k. A
        // database NULL becomes an empty string.
        while (reader.Read())
          for (int i = 0; i < 10; i++)
            data.Add(reader[i].ToString().Trim());
      }
      return data;
    }
  }
}
