/*
 * Confirms a vendor's firm delivery for one planning line and pushes it to SAP. The DC request
 * value carries an index, quantity, time and date. The page checks the date and reads the vendor's
 * tb_planing_status row. It then calls the SAP function ZMMI009_7 and, if SAP returns rows in
 * SA_INFORMATION, marks tb_planing_status and tb_planing_plan as F2*. The result is left as a
 * one-letter code in Session["CheckMP_Confirm"], and Session["VenderCF"] gates the work and is
 * reset to 0 afterwards. E_CheckSysDate_FromTxtbox decides whether a stored reschedule date is
 * today or later.
 */
using System;
using System.Data.SqlClient;

namespace edicenter
{

    public partial class Vender_Confirm : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies the SQL connection string through str_con() and the SAP connection settings
        /// through SAPConnect().
        /// </summary>
        private Function obj_new = new Function();
        /// <summary>
        /// Replaced with a new connection inside Page_Load and closed in the finally block on every
        /// path, including paths that never opened it.
        /// </summary>
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();
        /// <summary>
        /// Passed to SAPConnect and reassigned from its result before each destination lookup.
        /// </summary>
        private SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();

        /// <summary>
        /// Outcome codes left in CheckMP_Confirm: "0" means nothing was confirmed, "Z" an
        /// impossible date, "X" a quantity that differs from the MRP firm quantity, "L" an empty
        /// SAP result, and "1" or "Y" a confirmation written to both tables.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Reset first, so any path that stops early leaves "0", and "0" suppresses the
            // redirect to plan_order.aspx at the end.
            Session["CheckMP_Confirm"] = "0";
            try
            {
                try
                {
                    // Only proves a login exists: a missing USNAME makes ToString throw, and the
                    // catch below sends the user to Default.aspx. Users must also have LEVELS "0"
                    // and TYPES "P".
                    string test1 = Session["USNAME"].ToString();
                    if (Session["LEVELS"].ToString() == "0")
                    {
                        if (Session["TYPES"].ToString() == "P")
                        {
                            // ok
                        }
                        else
                        {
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
                    Response.Redirect("Default.aspx");
                }

                // The confirmation runs only when VenderCF compares equal to "1". It is set to 0
                // after the work, so a reload without re-arming goes to Default.aspx.
                if (Session["VenderCF"] == "1")
                {
                    // DC has the form "IDX?QTY?TIME?DATE", with the date as dd-MM-yyyy. For
                    // example, "A7?250?08:30?DD-MM-YYYY" gives index "A7", quantity "250" and time
                    // "08:30". A missing DC or a missing '?' throws, and the outer catch
                    // redirects.
                    string RequestDC = Request["DC"];
                    string txtIDX = RequestDC.Substring(0, RequestDC.IndexOf("?", 0));
                    int iChk = RequestDC.IndexOf("?", 0);
                    int iChk2 = RequestDC.IndexOf("?", (iChk + 1));
                    string STR_OldQty = RequestDC.Substring((iChk + 1), (iChk2 - (iChk + 1)));
                    int first = (iChk2 + 1);
                    iChk = RequestDC.IndexOf("?", (iChk2 + 1));
                    // Searching from iChk finds the same third '?', so both markers point at it:
                    // the time ends there and the date starts right after it.
                    iChk2 = RequestDC.IndexOf("?", iChk);
                    string Str_Time = RequestDC.Substring(first, (iChk - first));
                    String Str_Date = RequestDC.Substring((iChk2 + 1));
                    // Month is characters 3-4 and day is characters 0-1. Non-numeric parts throw
                    // into the outer catch. A month of 0 passes this test but makes DaysInMonth
                    // throw, which also lands in the outer catch.
                    if (Convert.ToInt16(Str_Date.Substring(3, 2)) > 12)
                    {
                        Session["CheckMP_Confirm"] = "Z";
                    }
                    else
                    {
                        int DayInMonth = DateTime.DaysInMonth(Convert.ToInt16(Str_Date.Substring(6)), Convert.ToInt16(Str_Date.Substring(3, 2)));
                        if (Convert.ToInt16(Str_Date.Substring(0, 2)) > DayInMonth)
                        {
                            Session["CheckMP_Confirm"] = "Z";
                        }
                        else
                        {
                            // Reorders dd-MM-yyyy into yyyy-MM-dd; this form is what SAP and the
                            // Vender_Firm_Date_ column receive.
                            Str_Date = Str_Date.Substring(6) + "-" + Str_Date.Substring(3, 2) + "-" + Str_Date.Substring(0, 2);
                            objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                            objConn.Open();
                            string sql9 = "SELECT SAKey_,MRP_Firm_Qty_,MRP_Firm_Date_,QtyDivDown_,QtyDivUp_,Status_Ack_,QtyLk_,Sequence_,ReschedDate_ FROM dbo.tb_planing_status " +
                                "WHERE indexes_ = @indexes AND VenderID_ = @vender";
                            SqlCommand cmd13 = new SqlCommand(sql9, objConn);
                            cmd13.Parameters.AddWithValue("@indexes", txtIDX);
                            // Vendor IDs are stored zero-padded to ten characters, so a login of
                            // "4711" is looked up as "0000004711".
                            cmd13.Parameters.AddWithValue("@vender", Session["ULogin"].ToString().Trim().PadLeft(10, '0'));
                            SqlDataReader reader13 = cmd13.ExecuteReader();
                            System.Collections.ArrayList ArrayDATA = new System.Collections.ArrayList();
                            // Each row appends nine values. Later code reads only positions 0-8,
                            // so with several matches only the first row is used.
                            while (reader13.Read())
                            {
                                ArrayDATA.Add(reader13[0]);
                                ArrayDATA.Add(reader13[1]);
                                ArrayDATA.Add(reader13[2]);
                                ArrayDATA.Add(reader13[3]);
                                ArrayDATA.Add(reader13[4]);
                                ArrayDATA.Add(reader13[5]);
                                ArrayDATA.Add(reader13[6]);
                                ArrayDATA.Add(reader13[7]);
                                ArrayDATA.Add(reader13[8]);
                            }
                            reader13.Close();
                            // With no matching row nothing is written and the code stays "0", so
                            // the page only clears VenderCF and ends without redirecting.
                            if (ArrayDATA.Count > 0)
                            {
                                ArrayDATA[0] = ArrayDATA[0].ToString().Trim();
                                ArrayDATA[1] = ArrayDATA[1].ToString().Trim();
                                ArrayDATA[2] = ArrayDATA[2].ToString().Trim();
                                ArrayDATA[3] = ArrayDATA[3].ToString().Trim();
                                ArrayDATA[4] = ArrayDATA[4].ToString().Trim();
                                ArrayDATA[5] = ArrayDATA[5].ToString().Trim();
                                // Status_Ack is kept to its first ten characters. A shorter value
                                // makes Substring throw and is replaced by a fixed string. "F2*"
                                // is appended to this value when the tables are updated.
                                try
                                {
                                    ArrayDATA[5] = ArrayDATA[5].ToString().Substring(0, 10);
                                }
                                catch
                                {
                                    ArrayDATA[5] = "1603$1610$";
                                }
                                ArrayDATA[6] = ArrayDATA[6].ToString().Trim();
                                ArrayDATA[7] = ArrayDATA[7].ToString().Trim();
                                ArrayDATA[8] = ArrayDATA[8].ToString().Trim();
                                // When the QtyLk column is not "1", the posted quantity must equal
                                // the MRP firm quantity exactly as a string, and a stored
                                // reschedule date may override the typed date. The "1" branch
                                // skips both rules and reports "Y" instead of "1".
                                if (ArrayDATA[6].ToString() != "1")
                                {
                                    // Chk Same Qty
                                    if (String.Compare(STR_OldQty, ArrayDATA[1].ToString()) == 0)
                                    {
                                        // SAPConnect fills the RFC parameters, and the destination
                                        // built from them provides the repository that creates
                                        // ZMMI009_7.
                                        rfc = obj_new.SAPConnect(rfc);
                                        SAP.Middleware.Connector.RfcDestination rfcdest = SAP.Middleware.Connector.RfcDestinationManager.GetDestination(rfc);
                                        SAP.Middleware.Connector.IRfcFunction rfcfunc = rfcdest.Repository.CreateFunction("ZMMI009_7");
                                        rfcfunc.SetValue("INSERT_OR_UPDATE", "U");       // U - Update
                                        rfcfunc.SetValue("SA_KEY", ArrayDATA[0].ToString());
                                        rfcfunc.SetValue("STATUS", "F2*");       // Don't Change F2*
                                        rfcfunc.SetValue("VERSION", "2");        // V 2 - Fix
                                        rfcfunc.SetValue("QUANTITY", STR_OldQty);  // qty
                                        int Chk_Resched = 0;

                                        // An empty ReschedDate_ means the typed date is sent.
                                        // Otherwise its first ten characters are read as
                                        // yyyy-MM-dd and rearranged to dd-MM-yyyy for the checker.
                                        // If that date is today or later, it replaces the typed
                                        // date in SAP, and Chk_Resched makes it the stored firm
                                        // date too.
                                        if (String.IsNullOrEmpty(ArrayDATA[8].ToString().Trim()))
                                        {
                                            rfcfunc.SetValue("UPDATE_DELIVERY_DATE_4_F2_STAR", Str_Date);
                                        }
                                        else
                                        {
                                            String STR_ReSched = ArrayDATA[8].ToString().Trim().Substring(8, 2) + "-";
                                            STR_ReSched = STR_ReSched + ArrayDATA[8].ToString().Trim().Substring(5, 2) + "-";
                                            STR_ReSched = STR_ReSched + ArrayDATA[8].ToString().Trim().Substring(0, 4);
                                            int Chk_Resched_ = E_CheckSysDate_FromTxtbox(STR_ReSched);
                                            if (Chk_Resched_ != 0)
                                            {
                                                Chk_Resched = 1;
                                                rfcfunc.SetValue("UPDATE_DELIVERY_DATE_4_F2_STAR", ArrayDATA[8].ToString().Trim());
                                            }
                                            else
                                            {
                                                rfcfunc.SetValue("UPDATE_DELIVERY_DATE_4_F2_STAR", Str_Date);
                                            }
                                        }
                                        rfcfunc.SetValue("UPDATE_TIME_4_F2_STAR", Str_Time);
                                        rfcfunc.SetValue("SCHEDULING_LINE", ArrayDATA[7].ToString());
                                        rfcfunc.Invoke(rfcdest);
                                        SAP.Middleware.Connector.IRfcTable rfctable = rfcfunc.GetTable("SA_INFORMATION");
                                        // A non-empty SA_INFORMATION table is taken as SAP's
                                        // acceptance. An empty table gives "L" and leaves both
                                        // database tables unchanged.
                                        if (rfctable.RowCount > 0)
                                        {
                                            string STR_FirmDate;
                                            if (Chk_Resched == 0)
                                                STR_FirmDate = Str_Date;
                                            else
                                                STR_FirmDate = ArrayDATA[8].ToString().Trim();
                                            // Both updates reuse the connection opened above.
                                            // tb_planing_status is keyed by index and
                                            // tb_planing_plan by SA key, and each gets the
                                            // truncated Status_Ack plus "F2*".
                                            string sql2 = "UPDATE dbo.tb_planing_status SET Status_ = 'F2*',Vender_Firm_Qty_ = @qty,Status_Ack_ = @statusAck" +
                                                ",Vender_Firm_Date_ = @firmDate,Vender_Firm_Time_ = @firmTime  WHERE indexes_ = @indexes";
                                            SqlDataAdapter adp2 = new SqlDataAdapter();
                                            adp2.UpdateCommand = new SqlCommand(sql2, objConn);
                                            adp2.UpdateCommand.Parameters.AddWithValue("@qty", STR_OldQty);
                                            adp2.UpdateCommand.Parameters.AddWithValue("@statusAck", ArrayDATA[5].ToString() + "F2*");
                                            adp2.UpdateCommand.Parameters.AddWithValue("@firmDate", STR_FirmDate);
                                            adp2.UpdateCommand.Parameters.AddWithValue("@firmTime", Str_Time);
                                            adp2.UpdateCommand.Parameters.AddWithValue("@indexes", txtIDX);
                                            adp2.UpdateCommand.ExecuteNonQuery();
                                            // Besides the status, F2Upload is set to 1 for the
                                            // plan row that shares the SA key.
                                            string sql21 = "UPDATE dbo.tb_planing_plan SET StatusAck = @statusAck,F2Upload = 1 WHERE SAKey = @saKey";
                                            SqlDataAdapter adp21 = new SqlDataAdapter();
                                            adp21.UpdateCommand = new SqlCommand(sql21, objConn);
                                            adp21.UpdateCommand.Parameters.AddWithValue("@statusAck", ArrayDATA[5].ToString() + "F2*");
                                            adp21.UpdateCommand.Parameters.AddWithValue("@saKey", ArrayDATA[0].ToString());
                                            adp21.UpdateCommand.ExecuteNonQuery();
                                            Session["CheckMP_Confirm"] = "1";
                                        }
                                        else
                                        {
                                            Session["CheckMP_Confirm"] = "L";
                                        }
                                    }
                                    else
                                    {
                                        Session["CheckMP_Confirm"] = "X";
                                    }
                                }
                                else
                                {
                                    // Same ZMMI009_7 call as the other branch, except that the
                                    // typed date is always sent and no quantity comparison is
                                    // made.
                                    rfc = obj_new.SAPConnect(rfc);
                                    SAP.Middleware.Connector.RfcDestination rfcdest = SAP.Middleware.Connector.RfcDestinationManager.GetDestination(rfc);
                                    SAP.Middleware.Connector.IRfcFunction rfcfunc = rfcdest.Repository.CreateFunction("ZMMI009_7");
                                    rfcfunc.SetValue("INSERT_OR_UPDATE", "U");       // U - Update
                                    rfcfunc.SetValue("SA_KEY", ArrayDATA[0].ToString());
                                    rfcfunc.SetValue("STATUS", "F2*");       // Don't Change F2*
                                    rfcfunc.SetValue("VERSION", "2");        // V 2 - Fix
                                    rfcfunc.SetValue("QUANTITY", STR_OldQty);  // qty
                                    rfcfunc.SetValue("UPDATE_DELIVERY_DATE_4_F2_STAR", Str_Date);
                                    rfcfunc.SetValue("UPDATE_TIME_4_F2_STAR", Str_Time);
                                    rfcfunc.SetValue("SCHEDULING_LINE", ArrayDATA[7].ToString());
                                    rfcfunc.Invoke(rfcdest);
                                    SAP.Middleware.Connector.IRfcTable rfctable = rfcfunc.GetTable("SA_INFORMATION");
                                    if (rfctable.RowCount > 0)
                                    {
                                        // The typed date in yyyy-MM-dd form is stored as the
                                        // vendor firm date; no reschedule date is considered here.
                                        string sql2 = "UPDATE dbo.tb_planing_status SET Status_ = 'F2*',Vender_Firm_Qty_ = @qty,Status_Ack_ = @statusAck,Vender_Firm_Date_ = @firmDate,Vender_Firm_Time_ = @firmTime  WHERE indexes_ = @indexes";
                                        SqlDataAdapter adp2 = new SqlDataAdapter();
                                        adp2.UpdateCommand = new SqlCommand(sql2, objConn);
                                        adp2.UpdateCommand.Parameters.AddWithValue("@qty", STR_OldQty);
                                        adp2.UpdateCommand.Parameters.AddWithValue("@statusAck", ArrayDATA[5].ToString() + "F2*");
                                        adp2.UpdateCommand.Parameters.AddWithValue("@firmDate", Str_Date);
                                        adp2.UpdateCommand.Parameters.AddWithValue("@firmTime", Str_Time);
                                        adp2.UpdateCommand.Parameters.AddWithValue("@indexes", txtIDX);
                                        adp2.UpdateCommand.ExecuteNonQuery();
                                        string sql21 = "UPDATE dbo.tb_planing_plan SET StatusAck = @statusAck,F2Upload = 1 WHERE SAKey = @saKey";
                                        SqlDataAdapter adp21 = new SqlDataAdapter();
                                        adp21.UpdateCommand = new SqlCommand(sql21, objConn);
                                        adp21.UpdateCommand.Parameters.AddWithValue("@statusAck", ArrayDATA[5].ToString() + "F2*");
                                        adp21.UpdateCommand.Parameters.AddWithValue("@saKey", ArrayDATA[0].ToString());
                                        adp21.UpdateCommand.ExecuteNonQuery();
                                        Session["CheckMP_Confirm"] = "Y";
                                    }
                                    else
                                    {
                                        Session["CheckMP_Confirm"] = "L";
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                // Any failure in parsing, the query, SAP or the updates discards the outcome and
                // returns the user to Default.aspx.
                Session["CheckMP_Confirm"] = "0";
                Response.Redirect("Default.aspx");
            }
            finally
            {
                // Runs on every path, including early redirects before the connection was ever
                // opened.
                objConn.Close();
            }
            // Disarms the flag checked at the top, so the same request is not replayed on the next
            // load.
            Session["VenderCF"] = 0;
            // Every outcome except "0" returns to the plan list, including "Z", "X" and "L", using
            // the DC value saved in refresh_plan_order.
            if(Session["CheckMP_Confirm"] != "0")
                Response.Redirect("plan_order.aspx?DC=" + Session["refresh_plan_order"].ToString());

        }

        /// <summary>
        /// Takes a date as dd-MM-yyyy and compares it with today in the same format, checking year,
        /// then month, then day. It returns 1 when the date is today or later and 0 when it is
        /// earlier. The input must have at least ten characters.
        /// </summary>
        private int E_CheckSysDate_FromTxtbox(string txtFrm)
        {
            string txtSysD = DateTime.Now.ToString("dd-MM-yyyy");
            int Chk_Resched = 1;
            int int_1 = 0;
            int int_2 = 0;

            // Weights character codes rather than digit values. Because '0'-'9' are consecutive
            // codes, the order is the same as for the numbers. For example, day "05" gives
            // 48*10+53=533 and day "12" gives 49*10+50=540, so 05 ranks before 12.
            int_1 = (((((int)txtFrm[6]) * 1000) + (((int)txtFrm[7]) * 100)) + (((int)txtFrm[8]) * 10)) + ((int)txtFrm[9]);
            int_2 = (((((int)txtSysD[6]) * 1000) + (((int)txtSysD[7]) * 100)) + (((int)txtSysD[8]) * 10)) + ((int)txtSysD[9]);
            if (int_1 > int_2)
            {
                Chk_Resched = 1;
            }
            else if (int_1 < int_2)
            {
                Chk_Resched = 0;
            }
            else
            {
                int_1 = (((int)txtFrm[3]) * 10) + ((int)txtFrm[4]);
                int_2 = (((int)txtSysD[3]) * 10) + ((int)txtSysD[4]);
                if (int_1 > int_2)
                {
                    Chk_Resched = 1;
                }
                else if (int_1 < int_2)
                {
                    Chk_Resched = 0;
                }
                else
                {
                    // An equal day falls to the else branch below, so today itself counts as not
                    // earlier and yields 1.
                    int_1 = (((int)txtFrm[0]) * 10) + ((int)txtFrm[1]);
                    int_2 = (((int)txtSysD[0]) * 10) + ((int)txtSysD[1]);
                    if (int_1 < int_2)
                    {
                        Chk_Resched = 0;
                    }
                    else
                    {
                        Chk_Resched = 1;
                    }
                }
            }
            return Chk_Resched;
        }
    }
}
