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
  }
}
