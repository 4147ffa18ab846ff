/*
 * Emails a vendor the generated A-02 plan workbook and records each successful send. The click
 * handler counts earlier send records for the same vendor, month, MRP/plant, event flag and SA
 * number to get a revision number. It then builds the workbook with ExcelA2, renames it to a dated
 * name, writes the body and calls send_mail, which looks up the vendor's addresses and sends the
 * file. On success it inserts a send record, which raises the next revision, and shows an alert
 * listing the addresses. The objConn field is reopened by each step, and valueSM is cleared by the
 * handler and filled by send_mail.
 */
using System;
using System.Web.UI.WebControls;

namespace edicenter
{
    public partial class plan_upload_item : System.Web.UI.Page
    {

        protected void btnMailA2_Click(object sender, EventArgs e)
        {

            string rs_cnt;
            // Characters 3–4 of the from-date label; for a label laid out as dd/MM/yyyy this is
            // the month. A label shorter than 5 characters makes Substring throw.
            string pFrmYM = lblDateFrm.Text.Trim().Substring(3, 2); //เช็ค
            objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
            objConn.Open();

            // The same month value is matched as both dateFrm and dateTo, because the insert after
            // a successful send stores it that way.
            string sStr = "SELECT vender_id FROM tb_mrp_sendmail_vender WHERE vender_id = @vender_id AND dateFrm = @dateFrm AND dateTo = @dateTo " +
                                    "AND mrp_user = @mrp_user AND eventF = @eventF AND sa_no = @sa_no " +
                                    "ORDER BY dateFrm";

            System.Data.SqlClient.SqlCommand objComm = new System.Data.SqlClient.SqlCommand(sStr, objConn);
            objComm.Parameters.AddWithValue("@vender_id", lblVender.Text.Trim());
            objComm.Parameters.AddWithValue("@dateFrm", pFrmYM);
            objComm.Parameters.AddWithValue("@dateTo", pFrmYM);
            // The key is the MRP, then ":P", then the plant. It must stay identical to the
            // insert's value, or earlier sends are not counted.
            objComm.Parameters.AddWithValue("@mrp_user", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
            // Session["event_f"] must be set; calling ToString on a missing entry throws
            // NullReferenceException.
            objComm.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
            objComm.Parameters.AddWithValue("@sa_no", lblSANo.Text.Trim());
            System.Data.SqlClient.SqlDataReader objRs = objComm.ExecuteReader();

            System.Collections.ArrayList idx = new System.Collections.ArrayList();
            while (objRs.Read())
            {
                idx.Add((objRs[0].ToString().Trim()));
            }
            objRs.Close();
            objConn.Close();

            // The loop adds one per row, so rs_cnt equals the number of earlier sends. With no
            // rows the first send is Rev.0, and after two earlier sends it is Rev.2.
            if (idx.Count > 0)
            {
                int cmm = 0;
                for (int j = 0; j < idx.Count; j++)
                {
                    cmm++;
                }
                rs_cnt = cmm.ToString();
            }
            else
            {
                rs_cnt = "0";
            }

            // Characters 8–9, then 3–4, then 0–1 are joined, so a label "AB/CD/EFGH" gives
            // "GHCDAB". The label needs at least 10 characters.
            string dFrm = lblDateFrm.Text.Trim().Substring(8, 2) + lblDateFrm.Text.Trim().Substring(3, 2) + lblDateFrm.Text.Trim().Substring(0, 2);
            string dTo = lblDateTo.Text.Trim().Substring(8, 2) + lblDateTo.Text.Trim().Substring(3, 2) + lblDateTo.Text.Trim().Substring(0, 2);

            // ss keeps the part of the generated path before the first "Plan". If "Plan" is
            // absent, IndexOf returns -1 and Substring throws.
            string sm = ExcelA2();
            string ss = sm.Substring(0, sm.IndexOf("Plan"));

            if (Session["event_f"] == "F1")
            {
                // The file name carries the SA number, the reordered dates, MRP/plant and vendor,
                // so repeated sends for the same combination reuse one name.
                ss = ss + "Northwind_Plan_Forecast_" + lblSANo.Text.Trim() + "_" + dFrm + "_to_" + dTo + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + lblVender.Text.Trim() + ".xlsx";
            }
            else
            {
                ss = ss + "Northwind_Plan_Firm_" + lblSANo.Text.Trim() + "_" + dFrm + "_to_" + dTo + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + lblVender.Text.Trim() + ".xlsx";
            }

            // File.Move throws when the destination exists, so a file left by an earlier send
            // under this name is deleted first. File.Delete does nothing when the file is missing.
            System.IO.File.Delete(ss);
            System.IO.File.Move(sm, ss);

            sm = ss;
            if (!string.IsNullOrEmpty(sm))
            {

                string to_email = "it_developer@northwind.example";


                string b;

                if (Session["event_f"] == "F1")
                {
                    b = "Northwind Plan Forecast " + lblSANo.Text.Trim() + " " + dFrm + " to " + dTo + " " + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + " " + lblVender.Text.Trim() + "\r\n";
                }
                else
                {
                    b = "Northwind Plan Firm " + lblSANo.Text.Trim() + " " + dFrm + " to " + dTo + " " + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + " " + lblVender.Text.Trim() + "\r\n";

                }
                b += "Please Download File attachment.\r\n\r\n\r\n";
                b += "Site: http://edicenter.northwind.example \r\n";

                b = b + "MRP: " + lblMRP.Text.Trim() + "  Plant: " + lblPlant.Text.Trim() + "\r\n";
                // The body ends with the MRP/plant line and the two plant names returned by
                // obj_new for the plant code.
                b = b + obj_new.SummitNamePlantCen(lblPlant.Text.Trim()) + "\r\n";
                b += obj_new.SummitNamePlant(lblPlant.Text.Trim());

                // Cleared here so the alert lists only the addresses send_mail records for this
                // message.
                valueSM.Clear();
                // send_mail returns 1 when at least one message went out, 2 when the vendor has no
                // stored address, and 0 otherwise.
                int checksend = send_mail("edicenter@northwind.example", to_email, b, sm);
                if (checksend == 1)
                {
                    try
                    {
                        // The time is stored as HH:mm text, while workdate comes from the server's
                        // GETDATE().
                        string TimeNow = System.DateTime.Now.ToString("HH:mm");
                        objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                        objConn.Open();
                        // This row is what the counting query finds later, so each successful send
                        // raises the next revision number by one.
                        string strSQLInsert = "INSERT INTO tb_mrp_sendmail_vender (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,workdate) VALUES (@vender_id,@dateFrm,@dateTo,@time,@mrp_user,@eventF,@sa_no,GETDATE()) ";
                        System.Data.SqlClient.SqlDataAdapter Adapter2 = new System.Data.SqlClient.SqlDataAdapter();
                        Adapter2.InsertCommand = new System.Data.SqlClient.SqlCommand(strSQLInsert, objConn);
                        Adapter2.InsertCommand.Parameters.AddWithValue("@vender_id", lblVender.Text.Trim());
                        Adapter2.InsertCommand.Parameters.AddWithValue("@dateFrm", pFrmYM);
                        Adapter2.InsertCommand.Parameters.AddWithValue("@dateTo", pFrmYM);
                        Adapter2.InsertCommand.Parameters.AddWithValue("@time", TimeNow);
                        Adapter2.InsertCommand.Parameters.AddWithValue("@mrp_user", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                        Adapter2.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                        Adapter2.InsertCommand.Parameters.AddWithValue("@sa_no", lblSANo.Text.Trim());
                        Adapter2.InsertCommand.ExecuteNonQuery();
                        objConn.Close();

                        // rs_cnt was counted before this insert, so the alert shows the revision
                        // just sent.
                        string alert = "";
                        if (Session["event_f"] == "F1")
                            alert = "ส่ง Plan Forecast Format#A-02 Rev." + rs_cnt;
                        else
                            alert = "ส่ง Plan Firm Format#A-02 Rev." + rs_cnt;


                        // Appends each address that send_mail recorded, separated by two spaces.
                        for (int vM = 0; vM < valueSM.Count; vM++)
                        {
                            alert = alert + "  " + valueSM[vM].ToString().Trim();
                        }
                        alert += "   ถึงเมลล์ผู้ขายเสร็จเรียบร้อย";
                        ShowMessage(alert, this.Page);

                    }
                    catch
                    {
                        // The mail has already been sent at this point, so this message covers a
                        // failure of the insert or of building the alert.
                        ShowMessage("ผิดพลาด ไม่สามารถส่งเมลล์ได้", this.Page);
                    }

                }


                else if (checksend == 2)
                {
                    // Reached when send_mail found no rows in tb_user_vender for the vendor.
                    ShowMessage("ไม่สามารถส่งเมลล์ถึงผู้ขาย เนื่องจากไม่มีอีเมลล์แอดเดรสในฐานข้อมูล", this.Page);
                }
                else
                {
                    ShowMessage("ผิดพลาด ไม่สามารถส่งเมลล์ได้", this.Page);
                }

            }
            else
            {
                ShowMessage("ผิดพลาด ไม่สามารถส่งเมลล์ได้", this.Page);
            }
        }

        /// <summary>
        /// Sends D_mail from F_mail, with the file at filepath attached, to every address stored
        /// for the vendor in lblVender. It returns 0, 1 or 2 as the caller expects. The outer catch
        /// swallows lookup failures, which leave 0.
        /// </summary>
        public int send_mail(string F_mail, string T_mail, string D_mail, string filepath)
        {
            int s = 0;
            try
            {
                objConn = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                objConn.Open();
                string strSQL = "SELECT mail FROM tb_user_vender WHERE vendor_sap = @vendor_sap ";
                System.Data.SqlClient.SqlCommand objComm = new System.Data.SqlClient.SqlCommand(strSQL, objConn);
                objComm.Parameters.AddWithValue("@vendor_sap", lblVender.Text.Trim());
                System.Data.SqlClient.SqlDataReader objRs = objComm.ExecuteReader();
                System.Collections.ArrayList aList = new System.Collections.ArrayList();
                while (objRs.Read())
                {
                    aList.Add((objRs[0].ToString().Trim()));
                }
                objRs.Close();
                objConn.Close();
                // An empty address list returns 2 without trying to send.
                if (aList.Count > 0)
                {
                    try
                    {
                        string sMail = "";
                        // Addresses are joined with ";" and no trailing separator, so a, b, c give
                        // "a;b;c". Each one is also recorded in valueSM.
                        for (int j = 0; j < aList.Count; j++)
                        {
                            if (j < aList.Count - 1)
                                sMail = sMail + aList[j].ToString() + ";";
                            else sMail += aList[j].ToString();
                            valueSM.Add((aList[j].ToString().Trim()));
                        }

                        System.Web.Mail.MailMessage msg = new System.Web.Mail.MailMessage();
                        msg.From = F_mail;
                        msg.To = sMail;
                        msg.Body = D_mail;


                        // Same character reordering as in the click handler, used for the subject.
                        string dFrm = lblDateFrm.Text.Trim().Substring(8, 2) + lblDateFrm.Text.Trim().Substring(3, 2) + lblDateFrm.Text.Trim().Substring(0, 2);
                        string dTo = lblDateTo.Text.Trim().Substring(8, 2) + lblDateTo.Text.Trim().Substring(3, 2) + lblDateTo.Text.Trim().Substring(0, 2);

                        if (Session["event_f"] == "F1")
                        {
                            // Session["USNAME"] is appended as the sender's name and must be
                            // present; otherwise the exception sends control to the fallback
                            // below.
                            msg.Subject = "Northwind Plan Forecast " + lblSANo.Text.Trim() + " " + dFrm + " to " + dTo + " " + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + " " + lblVender.Text.Trim() + " by " + Session["USNAME"].ToString().Trim();
                        }
                        else
                        {
                            msg.Subject = "Northwind Plan Firm " + lblSANo.Text.Trim() + " " + dFrm + " to " + dTo + " " + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + " " + lblVender.Text.Trim() + " by " + Session["USNAME"].ToString().Trim();
                        }

                        // The SMTP host is read from the app setting with this key.
                        // SmtpMail.SmtpServer is static, so the value applies process-wide.
                        System.Web.Mail.SmtpMail.SmtpServer = System.Configuration.ConfigurationManager.AppSettings["mail.northwind.example"];
                        msg.Attachments.Add(new System.Web.Mail.MailAttachment(filepath));
                        System.Web.Mail.SmtpMail.Send(msg);
                        msg = null;
                        s = 1;
                    }
                    catch
                    {
                        // When the combined send fails, each address is tried alone. valueSM is
                        // rebuilt to hold only addresses whose send succeeded, failed addresses
                        // are skipped silently, and if every one fails s stays 0.
                        valueSM.Clear();
                        for (int j = 0; j < aList.Count; j++)
                        {
                            try
                            {
                                System.Web.Mail.MailMessage msg = new System.Web.Mail.MailMessage();
                                msg.From = F_mail;
                                msg.To = aList[j].ToString();
                                msg.Body = D_mail;

                                string dFrm = lblDateFrm.Text.Trim().Substring(8, 2) + lblDateFrm.Text.Trim().Substring(3, 2) + lblDateFrm.Text.Trim().Substring(0, 2);
                                string dTo = lblDateTo.Text.Trim().Substring(8, 2) + lblDateTo.Text.Trim().Substring(3, 2) + lblDateTo.Text.Trim().Substring(0, 2);

                                if (Session["event_f"] == "F1")
                                {
                                    msg.Subject = "Northwind Plan Forecast " + lblSANo.Text.Trim() + " " + dFrm + " to " + dTo + " " + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + " " + lblVender.Text.Trim() + " by " + Session["USNAME"].ToString().Trim();
                                }
                                else
                                {
                                    msg.Subject = "Northwind Plan Firm " + lblSANo.Text.Trim() + " " + dFrm + " to " + dTo + " " + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + " " + lblVender.Text.Trim() + " by " + Session["USNAME"].ToString().Trim();
                                }

                                System.Web.Mail.SmtpMail.SmtpServer = System.Configuration.ConfigurationManager.AppSettings["mail.northwind.example"];
                                msg.Attachments.Add(new System.Web.Mail.MailAttachment(filepath));
                                System.Web.Mail.SmtpMail.Send(msg);
                                msg = null;
                                // One successful address is enough to report success to the
                                // caller.
                                s = 1;
                                valueSM.Add((aList[j].ToString().Trim()));
                            }
                            catch { }

                        }
                    }


                }
                else
                {
                    // 2 means the vendor has no address in tb_user_vender.
                    s = 2;
                }
            }
            catch
            {
            }
            // 0 covers lookup errors and the case where every send attempt failed.
            return s;
        }
    }
}
