/*
 * Shared helper class for an EDI web application. It builds file-system and FTP paths from
 * configured roots and reads per-plant FTP credentials from app settings. It also supplies
 * connection strings, builds SQL text, calls SAP RFC functions, sends notification mail over SMTP,
 * and maps plant codes, Thai month names and reschedule codes to display text. SAPConnect fills an
 * RfcConfigParameters object from a database row, and that object is what CheckVersion and
 * SA_CheckDel pass to RfcDestinationManager, so SAPConnect must run on it first. Each mail and RFC
 * method builds its own message, client or destination per call and swallows its exceptions,
 * reporting success only through a return value.
 */
using System;
using System.Data;
using System.Runtime;
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using System.Collections;
using System.Text;
using System.Net;
using System.Net.Mail;
using SAP.Middleware.Connector;

namespace edicenter
{
    /// <summary>
    /// Stateless apart from its public fields, so each caller can create its own instance; static
    /// path values are shared by all instances.
    /// </summary>
    public class Function
    {
        public string Count_p1;
        public string SAMaster = "";
        /// <summary>
        /// Resolved once per AppDomain when the type is first used: the application root plus the
        /// configured relative folder, normalised by GetFullPath. A missing key concatenates as an
        /// empty string, so the root itself is used.
        /// </summary>
        static readonly string EDIFiles = System.IO.Path.GetFullPath(System.Web.HttpRuntime.AppDomainAppPath + System.Configuration.ConfigurationManager.AppSettings["EDIFiles"]);
        /// <summary>
        /// Used as a plain prefix by the FTP_Path_* fields with no separator added, so the
        /// configured value has to end with its own slash for those paths to form correctly.
        /// </summary>
        static readonly string FtpServer = System.Configuration.ConfigurationManager.AppSettings["files.example"];
        static readonly string MailPass = System.Configuration.ConfigurationManager.AppSettings["MailPass"];
        /// <summary>
        /// Three parallel folder groups (MRP, VDI, MGR) share one layout: root, subfolder, then
        /// FTP, SLBC and SA under it. The forward-slash suffixes are appended to the Windows-style
        /// full path as they stand. These instance initialisers can read EDIFiles because static
        /// initialisers run before any instance is created.
        /// </summary>
        public string MRP_FTPDir1 = EDIFiles;
        public string MRP_FTPDir2 = EDIFiles + "/MRP";
        public string MRP_FTPDir3 = EDIFiles + "/MRP/FTP";
        public string MRP_FTPDirShip = EDIFiles + "/MRP/SLBC";
        public string MRP_FTPDirSA = EDIFiles + "/MRP/SA";
        public string VDI_FTPDir1 = EDIFiles;
        public string VDI_FTPDir2 = EDIFiles + "/VDI";
        public string VDI_FTPDir3 = EDIFiles + "/VDI/FTP";
        public string VDI_FTPDirShip = EDIFiles + "/VDI/SLBC";
        public string VDI_FTPDirSA = EDIFiles + "/VDI/SA";
        public string MGR_FTPDir1 = EDIFiles;
        public string MGR_FTPDir2 = EDIFiles + "/MGR";
        public string MGR_FTPDir3 = EDIFiles + "/MGR/FTP";
        public string MGR_FTPDirShip = EDIFiles + "/MGR/SLBC";
        public string MGR_FTPDirSA = EDIFiles + "/MGR/SA";
        /// <summary>
        /// Remote document folders for shipping documents, labels and SA forms, each under the same
        /// client folder.
        /// </summary>
        public string FTP_Path_Ship = FtpServer + "SL_Document/Client_900/";
        public string FTP_Path_Label = FtpServer + "BC_Document/Client_900/";
        public string FTP_Path_SAForm = FtpServer + "SA_Document/Client_900/";
        public string FTP_User = "root";
        /// <summary>
        /// Passwords come from app settings and are null when a key is absent; the users p1001 to
        /// p1006 line up with plant codes 1001 to 1006 used elsewhere in this class.
        /// </summary>
        public string FTP_Pass = System.Configuration.ConfigurationManager.AppSettings["FTP_Pass"];
        public string FTP_User_1001 = "p1001";
        public string FTP_Pass_1001 = System.Configuration.ConfigurationManager.AppSettings["FTP_Pass_1001"];
        public string FTP_User_1002 = "p1002";
        public string FTP_Pass_1002 = System.Configuration.ConfigurationManager.AppSettings["FTP_Pass_1002"];
        public string FTP_User_1003 = "p1003";
        public string FTP_Pass_1003 = System.Configuration.ConfigurationManager.AppSettings["FTP_Pass_1003"];
        public string FTP_User_1004 = "p1004";
        public string FTP_Pass_1004 = System.Configuration.ConfigurationManager.AppSettings["FTP_Pass_1004"];
        public string FTP_User_1005 = "p1005";
        public string FTP_Pass_1005 = System.Configuration.ConfigurationManager.AppSettings["FTP_Pass_1005"];
        public string FTP_User_1006 = "p1006";
        public string FTP_Pass_1006 = System.Configuration.ConfigurationManager.AppSettings["FTP_Pass_1006"];

        /// <summary>
        /// Starts empty; SAPConnect adds the connection keys into whatever object it is given, so
        /// passing this field fills it in place.
        /// </summary>
        public RfcConfigParameters rfc = new RfcConfigParameters();

        /// <summary>
        /// Returns every matching row flattened into one list of 25 values per row, in column
        /// order. A caller reads row r, column c at index r*25+c; for example, the second row's
        /// fourth column is at 1*25+3 = 28. A table with fewer than 25 columns makes the reader
        /// throw on the first row.
        /// </summary>
        public System.Collections.ArrayList find_SAPrimaryData(String venderid)
        {
            // connection string
            SqlConnection thisConnection = new SqlConnection();
            thisConnection = new SqlConnection(str_con());
            thisConnection.Open();

            String CommandText = "SELECT * FROM dbo.tb_planing_firm1 Where VenderID = @venderid";
            SqlCommand objCommand = new SqlCommand(CommandText, thisConnection);
            // Bound as a parameter rather than concatenated; a null id becomes an empty string, so
            // only rows whose VenderID is the empty string match.
            objCommand.Parameters.AddWithValue("@venderid", venderid ?? "");
            SqlDataReader objReader = objCommand.ExecuteReader();

            System.Collections.ArrayList ssql = new System.Collections.ArrayList();

            while (objReader.Read())
            {
                // Fixed count: only the first 25 columns are copied, whatever SELECT * returns
                // beyond that.
                for (int j = 0; j < 25; j++)
                {
                    ssql.Add(objReader[j]);
                }
            }

            objReader.Close();
            thisConnection.Close();
            return ssql;
        }

        // จุด connect

        public String str_con()
        {
            string strCon = System.Configuration.ConfigurationManager.ConnectionStrings["EDICenter"].ConnectionString;
            return strCon;
        }

        /// <summary>
        /// Same lookup for the VenderProfile database.
        /// </summary>
        public String str_con_dbvender()
        {
            string strCon = System.Configuration.ConfigurationManager.ConnectionStrings["VenderProfile"].ConnectionString;
            return strCon;
        }

        /// <summary>
        /// Grouping on all five columns gives one row per distinct combination. HAVING drops groups
        /// whose file_name2 is '2', and groups whose file_name2 is NULL are dropped too, since NULL
        /// &lt;&gt; '2' is not true in SQL.
        /// </summary>
        public string sql_find_po()
        {
            string sql = "SELECT po_number, site_new, id_vender, file_name, file_name2 FROM  tb_planings GROUP BY po_number, site_new, id_vender, file_name, file_name2 HAVING (file_name2 <> '2')";
            return sql;
        }
        /// <summary>
        /// Calls ZMMF011VER with the file name and a fixed version of "0000". Returns the third
        /// field (index 2) of the first GT_RESULT row, trimmed. An empty string comes back both
        /// when the table is empty and when any step throws, including getting the destination, so
        /// callers cannot tell the two apart.
        /// </summary>
        public string CheckVersion(String filename, RfcConfigParameters rfc)
        {
            string result = "";
            try
            {

                // rfc must already hold the connection keys, normally added by SAPConnect.
                RfcDestination rfcDest = RfcDestinationManager.GetDestination(rfc);
                IRfcFunction rfcfunc = rfcDest.Repository.CreateFunction("ZMMF011VER");

                rfcfunc.SetValue("I_FILENAME", filename);
                rfcfunc.SetValue("I_VERSION", "0000");
                rfcfunc.Invoke(rfcDest);
                IRfcTable ItTable = rfcfunc.GetTable("GT_RESULT");
                if (ItTable.Count > 0)
                {
                    result = ItTable[0].GetString(2).ToString().Trim();
                }


            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Calls ZMME022DEL with the SA number, item, schedule line and level, with the status
        /// fixed to "S". Returns 1 when GT_RESULT has at least one row; it returns 0 when the table
        /// is empty or when any RFC step throws.
        /// </summary>
        public int SA_CheckDel(RfcConfigParameters rfcx, string sa, string item, string sl, string eventx, string date)
        {
            int result = 0;
            try
            {
                RfcDestination rfcDestx = RfcDestinationManager.GetDestination(rfcx);
                IRfcFunction rfcfuncx = rfcDestx.Repository.CreateFunction("ZMME022DEL");

                rfcfuncx.SetValue("I_SANUMB", sa);
                rfcfuncx.SetValue("I_SAITEM", item);
                rfcfuncx.SetValue("I_SCHEDL", sl);
                rfcfuncx.SetValue("I_LEVEL", eventx);
                rfcfuncx.SetValue("I_STATUS", "S");
                rfcfuncx.Invoke(rfcDestx);
                IRfcTable ItTable = rfcfuncx.GetTable("GT_RESULT");
                if (ItTable.Count > 0)
                {
                    result = 1;
                }


            }
            catch
            {
            }

            return result;

        }

        /// <summary>
        /// Sends one HTML mail with a fixed Thai subject to the given recipients and returns
        /// nothing. Every failure is swallowed, including a missing or non-numeric port setting or
        /// an empty address list, so callers get no signal.
        /// </summary>
        public void SendMail(string emails, string datas)
        {
            System.Net.Mail.MailMessage Msg = new System.Net.Mail.MailMessage();
            System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();

            try
            {
                Msg.Subject = ("ทดสอบการส่ง  mail EDI");
                // A null body is sent as an empty string instead of failing.
                Msg.Body = (datas ?? "");
                Msg.From = new System.Net.Mail.MailAddress("edi.notify@mail.example");
                // MailAddressCollection.Add accepts several addresses separated by commas; an
                // empty or malformed string throws, and the catch below absorbs it.
                Msg.To.Add(emails);
                Msg.IsBodyHtml = true;
                // Settings
                System.Net.NetworkCredential cred = new System.Net.NetworkCredential("edi.notify@mail.example", MailPass);
                // Host and port are read from app settings using those exact key names;
                // Int32.Parse throws when the port key is missing or not a number.
                client.Host = System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com"];
                client.Port = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com.port"]); //smtppost
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.Credentials = cred;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.Send(Msg);
            }
            catch (Exception)
            {

            }
        }

        //ส่ง email ไปยัง PC หรือ MGR กรณี FORECAST HEAD
        public int SendMailForecastTo_MGRMP(string ulogin, string eventx, string detailhead, string emails, string datas)
        {
            int T = 0;
            MailMessage Msg = new MailMessage();
            SmtpClient client = new SmtpClient();

            try
            {
                if (eventx == "FA" || eventx == "F1")
                {
                    Msg.Subject = "โปรดอนุมัติรายการ " + ulogin + " Forecast " + detailhead;
                }
                else
                {
                    Msg.Subject = "โปรดอนุมัติรายการ Firm " + detailhead;
                }

                // Null body handled as in SendMail.
                Msg.Body = (datas ?? "");

                Msg.From = new MailAddress("edi.notify@mail.example");
                Msg.To.Add(emails);
                Msg.IsBodyHtml = true;
                client.Host = System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com"];
                System.Net.NetworkCredential cred = new System.Net.NetworkCredential("edi.notify@mail.example", MailPass);
                client.Port = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com.port"]);
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.Credentials = cred;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.Send(Msg);
                // Set only after Send returns, so a failure at any earlier step leaves 0.
                T = 1;
            }
            catch
            {
            }
            return T;
        }
        //ส่ง email ไปยัง BUYER กรณี FORECAST HEAD
        public int SendMailForecastTo_BUYER(string ulogin, string eventx, string detailhead, string emails, string datas)
        {
            int T = 0;
            MailMessage Msg = new MailMessage();
            SmtpClient client = new SmtpClient();

            try
            {
                // "FA" or "F1" selects the forecast subject with the login name; anything else
                // selects the firm subject.
                if (eventx == "FA" || eventx == "F1")
                {
                    Msg.Subject = "โปรดอนุมัติรายการ " + ulogin + " Forecast " + detailhead;
                }
                else
                {
                    Msg.Subject = "โปรดอนุมัติรายการ Firm " + detailhead;
                }

                Msg.Body = (datas ?? "");

                Msg.From = new MailAddress("edi.notify@mail.example");
                Msg.To.Add(emails);
                Msg.IsBodyHtml = true;
                client.Host = System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com"];
                System.Net.NetworkCredential cred = new System.Net.NetworkCredential("edi.notify@mail.example", MailPass);
                client.Port = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com.port"]);
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.Credentials = cred;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.Send(Msg);
                T = 1;
            }
            catch
            {
            }
            return T;
        }
        //ส่ง email ไปยัง PC หรือ MGR แจ้งยกเลิผก Forecast
        public int SendMailCancelTo_MP(string eventx, string detailhead, string emails, string datas)
        {
            int T = 0;
            MailMessage Msg = new MailMessage();
            SmtpClient client = new SmtpClient();

            try
            {
                if (eventx == "FA")
                {
                    Msg.Subject = "ยกเลิกรายการ Approve " + detailhead;
                }
                else if (eventx == "F1")
                {
                    Msg.Subject = "ยกเลิกรายการ Forecast " + detailhead;
                }
                else if (eventx == "F2")
                {
                    Msg.Subject = "ยกเลิกรายการ Firm " + detailhead;
                }
                else
                {
                    Msg.Subject = "ยกเลิกรายการ Vender Firm " + detailhead;
                }
                Msg.Body = (datas ?? "");

                Msg.From = new MailAddress("edi.notify@mail.example");
                Msg.To.Add(emails);
                Msg.IsBodyHtml = true;
                client.Host = System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com"];
                System.Net.NetworkCredential cred = new System.Net.NetworkCredential("edi.notify@mail.example", MailPass);
                client.Port = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com.port"]);
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.Credentials = cred;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.Send(Msg);
                T = 1;
            }
            catch { }
            return T;
        }

        //ส่ง email ไปยัง Vendor แจ้งยกเลิผก Forecast
        public int SendMailCancelTo_Vender(string eventx, string detailhead, string emails, string datas)
        {
            int T = 0;
            MailMessage Msg = new MailMessage();
            SmtpClient client = new SmtpClient();

            try
            {
                if (eventx=="F1")
                {
                    Msg.Subject = "ยกเลิกรายการ Forecast " + detailhead;
                }
                else if (eventx == "F2")
                {
                    Msg.Subject = "ยกเลิกรายการ Firm " + detailhead;
                }
                else
                {
                    Msg.Subject = "ยกเลิกรายการ Vender Firm " + detailhead;
                }
                Msg.Body = (datas ?? "");

                Msg.From = new MailAddress("edi.notify@mail.example");
                Msg.To.Add(emails);
                Msg.IsBodyHtml = true;
                client.Host = System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com"];
                System.Net.NetworkCredential cred = new System.Net.NetworkCredential("edi.notify@mail.example", MailPass);
                client.Port = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com.port"]);
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.Credentials = cred;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.Send(Msg);
                T = 1;
            }
            catch { }
            return T;
        }

        //ส่ง email ไปยัง PC หรือ MGR กรณี Vendor upload Firm ไม่ผ่าน Approve
        public int SendMailFirmTo_MGRMP(string ulogin, string eventx, string detailhead, string emails, string datas)
        {
            int T = 0;
            MailMessage Msg = new MailMessage();
            SmtpClient client = new SmtpClient();

            try
            {
                Msg.Subject = "มีรายการ Firm โดยไม่ผ่านอนุมัติ" + detailhead;
                Msg.Body = (datas ?? "");

                Msg.From = new MailAddress("edi.notify@mail.example");
                Msg.To.Add(emails);
                Msg.IsBodyHtml = true;
                client.Host = System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com"];
                System.Net.NetworkCredential cred = new System.Net.NetworkCredential("edi.notify@mail.example", MailPass);
                client.Port = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["smtp.gmail.com.port"]);
                client.EnableSsl = true;
                client.UseDefaultCredentials = false;
                client.Credentials = cred;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.Send(Msg);
                T = 1;
            }
            catch
            {
            }
            return T;
        }

        /// <summary>
        /// Builds an HTML body with &lt;br/&gt; line breaks from a document number, a staff name
        /// and the server's current local date and time, formatted by the current culture. ch
        /// selects the status text for "1", "2", "3", "5", "6" or "9". Any other value, including
        /// "4" or null, gets the fallback text, which leaves out the staff name.
        /// </summary>
        public String msg_edi(String ch, String doc, String name)
        {
            String msg = "";
            // Date and time are read in two separate calls, so a call made just before midnight
            // can pair one day's date with the next day's time.
            String Dates = System.DateTime.Now.ToLongDateString();
            String Times = System.DateTime.Now.ToLongTimeString();
            if (ch == "1")
            {
                msg = "เรียน เจ้าหน้าที่เกี่ยวข้อง<br/>เลขที่เอกสาร :" + doc + " วันที่ : " + Dates + " เวลา : " + Times + "<br/>เจ้าหน้าที่ปฏิบัติงาน : " + name + "<br/>สถานะเอกสาร : เจ้าหน้าแผนผลิต<br/>ระบบได้มีการแจ้งเรื่องการอัพแผนการผลิตเข้าไปในระบบเพื่อให้เจ้าหน้าที่เกี่ยวข้องเพื่อดำเนินการทำงานต่อไป<br/>ขอบคุณครับ";
            }
            else if (ch == "2")
            {
                msg = "เรียน เจ้าหน้าที่เกี่ยวข้อง<br/>เลขที่เอกสาร :" + doc + " วันที่ : " + Dates + " เวลา : " + Times + "<br/>เจ้าหน้าที่ปฏิบัติงาน : " + name + "<br/>สถานะเอกสาร :  ระดับหัวหน้างาน<br/>ระบบได้มีการแจ้งเรื่องยืนยันแผนการผลิตเข้าไปในระบบเพื่อรอการอนุมัติเพื่อขอ PO Numberเพื่อดำเนินการทำงานต่อไป<br/>ขอบคุณครับ";
            }
            else if (ch == "3")
            {
                msg = "เรียน เจ้าหน้าที่เกี่ยวข้อง<br/>เลขที่เอกสาร :" + doc + " วันที่ : " + Dates + " เวลา : " + Times + "<br/>เจ้าหน้าที่ปฏิบัติงาน : " + name + "<br/>สถานะเอกสาร :  เจ้าหน้าที่จัดซื้อ<br/>ระบบได้มีการแจ้งเรื่องยืนยันแผนการผลิตเข้าไปในระบบเพื่อและมีการกรอกเลขที่ PO NUMBER เรียบร้อยแล้วเพื่อดำเนินการทำงานต่อไป<br/>ขอบคุณครับ";
            }
            else if (ch == "5")
            {
                msg = "เรียน เจ้าหน้าที่เกี่ยวข้อง<br/>เลขที่เอกสาร :" + doc + " วันที่ : " + Dates + " เวลา : " + Times + "<br/>เจ้าหน้าที่ปฏิบัติงาน : " + name + "<br/>สถานะเอกสาร :  ผู้ขายสินค้า<br/>ระบบได้มีการแจ้งเรื่องยืนยันรับสินค้าจากผู้ขายสินค้าแล้วแล้วเรียบร้อยแล้วเพื่อดำเนินการทำงานต่อไป<br/>ขอบคุณครับ";
            }
            else if (ch == "6")
            {
                msg = "เรียน เจ้าหน้าที่เกี่ยวข้อง<br/>เลขที่เอกสาร :" + doc + " วันที่ : " + Dates + " เวลา : " + Times + "<br/>เจ้าหน้าที่ปฏิบัติงาน : " + name + "<br/>สถานะเอกสาร :  ผู้ขายสินค้า<br/>ระบบได้มีการแจ้งเรื่องยืนยันรับสินค้าจากผู้ขายสินค้าไม่เรียบร้อยเพื่อดำเนินการทำงานต่อไป<br/>ขอบคุณครับ";
            }
            else if (ch == "9")
            {
                msg = "เรียน เจ้าหน้าที่เกี่ยวข้อง<br/>เลขที่เอกสาร :" + doc + " วันที่ : " + Dates + " เวลา : " + Times + "<br/>เจ้าหน้าที่ปฏิบัติงาน : " + name + "<br/>สถานะเอกสาร :  ผู้ขายสินค้า<br/>ระบบได้มีการแจ้งเรื่องยืนยันการยกเลิกเอกสารที่อนุมัติแล้วเรียบร้อยแล้วเพื่อดำเนินการทำงานต่อไป<br/>ขอบคุณครับ";
            }
            else
            {
                msg = "เรียน เจ้าหน้าที่เกี่ยวข้อง<br/>เลขที่เอกสาร :" + doc + " วันที่ : " + Dates + " เวลา : " + Times + "<br/>ระบบได้มีการแจ้งเรื่องส่งแผนการผลิตให้ Venderเพื่อดำเนินการทำงานต่อไป<br/>ขอบคุณครับ";
            }
            return msg;
        }
        /// <summary>
        /// Builds a SELECT over tb_planings for one file name, choosing a block of day columns by
        /// week: "1" gives val_d1 to val_d7, "2" gives d8 to d14, "3" gives d15 to d21, and any
        /// other value gives d22 to d31. The last case returns 15 columns instead of 12, so readers
        /// of the result must not assume a fixed width.
        /// </summary>
        public string sql_type(String week, String cons)
        {
            string sql = "";
            // Doubles every single quote so the value stays inside the SQL string literal; for
            // example O'Neil becomes 'O''Neil'. A null value becomes an empty string.
            string safeCons = (cons ?? "").Replace("'", "''");
            if (week == "1")
            {
                sql = "SELECT  po_number,item_detail,item_model,val_d1,val_d2,val_d3,val_d4,val_d5,val_d6,val_d7,file_name2,file_name "
                                  + " FROM  tb_planings WHERE    file_name ='" + safeCons + "'";
            }
            else if (week == "2")
            {
                sql = "SELECT  po_number,item_detail,item_model,val_d8,val_d9,val_d10,val_d11,val_d12,val_d13,val_d14,file_name2,file_name "
                                + " FROM  tb_planings WHERE    file_name ='" + safeCons + "'";
            }
            else if (week == "3")
            {
                sql = "SELECT  po_number,item_detail,item_model,val_d15,val_d16,val_d17,val_d18,val_d19,val_d20,val_d21,file_name2,file_name " +
                      " FROM  tb_planings WHERE   file_name ='" + safeCons + "'";
            }
            else
            {
                sql = "SELECT  po_number,item_detail,item_model,val_d22,val_d23,val_d24,val_d25,val_d26,val_d27,val_d28,val_d29,val_d30,val_d31,file_name2,file_name "
                                 + " FROM  tb_planings WHERE    file_name ='" + safeCons + "'";
            }
            return sql;
        }
        /// <summary>
        /// Returns the first IPv4 address for the current request's client, falling back to the
        /// first IPv4 address of this server, or an empty string if neither has one. It needs
        /// HttpContext.Current, so it only works while a request is being handled.
        /// </summary>
        public string GetIP4Address()
        {
            string IP4Address = String.Empty;

            // GetHostAddresses on an IP literal returns that address without a lookup; a host name
            // triggers a DNS query.
            foreach (IPAddress IPA in Dns.GetHostAddresses(System.Web.HttpContext.Current.Request.UserHostAddress))
            {
                // "InterNetwork" is the enum name for IPv4, so IPv6 entries are skipped.
                if (IPA.AddressFamily.ToString() == "InterNetwork")
                {
                    IP4Address = IPA.ToString();
                    break;
                }
            }

            // For an IPv6-only client the first loop finds nothing, and the server's own address
            // is returned instead.
            if (IP4Address != String.Empty)
            {
                return IP4Address;
            }

            foreach (IPAddress IPA in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (IPA.AddressFamily.ToString() == "InterNetwork")
                {
                    IP4Address = IPA.ToString();
                    break;
                }
            }
            return IP4Address;
        }

        /// <summary>
        /// Reads the row(s) where indexes is '1' and adds columns 1 to 9 to rfc as NAME, SYSID,
        /// ASHOST, CLIENT, USER, PASSWD, LANG, POOL_SIZE and MAX_POOL_SIZE; column 0 is not used.
        /// Returns the same object it was given. Any exception is swallowed, so the result may hold
        /// only the keys added before the failure, or none.
        /// </summary>
        public RfcConfigParameters SAPConnect(RfcConfigParameters rfc)
        {


            try
            {
                SqlConnection thisConnection = new SqlConnection();
                thisConnection = new SqlConnection(str_con());
                thisConnection.Open();

                String CommandText = "SELECT * FROM dbo.tb_connect_sap WHERE indexes = '1'";
                SqlCommand objCommand = new SqlCommand(CommandText, thisConnection);
                SqlDataReader objReader = objCommand.ExecuteReader();

                System.Collections.ArrayList ssql = new System.Collections.ArrayList();

                // Ten values per row are appended in order; when several rows match, indices 1 to
                // 9 still point at the first row, so the later rows are ignored.
                while (objReader.Read())
                {
                    ssql.Add(objReader[0]);
                    ssql.Add(objReader[1]);
                    ssql.Add(objReader[2]);
                    ssql.Add(objReader[3]);
                    ssql.Add(objReader[4]);
                    ssql.Add(objReader[5]);
                    ssql.Add(objReader[6]);
                    ssql.Add(objReader[7]);
                    ssql.Add(objReader[8]);
                    ssql.Add(objReader[9]);
                }
                objReader.Close();
                thisConnection.Close();

                // With no matching row nothing is added, and the RFC methods that use this object
                // will then fail inside their own catch blocks.
                if (ssql.Count > 0)
                {
                    rfc.Add("NAME", ssql[1].ToString().Trim());
                    rfc.Add("SYSID", ssql[2].ToString().Trim());
                    rfc.Add("ASHOST", ssql[3].ToString().Trim());
                    rfc.Add("CLIENT", ssql[4].ToString().Trim());
                    rfc.Add("USER", ssql[5].ToString().Trim());
                    rfc.Add("PASSWD", ssql[6].ToString().Trim());
                    rfc.Add("LANG", ssql[7].ToString().Trim());
                    rfc.Add("POOL_SIZE", ssql[8].ToString().Trim());
                    rfc.Add("MAX_POOL_SIZE", ssql[9].ToString().Trim());
                }
            }
            catch
            {
            }


            return rfc;
        }
        /// <summary>
        /// Maps 1 to 12 to the Thai month name; any other number gives an empty string.
        /// </summary>
        public String monthToTHName(int month)
        {
            String monthTH = "";
            switch (month)
            {
                case 1: monthTH = "มกราคม"; break;
                case 2: monthTH = "กุมภาพันธ์"; break;
                case 3: monthTH = "มีนาคม"; break;
                case 4: monthTH = "เมษายน"; break;
                case 5: monthTH = "พฤษภาคม"; break;
                case 6: monthTH = "มิถุนายน"; break;
                case 7: monthTH = "กรกฎาคม"; break;
                case 8: monthTH = "สิงหาคม"; break;
                case 9: monthTH = "กันยายน"; break;
                case 10: monthTH = "ตุลาคม"; break;
                case 11: monthTH = "พฤศจิกายน"; break;
                case 12: monthTH = "ธันวาคม"; break;
            }
            return monthTH;
        }
        /// <summary>
        /// Inverse of monthToTHName, returning a two-digit string from "01" to "12"; for example,
        /// monthToTHName(3) fed back in gives "03". Matching is exact, so padded text, other
        /// spellings or null give an empty string.
        /// </summary>
        public String THMonthToNumMont(String month)
        {
            String monthTH = "";
            switch (month)
            {
                case "มกราคม": monthTH = "01"; break;
                case "กุมภาพันธ์": monthTH = "02"; break;
                case "มีนาคม": monthTH = "03"; break;
                case "เมษายน": monthTH = "04"; break;
                case "พฤษภาคม": monthTH = "05"; break;
                case "มิถุนายน": monthTH = "06"; break;
                case "กรกฎาคม": monthTH = "07"; break;
                case "สิงหาคม": monthTH = "08"; break;
                case "กันยายน": monthTH = "09"; break;
                case "ตุลาคม": monthTH = "10"; break;
                case "พฤศจิกายน": monthTH = "11"; break;
                case "ธันวาคม": monthTH = "12"; break;
            }
            return monthTH;
        }
        /// <summary>
        /// Maps two-character exception codes to English descriptions; an unknown code or null
        /// reaches the default case and gives an empty string. Codes are case-sensitive, so "a1"
        /// does not match.
        /// </summary>
        public string ReschedMessage(String ex)
        {
            String detail = "";
            switch (ex)
            {
                case "A1":
                    detail = "Stock fallen below safety stock level";
                    break;
                case "A9":
                    detail = "Abnormal end of materials planning";
                    break;
                case "C1":
                    detail = "Max. release qty - quota exceeded";
                    break;
                case "N1":
                    detail = "Newly created order proposal";
                    break;
                case "N2":
                    detail = "New, and opening date in the past";
                    break;
                case "N3":
                    detail = "New, and start date in the past";
                    break;
                case "N4":
                    detail = "New, and finish date in the past";
                    break;
                case "P1":
                    detail = "Scheduling: Customizing inconsistent";
                    break;
                case "P2":
                    detail = "Scheduling: Master data inconsistent";
                    break;
                case "P3":
                    detail = "Production start before order start";
                    break;
                case "P4":
                    detail = "Production finish after order finish";
                    break;
                case "S1":
                    detail = "No BOM exists";
                    break;
                case "S2":
                    detail = "No BOM selected";
                    break;
                case "S4":
                    detail = "Phantom assembly not exploded";
                    break;
                case "S5":
                    detail = "No BOM explosion due to missing config.";
                    break;
                case "S6":
                    detail = "Uncovered reqmt after effective-out date";
                    break;
                case "S7":
                    detail = "Shortage in the planning time fence";
                    break;
                case "S8":
                    detail = "Coverage not provided by master plan";
                    break;
                case "S9":
                    detail = "Recursive BOM components possible";
                    break;
                case "T2":
                    detail = "Opening date in the past";
                    break;
                case "T3":
                    detail = "Start date in the past";
                    break;
                case "T4":
                    detail = "Finish date in the past";
                    break;
                case "U1":
                    detail = "Reschedule in";
                    break;
                case "U2":
                    detail = "Reschedule out";
                    break;
                case "U3":
                    detail = "Cancel process";
                    break;
                case "U4":
                    detail = "Plan process according to schedule";
                    break;
                case "U5":
                    detail = "Excess stock";
                    break;
                case "U6":
                    detail = "Excess in individual segment";
                    break;
                case "U8":
                    detail = "Disc. matl partly replaced by follow-up";
                    break;
                case "U9":
                    detail = "Receipt after effective-out date";
                    break;
                case "V1":
                    detail = "Order proposal has been changed";
                    break;
                case "V2":
                    detail = "Order proposal re-exploded";
                    break;
                case "V3":
                    detail = "Order proposal has been manually changed";
                    break;
                case "W1":
                    detail = "Reference to retail promotion";
                    break;
                case "W2":
                    detail = "Item is blocked";
                    break;
                default:
                    detail = "";
                    break;
            }

            return detail;
        }

        /// <summary>
        /// Abbreviated weekday name in the current thread's culture. An impossible date such as day
        /// 31 of month 2 throws ArgumentOutOfRangeException from the DateTime constructor.
        /// </summary>
        public string DayName(int day, int month, int year)
        {
            DateTime SelectedDate = new DateTime(year, month, day);
            String sDayName = SelectedDate.ToString("ddd");
            return sDayName;
        }
        /// <summary>
        /// Abbreviated month name ("MMM") in the current culture, with the same date validation as
        /// DayName.
        /// </summary>
        public string MonthName(int day, int month, int year)
        {
            DateTime SelectedDate = new DateTime(year, month, day);
            String sMonthName = SelectedDate.ToString("MMM");
            return sMonthName;
        }

        /// <summary>
        /// Maps plant codes "1001" to "1006" to a full address line; any other code, or null, gives
        /// an empty string. String.Compare returning 0 here means the strings are equal.
        /// </summary>
        public string SummitNamePlant(String plant)
        {
            String nameSummit = "";
            if (String.Compare(plant, "1001") == 0)
            {
                nameSummit = "1 EXAMPLE RD.,EXAMPLE DISTRICT,EXAMPLE PROVINCE  THAILAND 10000 TEL. 00-000-0001";
            }
            else if (String.Compare(plant, "1002") == 0)
            {
                nameSummit = "2 EXAMPLE RD.,EXAMPLE DISTRICT,EXAMPLE PROVINCE  THAILAND 10000 TEL. 00-000-0002";
            }
            else if (String.Compare(plant, "1003") == 0)
            {
                nameSummit = "3 EXAMPLE RD.,EXAMPLE DISTRICT,EXAMPLE PROVINCE  THAILAND 10000 TEL. 00-000-0003";
            }
            else if (String.Compare(plant, "1004") == 0)
            {
                nameSummit = "4 EXAMPLE RD.,EXAMPLE DISTRICT,EXAMPLE PROVINCE  THAILAND 10000 TEL. 00-000-0004";
            }
            else if (String.Compare(plant, "1005") == 0)
            {
                nameSummit = "5 EXAMPLE RD.,EXAMPLE DISTRICT,EXAMPLE PROVINCE  THAILAND 10000 TEL. 00-000-0005";
            }
            else if (String.Compare(plant, "1006") == 0)
            {
                nameSummit = "6 EXAMPLE RD.,EXAMPLE DISTRICT,EXAMPLE PROVINCE  THAILAND 10000 TEL. 00-000-0006";
            }

            return nameSummit;
        }

        /// <summary>
        /// Same plant-code lookup returning the short Thai company name; unmatched codes give an
        /// empty string.
        /// </summary>
        public string SummitNamePlantShort(String plant)
        {
            String nameSummit = "";
            if (String.Compare(plant, "1001") == 0)
            {
                nameSummit = "บริษัท ตัวอย่าง จำกัด (โรงงาน 1)";
            }
            else if (String.Compare(plant, "1002") == 0)
            {
                nameSummit = "บริษัท ตัวอย่าง จำกัด (โรงงาน 2)";
            }
            else if (String.Compare(plant, "1003") == 0)
            {
                nameSummit = "บริษัท ตัวอย่าง จำกัด (โรงงาน 3)";
            }
            else if (String.Compare(plant, "1004") == 0)
            {
                nameSummit = "บริษัท ตัวอย่าง จำกัด (โรงงาน 4)";
            }
            else if (String.Compare(plant, "1005") == 0)
            {
                nameSummit = "บริษัท ตัวอย่าง จำกัด (โรงงาน 5)";
            }
            else if (String.Compare(plant, "1006") == 0)
            {
                nameSummit = "บริษัท ตัวอย่าง จำกัด (โรงงาน 6)";
            }

            return nameSummit;
        }
        /// <summary>
        /// Same plant-code lookup returning the English company name; unmatched codes give an empty
        /// string.
        /// </summary>
        public string SummitNamePlantCen(String plant)
        {
            String nameSummit = "";
            if (String.Compare(plant, "1001") == 0)
            {
                nameSummit = "EXAMPLE COMPANY CO.,LTD (PLANT 1)";
            }
            else if (String.Compare(plant, "1002") == 0)
            {
                nameSummit = "EXAMPLE COMPANY CO.,LTD (PLANT 2)";
            }
            else if (String.Compare(plant, "1003") == 0)
            {
                nameSummit = "EXAMPLE COMPANY CO.,LTD (PLANT 3)";
            }
            else if (String.Compare(plant, "1004") == 0)
            {
                nameSummit = "EXAMPLE COMPANY CO.,LTD (PLANT 4)";
            }
            else if (String.Compare(plant, "1005") == 0)
            {
                nameSummit = "EXAMPLE COMPANY CO.,LTD (PLANT 5)";
            }
            else if (String.Compare(plant, "1006") == 0)
            {
                nameSummit = "EXAMPLE COMPANY CO.,LTD (PLANT 6)";
            }

            return nameSummit;
        }

        /// <summary>
        /// First sends one message to all recipients joined with ";" through the SMTP server named
        /// in app settings. If anything in that attempt throws, it retries with one message per
        /// address and ignores each failure. Returns 1 if the combined send or at least one single
        /// send succeeded, otherwise 0.
        /// </summary>
        public int send_mailToPC(string F_mail, System.Collections.ArrayList T_mail, string D_mail, string H_mail)
        {

            int Chk = 0;
            try
            {
                string T = "";
                for (int i = 0; i < T_mail.Count; i++)
                {
                    // The separator goes between entries only; for example ["a","b","c"] becomes
                    // "a;b;c".
                    if (i < T_mail.Count - 1) T = T + T_mail[i].ToString() + ";"; else T = T + T_mail[i].ToString();
                }
                System.Web.Mail.MailMessage A_mail = new System.Web.Mail.MailMessage();

                A_mail.From = F_mail;
                A_mail.To = T;
                A_mail.Body = D_mail;
                A_mail.Subject = H_mail;

                System.Web.Mail.SmtpMail.SmtpServer = System.Configuration.ConfigurationManager.AppSettings["mail.example"];
                System.Web.Mail.SmtpMail.Send(A_mail);

                A_mail = null;

                Chk = 1;

            }
            catch
            {
                // Fallback path: each address is tried on its own, so one bad address does not
                // stop delivery to the others. With an empty list this loop does nothing and 0 is
                // returned.
                int i = 0;
                while (i < T_mail.Count)
                {
                    try
                    {
                        System.Web.Mail.MailMessage A_mail = new System.Web.Mail.MailMessage();
                        A_mail.From = F_mail;
                        A_mail.To = T_mail[i].ToString();
                        A_mail.Body = D_mail;
                        A_mail.Subject = H_mail;

                        System.Web.Mail.SmtpMail.SmtpServer = System.Configuration.ConfigurationManager.AppSettings["mail.example"];
                        System.Web.Mail.SmtpMail.Send(A_mail);

                        A_mail = null;
                        Chk = 1;

                    }
                    catch
                    {
                    }
                    i++;
                }
            }
            return Chk;
        }
    }
    //End
}
