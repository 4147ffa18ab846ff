/*
 * Lets a logged-in user of level 1, 2 or 3 with type P download SA form files from an FTP server
 * as one zip, either for a single vendor or for every vendor folder. Page_Load checks the session
 * and fills the period list once. Both buttons read the chosen period from ddl1, empty a work
 * folder with CreateDirForSaveFTP, pull each remote file into it with FTPDownload_PDF, and stream
 * that folder to the browser through FTPDownload_ZIP. The zip is written straight into the
 * response, which is then ended, so none of the page follows it. Listings mostly use a per-site
 * FTP account picked from SITE_LOGIN, while file downloads use the shared account in obj_new.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.IO;
using System.Data.OleDb;
using System.DirectoryServices.Protocols;
using SAP.Middleware.Connector;
using System.Net;
namespace edicenter
{
    public partial class download_sa : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies every FTP root, local work folder and FTP account used below; each handler
        /// reads these members directly.
        /// </summary>
        Function obj_new = new Function();

        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();
        public System.Collections.ArrayList valueTB = new System.Collections.ArrayList();
        public System.Collections.ArrayList valueSH = new System.Collections.ArrayList();
        public int cntTB = 0;
        public string flagFunc = "";
        public int bfUpAll = 0;//Check back for upload all
        private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        RfcConfigParameters rfc = new RfcConfigParameters();
        /// <summary>
        /// Runs on every request. A missing session key makes a ToString call throw, and the catch
        /// sends the user to Default.aspx. Only the three level values with type P reach InitDate;
        /// every other combination is redirected.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Arriving from anywhere but the main page or this page resets this page's session
                // keys. Setting the marker to download_sa afterwards keeps postbacks from
                // resetting them again.
                if (Session["session_flow"] != "main" && Session["session_flow"] != "download_sa")
                    ClearToPage();
                Session["session_flow"] = "download_sa";
                // Reading USNAME is what makes a session without it throw and be redirected by the
                // catch.
                string user_name = Session["USNAME"].ToString();
                if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P")//Vender
                {
                    InitDate();
                }
                else if (Session["LEVELS"].ToString() == "2" && Session["TYPES"].ToString() == "P")//Purchase
                {
                    InitDate();
                }
                else if (Session["LEVELS"].ToString() == "1" && Session["TYPES"].ToString() == "P")//MRP
                {
                    InitDate();
                }
                else
                {
                    Response.Redirect("Default.aspx");
                }//if else
            }
            catch { Response.Redirect("Default.aspx"); }
        }//Form_Load event
        //Clear Session
        private void ClearToPage()
        {
            // VENDER must exist in the session, because ToString on a missing key throws and
            // Page_Load's catch then redirects. The same holds for SearchMRP, SearchPlant and
            // id_plant below, whose checks keep any value they already have.
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";
            Session["id_user"] = Session["VENDER"].ToString();//id_user
            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";
            if (string.IsNullOrEmpty(Session["SearchMRP"].ToString())) Session["SearchMRP"] = "";
            if (string.IsNullOrEmpty(Session["SearchPlant"].ToString())) Session["SearchPlant"] = "";
            if (string.IsNullOrEmpty(Session["id_plant"].ToString())) Session["id_plant"] = "";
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
        }//end ClearPage
        /// <summary>
        /// Registers an alert that runs when the page loads in the browser. The page type and the
        /// fixed key MessageBox identify the script, and ASP.NET ignores a second registration with
        /// the same pair. Within one request only the first message is shown, for example when
        /// several downloads fail.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
        }
        private void InitDate()
        {
            // Filling only on the first load keeps the user's selection across postbacks;
            // refilling would reset the selection before the button handlers read SelectedIndex.
            if (IsPostBack) return;
            string date = DateTime.Now.ToString("dd-MM-yyyy");
            // Month and year are cut from the dd-MM-yyyy text: characters 3-4 give the month and
            // 6-9 the year.
            int mounth = Convert.ToInt32(date.Substring(3, 2));
            int year = Convert.ToInt32(date.Substring(6, 4));
            int chkSY = 0; //ตัวแปรใช้ในการตรวจสอบ set year ที่จะใช้สำหรับ Start Date
            ddl1.Items.Clear();
            // Builds six periods, the current month first and then each earlier month. Each item
            // reads 25-MM-YYYY To DD-MM-YYYY, where DD is that month's last day. For current month
            // 2 of year Y, the items are months 02 and 01 of Y, then 12, 11, 10 and 09 of Y-1.
            for (int i = 0; i < 6; i++)
            {
                // The leading 0 keeps every item at 24 characters: 10 for the start, 4 for the
                // separator, 10 for the stop. The handlers' Substring(0, 10) and Substring(14, 10)
                // depend on this, and last days are always two digits.
                if (mounth < 10)
                {
                    string sSTR = "25-0" + mounth.ToString() + "-" + Convert.ToString(year - chkSY);
                    int cntDay = DateTime.DaysInMonth(year - chkSY, mounth);
                    string sSTP = cntDay + "-0" + mounth.ToString() + "-" + Convert.ToString(year - chkSY);
                    ddl1.Items.Add(sSTR + " To " + sSTP);
                }
                else
                {
                    string sSTR = "25-" + mounth.ToString() + "-" + Convert.ToString(year - chkSY);
                    int cntDay = DateTime.DaysInMonth(year - chkSY, mounth);
                    string sSTP = cntDay + "-" + mounth.ToString() + "-" + Convert.ToString(year - chkSY);

                    ddl1.Items.Add(sSTR + " To " + sSTP);
                }

                // After January the month wraps to 12 and the year offset becomes 1. Six steps can
                // wrap at most once, so the offset never needs to grow past 1.
                if (mounth == 1)
                {
                    chkSY = 1;
                    mounth = 12;
                }
                else
                {
                    mounth--;
                }
            }
        }       
        //ล้างโฟลเดอร์สำหรับัดเก็บไฟล์ของ ftp ก่อนทุกครั้ง(เพราะจะได้ไม่งง่าย)
        private void CreateDirForSaveFTP(string id)
        {
            //The id is a single folder name below the FTP save folders
            if (id != Path.GetFileName(id) || id == "." || id == "..")
                throw new ArgumentException("Invalid folder name.", "id");
            //Create Folder for Save File From FTP
            if (!Directory.Exists(obj_new.MRP_FTPDir1)) Directory.CreateDirectory(obj_new.MRP_FTPDir1);
            // The name check above keeps id from naming a path with separators or a parent folder,
            // so the deletes below stay inside the save roots.
            if (!Directory.Exists(obj_new.MRP_FTPDir2)) Directory.CreateDirectory(obj_new.MRP_FTPDir2);
            if (!Directory.Exists(obj_new.MRP_FTPDir3)) Directory.CreateDirectory(obj_new.MRP_FTPDir3);
            // Each id gets its own subfolder under MRP_FTPDir3 and MRP_FTPDirSA, and both are
            // emptied of files and nested folders. FTPDownload_ZIP zips every file in the folder,
            // so leftovers from an earlier request would otherwise end up in the new zip.
            if (!Directory.Exists(obj_new.MRP_FTPDir3 + "/" + id)) Directory.CreateDirectory(obj_new.MRP_FTPDir3 + "/" + id);
            DirectoryInfo directory = new DirectoryInfo(obj_new.MRP_FTPDir3 + "/" + id);
            foreach (FileInfo fil in directory.GetFiles())
            {
                fil.Delete();
            }
            foreach (DirectoryInfo dir in directory.GetDirectories())
            {
                dir.Delete(true);
            }

            if (!Directory.Exists(obj_new.MRP_FTPDirSA + "/" + id)) Directory.CreateDirectory(obj_new.MRP_FTPDirSA + "/" + id);
            directory = new DirectoryInfo(obj_new.MRP_FTPDirSA + "/" + id);
            foreach (FileInfo fil in directory.GetFiles())
            {
                fil.Delete();
            }
            foreach (DirectoryInfo dir in directory.GetDirectories())
            {
                dir.Delete(true);
            }
        }//end Create
        /// <summary>
        /// Downloads one vendor's files for the chosen period. The ID is tried twice: first without
        /// leading zeros using the site account, then, if that found nothing or threw, padded to
        /// ten digits using the shared account.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtVender.Text.Trim()))
            {
                int chkFT = 1;
                // The selected item splits into start 25-MM-YYYY and stop DD-MM-YYYY, and each is
                // rearranged to YYMMDD. For example, 25-07-20AB To 31-07-20AB gives AB0725 and
                // AB0731, which are used in the FTP path and the zip name.
                string strStart = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(0, 10);
                string strStop = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(14, 10);
                string getStart = strStart.Substring(8);
                getStart += strStart.Substring(3, 2);
                getStart += strStart.Substring(0, 2);
                string getStop = strStop.Substring(8);
                getStop += strStop.Substring(3, 2);
                getStop += strStop.Substring(0, 2);
                //Vender
                Session["id_vender"] = txtVender.Text.Trim();
                // Drops leading zeros only: checkz flips at the first non-zero character and stays
                // set. So 0001002 becomes 1002, and an all-zero ID becomes empty.
                char[] vd = Session["id_vender"].ToString().ToCharArray();
                string id_vd = "";
                int checkz = 0;
                for (int i = 0; i < vd.Length; i++)
                {
                    if (string.Compare(vd[i].ToString(), "0") != 0) checkz = 1;
                    if (checkz == 1) id_vd += vd[i].ToString();
                }
                try
                {
                    // The remote folder is the SA root, then the vendor, then 20YY, then MM, so
                    // the four-digit year is rebuilt from the two digits in getStart.
                    string ftpPath = obj_new.FTP_Path_SAForm + id_vd + "/20" + getStart.Substring(0, 2) + "/" + getStart.Substring(2, 2) + "/";
                    string USERNAME = FTP_User_Login();
                    string PASSWORD = FTP_Pass_Login();
                    FTPClient myFtp = new FTPClient(ftpPath, USERNAME, PASSWORD);
                    List<string> allFile = myFtp.DirectoryListing();
                    if (allFile.Count > 0)
                    {
                        CreateDirForSaveFTP(Session["id_vender"].ToString());
                        int te = 0;
                        for (int i = 0; i < allFile.Count; i++)
                        {
                            te = 1;
                            // Files go into the vendor's subfolder of MRP_FTPDir3 under their
                            // remote names. A failed file only raises an alert inside
                            // FTPDownload_PDF, so the loop continues and the zip holds whatever
                            // arrived.
                            FTPDownload_PDF(ftpPath + allFile[i].ToString().Trim(), obj_new.MRP_FTPDir3 + "/" + Session["id_vender"].ToString() + "/" + allFile[i].ToString().Trim());
                        }//end for

                        if (te != 0)
                        {
                            string zipFile = "SAForm_" + Session["id_vender"].ToString() + "_" + getStart + "_to_" + getStop + ".zip";
                            // FTPDownload_ZIP writes the zip as the response and ends it, so on
                            // success nothing after this call runs.
                            FTPDownload_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["id_vender"].ToString(), zipFile);
                        }
                        else
                        {
                            chkFT = 0;
                        }
                    }//Check All File
                    else
                    {
                        chkFT = 0;
                    }
                }
                catch { chkFT = 0; }

                // Second attempt: IDs shorter than ten characters are left-padded with zeros, so
                // 1002 becomes 0000001002; longer IDs are used as they are.
                if (chkFT == 0)
                {
                    while (id_vd.Length < 10)
                    {
                        id_vd = "0" + id_vd;
                    }
                    try
                    {
                        string ftpPath = obj_new.FTP_Path_SAForm + id_vd + "/20" + getStart.Substring(0, 2) + "/" + getStart.Substring(2, 2) + "/";
                        // This attempt lists the folder with the shared account instead of the
                        // site account.
                        FTPClient myFtp = new FTPClient(ftpPath, obj_new.FTP_User, obj_new.FTP_Pass);
                        List<string> allFile = myFtp.DirectoryListing();
                        if (allFile.Count > 0)
                        {
                            CreateDirForSaveFTP(Session["id_vender"].ToString());
                            int te = 0;
                            for (int i = 0; i < allFile.Count; i++)
                            {
                                te = 1;
                                FTPDownload_PDF(ftpPath + allFile[i].ToString().Trim(), obj_new.MRP_FTPDir3 + "/" + Session["id_vender"].ToString() + "/" + allFile[i].ToString().Trim());
                            }//end for

                            if (te != 0)
                            {
                                string zipFile = "SAForm_" + Session["id_vender"].ToString() + "_" + getStart + "_to_" + getStop + ".zip";
                                FTPDownload_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["id_vender"].ToString(), zipFile);
                            }
                            else
                            {
                                ShowMessage("ไม่พบข้อมูล", this.Page);
                            }
                        }//Check All File
                        else
                        {
                            ShowMessage("ไม่พบข้อมูล", this.Page);
                        }
                    }
                    catch { ShowMessage("ไม่พบข้อมูล", this.Page); }
                }
            }
            else
            {
                ShowMessage("กรุณาใส่ Vender ID", this.Page);
            }
        }//end click download One Vender
        //---------------FTP Download---------------
        //File name
        private void FTPDownload_PDF(string FTPFileName, string SaveToDir)
        {
            // Copies one remote file to SaveToDir, which is a full file path, not a folder.
            // Downloads always use the shared FTP account in passive, binary mode and close the
            // connection afterwards. Any failure becomes an alert and is not rethrown, so callers
            // go on with the next file.
            try
            {
                char[] vd = Session["id_vender"].ToString().ToCharArray();
                string id_vd = "";
                int checkz = 0;
                for (int i = 0; i < vd.Length; i++)
                {
                    if (string.Compare(vd[i].ToString(), "0") != 0) checkz = 1;
                    if (checkz == 1) id_vd += vd[i].ToString();
                }

                //File
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(FTPFileName);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.Credentials = new NetworkCredential(obj_new.FTP_User, obj_new.FTP_Pass);
                request.UsePassive = true;
                request.UseBinary = true;
                request.KeepAlive = false;
                // File.Create overwrites an existing file of the same name. The response is copied
                // in 32 KB chunks until Read returns 0 at the end of the stream.
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (FileStream writeStream = File.Create(SaveToDir))
                {
                int Length = 32768;
                Byte[] buffer = new Byte[Length];
                int bytesRead = responseStream.Read(buffer, 0, Length);
                while (bytesRead > 0)
                {
                    writeStream.Write(buffer, 0, bytesRead);
                    bytesRead = responseStream.Read(buffer, 0, Length);
                }
                writeStream.Close();
                responseStream.Close();
                response.Close();
                }
            }
            catch { ShowMessage("ไม่พบข้อมูล", this.Page); }
        }
        //HTTP Download -------------------
        private void FTPDownload_ZIP(string FTPDir, string zipFileName)
        {
            // Streams every file directly inside FTPDir to the browser as zipFileName; subfolders
            // are not included. The headers must be set before the first Flush sends them.
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);
            byte[] buffer = new byte[4096];
            ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(Response.OutputStream);
            // Level 3 on SharpZipLib's 0-9 scale gives lighter compression in exchange for speed.
            s.SetLevel(3);
            try
            {
                DirectoryInfo directory = new DirectoryInfo(FTPDir);
                foreach (FileInfo fil in directory.GetFiles())
                {
                    Stream fs = File.OpenRead(fil.FullName);
                    // CleanName turns the file name into a valid zip entry name, and the entry
                    // size is set up front from the file length.
                    var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(fil.Name));
                    entry.Size = fs.Length;
                    s.PutNextEntry(entry);
                    int count = fs.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        s.Write(buffer, 0, count);
                        count = fs.Read(buffer, 0, buffer.Length);
                        // If the browser disconnects, copying of the current file stops and the
                        // loop moves on to the next file. Flushing after each 4 KB chunk sends
                        // data as it is produced instead of buffering the whole zip.
                        if (!Response.IsClientConnected)
                        {
                            break;
                        }
                        Response.Flush();
                    }
                    fs.Close();
                }
                // Closing the zip stream writes the zip's closing directory. Response.End then
                // stops the request so the page's HTML is not appended to the download; it does so
                // by throwing ThreadAbortException, which the callers' catch blocks see.
                s.Close();
                Response.Flush();
                Response.End();
            }
            catch (Exception)
            {
                throw;
            }
        }//end FTP and Zip.
        protected void Button2_Click(object sender, EventArgs e)
        {
            // Downloads every vendor's files for the chosen month into one zip. MONTH and YEAR
            // come straight from the start date, so 25-07-20AB gives 07 and 20AB.
            string strStart = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(0, 10);
            string MONTH = strStart.Substring(3, 2);
            string YEAR = strStart.Substring(6, 4);

            string strStart1 = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(0, 10);
            string strStop1 = ddl1.Items[ddl1.SelectedIndex].ToString().Substring(14, 10);
            string getStart1 = strStart1.Substring(8);
            getStart1 += strStart1.Substring(3, 2);
            getStart1 += strStart1.Substring(0, 2);
            string getStop1 = strStop1.Substring(8);
            getStop1 += strStop1.Substring(3, 2);
            getStop1 += strStop1.Substring(0, 2);

            int chkFT = 0;
            try
            {
                FtpWebRequest request;
                // The root SA folder is listed with the shared account, and each line is taken as
                // a vendor folder name. Reading stops at the first empty line as well as at the
                // end of the listing.
                request = (FtpWebRequest)WebRequest.Create(obj_new.FTP_Path_SAForm);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(obj_new.FTP_User, obj_new.FTP_Pass);
                FtpWebResponse ListResponse = (FtpWebResponse)request.GetResponse();
                StreamReader rm = new StreamReader(ListResponse.GetResponseStream());
                // ---- create a list of filenames in the directry
                List<string> ListDir = new List<string>();
                string std = rm.ReadLine();
                while (!string.IsNullOrEmpty(std))
                {
                    ListDir.Add(std);
                    std = rm.ReadLine();
                }
                rm.Close();

                //Create Folder for Save File From FTP
                CreateDirForSaveFTP(Session["ULogin"].ToString().Trim());
                // The work folder is keyed by the login in ULogin, not by a vendor, and is emptied
                // once before this loop. Files from all vendors collect in one flat folder, so a
                // file name repeated across vendors keeps only the last download.
                for (int p = 0; p < ListDir.Count; p++)
                {
                    int chkGT1 = 0;
                    List<string> ListFile = new List<string>();
                    string FTPAll = obj_new.FTP_Path_SAForm + ListDir[p].ToString().Trim() + "/" + YEAR + "/" + MONTH + "/";
                    // Each vendor folder is listed with the site account in active mode. A
                    // failure, such as a vendor without that month, is swallowed and that vendor
                    // is skipped.
                    try
                    {
                        FtpWebRequest request1;
                        request1 = (FtpWebRequest)WebRequest.Create(FTPAll);
                        request1.Method = WebRequestMethods.Ftp.ListDirectory;
                        string USERNAME = FTP_User_Login();
                        string PASSWORD = FTP_Pass_Login();
                        request1.Credentials = new NetworkCredential(USERNAME, PASSWORD);
                        request1.UsePassive = false;
                        request1.UseBinary = true;
                        request1.KeepAlive = false;
                        FtpWebResponse ListResponse1 = (FtpWebResponse)request1.GetResponse();
                        StreamReader rm1 = new StreamReader(ListResponse1.GetResponseStream());
                        // ---- create a list of filenames in the directry+
                        ListFile.Clear();
                        string mid = rm1.ReadLine();
                        while (!string.IsNullOrEmpty(mid))
                        {
                            ListFile.Add(mid);
                            mid = rm1.ReadLine();
                        }
                        rm1.Close();
                        chkGT1 = 1;
                        // chkFT is set once any vendor's listing succeeds, even an empty one, so
                        // the zip is sent, possibly with no entries, whenever at least one month
                        // folder was listed.
                        chkFT = 1;
                    }
                    catch { }
                    if (chkGT1 == 1)
                    {
                        for (int u = 0; u < ListFile.Count; u++)
                        {
                            FTPDownload_PDF(FTPAll + ListFile[u].ToString().Trim(), obj_new.MRP_FTPDirSA + "/" + Session["ULogin"].ToString().Trim() + "/" + ListFile[u].ToString().Trim());
                        }//end for
                    }
                }
                if (chkFT == 1)
                {
                    // The zip name carries only the period, for example
                    // SAForm_AB0725_to_AB0731.zip.
                    string zipFile = "SAForm_" + getStart1 + "_to_" + getStop1 + ".zip";
                    FTPDownload_ZIP(obj_new.MRP_FTPDirSA + "/" + Session["ULogin"].ToString().Trim(), zipFile);
                }
                else
                {
                    ShowMessage("ไม่พบข้อมูล", this.Page);
                }
            }
            catch { ShowMessage("ไม่พบข้อมูล", this.Page); }
        }
        /// <summary>
        /// Picks the FTP user for the site code in SITE_LOGIN: 1001 to 1005 map to their own
        /// accounts, and any other value, empty included, falls to the 1006 account. A missing
        /// SITE_LOGIN throws. The mapping must match FTP_Pass_Login so that user and password
        /// belong to the same account.
        /// </summary>
        private string FTP_User_Login()
        {
            string USERNAME = "";
            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) USERNAME = obj_new.FTP_User_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) USERNAME = obj_new.FTP_User_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) USERNAME = obj_new.FTP_User_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) USERNAME = obj_new.FTP_User_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) USERNAME = obj_new.FTP_User_1005;
            else USERNAME = obj_new.FTP_User_1006;
            return USERNAME;
        }//end FTP_User_Login
        /// <summary>
        /// Uses the same site mapping as FTP_User_Login; callers use the two together to build one
        /// credential pair.
        /// </summary>
        private string FTP_Pass_Login()
        {
            string PASSWORD = "";
            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) PASSWORD = obj_new.FTP_Pass_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) PASSWORD = obj_new.FTP_Pass_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) PASSWORD = obj_new.FTP_Pass_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) PASSWORD = obj_new.FTP_Pass_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) PASSWORD = obj_new.FTP_Pass_1005;
            else PASSWORD = obj_new.FTP_Pass_1006;
            return PASSWORD;
        }//end FTP_Pass_Login
    }//end
}
