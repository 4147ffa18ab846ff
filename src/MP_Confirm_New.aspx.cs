/*
 * For event type "FA", sets F1Upload = 1 on every plan item still awaiting upload. The items share
 * a vendor and SA number with the plan row picked by the "id" query value, and lie within the
 * session's MRP controller, plant and date range. Page_Load checks the role, requires the session
 * gate ShowPageMGConfirm to be "1", and reads the selected row. It then lists candidate rows
 * ordered by Item, keeps one entry per item, and updates each item on a fresh connection. After
 * the updates it writes a script that opens plan_upload_home.aspx. Every other outcome redirects
 * to Default.aspx, and the gate flag is cleared at the end.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace edicenter
{
    public partial class MP_Confirm_New : System.Web.UI.Page
    {
        /// <summary>
        /// obj_new supplies the connection string used every time the connection is reopened.
        /// </summary>
        Function obj_new = new Function();
        /// <summary>
        /// Replaced many times in Page_Load; the finally block closes whichever instance is
        /// current.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();
        SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();

        /// <summary>
        /// Performs the whole per-item confirm in a single request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Reset first, so only a completed item update sets it to "1".
            Session["CheckMP_Confirm"] = "0";
            try
            {
                // A missing session key throws here, and the catch redirects to the login page.
                String user = Session["USNAME"].ToString();
                // Only level "3" with type "P" may continue.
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

            try
            {
                // This gate name differs from the other confirm and cancel pages, so only a caller
                // that sets ShowPageMGConfirm reaches this logic.
                if (Session["ShowPageMGConfirm"] == "1")
                {
                    // The day is read from characters 0–1, the month from 3–4 and the year from 6
                    // onward, turning dd/MM/yyyy into yyyy-MM-dd for the BETWEEN filters.
                    String dateStrFrom = Session["dateStr"].ToString().Trim().Substring(6) + "-";
                    dateStrFrom += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
                    dateStrFrom += Session["dateStr"].ToString().Trim().Substring(0, 2);
                    String dateStrTo = Session["dateStp"].ToString().Trim().Substring(6) + "-";
                    dateStrTo += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
                    dateStrTo += Session["dateStp"].ToString().Trim().Substring(0, 2);
                    String flag = Request["flag"];
                    String indexes_Seq = Request["id"];
                    String indexes = "";

                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();

                    // Only "FA" is handled; any other event type is sent to Default.aspx with the
                    // flag at "0".
                    if (Session["event_f"].ToString() == "FA")
                    {
                        // The row picked by id supplies the vendor (index 0) and SA number (index
                        // 1). If several rows match, only the first row's values are used.
                        String strSqlTb = "SELECT Vender,SANo,Item,Date,StatusAck FROM dbo.tb_planing_plan WHERE indexes = @indexes";
                        SqlCommand myCommandTb = new SqlCommand(strSqlTb, objConn);
                        myCommandTb.Parameters.AddWithValue("@indexes", indexes_Seq ?? "");
                        SqlDataReader myReaderTb = myCommandTb.ExecuteReader();
                        ArrayList alistIndexesSa = new ArrayList();
                        while (myReaderTb.Read())
                        {
                            alistIndexesSa.Add(myReaderTb[0]);
                            alistIndexesSa.Add(myReaderTb[1]);
                            alistIndexesSa.Add(myReaderTb[2]);
                            alistIndexesSa.Add(myReaderTb[3]);
                            alistIndexesSa.Add(myReaderTb[4]);
                        }
                        myReaderTb.Close();
                        if (alistIndexesSa.Count > 0)
                        {
                            // The connection is reopened before the candidate query.
                            objConn.Close();
                            objConn = new SqlConnection(obj_new.str_con());
                            objConn.Open();

                            // Candidates share the vendor, SA number, session MRP controller and
                            // plant, have WorkOn = 1 and a Date in range, and are not yet
                            // uploaded. StatusAck must contain F1 or F0 but none of W, FC, or the
                            // literal F1* or F0*. ORDER BY Item keeps equal items adjacent for the
                            // grouping below.
                            strSqlTb = "SELECT DISTINCT Item,Date,StatusAck,CKD,F0 FROM dbo.tb_planing_plan WHERE Vender = @vender AND SANo = @sano AND MRPControl = @mrp AND Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @datefrom AND @dateto) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND (F1Upload IS NULL OR F1Upload <> 1) ORDER BY Item";
                            SqlCommand myCommandSqlTb = new SqlCommand(strSqlTb, objConn);
                            myCommandSqlTb.Parameters.AddWithValue("@vender", alistIndexesSa[0].ToString().Trim());
                            myCommandSqlTb.Parameters.AddWithValue("@sano", alistIndexesSa[1].ToString().Trim());
                            myCommandSqlTb.Parameters.AddWithValue("@mrp", Session["SearchMRP"].ToString());
                            myCommandSqlTb.Parameters.AddWithValue("@plant", Session["SearchPlant"].ToString());
                            myCommandSqlTb.Parameters.AddWithValue("@datefrom", dateStrFrom);
                            myCommandSqlTb.Parameters.AddWithValue("@dateto", dateStrTo);
                            SqlDataReader myReaderTb2 = myCommandSqlTb.ExecuteReader();
                            ArrayList myalistTb2 = new ArrayList();
                            // The values are flattened five per row, so row i occupies indices i*5
                            // to i*5+4.
                            while (myReaderTb2.Read())
                            {
                                myalistTb2.Add(myReaderTb2[0]);
                                myalistTb2.Add(myReaderTb2[1]);
                                myalistTb2.Add(myReaderTb2[2]);
                                myalistTb2.Add(myReaderTb2[3]);
                                myalistTb2.Add(myReaderTb2[4]);
                            }
                            myReaderTb2.Close();
                            if (myalistTb2.Count > 0)
                            {
                                // backUpData keeps only the first row of each run of equal
                                // (trimmed) Item values. Because the list is sorted by Item, that
                                // gives one entry per item; for example, items A, A, B yield
                                // entries for the first A and for B.
                                ArrayList backUpData = new ArrayList();
                                String firstItem = "";
                                for (int i = 0; i < (myalistTb2.Count / 5); i++)
                                {
                                    //update per Item
                                    if (firstItem != myalistTb2[(i * 5)].ToString().Trim())
                                    {
                                        firstItem = myalistTb2[(i * 5)].ToString().Trim();
                                        backUpData.Add(myalistTb2[(i * 5)].ToString().Trim());
                                        backUpData.Add(myalistTb2[(i * 5) + 1].ToString().Trim());
                                        backUpData.Add(myalistTb2[(i * 5) + 2].ToString().Trim());
                                        backUpData.Add(myalistTb2[(i * 5) + 3].ToString().Trim());
                                        backUpData.Add(myalistTb2[(i * 5) + 4].ToString().Trim());
                                    }
                                }
                                for (int i = 0; i < (backUpData.Count / 5); i++)
                                {
                                    //update per Item
                                    int posOfS = backUpData[(i * 5) + 1].ToString().Trim().IndexOf("-", 0);
                                    // Each entry's Date must contain two "-" characters, and its
                                    // StatusAck must have at least nine characters with digits at
                                    // the parsed positions. Otherwise Substring or Convert.ToInt16
                                    // throws, the catch redirects to Default.aspx, and items not
                                    // yet reached stay unmarked.
                                    int posOfE = backUpData[(i * 5) + 1].ToString().Trim().IndexOf("-", posOfS + 1);
                                    String dayStart = backUpData[(i * 5) + 1].ToString().Trim().Substring(0, posOfS);
                                    String dayEnd = backUpData[(i * 5) + 1].ToString().Trim().Substring(posOfS + 1, (posOfE - (posOfS + 1)));
                                    String CounterWeekStart = backUpData[(i * 5) + 2].ToString().Trim().Substring(0, 4);
                                    String CounterWeekEnd = backUpData[(i * 5) + 2].ToString().Trim().Substring(5, 4);
                                    String CounterWeekStartCompared = CounterWeekStart.Substring(2, 2);
                                    String CounterWeekEndCompared = CounterWeekEnd.Substring(2, 2);
                                    String weekStart = CounterWeekStart.Substring(0, 2);
                                    String weekEnd = CounterWeekEnd.Substring(0, 2);
                                    int inInt = Convert.ToInt16(weekEnd) - Convert.ToInt16(weekStart);

                                    String newDate = DateTime.Now.Month.ToString();
                                    if (newDate.Length == 1)
                                    {
                                        newDate = "0" + newDate;
                                    }
                                    String newCounter = DateTime.Now.Year.ToString().Substring(2, 2) + newDate + "$";

                                    String month_ = "";
                                    int checkWeek = Convert.ToInt16(CounterWeekEndCompared) - Convert.ToInt16(CounterWeekStartCompared);
                                    int O2ChecsWeek = Convert.ToInt16(DateTime.Now.Month.ToString()) + checkWeek;
                                    if (O2ChecsWeek <= 9)
                                    {
                                        month_ = "0" + (O2ChecsWeek).ToString();
                                    }
                                    else if ((O2ChecsWeek > 9) && (O2ChecsWeek <= 12))
                                    {
                                        month_ = (O2ChecsWeek).ToString();
                                    }
                                    else
                                    {
                                        if (((O2ChecsWeek % 12) == 0)) month_ = O2ChecsWeek.ToString(); else month_ = Convert.ToString((O2ChecsWeek % 12));
                                    }

                                    if (month_.Length == 1)
                                    {
                                        month_ = "0" + month_;
                                    }


                                    int newSum = Convert.ToInt16(DateTime.Now.Year.ToString().Substring(2, 2)) + inInt;
                                    String strtemp = newSum.ToString();
                                    if (backUpData[(i * 5) + 4].ToString().Trim().Contains("1")) newCounter = newCounter + strtemp + month_ + "$F0*W"; else newCounter = newCounter + strtemp + month_ + "$F1*W";

                                    // Each item's update uses a newly opened connection.
                                    objConn.Close();
                                    objConn = new SqlConnection(obj_new.str_con());
                                    objConn.Open();
                                    // This marks all WorkOn = 1 rows of the item in the date
                                    // range, with no StatusAck filter. Rows of that item outside
                                    // the candidate statuses are marked too.
                                    String strSql = "UPDATE dbo.tb_planing_plan SET F1Upload = 1 WHERE SANo = @sano AND Vender = @vender AND MRPControl = @mrp AND Plant = @plant AND Item = @item AND WorkOn = 1 AND (Date BETWEEN @datefrom AND @dateto) ";
                                    SqlDataAdapter myDA = new SqlDataAdapter();
                                    myDA.UpdateCommand = new SqlCommand(strSql, objConn);
                                    myDA.UpdateCommand.Parameters.AddWithValue("@sano", alistIndexesSa[1].ToString().Trim());
                                    myDA.UpdateCommand.Parameters.AddWithValue("@vender", alistIndexesSa[0].ToString().Trim());
                                    myDA.UpdateCommand.Parameters.AddWithValue("@mrp", Session["SearchMRP"].ToString());
                                    myDA.UpdateCommand.Parameters.AddWithValue("@plant", Session["SearchPlant"].ToString());
                                    myDA.UpdateCommand.Parameters.AddWithValue("@item", backUpData[(i * 5)].ToString().Trim());
                                    myDA.UpdateCommand.Parameters.AddWithValue("@datefrom", dateStrFrom);
                                    myDA.UpdateCommand.Parameters.AddWithValue("@dateto", dateStrTo);
                                    myDA.UpdateCommand.ExecuteNonQuery();
                                    // Set inside the loop, so it is "1" as soon as one item has
                                    // been updated, even if a later item throws; the catch then
                                    // resets it.
                                    Session["CheckMP_Confirm"] = "1";
                                }
                                // Instead of a server redirect, a script written into the response
                                // opens plan_upload_home.aspx in the same window, and the page
                                // finishes normally.
                                Response.Write("<script>");
                                Response.Write("window.open('plan_upload_home.aspx','_self')");
                                Response.Write("</script>");
                            }
                            else
                            {
                                // No candidate rows remain for this vendor and SA number.
                                Session["CheckMP_Confirm"] = "0";
                                Response.Redirect("Default.aspx");
                            }
                        }
                        else
                        {
                            // No plan row matches the given id.
                            Session["CheckMP_Confirm"] = "0";
                            Response.Redirect("Default.aspx");
                        }
                    }
                    else
                    {
                        Session["CheckMP_Confirm"] = "0";
                        Response.Redirect("Default.aspx");
                    }
                }
                else
                {
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                // Any exception, including a failed parse mid-loop, clears the flag and redirects
                // to Default.aspx.
                Session["CheckMP_Confirm"] = "0";
                Response.Redirect("Default.aspx");
            }
            finally
            {
                // Closes whichever connection is current on every path.
                objConn.Close();
            }
            // Clearing the gate means a reload goes to Default.aspx until the calling page sets it
            // again.
            Session["ShowPageMGConfirm"] = "0";
        }
    }
}
