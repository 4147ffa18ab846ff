/*
 * Cancels a planning-plan entry for a manager-level purchasing user by telling SAP and then
 * updating the matching rows in tb_planing_plan. Page_Load first checks the user's session, then
 * reads the plan row picked by the id query value, sends a cancel mail and calls the SAP function
 * ZMMI009_8 twice. The local update runs only when SAP's reply is one of two accepted texts.
 * Session keys set by the calling page carry the vendor, date range and event code, and
 * CheckMP_Confirm records whether the update ran, which decides where the user is sent at the end.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using System.Collections;
using SAP.Middleware.Connector;

namespace edicenter
{
    public class BU_Cancel : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies the cancel-mail sender, the connection string and the SAP settings used below.
        /// </summary>
        Function obj_new = new Function();
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();
        /// <summary>
        /// Filled by obj_new.SAPConnect and then handed to RfcDestinationManager for both SAP
        /// calls.
        /// </summary>
        RfcConfigParameters rfc = new RfcConfigParameters();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Starts at "0" so that only a completed local update can switch it to "1" and lead to
            // the plan_buyer_seq redirect at the end.
            Session["CheckMP_Confirm"] = "0";

            #region เช็ค Susses ID 

            try
            {
                // Reading USNAME throws when the key is missing, so a session without it lands in
                // the catch and goes to Default.aspx; only LEVELS "2" with TYPES "P" may stay.
                String buff = Session["USNAME"].ToString();

                if ((Session["LEVELS"].ToString() == "2") && (Session["TYPES"].ToString() == "P"))
                {
                    // Not send Us back to page
                }
                else
                {
                    // เตะกลับหน้า Default
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                // เตะกลับหน้า Default
                Response.Redirect("Default.aspx");
            }

            #endregion

            #region เช็ค Session รองรับปุ่ม ยกเลิก หน้า รวม

            try
            {
                // Runs only when the calling page has set ShowPageMGCancel to "1"; the flag is
                // reset to "0" at the end of Page_Load.
                if (Session["ShowPageMGCancel"] == "1")
                {
                    //แปลป date ใหม่
                    String intDate = Session["dateStr"].ToString().Trim().Substring(6) + "-";
                    // The session dates are read by position as DD/MM/YYYY: characters from index
                    // 6 give the year, 3-4 the month and 0-1 the day, so intDate becomes
                    // YYYY-MM-DD. A shorter string throws and the catch redirects.
                    intDate = intDate + Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
                    intDate = intDate + Session["dateStr"].ToString().Trim().Substring(0, 2);

                    // Same reshaping for the stop date; the two values bound the inclusive BETWEEN
                    // range of the update below.
                    String intDate2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
                    intDate2 = intDate2 + Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
                    intDate2 = intDate2 + Session["dateStp"].ToString().Trim().Substring(0, 2);

                    // Used both in the mail subject and as the indexes key; a missing id makes
                    // ToString throw on the subject line, which ends in the catch.
                    String fle_id = Request["id"];

                    #region ปุ่ม ยกเลิก ทั้งหมด ทุก รายการ ช่น F1 F2 FA
                    String ky = "";

                    // The label only feeds the mail subject: FA gives Approve, F1 Forecast, F2
                    // Firm, and any other code Vender Firm.
                    if (Session["event_f"].ToString() == "FA")
                    {
                        ky = "Approve";
                    }
                    else if (Session["event_f"].ToString() == "F1")
                    {
                        ky = "Forecast";
                    }
                    else if (Session["event_f"].ToString() == "F2")
                    {
                        ky = "Firm";
                    }
                    else
                    {
                        ky = "Vender Firm";
                    }

                    //จะยกเลิก
                    string subject1 = "ของ Vender ID:" + Session["id_vender"].ToString().Trim() + "   " + Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString() + " FileNo" + fle_id.ToString();
                    string subject = "MNGRMP ยกเลิกรายการ " + ky + " ของ Vender ID:" + Session["id_vender"].ToString().Trim() + "   " + Session["dateStr"].ToString() + "-" + Session["dateStp"].ToString() + " FileNo" + fle_id.ToString();

                    // The mail goes out before SAP or the database is touched, so it is sent even
                    // when the later steps fail.
                    int ret = obj_new.SendMailCancelTo_MP(Session["event_f"].ToString(), subject1, Session["UEmail"].ToString().Replace(" ", ""), subject);

                    //ตรวจสอบ SAP Status
                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();

                    // Only FA and F1 reach SAP; every other code is sent back to Default.aspx.
                    if (Session["event_f"].ToString() == "FA" || Session["event_f"].ToString() == "F1")
                    {
                        #region ปุ่ม ยกเลิก ทั้งหมด ทุก รายการ  F1 FA

                        String strSQL3 = "SELECT SANo,Item,Vender,Date,StatusAck FROM tb_planing_plan WHERE indexes = @indexes";
                        SqlCommand objComm3 = new SqlCommand(strSQL3, objConn);
                        objComm3.Parameters.AddWithValue("@indexes", fle_id);
                        // Five columns are added per row into one flat list, so if several rows
                        // share the index only the first row's values at positions 0-4 are read.
                        SqlDataReader oRdr3 = objComm3.ExecuteReader();
                        ArrayList aNone3 = new ArrayList();
                        while (oRdr3.Read())
                        {
                            aNone3.Add(oRdr3[0]);   //0	
                            aNone3.Add(oRdr3[1]);   //1
                            aNone3.Add(oRdr3[2]);   //2
                            aNone3.Add(oRdr3[3]);   //3	 
                            aNone3.Add(oRdr3[4]);   //4	 
                        }
                        oRdr3.Close();

                        //จะ Forecast ต้อง ชื้อ ปี เดือน ให้ SAP เพราะ สัง รหัส F ตัดท้าย
                        if (aNone3.Count > 0)
                        {
                            // Takes the first nine characters of StatusAck; a shorter value throws
                            // and the catch redirects.
                            String status_sap = aNone3[4].ToString().Trim().Substring(0, 9); //ตัด FA หรือ F1 ออก ส่วน FY ให้เอาถ้ามี

                            // Splits the date text at its first two dashes: the part before the
                            // first dash becomes YEAR and the part between them MONTH. Without a
                            // second dash the Substring call throws.
                            Int32 num1 = aNone3[3].ToString().Trim().IndexOf("-", 0);
                            Int32 num2 = aNone3[3].ToString().Trim().IndexOf("-", num1 + 1);

                            String msg1 = aNone3[3].ToString().Trim().Substring(0, num1);
                            String msg2 = aNone3[3].ToString().Trim().Substring(num1 + 1, num2 - (num1 + 1));

                            ////--------->>Transection SAP ------------

                            rfc = obj_new.SAPConnect(rfc);

                            // First call sends the status with "$F1*W"; its reply is not read.
                            RfcDestination dest = RfcDestinationManager.GetDestination(rfc);
                            IRfcFunction func = dest.Repository.CreateFunction("ZMMI009_8");

                            func.SetValue("INSERT_OR_UPDATE", "U");
                            func.SetValue("SA_NO", aNone3[0].ToString().Trim());
                            func.SetValue("SA_ITEM", aNone3[1].ToString().Trim());
                            func.SetValue("STATUS", status_sap + "$F1*W");
                            func.SetValue("VERSION", "1");
                            func.SetValue("MONTH", msg2);
                            func.SetValue("YEAR", msg1);

                            func.Invoke(dest);

                            // Second call with the same fields but "$FCMG"; only this call's reply
                            // decides the outcome.
                            dest = RfcDestinationManager.GetDestination(rfc);
                            func = dest.Repository.CreateFunction("ZMMI009_8");

                            func.SetValue("INSERT_OR_UPDATE", "U");
                            func.SetValue("SA_NO", aNone3[0].ToString().Trim());
                            func.SetValue("SA_ITEM", aNone3[1].ToString().Trim());
                            func.SetValue("STATUS", status_sap + "$FCMG");
                            func.SetValue("VERSION", "1");
                            func.SetValue("MONTH", msg2);
                            func.SetValue("YEAR", msg1);

                            func.Invoke(dest);

                            // The reply is the text after the first "=" in the first parameter's
                            // text; with no "=" IndexOf gives -1, so the whole text is used.
                            Int32 num4 = func[0].ToString().Trim().IndexOf("=", 0);
                            String msg3 = func[0].ToString().Trim().Substring(num4 + 1);

                            // Both "Update Acknowledge Complete" and "No data found" are treated
                            // as success and run the same update.
                            if (string.Compare(msg3, "Update Acknowledge Complete") == 0)
                            {
                                //update vender นรีเทน วัน เดือน ปี เป็น ดิม ให้เห็น
                                strSQL3 = "UPDATE dbo.tb_planing_plan SET StatusAck = @StatusAck WHERE Vender = @Vender AND WorkOn = 1 AND (Date BETWEEN @DateStart AND @DateStop) AND SANo = @SANo AND Item = @Item";

                                // The update covers every row of this vendor with WorkOn = 1
                                // inside the session date range and the same SANo and Item, not
                                // just the row with the given index, and stores the status sent to
                                // SAP in the second call.
                                SqlDataAdapter TRAD3 = new SqlDataAdapter();
                                TRAD3.UpdateCommand = new SqlCommand(strSQL3, objConn);
                                TRAD3.UpdateCommand.Parameters.AddWithValue("@StatusAck", status_sap + "$FCMG");
                                TRAD3.UpdateCommand.Parameters.AddWithValue("@Vender", aNone3[2].ToString().Trim());
                                TRAD3.UpdateCommand.Parameters.AddWithValue("@DateStart", intDate);
                                TRAD3.UpdateCommand.Parameters.AddWithValue("@DateStop", intDate2);
                                TRAD3.UpdateCommand.Parameters.AddWithValue("@SANo", aNone3[0].ToString().Trim());
                                TRAD3.UpdateCommand.Parameters.AddWithValue("@Item", aNone3[1].ToString().Trim());
                                TRAD3.UpdateCommand.ExecuteNonQuery();

                                // Lets the end of Page_Load send the user on to plan_buyer_seq.
                                Session["CheckMP_Confirm"] = "1";
                            }
                            else if (string.Compare(msg3, "No data found") == 0)
                            {
                                //update vender นรีเทน วัน เดือน ปี เป็น ดิม ให้เห็น
                                strSQL3 = "UPDATE dbo.tb_planing_plan SET StatusAck = @StatusAck WHERE Vender = @Vender AND WorkOn = 1 AND (Date BETWEEN @DateStart AND @DateStop) AND SANo = @SANo AND Item = @Item";

                                SqlDataAdapter TRAD4 = new SqlDataAdapter();
                                TRAD4.UpdateCommand = new SqlCommand(strSQL3, objConn);
                                TRAD4.UpdateCommand.Parameters.AddWithValue("@StatusAck", status_sap + "$FCMG");
                                TRAD4.UpdateCommand.Parameters.AddWithValue("@Vender", aNone3[2].ToString().Trim());
                                TRAD4.UpdateCommand.Parameters.AddWithValue("@DateStart", intDate);
                                TRAD4.UpdateCommand.Parameters.AddWithValue("@DateStop", intDate2);
                                TRAD4.UpdateCommand.Parameters.AddWithValue("@SANo", aNone3[0].ToString().Trim());
                                TRAD4.UpdateCommand.Parameters.AddWithValue("@Item", aNone3[1].ToString().Trim());
                                TRAD4.UpdateCommand.ExecuteNonQuery();

                                Session["CheckMP_Confirm"] = "1";
                            }
                            else
                            {
                                //ไม่ ตอบ กลับ หรือ error อื่น SAP fb ผิด -> ส่ง mail สรุป
                                Session["CheckMP_Confirm"] = "0";
                                // Any other SAP reply leaves the local rows unchanged.
                                Response.Redirect("Default.aspx");
                            }
                        }
                        else
                        {
                            //ไม่พบ ;ของใน edicenter -> ส่ง mail สรุป
                            Session["CheckMP_Confirm"] = "0";
                            // No plan row matched the id, so nothing is sent to SAP.
                            Response.Redirect("Default.aspx");
                        }

                        #endregion
                    }
                    else
                    {
                        //เผื่อพลาด เตะกลับ

                        #region บรรทัด นี้ โซน Firm Confirm V นี่เป็น รายการมันหย่อน กรณีได้รับ FL มาจาก SAP ระโค่ต

                        Session["CheckMP_Confirm"] = "0";
                        // Codes other than FA and F1 are not processed on this page.
                        Response.Redirect("Default.aspx");

                        #endregion
                    }

                    #endregion
                }
                else
                {
                    //เผื่อพลาด เตะกลับ
                    Response.Redirect("Default.aspx");
                }
            }
            catch
            {
                //เผื่อพลาด เตะกลับ
                Session["CheckMP_Confirm"] = "0";
                Response.Redirect("Default.aspx");
            }
            finally
            {
                // Closes whichever connection objConn holds, which is still the unopened one from
                // the field when the code never reached Open.
                objConn.Close();
            }

            #endregion

            //มาถึงตรงนี้ แล้ว แปลว่า เป็น สุขภาพดี 

            //พล้าง กลับที่ ถาด ด้วย SESSION
            Session["ShowPageMGCancel"] = "0";

            // The DC value comes from refresh_plan_approve, so that session key must be set
            // whenever the update succeeded.
            if (Session["CheckMP_Confirm"] != "0")
                Response.Redirect("plan_buyer_seq.aspx?DC=" + Session["refresh_plan_approve"].ToString());
        }
    }
}
