using System;
using System.Data.SqlClient;

namespace edicenter {
  public partial class plan_upload_item : System.Web.UI.Page {
    Function obj_new = new Function();
    /// <summary>
    /// One connection and command per page instance; Web Forms builds a new page per request, so
    /// nothing here is shared between requests.
    /// </summary>
    SqlConnection objConn = new SqlConnection();
    SqlCommand objCmd = new SqlCommand();
    public System.Collections.ArrayList valueTB = new System.Collections.ArrayList();
    public System.Collections.ArrayList valueSH = new System.Collections.ArrayList();
    System.Collections.ArrayList valueSM = new System.Collections.ArrayList();
    public int cntTB = 0;
    public string flagFunc = "";
    public int bfUpAll = 0;
    /// <summary>
    /// Fixed once per page instance, so every search uses the request's start date as
    /// day-month-year text, e.g. 05-03-2024 style ordering.
    /// </summary>
    string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy");

    public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
    {
      MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
    }

    /// <summary>
    /// 1 when the dd-MM-yyyy text lies in the current month or later, 0 when it is earlier.
    /// </summary>
    private int CheckSysDate_FromTxtbox(string txtFrm)
    {
      string SysDate = System.DateTime.Now.ToString("dd-MM-yyyy");
      int Datefrm = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + txtFrm[9];
      int DateTo = (SysDate[6] * 1000) + (SysDate[7] * 100) + (SysDate[8] * 10) + SysDate[9];
      if (Datefrm != DateTo)
        return Datefrm > DateTo ? 1 : 0;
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
      System.DateTime first = System.DateTime.ParseExact(Session["dateStr"].ToString().Trim().Substring(3), "MM/yyyy",
                                                         System.Globalization.CultureInfo.InvariantCulture);
      string sql;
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
        cmd.Parameters.AddWithValue("@vender", lblVender.Text.Trim());
        cmd.Parameters.AddWithValue("@sano", lblSANo.Text.Trim());
        cmd.Parameters.AddWithValue("@dateF", first.ToString("yyyy-MM-dd"));
        cmd.Parameters.AddWithValue("@dateT", first.AddMonths(4).AddDays(-1).ToString("yyyy-MM-dd"));
        cmd.Parameters.AddWithValue("@mrp", lblMRP.Text.Trim());
        cmd.Parameters.AddWithValue("@plant", lblPlant.Text.Trim());
        SqlDataReader reader = cmd.ExecuteReader();
        while (reader.Read())
          for (int i = 0; i < 10; i++)
            data.Add(reader[i].ToString().Trim());
      }
      return data;
    }
  }
}
