/*
 * Builds a per-user Excel delivery plan for the vendor, MRP user, plant and scheduling agreement
 * shown on the page, then streams it to the browser as an attachment. A fresh copy of the
 * ~/Plan.xlsx template is placed under FormatA/<login>. Contact details and a send count are read
 * from two SQL Server databases. The records returned by SearchData are grouped per material and
 * written cell by cell through OleDb UPDATE statements, while the cells that need a colour are
 * collected as row/column pairs. After the OleDb connection closes, Excel interop reopens the same
 * file, paints those cells, saves it and sends it.
 */
using System.Data.OleDb;

namespace edicenter
{
  
    public partial class plan_upload_item : System.Web.UI.Page
    {
        public string ExcelLoadA1()
        {
            try
            {
                // The template path is resolved once here; every request copies from it, so the
                // per-user working file always starts from the unfilled layout.
                string strPathMap = Server.MapPath("~/Plan.xlsx");
                string strPath = "FormatA";
                // FormatA is the root folder for all per-user working copies and is created on
                // first use if it is missing.
                if (!System.IO.Directory.Exists(Server.MapPath("~/" + strPath + "/")))
                {
                    System.IO.Directory.CreateDirectory(Server.MapPath("~/" + strPath + "/"));
                }
                // The per-user folder is named after the trimmed session login. If
                // Session["ULogin"] is absent, ToString throws and the catch at the end returns an
                // empty string without producing a file.
                string strPath2 = strPath + "/" + (Session["ULogin"].ToString()).Trim();
                string strFile = "Plan.xlsx";
                if (!System.IO.Directory.Exists(Server.MapPath("~/" + strPath2 + "/")))
                {
                    System.IO.Directory.CreateDirectory(Server.MapPath("~/" + strPath2 + "/"));
                }
                // Both branches end the same way: the user's Plan.xlsx is replaced by a fresh
                // template copy, so values or colours from an earlier download never carry over.
                // The delete is needed because File.Copy without the overwrite flag throws when
                // the target already exists.
                if (!System.IO.File.Exists(Server.MapPath("~/" + strPath2 + "/" + strFile)))
                {
                    System.IO.File.Copy(strPathMap, Server.MapPath("~/" + strPath2 + "/" + strFile));
                }
                else
                {
                    System.IO.File.Delete(Server.MapPath("~/" + strPath2 + "/" + strFile));
                    System.IO.File.Copy(strPathMap, Server.MapPath("~/" + strPath2 + "/" + strFile));
                }
                // function_str holds the physical path of the working copy and is the value
                // returned after a successful run.
                string function_str = Server.MapPath("~/" + strPath2 + "/" + strFile);
                string strmobile = "";
                string stremail = "";
                // First database connection, built from obj_new.str_con(). It serves three lookups
                // in turn (user contact, vendor mail, send history) and stays open until the last
                // one, so each reader has to be closed before the next command runs on the same
                // connection.
                System.Data.SqlClient.SqlConnection objConnM = new System.Data.SqlClient.SqlConnection(obj_new.str_con());
                objConnM.Open();
                string stractive = "SELECT mobile,email_new FROM tb_useracess WHERE user_name = @user_name ";
                System.Data.SqlClient.SqlCommand objCommandA = new System.Data.SqlClient.SqlCommand(stractive, objConnM);
                // The user key is the trimmed MRP code, the letter P, then the trimmed plant code;
                // MRP "M1" with plant "20" gives "M1P20". The send-history query further down
                // joins the same two parts with ":P" instead, so the two tables are keyed
                // differently.
                objCommandA.Parameters.AddWithValue("@user_name", (lblMRP.Text).Trim() + "P" + (lblPlant.Text).Trim());
                System.Data.SqlClient.SqlDataReader objReaderA = objCommandA.ExecuteReader();
                System.Collections.ArrayList arrRead1A = new System.Collections.ArrayList();
                // Every returned row appends two entries, mobile then email, so the list holds
                // pairs in that order.
                while (objReaderA.Read())
                {
                    arrRead1A.Add(objReaderA[0].ToString().Trim());
                    arrRead1A.Add(objReaderA[1].ToString().Trim());
                }
                objReaderA.Close();
                // With several matching rows only the first pair counts. With no rows both strings
                // stay empty, and an empty email is later written to the sheet as is.
                if (arrRead1A.Count > 0)
                {
                    strmobile = arrRead1A[0].ToString();
                    stremail = arrRead1A[1].ToString();
                }
                string strmail = "";
                // The vendor mail is looked up by the trimmed vendor code label; only the first
                // row's value is kept, and it is later written to cell Y4.
                stractive = "SELECT mail FROM tb_user_vender WHERE vendor_sap = @vendor_sap ";
                System.Data.SqlClient.SqlCommand objCommandA4 = new System.Data.SqlClient.SqlCommand(stractive, objConnM);
                objCommandA4.Parameters.AddWithValue("@vendor_sap", (lblVender.Text).Trim());
                System.Data.SqlClient.SqlDataReader objReaderA4 = objCommandA4.ExecuteReader();
                System.Collections.ArrayList arrRead1A4 = new System.Collections.ArrayList();
                while (objReaderA4.Read())
                {
                    arrRead1A4.Add(objReaderA4[0].ToString().Trim());
                }
                objReaderA4.Close();
                if (arrRead1A4.Count > 0)
                {
                    strmail = arrRead1A4[0].ToString().Trim();
                }
            
                string strCount = "";
                // Characters 3–4 of the trimmed from-date label, which in a dd/MM/yyyy value are
                // the two month digits. The same two-digit month is bound to both the dateFrm and
                // the dateTo parameter.
                string checkMonth = (lblDateFrm.Text).Trim().Substring(3, 2);
                // Counts earlier send records that match vendor, month, MRP user, event flag and
                // agreement number; the count ends up in cell AO7 of the sheet.
                stractive = "SELECT * FROM tb_mrp_sendmail_vender WHERE vender_id = @vender_id AND dateFrm = @dateFrm AND dateTo = @dateTo AND mrp_user = @mrp_user AND eventF = @eventF AND sa_no = @sa_no ORDER BY dateTo";
                System.Data.SqlClient.SqlCommand objCommand1 = new System.Data.SqlClient.SqlCommand(stractive, objConnM);
                objCommand1.Parameters.AddWithValue("@vender_id", (lblVender.Text).Trim());
                objCommand1.Parameters.AddWithValue("@dateFrm", checkMonth);
                objCommand1.Parameters.AddWithValue("@dateTo", checkMonth);
                // The MRP user is stored here as MRP code, ":P", plant code, e.g. "M1:P20".
                objCommand1.Parameters.AddWithValue("@mrp_user", (lblMRP.Text).Trim() + ":P" + (lblPlant.Text).Trim());
                // Session["event_f"] must be set; a missing key makes ToString throw, and the
                // method then returns an empty string.
                objCommand1.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                objCommand1.Parameters.AddWithValue("@sa_no", (lblSANo.Text).Trim());
                System.Data.SqlClient.SqlDataReader objReader1 = objCommand1.ExecuteReader();
                System.Collections.ArrayList arrRead1 = new System.Collections.ArrayList();
                while (objReader1.Read())
                {
                    // Each row contributes its first eight columns, so the list length is always
                    // eight times the row count. A table with fewer than eight columns would throw
                    // here.
                    for (int i = 0; i < 8; i++)
                    {
                        arrRead1.Add(objReader1[i].ToString().Trim());
                    }
                }
                objReader1.Close();
                // The first connection is closed once all three lookups on it are done; the
                // telephone lookup below uses a separate connection.
                objConnM.Close();
                if (arrRead1.Count > 0)
                {
                    int cs = 0;
                    // The loop only counts rows: with 3 matching rows the list holds 24 entries,
                    // 24 / 8 = 3 iterations, so strCount becomes "3". No rows gives "0".
                    for (int m = 0; m < arrRead1.Count / 8; m++)
                    {
                        cs++;
                    }
                    strCount = cs.ToString();
                }
                else
                {
                    strCount = "0";
                }
                // Second database, taken from the VenderProfile connection string in
                // configuration; it supplies the vendor telephone number.
                string connstrm = System.Configuration.ConfigurationManager.ConnectionStrings["VenderProfile"].ConnectionString;
                System.Data.SqlClient.SqlConnection objConnMail = new System.Data.SqlClient.SqlConnection(connstrm);
                objConnMail.Open();
                string strvcTel1 = "";
                string idCodexx = "";
                // Strips leading zeros from the vendor code before matching VID2. Once the first
                // character other than "0" is seen, chk becomes 1 and that character and every
                // later one, zeros included, are kept. "000120" becomes "120", and a code made
                // only of zeros gives an empty string.
                char[] arrays = (lblVender.Text).Trim().ToCharArray();
                int chk = 0;
                for (int m = 0; m < arrays.Length; m++)
                {
                    if (string.Compare(arrays[m].ToString(), "0") != 0 && chk == 0)
                    {
                        chk = 1;
                    }
                    if (chk == 1)
                    {
                        idCodexx = idCodexx + arrays[m].ToString();
                    }
                }
                stractive = "SELECT VCTel1 FROM tb_vender WHERE VID2 = @VID2 ";
                System.Data.SqlClient.SqlCommand objCommandAMM = new System.Data.SqlClient.SqlCommand(stractive, objConnMail);
                objCommandAMM.Parameters.AddWithValue("@VID2", idCodexx);
                // Only the first VCTel1 value is used; with no row strvcTel1 stays empty. The
                // value is later written to cell Y3.
                System.Data.SqlClient.SqlDataReader objReaderAMM = objCommandAMM.ExecuteReader();
                System.Collections.ArrayList arrRead1AMM = new System.Collections.ArrayList();
                while (objReaderAMM.Read())
                {
                    arrRead1AMM.Add(objReaderAMM[0].ToString().Trim());
                }
                objReaderAMM.Close();
                objConnMail.Close();
                if (arrRead1AMM.Count > 0)
                {
                    strvcTel1 = arrRead1AMM[0].ToString().Trim();
                }
                // The configured Excel connection string is a format string: {0} receives the
                // working-copy path and {1} receives "No". Every UPDATE below treats one cell as a
                // one-cell range and sets its single column, F1.
                string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Excel07ConString"].ConnectionString;
                string FileName = Server.MapPath("~/" + strPath2 + "/Plan.xlsx");
                connectionString = string.Format(connectionString, FileName, "No");
                System.Data.OleDb.OleDbConnection objAccessConn = new System.Data.OleDb.OleDbConnection(connectionString);
                // Sheet column letters. Indexes 0–4 (C–G) hold the material details. Index 4 + day
                // maps a day of month to its column, so day 1 is H, day 28 is AI and day 31 is AL.
                // Indexes 36–39 are AM–AP; the code also addresses those four by letter for the
                // current-month total and the three following months.
                string[] arrField = {"C","D","E","F","G","H","I","J",
                                     "K","L","M","N","O","P","Q","R",
                                     "S","T","U","V","W","X","Y","Z",
                                     "AA","AB","AC","AD","AE","AF","AG","AH","AI","AJ","AK","AL","AM","AN","AO","AP"};
                // Reference month for the whole sheet: two digits taken from characters 3–4 of
                // Session["dateStr"]. It must be "01"–"12" for the month arithmetic below to work.
                string strMonth = (Session["dateStr"].ToString()).Trim().Substring(3, 2);
                string strMonth1 = "";
                string strMonth2 = "";
                string strMonth3 = "";
                // strMonth1–3 are the next three months as two-digit strings, wrapping from "12"
                // to "01": for "11" they become "12", "01" and "02". Single-digit results get a
                // leading "0" so they compare equal to the MM part of yyyy-MM-dd dates.
                if (string.Compare(strMonth, "12") == 0) strMonth1 = "01"; else
                {
                    strMonth1 = System.Convert.ToString(System.Convert.ToInt32(strMonth) + 1);
                    if (strMonth1.Length == 1) strMonth1 = "0" + strMonth1;
                }
                if (string.Compare(strMonth1, "12") == 0) strMonth2 = "01"; else
                {
                    strMonth2 = System.Convert.ToString(System.Convert.ToInt32(strMonth1) + 1);
                    if (strMonth2.Length == 1) strMonth2 = "0" + strMonth2;
                }
                if (string.Compare(strMonth2, "12") == 0) strMonth3 = "01"; else
                {
                    strMonth3 = System.Convert.ToString(System.Convert.ToInt32(strMonth2) + 1);
                    if (strMonth3.Length == 1) strMonth3 = "0" + strMonth3;
                }
                // นับจำนวนรวม (ที่ต้องส่ง)
                int sBox1 = 0;
                int sBox2 = 0;
                int sBox3 = 0;
                // SearchData returns a flat list with ten entries per record. By how the code uses
                // them, offset 4 is a quantity, offset 5 a date in yyyy-MM-dd form, offset 6 a
                // second date that may be empty, and offset 9 a status code compared with U1, U2
                // and U3.
                System.Collections.ArrayList arrOneN = new System.Collections.ArrayList();
                arrOneN = SearchData();
                // Five lists of (row, column) pairs are filled while the quantities are written
                // and applied as cell colours after the OleDb pass. List 1 is yellow (U1), list 2
                // is medium purple (U2), list 3 is red (U3), and list 4 is gray (other codes).
                // List 5 is pink, used for U1/U2 entries whose date check fails.
                System.Collections.ArrayList arrLegend1 = new System.Collections.ArrayList();
                System.Collections.ArrayList arrLegend2 = new System.Collections.ArrayList();
                System.Collections.ArrayList arrLegend3 = new System.Collections.ArrayList();
                System.Collections.ArrayList arrLegend4 = new System.Collections.ArrayList();
                System.Collections.ArrayList arrLegend5 = new System.Collections.ArrayList();
                // The fill block runs only for event flags FA, F1 and F2. For any other flag the
                // untouched template copy is still opened in Excel, saved and sent.
                if (!(Session["event_f"] != "FA" && Session["event_f"] != "F1") || Session["event_f"] == "F2")
                {
                    System.Collections.ArrayList arrMonth1 = new System.Collections.ArrayList();
                    System.Collections.ArrayList arrMonth2 = new System.Collections.ArrayList();
                    int sbx1 = 0;
                    int sbx2 = 0;
                    int sbx3 = 0;
                    int sbx4 = 0;
                    string chkMcode = "";
                    // Selection pass over the SearchData records. A record is kept when its date
                    // or its second date falls in the reference month or one of the next three.
                    // Checks run in month order, so the first matching test decides the branch,
                    // but every branch stores the record the same way.
                    for (int i = 0; i < (arrOneN.Count / 10); i++)
                    {
                        //   1     2    3      4      5      6     7        8          9         10 <= R.No.
                        //Material,Unit,Plant,QtyPack,eDate,Month,eventDate,OrderItem,VendorCode,Unit
                        if (string.Compare(strMonth, (arrOneN[sbx4 + 5].ToString()).Substring(5, 2)) == 0)
                        {
                            // A material opens a new sheet row only when it differs from the
                            // previous kept record's material. Records are therefore expected to
                            // arrive grouped by material; a material that reappears after another
                            // one gets a second row.
                            if (string.Compare(chkMcode, arrOneN[sbx4].ToString()) != 0)
                            {
                                chkMcode = arrOneN[sbx4].ToString();
                                arrMonth1.Add(arrOneN[sbx4].ToString()); // Material
                                arrMonth1.Add(arrOneN[sbx4 + 2].ToString()); // Plant
                                arrMonth1.Add(arrOneN[sbx4 + 1].ToString()); // Unit
                                arrMonth1.Add(arrOneN[sbx4 + 3].ToString()); // QtyPack
                                arrMonth1.Add(arrOneN[sbx4 + 7].ToString()); // OrderItem
                                arrMonth1.Add(arrOneN[sbx4 + 8].ToString()); // VendorCode
                            }
                            // Every kept record also goes to arrMonth2 as five entries: material,
                            // quantity, date, second date and status code. This is the order later
                            // read at offsets 0–4.
                            arrMonth2.Add(arrOneN[sbx4].ToString()); // Material
                            arrMonth2.Add(arrOneN[sbx4 + 4].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 5].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 6].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 9].ToString()); // Unit
                        }
                        else if (string.Compare(strMonth, (arrOneN[sbx4 + 6].ToString()).PadRight(7).Substring(5, 2)) == 0)
                        {
                            if (string.Compare(chkMcode, arrOneN[sbx4].ToString()) != 0)
                            {
                                chkMcode = arrOneN[sbx4].ToString();
                                arrMonth1.Add(arrOneN[sbx4].ToString()); // Material
                                arrMonth1.Add(arrOneN[sbx4 + 2].ToString()); // Plant
                                arrMonth1.Add(arrOneN[sbx4 + 1].ToString()); // Unit
                                arrMonth1.Add(arrOneN[sbx4 + 3].ToString()); // QtyPack
                                arrMonth1.Add(arrOneN[sbx4 + 7].ToString()); // OrderItem
                                arrMonth1.Add(arrOneN[sbx4 + 8].ToString()); // VendorCode
                            }
                            arrMonth2.Add(arrOneN[sbx4].ToString()); // Material
                            arrMonth2.Add(arrOneN[sbx4 + 4].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 5].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 6].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 9].ToString()); // Unit
                        }
                        else if (string.Compare(strMonth1, (arrOneN[sbx4 + 5].ToString()).Substring(5, 2)) == 0)
                        {
                            if (string.Compare(chkMcode, arrOneN[sbx4].ToString()) != 0)
                            {
                                chkMcode = arrOneN[sbx4].ToString();
                                arrMonth1.Add(arrOneN[sbx4].ToString()); // Material
                                arrMonth1.Add(arrOneN[sbx4 + 2].ToString()); // Plant
                                arrMonth1.Add(arrOneN[sbx4 + 1].ToString()); // Unit
                                arrMonth1.Add(arrOneN[sbx4 + 3].ToString()); // QtyPack
                                arrMonth1.Add(arrOneN[sbx4 + 7].ToString()); // OrderItem
                                arrMonth1.Add(arrOneN[sbx4 + 8].ToString()); // VendorCode
                            }
                            arrMonth2.Add(arrOneN[sbx4].ToString()); // Material
                            arrMonth2.Add(arrOneN[sbx4 + 4].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 5].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 6].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 9].ToString()); // Unit
                        }
                        else if (string.Compare(strMonth1, (arrOneN[sbx4 + 6].ToString()).PadRight(7).Substring(5, 2)) == 0)
                        {
                            if (string.Compare(chkMcode, arrOneN[sbx4].ToString()) != 0)
                            {
                                chkMcode = arrOneN[sbx4].ToString();
                                arrMonth1.Add(arrOneN[sbx4].ToString()); // Material
                                arrMonth1.Add(arrOneN[sbx4 + 2].ToString()); // Plant
                                arrMonth1.Add(arrOneN[sbx4 + 1].ToString()); // Unit
                                arrMonth1.Add(arrOneN[sbx4 + 3].ToString()); // QtyPack
                                arrMonth1.Add(arrOneN[sbx4 + 7].ToString()); // OrderItem
                                arrMonth1.Add(arrOneN[sbx4 + 8].ToString()); // VendorCode
                            }
                            arrMonth2.Add(arrOneN[sbx4].ToString()); // Material
                            arrMonth2.Add(arrOneN[sbx4 + 4].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 5].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 6].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 9].ToString()); // Unit
                        }
                        else if (string.Compare(strMonth2, (arrOneN[sbx4 + 5].ToString()).Substring(5, 2)) == 0)
                        {
                            if (string.Compare(chkMcode, arrOneN[sbx4].ToString()) != 0)
                            {
                                chkMcode = arrOneN[sbx4].ToString();
                                arrMonth1.Add(arrOneN[sbx4].ToString()); // Material
                                arrMonth1.Add(arrOneN[sbx4 + 2].ToString()); // Plant
                                arrMonth1.Add(arrOneN[sbx4 + 1].ToString()); // Unit
                                arrMonth1.Add(arrOneN[sbx4 + 3].ToString()); // QtyPack
                                arrMonth1.Add(arrOneN[sbx4 + 7].ToString()); // OrderItem
                                arrMonth1.Add(arrOneN[sbx4 + 8].ToString()); // VendorCode
                            }
                            arrMonth2.Add(arrOneN[sbx4].ToString()); // Material
                            arrMonth2.Add(arrOneN[sbx4 + 4].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 5].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 6].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 9].ToString()); // Unit
                        }
                        else if (string.Compare(strMonth2, (arrOneN[sbx4 + 6].ToString()).PadRight(7).Substring(5, 2)) == 0)
                        {
                            if (string.Compare(chkMcode, arrOneN[sbx4].ToString()) != 0)
                            {
                                chkMcode = arrOneN[sbx4].ToString();
                                arrMonth1.Add(arrOneN[sbx4].ToString()); // Material
                                arrMonth1.Add(arrOneN[sbx4 + 2].ToString()); // Plant
                                arrMonth1.Add(arrOneN[sbx4 + 1].ToString()); // Unit
                                arrMonth1.Add(arrOneN[sbx4 + 3].ToString()); // QtyPack
                                arrMonth1.Add(arrOneN[sbx4 + 7].ToString()); // OrderItem
                                arrMonth1.Add(arrOneN[sbx4 + 8].ToString()); // VendorCode
                            }
                            arrMonth2.Add(arrOneN[sbx4].ToString()); // Material
                            arrMonth2.Add(arrOneN[sbx4 + 4].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 5].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 6].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 9].ToString()); // Unit
                        }
                        else if (string.Compare(strMonth3, (arrOneN[sbx4 + 5].ToString()).Substring(5, 2)) == 0)
                        {
                            if (string.Compare(chkMcode, arrOneN[sbx4].ToString()) != 0)
                            {
                                chkMcode = arrOneN[sbx4].ToString();
                                arrMonth1.Add(arrOneN[sbx4].ToString()); // Material
                                arrMonth1.Add(arrOneN[sbx4 + 2].ToString()); // Plant
                                arrMonth1.Add(arrOneN[sbx4 + 1].ToString()); // Unit
                                arrMonth1.Add(arrOneN[sbx4 + 3].ToString()); // QtyPack
                                arrMonth1.Add(arrOneN[sbx4 + 7].ToString()); // OrderItem
                                arrMonth1.Add(arrOneN[sbx4 + 8].ToString()); // VendorCode
                            }
                            arrMonth2.Add(arrOneN[sbx4].ToString()); // Material
                            arrMonth2.Add(arrOneN[sbx4 + 4].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 5].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 6].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 9].ToString()); // Unit
                        }
                        else if (string.Compare(strMonth3, (arrOneN[sbx4 + 6].ToString()).PadRight(7).Substring(5, 2)) == 0)
                        {
                            if (string.Compare(chkMcode, arrOneN[sbx4].ToString()) != 0)
                            {
                                chkMcode = arrOneN[sbx4].ToString();
                                arrMonth1.Add(arrOneN[sbx4].ToString()); // Material
                                arrMonth1.Add(arrOneN[sbx4 + 2].ToString()); // Plant
                                arrMonth1.Add(arrOneN[sbx4 + 1].ToString()); // Unit
                                arrMonth1.Add(arrOneN[sbx4 + 3].ToString()); // QtyPack
                                arrMonth1.Add(arrOneN[sbx4 + 7].ToString()); // OrderItem
                                arrMonth1.Add(arrOneN[sbx4 + 8].ToString()); // VendorCode
                            }
                            arrMonth2.Add(arrOneN[sbx4].ToString()); // Material
                            arrMonth2.Add(arrOneN[sbx4 + 4].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 5].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 6].ToString());
                            arrMonth2.Add(arrOneN[sbx4 + 9].ToString()); // Unit
                        }
                        // Advances to the next ten-entry record. The same variable is reset to 0
                        // afterwards and reused as the six-entry cursor into arrMonth1.
                        sbx4 = sbx4 + 10;
                    }
                    sbx4 = 0;
                    int ssbx4 = 0;
                    // The workbook connection is opened only after all database work. It stays
                    // open for every UPDATE until the fill block ends.
                    objAccessConn.Open();
                    // B2 receives a fixed text first, but the short plant name is written to B2
                    // further down, and that later value is what remains in the file.
                    OleDbCommand oCmd1 = new OleDbCommand("UPDATE [Plan$B2:B2] SET F1 = 'Northwind Co., Ltd. (Plant xxx)'", objAccessConn);
                    oCmd1.ExecuteNonQuery();
                    // Month and year of the reference date (characters 3–4, and from character 6
                    // on) give the length of the month. An invalid month makes DaysInMonth throw,
                    // and the method returns an empty string.
                    int month__1 = System.Convert.ToInt16(Session["dateStr"].ToString().Trim().Substring(3, 2));
                    int year__1 = System.Convert.ToInt16(Session["dateStr"].ToString().Trim().Substring(6));
                    int days__1 = System.DateTime.DaysInMonth(year__1, month__1);
                    // Fills the day-number headers for days 28–31 in row 9 to match the month
                    // length. 28 days gives 1 and writes only AI9. 29 days gives 2 (AI9, AJ9) and
                    // 30 days gives 3 (through AK9). 31 days falls to the last branch and writes
                    // AI9 through AL9.
                    int mdate_1 = days__1 - 27;
                    if (mdate_1 == 1)
                    {
                        OleDbCommand oCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                    }
                    else if (mdate_1 == 2)
                    {
                        OleDbCommand oCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AJ9:AJ9] SET F1 = '29'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                    }
                    else if (mdate_1 == 3)
                    {
                        OleDbCommand oCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AJ9:AJ9] SET F1 = '29'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AK9:AK9] SET F1 = '30'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                    }
                    else
                    {
                        OleDbCommand oCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AJ9:AJ9] SET F1 = '29'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AK9:AK9] SET F1 = '30'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AL9:AL9] SET F1 = '31'", objAccessConn);
                        oCmd.ExecuteNonQuery();
                    }
                    // --
                    int imonth11 = System.Convert.ToInt32(Session["dateStr"].ToString().Trim().Substring(3, 2));
                    int iyear11 = System.Convert.ToInt32(Session["dateStr"].ToString().Trim().Substring(6));
                    // Row 10 gets a weekday name from obj_new.DayName for each day of the month,
                    // from H10 for day 1 to the month's last day. arrField[5 + (m - 1)] is the
                    // same column as arrField[4 + m], which is used for that day's quantities.
                    for (int m = 1; m <= days__1; m++)
                    {
                        string strdayn = obj_new.DayName(m, imonth11, iyear11); // วัน อาทิตย์ - เสาร์
                        string strsql1 = "UPDATE [Plan$" + arrField[5 + (m - 1)] + "10:" + arrField[5 + (m - 1)] + "10] SET F1 = '" + strdayn + "'";
                        OleDbCommand oCmd = new OleDbCommand(strsql1, objAccessConn);
                        oCmd.ExecuteNonQuery();
                    }
                    // obj_new.MonthName with the reference month and year fills H7. The headers
                    // for the following months are built below.
                    string monthn1 = obj_new.MonthName(1, imonth11, iyear11); // เดือน ภาษาไทย (H7)
                    oCmd1 = new OleDbCommand("UPDATE [Plan$H7:H7] SET F1 = '" + monthn1 + "'", objAccessConn);
                    oCmd1.ExecuteNonQuery();
                    int x11 = 0;
                    int x22 = 0;
                    int x33 = 0;
                    int x44 = 0;
                    int x55 = 0;
                    int x66 = 0;
                    // Computes the three following months with a year carry for the headers AN10,
                    // AO10 and AP10, which sit above the totals columns AN–AP. For month 11 of
                    // year Y this gives 12/Y, 1/Y+1 and 2/Y+1.
                    if (imonth11 == 12)
                    {
                        x11 = 1;
                        x44 = iyear11 + 1;
                    }
                    else
                    {
                        x11 = imonth11 + 1;
                        x44 = iyear11;
                    }
                    string monthn2 = obj_new.MonthName(1, x11, x44); // เดือน ภาษาไทย
                    oCmd1 = new OleDbCommand("UPDATE [Plan$AN10:AN10] SET F1 = '" + monthn2 + "'", objAccessConn);
                    oCmd1.ExecuteNonQuery();
                    // ----
                    if (x11 == 12)
                    {
                        x22 = 1;
                        x55 = x44 + 1;
                    }
                    else
                    {
                        x22 = x11 + 1;
                        x55 = x44;
                    }
                    string monthn3 = obj_new.MonthName(1, x22, x55); // เดือน ภาษาไทย
                    oCmd1 = new OleDbCommand("UPDATE [Plan$AO10:AO10] SET F1 = '" + monthn3 + "'", objAccessConn);
                    oCmd1.ExecuteNonQuery();
                    // ----
                    if (x22 == 12)
                    {
                        x33 = 1;
                        x66 = x55 + 1;
                    }
                    else
                    {
                        x33 = x22 + 1;
                        x66 = x55;
                    }
                    string monthn4 = obj_new.MonthName(1, x33, x66); // เดือน ภาษาไทย
                    oCmd1 = new OleDbCommand("UPDATE [Plan$AP10:AP10] SET F1 = '" + monthn4 + "'", objAccessConn);
                    oCmd1.ExecuteNonQuery();
                    // (Y3,Y4,Y2,AM2,AM3,AM4)
                    oCmd1 = new OleDbCommand("UPDATE [Plan$Y2:Y2] SET F1 = ?", objAccessConn);
                    oCmd1.Parameters.AddWithValue("F1", Session["id_vender"].ToString() + ":" + lblCompany.Text);
                    oCmd1.ExecuteNonQuery();
                    // --
                    oCmd1 = new OleDbCommand("UPDATE [Plan$AM2:AM2] SET F1 = ?", objAccessConn);
                    oCmd1.Parameters.AddWithValue("F1", lblMRP.Text + ":" + lblPlant.Text);
                    oCmd1.ExecuteNonQuery();
                    // --
                    oCmd1 = new OleDbCommand("UPDATE [Plan$AM3:AM3] SET F1 = ?", objAccessConn);
                    // Session["USNAME"] must be set, otherwise ToString throws and the whole
                    // method returns an empty string.
                    oCmd1.Parameters.AddWithValue("F1", Session["USNAME"].ToString().Trim());
                    oCmd1.ExecuteNonQuery();
                    // --
                    oCmd1 = new OleDbCommand("UPDATE [Plan$AM4:AM4] SET F1 = ?", objAccessConn);
                    oCmd1.Parameters.AddWithValue("F1", stremail);
                    oCmd1.ExecuteNonQuery();
                    // --
                    oCmd1 = new OleDbCommand("UPDATE [Plan$Y4:Y4] SET F1 = ?", objAccessConn);
                    oCmd1.Parameters.AddWithValue("F1", strmail);
                    oCmd1.ExecuteNonQuery();
                    // --
                    oCmd1 = new OleDbCommand("UPDATE [Plan$Y3:Y3] SET F1 = ?", objAccessConn);
                    oCmd1.Parameters.AddWithValue("F1", strvcTel1);
                    oCmd1.ExecuteNonQuery();
                    // ----
                    oCmd1 = new OleDbCommand("UPDATE [Plan$B4:B4] SET F1 = ?", objAccessConn);
                    oCmd1.Parameters.AddWithValue("F1", obj_new.SummitNamePlant((lblPlant.Text).Trim()));
                    oCmd1.ExecuteNonQuery();
                    oCmd1 = new OleDbCommand("UPDATE [Plan$B2:B2] SET F1 = ?", objAccessConn);
                    oCmd1.Parameters.AddWithValue("F1", obj_new.SummitNamePlantShort((lblPlant.Text).Trim()));
                    oCmd1.ExecuteNonQuery();
                    oCmd1 = new OleDbCommand("UPDATE [Plan$B3:B3] SET F1 = ?", objAccessConn);
                    oCmd1.Parameters.AddWithValue("F1", obj_new.SummitNamePlantCen((lblPlant.Text).Trim()));
                    oCmd1.ExecuteNonQuery();
                    // strCount is concatenated into the statement text; it always comes from
                    // int.ToString, so it holds digits only.
                    oCmd1 = new OleDbCommand("UPDATE [Plan$AO7:AO7] SET F1 = '" + strCount + "'", objAccessConn);
                    oCmd1.ExecuteNonQuery();
                    // AN9 heads the next-month columns with FORECAST (U) by default, and with FIRM
                    // (U) when the event flag compares equal to F2.
                    string strnFIRM = "FORECAST (U)";
                    if (Session["event_f"] == "F2") strnFIRM = "FIRM (U)";
                    oCmd1 = new OleDbCommand("UPDATE [Plan$AN9:AN9] SET F1 = '" + strnFIRM + "'", objAccessConn);
                    oCmd1.ExecuteNonQuery();
                    // One pass per material row. i counts arrMonth1 groups of six, read through
                    // sbx4, and the sheet row is i + 11, so the first material lands in row 11 and
                    // the tenth in row 20.
                    if (arrMonth1.Count > 0)
                    {
                        for (int i = 0; i < (arrMonth1.Count / 6); i++)
                        {
                            // Material
                            string strsql1 = "UPDATE [Plan$" + arrField[0] + System.Convert.ToString((i + 11)) + ":" + arrField[0] + System.Convert.ToString((i + 11)) + "] SET F1 = ?";
                            oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                            // Column C always gets material and plant joined by ":", for example
                            // "A100:20". Columns D–G below are written only when their value is
                            // non-empty, so the template content stays in place otherwise.
                            oCmd1.Parameters.AddWithValue("F1", arrMonth1[sbx4].ToString() + ":" + arrMonth1[sbx4 + 1].ToString());
                            oCmd1.ExecuteNonQuery();
                            // Unit
                            if (!string.IsNullOrEmpty(arrMonth1[sbx4 + 2].ToString()))
                            {
                                // Column D (arrField[1]) gets the unit taken from the first
                                // selected field after material.
                                strsql1 = "UPDATE [Plan$" + arrField[1] + System.Convert.ToString((i + 11)) + ":" + arrField[1] + System.Convert.ToString((i + 11)) + "] SET F1 = ?";
                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                oCmd1.Parameters.AddWithValue("F1", arrMonth1[sbx4 + 2].ToString());
                                oCmd1.ExecuteNonQuery();
                            }
                            // QtyPack
                            if (!string.IsNullOrEmpty(arrMonth1[sbx4 + 3].ToString()))
                            {
                                // Column E (arrField[2]) gets the pack quantity.
                                strsql1 = "UPDATE [Plan$" + arrField[2] + System.Convert.ToString((i + 11)) + ":" + arrField[2] + System.Convert.ToString((i + 11)) + "] SET F1 = ?";
                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                oCmd1.Parameters.AddWithValue("F1", arrMonth1[sbx4 + 3].ToString());
                                oCmd1.ExecuteNonQuery();
                            }
                            // OrderItem
                            if (!string.IsNullOrEmpty(arrMonth1[sbx4 + 4].ToString()))
                            {
                                // Column F (arrField[3]) gets the order item.
                                strsql1 = "UPDATE [Plan$" + arrField[3] + System.Convert.ToString((i + 11)) + ":" + arrField[3] + System.Convert.ToString((i + 11)) + "] SET F1 = ?";
                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                oCmd1.Parameters.AddWithValue("F1", arrMonth1[sbx4 + 4].ToString());
                                oCmd1.ExecuteNonQuery();
                            }
                            // VendorCode
                            if (!string.IsNullOrEmpty(arrMonth1[sbx4 + 5].ToString()))
                            {
                                // Column G (arrField[4]) gets the vendor code. Index 4 is also the
                                // base for day columns, so day d is written at arrField[4 + d].
                                strsql1 = "UPDATE [Plan$" + arrField[4] + System.Convert.ToString((i + 11)) + ":" + arrField[4] + System.Convert.ToString((i + 11)) + "] SET F1 = ?";
                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                oCmd1.Parameters.AddWithValue("F1", arrMonth1[sbx4 + 5].ToString());
                                oCmd1.ExecuteNonQuery();
                            }
                            // Per-row state. wk1 sums reference-month quantities for column AM.
                            // arrReadX tracks second-date entries so same-day totals can be
                            // summed. dayQty sums quantities per day of month (index 1–31) for
                            // entries without a second date. All of these start fresh for each
                            // material.
                            int wk1 = 0;
                            ssbx4 = 0;
                            System.Collections.ArrayList arrReadX = new System.Collections.ArrayList();
                            System.Collections.ArrayList arrInsertXxx = new System.Collections.ArrayList();
                            int[] dayQty = new int[32];
                            // Scans every kept record and acts only on those whose material string
                            // equals this row's material exactly; ssbx4 walks arrMonth2 five
                            // entries at a time.
                            for (int m = 0; m < (arrMonth2.Count / 5); m++)
                            {
                                if (string.Compare(arrMonth1[sbx4].ToString(), arrMonth2[ssbx4].ToString()) == 0)
                                {
                                    // An entry with a second date is placed by that second date
                                    // when the date passes the check and falls in the reference
                                    // month. In the other cases the first date decides which day
                                    // cell is cleared or coloured.
                                    if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 3].ToString()))
                                    {
                                        string check_cD = arrMonth2[ssbx4 + 3].ToString();
                                        // Rearranges yyyy-MM-dd into dd-MM-yyyy (characters 8–9,
                                        // 5–6, 0–3) for CheckSysDate_FromTxtbox. A non-zero result
                                        // is taken as a usable date. A value shorter than ten
                                        // characters throws here.
                                        string sDate_in_cD = check_cD.Substring(8, 2) + "-";
                                        sDate_in_cD = sDate_in_cD + check_cD.Substring(5, 2) + "-";
                                        sDate_in_cD = sDate_in_cD + check_cD.Substring(0, 4);
                                        int x = CheckSysDate_FromTxtbox(sDate_in_cD);
                                        if (x != 0)
                                        {
                                            // The month of the second date picks the branch. The
                                            // reference month writes a day cell, the next three
                                            // months add to the AN, AO or AP totals, and any other
                                            // month only clears the day cell and records a colour.
                                            string chkM = check_cD.Substring(5, 2);
                                            if (string.Compare(chkM, strMonth) == 0)
                                            {

                                                // arrReadX keeps (material, second date, quantity)
                                                // triples for this material. The loop sums the
                                                // quantities of every triple with the same material
                                                // and second date, including the one just added. Two
                                                // entries of 10 and 5 moved to day 12 give 10 on the
                                                // first pass and 15 on the second, so the cell ends
                                                // at 15.
                                                arrReadX.Add(arrMonth2[ssbx4]);
                                                arrReadX.Add(arrMonth2[ssbx4 + 3]);
                                                arrReadX.Add(arrMonth2[ssbx4 + 1]);
                                                int xx4 = 0;
                                                int xx5 = 0;
                                                for (int m1 = 0; m1 < (arrReadX.Count / 3); m1++)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4].ToString().Trim(), arrReadX[xx5].ToString().Trim()) == 0)
                                                    {
                                                        if (string.Compare(arrMonth2[ssbx4 + 3].ToString().Trim(), arrReadX[xx5 + 1].ToString().Trim()) == 0)
                                                        {
                                                            xx4 = xx4 + System.Convert.ToInt32(System.Convert.ToDouble(arrReadX[xx5 + 2]));
                                                        }
                                                    }
                                                    xx5 = xx5 + 3;
                                                }
                                                arrInsertXxx.Add(xx4);
                                                // The first date's day cell is set to 0 and the
                                                // running total goes to the second date's day cell.
                                                // With day 05 and day 12 in row 11, that is L11 = 0,
                                                // then S11 = total. Because the zero is written
                                                // first, a total for the same day overwrites it
                                                // rather than being cleared.
                                                string cD1 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                                string cD2 = arrMonth2[ssbx4 + 3].ToString().Substring(8, 2);
                                                strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD1)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD1)] + System.Convert.ToString((i + 11)) + "] SET F1 = '0'";
                                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                oCmd1.ExecuteNonQuery();
                                                strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD2)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD2)] + System.Convert.ToString((i + 11)) + "] SET F1 = '" + System.Convert.ToString(System.Convert.ToInt32(xx4)) + "'";
                                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                oCmd1.ExecuteNonQuery();
                                                // Status codes: U1 and U2 add the quantity to wk1
                                                // and are coloured yellow or purple. U3 is coloured
                                                // red and adds nothing. Any other code, including an
                                                // empty one in this branch, adds the quantity and is
                                                // coloured gray.
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend1.Add((i + 11));
                                                        // Colour positions are (i + 11, 6 + day), taking the
                                                        // day from the second date here; in the other
                                                        // branches it comes from the first date.
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 3].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 3].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 3].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else
                                                {
                                                    wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 3].ToString()).Substring(8, 2))));
                                                }
                                            }
                                            else if (string.Compare(chkM, strMonth1) == 0)
                                            {
                                                // For a second date in the first following month,
                                                // the first date's day cell is cleared and the
                                                // quantity goes into sbx1, which becomes column AN,
                                                // rather than into a day cell. U3 entries are
                                                // coloured but excluded from the sum.
                                                string cD11 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                                strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + "] SET F1 = '0'";
                                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                oCmd1.ExecuteNonQuery();
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend1.Add((i + 11));
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else
                                                {
                                                    sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                            }
                                            else if (string.Compare(chkM, strMonth2) == 0)
                                            {
                                                // Same handling for the month after that, summed
                                                // into sbx2 for column AO.
                                                string cD111 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                                strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD111)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD111)] + System.Convert.ToString((i + 11)) + "] SET F1 = '0'";
                                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                oCmd1.ExecuteNonQuery();
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend1.Add((i + 11));
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else
                                                {
                                                    sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                            }
                                            else if (string.Compare(chkM, strMonth3) == 0)
                                            {
                                                // Same handling for the third following month,
                                                // summed into sbx3 for column AP.
                                                string cD1112 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                                strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD1112)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD1112)] + System.Convert.ToString((i + 11)) + "] SET F1 = '0'";
                                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                oCmd1.ExecuteNonQuery();
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend1.Add((i + 11));
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else
                                                {
                                                    sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                            }
                                            else
                                            {
                                                // A second date outside the four-month window: the
                                                // first date's day cell is cleared and a colour
                                                // recorded, but no total changes.
                                                string cD1111 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                                strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD1111)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD1111)] + System.Convert.ToString((i + 11)) + "] SET F1 = '0'";
                                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                oCmd1.ExecuteNonQuery();
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        arrLegend1.Add((i + 11));
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else
                                                {
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                            }
                                        }
                                        else if (string.Compare(sDate_in_cD, "00-00-0000") == 0)
                                        {
                                            check_cD = arrMonth2[ssbx4 + 2].ToString(); // (date1)
                                            sDate_in_cD = check_cD.Substring(8, 2) + "-";
                                            sDate_in_cD = sDate_in_cD + check_cD.Substring(5, 2) + "-";
                                            sDate_in_cD = sDate_in_cD + check_cD.Substring(0, 4);
                                            x = CheckSysDate_FromTxtbox(sDate_in_cD);
                                            if (x != 0)
                                            {
                                                string chkM = check_cD.Substring(5, 2);
                                                if (string.Compare(chkM, strMonth) == 0)
                                                {
                                                    string cD11 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                                    // In the reference month this entry's own rounded
                                                    // quantity is written to its first date's day cell,
                                                    // and the colour rules match the other
                                                    // reference-month branches.
                                                    strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + "] SET F1 = '" + System.Convert.ToString(System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]))) + "'";
                                                    oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                    oCmd1.ExecuteNonQuery();
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                    {
                                                        if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                        {
                                                            wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend1.Add((i + 11));
                                                            arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                        {
                                                            wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend2.Add((i + 11));
                                                            arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else
                                                        {
                                                            arrLegend3.Add((i + 11));
                                                            arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // An empty status code adds the quantity to wk1
                                                        // without recording a colour; a non-empty
                                                        // unrecognised code adds and is coloured gray.
                                                        if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                        {
                                                            wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend4.Add((i + 11));
                                                            arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else
                                                        {
                                                            wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        }
                                                    }

                                                }
                                                else if (string.Compare(chkM, strMonth1) == 0)
                                                {
                                                    // First following month: only sbx1 and the colour
                                                    // lists change; the day cell is neither written nor
                                                    // cleared.
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                    {
                                                        if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                        {
                                                            sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend1.Add((i + 11));
                                                            arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                        {
                                                            sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend2.Add((i + 11));
                                                            arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else
                                                        {
                                                            arrLegend3.Add((i + 11));
                                                            arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                        {
                                                            sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend4.Add((i + 11));
                                                            arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else
                                                        {
                                                            sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        }
                                                    }

                                                }
                                                else if (string.Compare(chkM, strMonth2) == 0)
                                                {
                                                    // Second following month, summed into sbx2 under the
                                                    // same code rules.
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                    {
                                                        if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                        {
                                                            sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend1.Add((i + 11));
                                                            arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                        {
                                                            sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend2.Add((i + 11));
                                                            arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else
                                                        {
                                                            arrLegend3.Add((i + 11));
                                                            arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                        {
                                                            sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend4.Add((i + 11));
                                                            arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else
                                                        {
                                                            sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        }
                                                    }
                                                }
                                                else if (string.Compare(chkM, strMonth3) == 0)
                                                {
                                                    // Third following month, summed into sbx3 under the
                                                    // same code rules.
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                    {
                                                        if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                        {
                                                            sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend1.Add((i + 11));
                                                            arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                        {
                                                            sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend2.Add((i + 11));
                                                            arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else
                                                        {
                                                            arrLegend3.Add((i + 11));
                                                            arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                        {
                                                            sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                            arrLegend4.Add((i + 11));
                                                            arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else
                                                        {
                                                            sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                    oCmd1.ExecuteNonQuery();
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                    {
                                                        if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                        {
                                                            arrLegend1.Add((i + 11));
                                                            arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                        {
                                                            arrLegend2.Add((i + 11));
                                                            arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                        else
                                                        {
                                                            arrLegend3.Add((i + 11));
                                                            arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                        {
                                                            arrLegend4.Add((i + 11));
                                                            arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                string cD11 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                                strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + "] SET F1 = '0'";
                                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                oCmd1.ExecuteNonQuery();
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    arrLegend3.Add((i + 11));
                                                    arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                                else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                {
                                                    arrLegend5.Add((i + 11));
                                                    arrLegend5.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                                else
                                                {
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            string cD11 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                            strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + "] SET F1 = '0'";
                                            oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                            oCmd1.ExecuteNonQuery();
                                            if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                            {
                                                arrLegend3.Add((i + 11));
                                                arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                            }
                                            else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                            {
                                                arrLegend5.Add((i + 11));
                                                arrLegend5.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                            }
                                            else
                                            {
                                                arrLegend4.Add((i + 11));
                                                arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                            }
                                        }
                                    }
                                    else // กรณีไม่มีการระบุวันที่
                                    {
                                        // No second date: the first date alone decides the branch,
                                        // using the same rearrange-and-check step as above.
                                        string check_cD = arrMonth2[ssbx4 + 2].ToString();
                                        string sDate_in_cD = check_cD.Substring(8, 2) + "-";
                                        sDate_in_cD = sDate_in_cD + check_cD.Substring(5, 2) + "-";
                                        sDate_in_cD = sDate_in_cD + check_cD.Substring(0, 4);
                                        int x = CheckSysDate_FromTxtbox(sDate_in_cD);
                                        if (x != 0)
                                        {
                                            string chkM = check_cD.Substring(5, 2);
                                            if (string.Compare(chkM, strMonth) == 0)
                                            {
                                                string cD11 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                                // Lines on the same day are summed, as the reschedule branch sums them in xx4.
                                                dayQty[System.Convert.ToInt32(cD11)] += System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                // Day "07" gives index 4 + 7 = 11, column N, so row
                                                // 11 updates [Plan$N11:N11]. An entry of 20 followed
                                                // by one of 5 on that day leaves 25 in the cell.
                                                strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + "] SET F1 = '" + dayQty[System.Convert.ToInt32(cD11)] + "'";
                                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                oCmd1.ExecuteNonQuery();
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend1.Add((i + 11));
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                {
                                                    // A non-empty code outside U1–U3 adds to wk1 and is
                                                    // coloured gray; an empty code adds to wk1 with no
                                                    // colour.
                                                    wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                                else
                                                {
                                                    wk1 = wk1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                }
                                            }
                                            else if (string.Compare(chkM, strMonth1) == 0)
                                            {
                                                // First following month: the day cell is left
                                                // untouched, and the quantity goes to sbx1 except
                                                // for U3.
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend1.Add((i + 11));
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                {
                                                    sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                                else
                                                {
                                                    sbx1 = sbx1 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                }
                                            }
                                            else if (string.Compare(chkM, strMonth2) == 0)
                                            {
                                                // Second following month, summed into sbx2.
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend1.Add((i + 11));
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                {
                                                    sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                                else
                                                {
                                                    sbx2 = sbx2 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                }
                                            }
                                            else if (string.Compare(chkM, strMonth3) == 0)
                                            {
                                                // Third following month, summed into sbx3.
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend1.Add((i + 11));
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                {
                                                    sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                                else
                                                {
                                                    sbx3 = sbx3 + System.Convert.ToInt32(System.Convert.ToDouble(arrMonth2[ssbx4 + 1]));
                                                }
                                            }
                                            else
                                            {
                                                // A first date outside the four-month window: the
                                                // day cell is cleared and coloured, except that an
                                                // empty code records no colour.
                                                string cD11 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                                strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + "] SET F1 = '0'";
                                                oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                                oCmd1.ExecuteNonQuery();
                                                if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                                {
                                                    if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0)
                                                    {
                                                        arrLegend1.Add((i + 11));
                                                        arrLegend1.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                                    {
                                                        arrLegend2.Add((i + 11));
                                                        arrLegend2.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                    else
                                                    {
                                                        arrLegend3.Add((i + 11));
                                                        arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(arrMonth2[ssbx4 + 4].ToString()))
                                                {
                                                    arrLegend4.Add((i + 11));
                                                    arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The first date fails the check: the day cell is
                                            // cleared, with colours chosen as in the failed
                                            // second-date case (U3 red, U1/U2 pink, others gray).
                                            string cD11 = arrMonth2[ssbx4 + 2].ToString().Substring(8, 2);
                                            strsql1 = "UPDATE [Plan$" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + ":" + arrField[4 + System.Convert.ToInt32(cD11)] + System.Convert.ToString((i + 11)) + "] SET F1 = '0'";
                                            oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                                            oCmd1.ExecuteNonQuery();
                                            if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U3") == 0)
                                            {
                                                arrLegend3.Add((i + 11));
                                                arrLegend3.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                            }
                                            else if (string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U1") == 0 || string.Compare(arrMonth2[ssbx4 + 4].ToString(), "U2") == 0)
                                            {
                                                arrLegend5.Add((i + 11));
                                                arrLegend5.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                            }
                                            else
                                            {
                                                arrLegend4.Add((i + 11));
                                                arrLegend4.Add((6 + System.Convert.ToInt32((arrMonth2[ssbx4 + 2].ToString()).Substring(8, 2))));
                                            }
                                        }
                                    }
                                }
                                // Moves to the next five-entry record in arrMonth2.
                                ssbx4 = ssbx4 + 5;
                            }
                            // Row totals: AM gets wk1 for the reference month, and AN–AP get
                            // sbx1–sbx3 for the following months. Those three are added to the
                            // sheet totals sBox1–3 and then reset, so each material row shows only
                            // its own sums.
                            strsql1 = "UPDATE [Plan$AM" + System.Convert.ToString((i + 11)) + ":AM" + System.Convert.ToString((i + 11)) + "] SET F1 = '" + wk1 + "'";
                            oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                            oCmd1.ExecuteNonQuery();
                            sBox1 = sBox1 + sbx1;
                            strsql1 = "UPDATE [Plan$AN" + System.Convert.ToString((i + 11)) + ":AN" + System.Convert.ToString((i + 11)) + "] SET F1 = '" + sbx1 + "'";
                            oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                            oCmd1.ExecuteNonQuery();
                            sBox2 = sBox2 + sbx2;
                            strsql1 = "UPDATE [Plan$AO" + System.Convert.ToString((i + 11)) + ":AO" + System.Convert.ToString((i + 11)) + "] SET F1 = '" + sbx2 + "'";
                            oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                            oCmd1.ExecuteNonQuery();
                            sBox3 = sBox3 + sbx3;
                            strsql1 = "UPDATE [Plan$AP" + System.Convert.ToString((i + 11)) + ":AP" + System.Convert.ToString((i + 11)) + "] SET F1 = '" + sbx3 + "'";
                            oCmd1 = new OleDbCommand(strsql1, objAccessConn);
                            oCmd1.ExecuteNonQuery();
                            wk1 = 0;
                            sbx1 = 0;
                            sbx2 = 0;
                            sbx3 = 0;
                            // Moves the arrMonth1 cursor six entries on to the next material
                            // group.
                            sbx4 = sbx4 + 6;
                        }
                    }
                    // Grand totals for the three following months go to row 111, which follows the
                    // material rows starting at row 11.
                    string strsql11 = "UPDATE [Plan$AN111:AN111] SET F1 = '" + sBox1 + "'";
                    oCmd1 = new OleDbCommand(strsql11, objAccessConn);
                    oCmd1.ExecuteNonQuery();
                    strsql11 = "UPDATE [Plan$AO111:AO111] SET F1 = '" + sBox2 + "'";
                    oCmd1 = new OleDbCommand(strsql11, objAccessConn);
                    oCmd1.ExecuteNonQuery();
                    strsql11 = "UPDATE [Plan$AP111:AP111] SET F1 = '" + sBox3 + "'";
                    oCmd1 = new OleDbCommand(strsql11, objAccessConn);
                    oCmd1.ExecuteNonQuery();
                }
                // The OleDb connection is closed before Excel opens the same file, so every cell
                // update is finished before the workbook is loaded for colouring.
                objAccessConn.Close();
                Microsoft.Office.Interop.Excel.Application excel;
                excel = new Microsoft.Office.Interop.Excel.Application();
                // Excel interop starts an Excel instance and opens the working copy. ActiveSheet
                // is whichever sheet the template opens on, and that must be the Plan sheet the
                // OleDb updates targeted.
                Microsoft.Office.Interop.Excel.Workbook workbook = excel.Workbooks.Open(Server.MapPath("~/" + strPath2 + "/" + strFile));
                Microsoft.Office.Interop.Excel.Worksheet excelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.ActiveSheet;
                Microsoft.Office.Interop.Excel.Range UsedRange;
                Microsoft.Office.Interop.Excel.Range range;
                UsedRange = excelWorksheet.UsedRange;
                // Cells on this range are indexed relative to the used range's top-left cell, so
                // the stored (i + 11, 6 + day) pairs are relative positions. If the used range
                // starts at column B, column 6 + 1 = 7 is sheet column H, the day 1 column.
                range = UsedRange.Rows;
                // สี
                if (arrLegend1.Count > 0)
                {
                    int x1 = 0;
                    // Pairs are stored as row then column; the loop walks them two entries at a
                    // time and fills each cell yellow.
                    for (int m = 0; m < (arrLegend1.Count / 2); m++)
                    {
                        Microsoft.Office.Interop.Excel.Range cell = (Microsoft.Office.Interop.Excel.Range)range.Cells[System.Convert.ToInt32(arrLegend1[x1]), System.Convert.ToInt32(arrLegend1[x1 + 1])];
                        cell.Interior.Color = System.Drawing.Color.Yellow;
                        x1 = x1 + 2;
                    }
                }
                if (arrLegend2.Count > 0)
                {
                    int x2 = 0;
                    // Same walk for U2 cells, filled medium purple.
                    for (int m = 0; m < (arrLegend2.Count / 2); m++)
                    {
                        Microsoft.Office.Interop.Excel.Range cell = (Microsoft.Office.Interop.Excel.Range)range.Cells[System.Convert.ToInt32(arrLegend2[x2]), System.Convert.ToInt32(arrLegend2[x2 + 1])];
                        cell.Interior.Color = System.Drawing.Color.MediumPurple;
                        x2 = x2 + 2;
                    }
                }
                if (arrLegend3.Count > 0)
                {
                    int x3 = 0;
                    // Same walk for U3 cells, filled red.
                    for (int m = 0; m < (arrLegend3.Count / 2); m++)
                    {
                        Microsoft.Office.Interop.Excel.Range cell = (Microsoft.Office.Interop.Excel.Range)range.Cells[System.Convert.ToInt32(arrLegend3[x3]), System.Convert.ToInt32(arrLegend3[x3 + 1])];
                        cell.Interior.Color = System.Drawing.Color.Red;
                        x3 = x3 + 2;
                    }
                }
                if (arrLegend4.Count > 0)
                {
                    int x4 = 0;
                    // Same walk for other-code cells, filled gray.
                    for (int m = 0; m < (arrLegend4.Count / 2); m++)
                    {
                        Microsoft.Office.Interop.Excel.Range cell = (Microsoft.Office.Interop.Excel.Range)range.Cells[System.Convert.ToInt32(arrLegend4[x4]), System.Convert.ToInt32(arrLegend4[x4 + 1])];
                        cell.Interior.Color = System.Drawing.Color.Gray;
                        x4 = x4 + 2;
                    }
                }
                if (arrLegend5.Count > 0)
                {
                    int x5 = 0;
                    // Same walk for U1/U2 cells whose date failed the check, filled pink.
                    for (int m = 0; m < (arrLegend5.Count / 2); m++)
                    {
                        Microsoft.Office.Interop.Excel.Range cell = (Microsoft.Office.Interop.Excel.Range)range.Cells[System.Convert.ToInt32(arrLegend5[x5]), System.Convert.ToInt32(arrLegend5[x5 + 1])];
                        cell.Interior.Color = System.Drawing.Color.Pink;
                        x5 = x5 + 2;
                    }
                }
                // Save writes the colours into the working copy before the workbook closes and
                // Excel quits; the file is then sent exactly as it stands on disk.
                workbook.Save();
                workbook.Close();
                excel.Quit();
                string filePath = Server.MapPath("~/" + strPath2 + "/" + strFile);
                string attFile = "";
                // Turns dd/MM/yyyy labels into yyMMdd for the file name: characters 8–9 (last two
                // year digits), 3–4 (month) and 0–1 (day).
                string get1 = (lblDateFrm.Text).Trim().Substring(8, 2) + (lblDateFrm.Text).Trim().Substring(3, 2) + (lblDateFrm.Text).Trim().Substring(0, 2);
                string get2 = (lblDateTo.Text).Trim().Substring(8, 2) + (lblDateTo.Text).Trim().Substring(3, 2) + (lblDateTo.Text).Trim().Substring(0, 2);
                // The file name starts with a Forecast prefix when the event flag compares equal
                // to F1 and a Firm prefix otherwise. It then adds the agreement number, the from
                // and to dates, MRP+P+plant and the vendor code.
                if (Session["event_f"] == "F1") attFile = "Northwind_Plan_Forecast_" + (lblSANo.Text).Trim() + "_" + get1 + "_to_" + get2 + "_" + (lblMRP.Text).Trim() + "P" + (lblPlant.Text).Trim() + "_" + (lblVender.Text).Trim(); else attFile = "Northwind_Plan_Firm_" + (lblSANo.Text).Trim() + "_" + get1 + "_to_" + get2 + "_" + (lblMRP.Text).Trim() + "P" + (lblPlant.Text).Trim() + "_" + (lblVender.Text).Trim();
                string header = "attachment; filename=" + attFile + ".xlsx";
                // Clears buffered page output so only the workbook is sent, then sets the
                // attachment header and Excel content type.
                System.Web.HttpContext.Current.Response.ClearContent();
                System.Web.HttpContext.Current.Response.AddHeader("content-disposition", header);
                System.Web.HttpContext.Current.Response.ContentType = "application/ms-excel";
                // TransmitFile streams the saved file from disk to the client, and Response.End
                // stops further page processing.
                System.Web.HttpContext.Current.Response.TransmitFile(filePath);
                System.Web.HttpContext.Current.Response.End();
                // On a completed run the caller receives the physical path of the working copy.
                return function_str;
            }
            catch (System.Exception)
            {
                // Any exception ends here and yields an empty string: a missing session value, a
                // database error, date text too short for Substring, or an Excel failure. No
                // message or log entry is produced.
                return "";
            }
        }
    }
}
