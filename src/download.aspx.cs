/*
 * Lets a user of type P at level 0 collect files for one monthly period from the FTP server and
 * receive them as a single zip download. InitDate fills ddl1 with the last six periods. Button1
 * fetches one vendor's folder for the chosen month: it tries the vendor number without leading
 * zeros and the site's FTP login first, then a zero-padded number with the shared login. Button2
 * instead walks every top-level folder on the server for that month. Both paths empty a local
 * staging folder through CreateDirForSaveFTP, copy each remote file into it with FTPDownload_PDF,
 * and then stream the folder through FTPDownload_ZIP, which ends the response.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Xsl;
using System.Xml.XPath;
using SAP.Middleware.Connector;
using System.Drawing.Printing;

namespace edicenter
{
    public class download_sa_vender : System.Web.UI.Page
    {
        protected Label lblVenderID;
        protected TextBox txtVender;
        protected DropDownList ddl1;
        protected Button Button1;
        protected Button Button2;

        /// <summary>
        /// Supplies the FTP base path, the staging folder paths and the FTP logins used throughout
        /// the page.
        /// </summary>
        private Function obj_new = new Function();
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();
        public ArrayList valueTB = new ArrayList();
        public ArrayList valueSH = new ArrayList();
        public int cntTB = 0;
        public String flagFunc = "";
        public int bfUpAll = 0;
        private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        private SAP.Middleware.Connector.RfcConfigParameters rfc = new SAP.Middleware.Connector.RfcConfigParameters();

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Arriving from a flow other than main or this page resets the shared session
                // keys. The marker is then set so that postbacks of this page skip the reset.
                if (Session["session_flow"] != "main" && Session["session_flow"] != "download_sa")
                    this.ClearToPage();
                Session["session_flow"] = "download_sa";
                String name = Session["USNAME"].ToString();

                // Only type P at level 0 may use this page. Reading USNAME above makes a missing
                // login throw into the catch, which redirects to Default.aspx.
                if (Session["LEVELS"].ToString() == "0" && Session["TYPES"].ToString() == "P")
                {
                    InitDate();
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
        /// Resets the shared session keys to their starting values. VENDER, SearchMRP, SearchPlant
        /// and id_plant must exist or ToString throws, and Page_Load's catch turns that into a
        /// redirect.
        /// </summary>
        private void ClearToPage()
        {
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";
            if (String.IsNullOrEmpty(Session["SearchMRP"].ToString()))
                Session["SearchMRP"] = "";
            if (String.IsNullOrEmpty(Session["SearchPlant"].ToString()))
                Session["SearchPlant"] = "";
            if (String.IsNullOrEmpty(Session["id_plant"].ToString()))
                Session["id_plant"] = "";
            Session["dateStr"] = "";
            Session["dateStp"] = "";
            Session["event_f"] = "";
            Session["BackofUpItem"] = "0";
            Session["BackofAppItem"] = "0";
            Session["BackofVdItem"] = "0";
            Session["UploadExcelError"] = "";
            Session["config_sap"] = "0";
            Session["selectMonthYear"] = "0";
            Session["startOrHome"] = "0";
            Session["swPlanOrder"] = "1";
            Session["Revise_vender"] = "0";
            Session["Revise_mrp"] = "0";
            Session["Revise_mgr"] = "0";
            Session["checkPDF"] = "1";
        }
        /// <summary>
        /// Alerts share the single key MessageBox, so only the first one registered in a request
        /// survives. Several failed file downloads in one loop therefore still show a single alert.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }
        /// <summary>
        /// Builds six period entries, newest first, each in the form 25-MM-yyyy To dd-MM-yyyy. The
        /// click handlers cut these entries by character position, so the layout must stay fixed.
        /// </summary>
        private void InitDate()
        {
            // Runs on first load only, so a postback does not rebuild the list and replace the
            // user's selection.
            if (IsPostBack) return;
            // The month and year are cut from the dd-MM-yyyy text: characters 3 to 4 and 6 to 9.
            string Ds = System.DateTime.Now.ToString("dd-MM-yyyy");
            int MtStr = Convert.ToInt32(Ds.Substring(3, 2));
            int YrStr = Convert.ToInt32(Ds.Substring(6, 4));
            // MDY is subtracted from the year and becomes 1 after the loop passes January. Six
            // entries cross at most one year boundary.
            int MDY = 0;
            ddl1.Items.Clear();
            for (int i = 0; i < 6; i++)
            {
                // Months below 10 get a leading zero, so every entry keeps the two-digit month
                // that the fixed substring offsets expect.
                if (MtStr < 10)
                {
                    String rYmdS = ("25" + "-" + "0" + MtStr.ToString() + "-" + Convert.ToString(YrStr - MDY));
                    // The end day is the last day of that month. For month 02 the entry reads
                    // 25-02-yyyy To 28-02-yyyy, or 29 in a leap year.
                    int DayN = DateTime.DaysInMonth((YrStr - MDY), MtStr);
                    String rYmdE = DayN + "-" + "0" + MtStr.ToString() + "-" + Convert.ToString(YrStr - MDY);
                    ddl1.Items.Add(rYmdS + " To " + rYmdE);
                }
                else
                {
                    String rYmdS = ("25" + "-" + MtStr.ToString() + "-" + Convert.ToString(YrStr - MDY));
                    int DayN = DateTime.DaysInMonth((YrStr - MDY), MtStr);
                    String rYmdE = DayN + "-" + MtStr.ToString() + "-" + Convert.ToString(YrStr - MDY);
                    ddl1.Items.Add(rYmdS + " To " + rYmdE);
                }

                // Example: starting in month 02, the list holds months 02 and 01, then 12, 11, 10
                // and 09 of the previous year.
                if ((MtStr == 1))
                {
                    MDY = 1;
                    MtStr = 12;
                }
                else
                {
                    MtStr -= 1;
                }
            }
        }
        /// <summary>
        /// Makes sure the three configured base folders exist, then creates and empties two folders
        /// for the given id, one under VDI_FTPDir3 and one under VDI_FTPDirSA. Both are emptied on
        /// every call, whichever button made it. Files left by an earlier request for the same id
        /// are therefore gone before new downloads start.
        /// </summary>
        private void CreateDirForSaveFTP(string id)
        {
            if (!Directory.Exists(obj_new.VDI_FTPDir1))
            {
                Directory.CreateDirectory(obj_new.VDI_FTPDir1);
            }

            if (!Directory.Exists(obj_new.VDI_FTPDir2))
            {
                Directory.CreateDirectory(obj_new.VDI_FTPDir2);
            }

            if (!Directory.Exists(obj_new.VDI_FTPDir3))
            {
                Directory.CreateDirectory(obj_new.VDI_FTPDir3);
            }

            if (!Directory.Exists(obj_new.VDI_FTPDir3 + "/" + id))
            {
                Directory.CreateDirectory(obj_new.VDI_FTPDir3 + "/" + id);
            }

            DirectoryInfo di = new DirectoryInfo(obj_new.VDI_FTPDir3 + "/" + id);
            // Files are deleted first, then subfolders are removed recursively with their
            // contents.
            foreach (FileInfo file in di.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in di.GetDirectories())
            {
                subDirectory.Delete(true);
            }

            if (!Directory.Exists(obj_new.VDI_FTPDirSA + "/" + id))
            {
                Directory.CreateDirectory(obj_new.VDI_FTPDirSA + "/" + id);
            }

            DirectoryInfo dii = new DirectoryInfo(obj_new.VDI_FTPDirSA + "/" + id);
            foreach (FileInfo file in dii.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in dii.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }
        /// <summary>
        /// Downloads one vendor's files for the chosen month and sends them as a zip. It tries two
        /// folder names and two logins in turn. If both attempts fail or find nothing, an alert is
        /// shown.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(txtVender.Text.Trim()))
            {
                int chk_name = 1;

                // The item text is 25-MM-yyyy To dd-MM-yyyy. The start date is characters 0 to 9,
                // and the end date begins at 14, after the four characters " To ".
                string Smt_conv = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(0, 10);
                string Ema_conv = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(14, 10);
                // Reorders dd-MM-yyyy into yyMMdd: Substring(8) takes the last two year digits,
                // then the month and the day are appended. For example, 25-07-20yy becomes yy0725.
                string GetSmt_conv = Smt_conv.Substring(8);
                GetSmt_conv += Smt_conv.Substring(3, 2);
                GetSmt_conv += Smt_conv.Substring(0, 2);
                string GetEma_conv = Ema_conv.Substring(8);
                GetEma_conv += Ema_conv.Substring(3, 2);
                GetEma_conv += Ema_conv.Substring(0, 2);

                Session["id_vender"] = txtVender.Text.Trim();
                // Drops leading zeros by copying characters only from the first non-zero one
                // onward. So 0000123450 becomes 123450 and its inner zero stays, while an all-zero
                // id gives an empty string.
                char[] chSplit = Session["id_vender"].ToString().ToCharArray();
                String id_vd = "";
                int chk_ver = 0;
                for (int x = 0; x < chSplit.Length; x++)
                {
                    if (String.Compare(chSplit[x].ToString(), "0") != 0)
                        chk_ver = 1;
                    if (chk_ver == 1)
                        id_vd = id_vd + chSplit[x].ToString();
                }

                try
                {
                    // The folder path is the base, the stripped id, 20 plus the two-digit year,
                    // then the month; for example <base>123450/20yy/07/.
                    string FTP_URL = obj_new.FTP_Path_SAForm + id_vd + "/" + "20" + GetSmt_conv.Substring(0, 2) + "/" + GetSmt_conv.Substring(2, 2) + "/";

                    // The first attempt uses the login selected by SITE_LOGIN; a missing
                    // SITE_LOGIN throws into the catch and leads to the retry.
                    string FTP_User = FTP_User_Login();
                    string FTP_Pass = FTP_Pass_Login();
                    FTPClient ftp = new FTPClient(FTP_URL, FTP_User, FTP_Pass);
                    List<string> FilesandDir = ftp.DirectoryListing();

                    if (FilesandDir.Count > 0)
                    {
                        // The staging folders are emptied only once the listing has entries.
                        CreateDirForSaveFTP(Session["id_vender"].ToString());
                        int ck = 0;
                        for (int i = 0; i < FilesandDir.Count; i++)
                        {
                            ck = 1;
                            // Each listed name is fetched into VDI_FTPDir3/<vendor id as typed>/
                            // under the same name. A file that fails raises an alert, but the loop
                            // continues with the next name.
                            FTPDownload_PDF(FTP_URL + FilesandDir[i].ToString().Trim(), obj_new.VDI_FTPDir3 + "/" + Session["id_vender"].ToString() + "/" + FilesandDir[i].ToString().Trim());
                        }

                        if (ck != 0)
                        {
                            string fileName = "SAForm_" + Session["id_vender"].ToString() + "_" + GetSmt_conv + "_to_" + GetEma_conv + ".zip";
                            // The zip name uses the vendor id as typed and both dates in yyMMdd
                            // form. FTPDownload_ZIP ends the response with Response.End, which
                            // aborts the thread. The catch below sees that abort, but the runtime
                            // rethrows it afterwards, so the retry does not run after a zip has
                            // been sent.
                            FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["id_vender"].ToString(), fileName);
                        }
                        else
                        {
                            chk_name = 0;
                        }
                    }
                    else
                    {
                        chk_name = 0;
                    }
                }
                catch
                {
                    // A listing error or a missing site login falls through to the retry.
                    chk_name = 0;
                }

                // Retry: the stripped id is left-padded with zeros to 10 characters, so 123450
                // becomes 0000123450. This attempt uses the shared FTP_User and FTP_Pass login.
                if (chk_name == 0)
                {

                    //plus
                    while (id_vd.Length < 10)
                    {
                        id_vd = "0" + id_vd;
                    }

                    try
                    {
                        string FTP_URL = obj_new.FTP_Path_SAForm + id_vd + "/" + "20" + GetSmt_conv.Substring(0, 2) + "/" + GetSmt_conv.Substring(2, 2) + "/";
                        FTPClient ftp = new FTPClient(FTP_URL, obj_new.FTP_User, obj_new.FTP_Pass);
                        List<string> FilesandDir = ftp.DirectoryListing();

                        if (FilesandDir.Count > 0)
                        {
                            CreateDirForSaveFTP(Session["id_vender"].ToString());
                            int ck = 0;
                            for (int i = 0; i < FilesandDir.Count; i++)
                            {
                                ck = 1;
                                FTPDownload_PDF(FTP_URL + FilesandDir[i].ToString().Trim(), obj_new.VDI_FTPDir3 + "/" + Session["id_vender"].ToString() + "/" + FilesandDir[i].ToString().Trim());
                            }

                            if (ck != 0)
                            {
                                string fileName = "SAForm_" + Session["id_vender"].ToString() + "_" + GetSmt_conv + "_to_" + GetEma_conv + ".zip";
                                FTPDownload_ZIP(obj_new.VDI_FTPDir3 + "/" + Session["id_vender"].ToString(), fileName);
                            }
                            else
                            {
                                ShowMessage("ไม่พบข้อมูล", this.Page);
                            }
                        }
                        else
                        {
                            ShowMessage("ไม่พบข้อมูล", this.Page);
                        }
                    }
                    catch
                    {
                        // Any failure of the retry, including a missing month folder, shows the
                        // same alert as an empty listing.
                        ShowMessage("ไม่พบข้อมูล", this.Page);
                    }
                }

            }
            else
            {
                // An empty or all-blank vendor box only raises an alert; no FTP call is made.
                ShowMessage("กรุณาใส่ Vender ID", this.Page);
            }
        }
        /// <summary>
        /// Downloads one file at the URL FTPFileName to the local path SaveToDir, replacing any
        /// file already there. It always uses the shared FTP_User and FTP_Pass login rather than
        /// the site login, in passive binary mode without keep-alive. Data is copied in 32 KB
        /// blocks until Read returns 0. Any failure, such as a missing remote file or an unwritable
        /// path, is absorbed and shown as an alert, so callers carry on with the next file.
        /// </summary>
        private void FTPDownload_PDF(String FTPFileName, String SaveToDir)
        {
            try
            {
                char[] chSplit = Session["id_vender"].ToString().ToCharArray();
                String id_vd = "";
                int chk_ver = 0;
                for (int ck = 0; ck < chSplit.Length; ck++)
                {
                    if (String.Compare(chSplit[ck].ToString(), "0") != 0)
                        chk_ver = 1;
                    if (chk_ver == 1)
                        id_vd = id_vd + chSplit[ck].ToString();
                }

                System.Net.FtpWebRequest request;
                System.Net.FtpWebResponse response;
                System.IO.Stream stream;
                System.IO.FileStream fileStream;

                request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(FTPFileName);
                request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                request.Credentials = new System.Net.NetworkCredential(obj_new.FTP_User, obj_new.FTP_Pass);
                request.UsePassive = true;
                request.UseBinary = true;
                request.KeepAlive = false;

                using (response = (System.Net.FtpWebResponse)request.GetResponse())
                using (stream = response.GetResponseStream())
                using (fileStream = System.IO.File.Create(SaveToDir))
                {

                byte[] buffer = new byte[32 * 1024];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fileStream.Write(buffer, 0, read);
                }

                fileStream.Close();
                stream.Close();
                response.Close();
                }
            }
            catch
            {
                ShowMessage("ไม่พบข้อมูล", this.Page);
            }

        }
        /// <summary>
        /// Streams every file directly inside FTPDir into a zip written to the response body, as an
        /// attachment named zipFileName; subfolders are not included. The headers are set before
        /// any zip bytes are written. Close writes the zip's closing records, and Response.End then
        /// ends the request, so nothing after this call in the caller runs.
        /// </summary>
        private void FTPDownload_ZIP(String FTPDir, string zipFileName)
        {
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);

            byte[] buffer = new byte[4096];
            ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(Response.OutputStream);
            zipOutputStream.SetLevel(3); // 0 - store only to 9 - means best compression
            try
            {
                DirectoryInfo Directory = new DirectoryInfo(FTPDir);

                foreach (FileInfo file in Directory.GetFiles())
                {
                    Stream fs = File.OpenRead(file.FullName);
                    // CleanName converts the file name to zip entry form. Size is set before
                    // PutNextEntry so the entry header can carry the length.
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(file.Name));
                    entry.Size = fs.Length;
                    zipOutputStream.PutNextEntry(entry);
                    int count = fs.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        zipOutputStream.Write(buffer, 0, count);
                        count = fs.Read(buffer, 0, buffer.Length);
                        // The response is flushed after each 4 KB chunk, so the client receives
                        // data as it is produced. The disconnect check stops only the current
                        // file; later files are still opened and added.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }
                        Response.Flush();
                    }
                    fs.Close();
                }

                zipOutputStream.Close();
                Response.Flush();
                Response.End();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gathers the chosen month's files from every top-level folder on the server into the
        /// staging folder named by ULogin, then sends them as one zip.
        /// </summary>
        protected void Button2_Click(object sender, EventArgs e)
        {
            string Smt_conv = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(0, 10);

            // The month and year come from the start date 25-MM-yyyy; the end date only feeds the
            // zip name.
            string Month = Smt_conv.Substring(3, 2);
            string Year = Smt_conv.Substring(6, 4);

            string Ema_conv2 = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(0, 10);
            string Ema_conv3 = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(14, 10);
            // GetEma_conv holds the start date and GetEma_conv2 the end date, both as yyMMdd.
            string GetEma_conv = Ema_conv2.Substring(8);
            GetEma_conv += Ema_conv2.Substring(3, 2);
            GetEma_conv += Ema_conv2.Substring(0, 2);
            string GetEma_conv2 = Ema_conv3.Substring(8);
            GetEma_conv2 += Ema_conv3.Substring(3, 2);
            GetEma_conv2 += Ema_conv3.Substring(0, 2);

            int chk_file = 0;

            try
            {
                // The root listing uses the shared login. Each line is taken as a folder name, and
                // reading stops at the first empty line or at the end of the stream.
                System.Net.FtpWebRequest request1 = (System.Net.FtpWebRequest)WebRequest.Create(obj_new.FTP_Path_SAForm);
                request1.Method = WebRequestMethods.Ftp.ListDirectory;
                request1.Credentials = new NetworkCredential(obj_new.FTP_User, obj_new.FTP_Pass);

                FtpWebResponse response1 = (FtpWebResponse)request1.GetResponse();
                StreamReader sr1 = new StreamReader(response1.GetResponseStream());

                List<string> files = new List<string>();
                string nameFile = sr1.ReadLine();
                while (!string.IsNullOrEmpty(nameFile))
                {
                    files.Add(nameFile);
                    nameFile = sr1.ReadLine();
                }
                sr1.Close();

                // Empties both VDI_FTPDir3/<ULogin> and VDI_FTPDirSA/<ULogin>; only the latter is
                // filled by this handler.
                CreateDirForSaveFTP(Session["ULogin"].ToString().Trim());

                for (int x = 0; x < files.Count; x++)
                {
                    int chk_file_path = 0;
                    List<string> files_path = new List<string>();
                    // Example: folder 0000123450 with start date 25-07-yyyy gives
                    // <base>0000123450/yyyy/07/.
                    string FTP_URL = obj_new.FTP_Path_SAForm + files[x].ToString().Trim() + "/" + Year + "/" + Month + "/";
                    try
                    {
                        System.Net.FtpWebRequest request2 = (System.Net.FtpWebRequest)WebRequest.Create(FTP_URL);
                        request2.Method = WebRequestMethods.Ftp.ListDirectory;
                        string FTP_User = FTP_User_Login();
                        string FTP_Pass = FTP_Pass_Login();
                        // Each folder's month listing uses the site login and active mode, unlike
                        // the root listing. A missing SITE_LOGIN throws into the inner catch, so
                        // that folder is skipped.
                        request2.Credentials = new NetworkCredential(FTP_User, FTP_Pass);
                        request2.UsePassive = false;
                        request2.UseBinary = true;
                        request2.KeepAlive = false;

                        FtpWebResponse response2 = (FtpWebResponse)request2.GetResponse();
                        StreamReader sr2 = new StreamReader(response2.GetResponseStream());

                        files_path.Clear();
                        string nameFile_path = sr2.ReadLine();
                        while (!string.IsNullOrEmpty(nameFile_path))
                        {
                            files_path.Add(nameFile_path);
                            nameFile_path = sr2.ReadLine();
                        }
                        sr2.Close();

                        chk_file_path = 1;
                        // chk_file becomes 1 as soon as any folder's month listing succeeds, even
                        // an empty one. In that case a zip with no entries is sent.
                        chk_file = 1;
                    }
                    catch
                    {

                    }
                    // Folders with no month listing, and any listing error, are skipped without an
                    // alert.
                    if (chk_file_path == 1)
                    {
                        for (int y = 0; y < files_path.Count; y++)
                        {
                            // All folders write into one local folder, so a file name found under
                            // two vendors ends up as whichever download ran last.
                            FTPDownload_PDF(FTP_URL + files_path[y].ToString().Trim(), obj_new.VDI_FTPDirSA + "/" + Session["ULogin"].ToString().Trim() + "/" + files_path[y].ToString().Trim());
                        }
                    }
                }

                if (chk_file == 1)
                {
                    // The zip name carries the period's start and end dates in yyMMdd form.
                    string fileName = "SAForm_" + GetEma_conv + "_to_" + GetEma_conv2 + ".zip";
                    FTPDownload_ZIP(obj_new.VDI_FTPDirSA + "/" + Session["ULogin"].ToString().Trim(), fileName);
                }
                else
                {
                    ShowMessage("ไม่พบข้อมูล", this.Page);
                }
            }
            catch
            {
                // Reached when the root listing fails or ULogin is missing from the session.
                ShowMessage("ไม่พบข้อมูล", this.Page);
            }
        }

        /// <summary>
        /// Picks the FTP user from the trimmed SITE_LOGIN value. The values 1001 to 1005 map to
        /// their own fields, and any other value falls through to the 1006 field. A missing
        /// SITE_LOGIN throws on ToString, and the callers' catch blocks absorb it.
        /// </summary>
        private string FTP_User_Login()
        {
            string User_FTP = "";
            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                User_FTP = obj_new.FTP_User_1001;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                User_FTP = obj_new.FTP_User_1002;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                User_FTP = obj_new.FTP_User_1003;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                User_FTP = obj_new.FTP_User_1004;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                User_FTP = obj_new.FTP_User_1005;
            else
                User_FTP = obj_new.FTP_User_1006;

            return User_FTP;
        }
        /// <summary>
        /// Uses the same site mapping as FTP_User_Login, so the user name and password always come
        /// from the same site entry.
        /// </summary>
        private string FTP_Pass_Login()
        {
            string Pass_FTP = "";
            if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0)
                Pass_FTP = obj_new.FTP_Pass_1001;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0)
                Pass_FTP = obj_new.FTP_Pass_1002;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0)
                Pass_FTP = obj_new.FTP_Pass_1003;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0)
                Pass_FTP = obj_new.FTP_Pass_1004;
            else if (String.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0)
                Pass_FTP = obj_new.FTP_Pass_1005;
            else
                Pass_FTP = obj_new.FTP_Pass_1006;

            return Pass_FTP;
        }
    }
}
