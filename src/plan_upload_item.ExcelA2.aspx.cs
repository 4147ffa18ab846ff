/*
 * Builds a per-user copy of the Plan.xlsx template filled with one vendor's production plan and
 * returns the physical path of that copy, or an empty string on any failure. ExcelA2 copies the
 * template into FormatA/<login>/, reads contact details and a sent-mail row count from the main
 * database, and reads a vendor phone number from the database named by the VenderProfile
 * connection string. It then splits SearchData's ten-field rows into one header block per job and
 * one dated entry per row. Through OLE DB UPDATE statements it writes headers, daily amounts and
 * totals for the current month and the next three into single cells. Last, it reopens the file
 * with Excel automation to colour listed cells and save it, so the page labels and session keys it
 * reads must be set before the call.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ClosedXML.Excel;
using System.Data.OleDb;
using System.Net.Mail;
using System.Drawing;
using System.Net.Configuration;


namespace edicenter
{
    public partial class plan_upload_item : System.Web.UI.Page
    {

        /// <summary>
        /// Any exception inside the try ends in an empty return value, so callers have to treat ""
        /// as failure and any other value as the workbook's physical path. A missing session key
        /// (ULogin, event_f, dateStr, dateStp, id_vender, USNAME) fails the same way, through a
        /// null dereference.
        /// </summary>
        public string ExcelA2()
        {
            // These are declared before the try so the catch block can close the OLE DB connection
            // and quit Excel when a later step throws.
            OleDbConnection oConn = null;
            Microsoft.Office.Interop.Excel.Application excelApp = null;

            try
            {
                // The master template at the application root is only ever copied, never written.
                // All edits go to the per-user copy.
                String str = Server.MapPath("~/Plan.xlsx");
                String strSerA = "FormatA";
                // ...\FormatA\
                if (!Directory.Exists(Server.MapPath("~" + "/" + strSerA + "/")))
                    Directory.CreateDirectory(Server.MapPath("~" + "/" + strSerA + "/"));

                // ...\FormatA\username\
                String strSerB = strSerA + "/" + Session["ULogin"].ToString().Trim();
                String fileZIP = "Plan.xlsx";
                if (!Directory.Exists(Server.MapPath("~" + "/" + strSerB + "/")))
                    Directory.CreateDirectory(Server.MapPath("~" + "/" + strSerB + "/"));

                // File.Copy without an overwrite flag throws when the target exists, so an old
                // copy is deleted first. Every call therefore starts from a fresh template, and no
                // values from an earlier run survive.
                if (!System.IO.File.Exists(Server.MapPath("~" + "/" + strSerB + "/" + fileZIP)))
                    System.IO.File.Copy(str, Server.MapPath("~" + "/" + strSerB + "/" + fileZIP));
                else
                {
                    System.IO.File.Delete(Server.MapPath("~" + "/" + strSerB + "/" + fileZIP));
                    System.IO.File.Copy(str, Server.MapPath("~" + "/" + strSerB + "/" + fileZIP));
                }

                // ...\FormatA\username\ 
                string excel = Server.MapPath("~" + "/" + strSerB + "/" + fileZIP);
                string fileLogo = "";
                string email_MRP = "";
                // This connection serves the three queries below. It is closed before the second
                // database is opened.
                SqlConnection conn = new SqlConnection(obj_new.str_con());
                conn.Open();
                string qry = "SELECT mobile,email_new FROM tb_useracess WHERE user_name = @user_name ";
                SqlCommand cmd = new SqlCommand(qry, conn);
                // The user_name key is the MRP code, then "P", then the plant, e.g. "M01" and
                // "1000" give "M01P1000". The sendmail query below builds its key with ":P"
                // instead.
                cmd.Parameters.AddWithValue("@user_name", lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim());
                SqlDataReader dr;
                dr = cmd.ExecuteReader();
                // Each row adds two entries, mobile then email_new, so only the first row's pair
                // is read at indexes 0 and 1. With no row, both values stay empty strings.
                ArrayList dt123 = new ArrayList();
                while (dr.Read())
                {
                    dt123.Add(dr[0].ToString().Trim());
                    dt123.Add(dr[1].ToString().Trim());
                }
                dr.Close();
                if (dt123.Count > 0)
                {
                    fileLogo = dt123[0].ToString();
                    email_MRP = dt123[1].ToString();
                }

                string VenderMobile = "";
                // Only the first mail value is kept. It goes to cell Y4 later, and no match leaves
                // it empty.
                qry = "SELECT mail FROM tb_user_vender WHERE vendor_sap = @vendor_sap ";
                cmd = new SqlCommand(qry, conn);
                cmd.Parameters.AddWithValue("@vendor_sap", lblVender.Text.Trim());
                dr = cmd.ExecuteReader();
                ArrayList dt0 = new ArrayList();
                while (dr.Read())
                {
                    dt0.Add(dr[0].ToString().Trim());
                }
                dr.Close();
                if (dt0.Count > 0)
                {
                    VenderMobile = dt0[0].ToString().Trim();
                }
                
                string strQryC;
                string loopCt;
                // Characters 3 and 4 of lblDateFrm are taken as the two-digit month. The same
                // month value is matched against both dateFrm and dateTo.
                string monthPreview = lblDateFrm.Text.Trim().Substring(3, 2);
                qry = "SELECT * FROM tb_mrp_sendmail_vender WHERE vender_id = @vender_id AND dateFrm = @dateFrm AND dateTo = @dateTo AND mrp_user = @mrp_user AND eventF = @eventF AND sa_no = @sa_no ORDER BY dateTo";
                cmd = new SqlCommand(qry, conn);
                cmd.Parameters.AddWithValue("@vender_id", lblVender.Text.Trim());
                cmd.Parameters.AddWithValue("@dateFrm", monthPreview);
                cmd.Parameters.AddWithValue("@dateTo", monthPreview);
                // This is the same MRP/plant pair as above, but joined with ":P", e.g.
                // "M01:P1000".
                cmd.Parameters.AddWithValue("@mrp_user", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                cmd.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                cmd.Parameters.AddWithValue("@sa_no", lblSANo.Text.Trim());
                dr = cmd.ExecuteReader();
                ArrayList dt = new ArrayList();
                while (dr.Read())
                {
                    // The first eight columns of each row go into a flat list, so row k occupies
                    // entries 8k to 8k+7.
                    for (int ii = 0; ii < 8; ii++)
                    {
                        dt.Add(dr[ii].ToString().Trim());
                    }
                }
                dr.Close();
                if (dt.Count > 0)
                {
                    int loopRound = 0;
                    // row convert 
                    for (int ii = 0; ii < dt.Count / 8; ii++)
                    {
                        loopRound++;
                    }
                    loopCt = loopRound.ToString();
                }
                else
                {
                    loopCt = "0";
                }
                conn.Close();
                
                 // connect to sql server 
                 strQryC = System.Configuration.ConfigurationManager.ConnectionStrings["VenderProfile"].ConnectionString;
                 var connection = new SqlConnection(strQryC);
                connection.Open();

                string venderTel = "";
                string venderTemp = "";
                // Leading zeros are stripped from the vendor code to match VID2. isSetV flips to 1
                // at the first non-zero character, and every character from there on is kept. So
                // "0001203" becomes "1203" with its inner zero kept, and an all-zero code becomes
                // empty.
                char[] arrRes = lblVender.Text.Trim().ToCharArray();
                int isSetV = 0;
                for (int ff = 0; ff < arrRes.Length; ff++)
                {
                    if (string.Compare(arrRes[ff].ToString(), "0") != 0 && isSetV == 0)
                    {
                        isSetV = 1;
                    }
                    if (isSetV == 1)
                    {
                        venderTemp += arrRes[ff].ToString();
                    }
                }

                qry = "SELECT VCTel1 FROM tb_vender WHERE VID2 = @VID2 ";
                SqlCommand cmdS = new SqlCommand(qry, connection);
                cmdS.Parameters.AddWithValue("@VID2", venderTemp);
                SqlDataReader drS = cmdS.ExecuteReader();
                ArrayList dt1 = new ArrayList();
                while (drS.Read())
                {
                    dt1.Add(drS[0].ToString().Trim());
                }
                drS.Close();
                // Only the first VCTel1 value is used, later written to Y3. No match leaves it
                // empty.
                if (dt1.Count > 0)
                {
                    venderTel = dt1[0].ToString().Trim();
                }
                connection.Close();

                // Excel
                string connectionString = ConfigurationManager.ConnectionStrings["Excel07ConString"].ConnectionString;
                string path = Server.MapPath("~" +
                    "/" + strSerB + "/" + "Plan.xlsx");
                // The configured string is a format: {0} receives the per-user workbook path and
                // {1} the literal "No". Each cell is then addressed as a one-cell range such as
                // [Plan$H7:H7], whose single column is named F1 because the sheet is read without
                // a header row.
                connectionString = string.Format(connectionString, path, "No");
                oConn = new OleDbConnection(connectionString);
                // Column letters start at C. Indexes 0 to 4 (C to G) hold the job columns, and
                // index 4 + d is the column of day d, e.g. day 1 is H and day 31 is AL.
                string[] colDetail = new string[40] { "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z", "AA", "AB", "AC", "AD", "AE", "AF", "AG", "AH", "AI", "AJ", "AK", "AL", "AM", "AN", "AO", "AP" };
                // dateStr is read positionally: characters 0-1 are the day, 3-4 the month and 6
                // onward the year.
                string monthCurrent = Session["dateStr"].ToString().Trim().Substring(3, 2);
                string plus1;
                // plus1, plus2 and plus3 are the three two-digit months after monthCurrent,
                // wrapping from 12 to 01 and zero-padded. For "11" they are "12", "01" and "02".
                if (string.Compare(Session["dateStr"].ToString().Trim().Substring(3, 2), "12") == 0)
                    plus1 = "01";
                else
                {
                    plus1 = System.Convert.ToString(Convert.ToInt32(Session["dateStr"].ToString().Trim().Substring(3, 2)) + 1);
                    if (plus1.Length == 1)
                        plus1 = "0" + plus1;
                }

                // plus 2
                string plus2;
                if (string.Compare(plus1, "12") == 0)
                    plus2 = "01";
                else
                {
                    plus2 = System.Convert.ToString(Convert.ToInt32(plus1) + 1);
                    if (plus2.Length == 1)
                        plus2 = "0" + plus2;
                }

                // plus 3
                string plus3;
                if (string.Compare(plus2, "12") == 0)
                    plus3 = "01";
                else
                {
                    plus3 = System.Convert.ToString(Convert.ToInt32(plus2) + 1);
                    if (plus3.Length == 1)
                        plus3 = "0" + plus3;
                }

                int plusSupply1 = 0;
                int plusSupply2 = 0;
                int plusSupply3 = 0;
                ArrayList dt2 = new ArrayList();
                // SearchData returns a flat list with ten fields per row. Below, field 0 is the
                // job key and field 4 the amount that gets summed. Field 5 is a date laid out
                // year-month-day, with characters 5-6 the month and 8-9 the day.
                dt2 = SearchData();

                // SA&PP Analy
                ArrayList arr1Dup = new ArrayList();
                ArrayList arr2Dup = new ArrayList();
                ArrayList arr3Dup = new ArrayList();
                ArrayList arr4Dup = new ArrayList();
                ArrayList arr5Dup = new ArrayList();

                // The sheet is filled only inside this branch. Otherwise the copy keeps its
                // template contents, and only the Excel open and save step runs.
                if (Session["event_f"] == "FA" || Session["event_f"] == "F1" ||
                    Session["event_f"] == "F2")
                {
                    // sender gets six entries per job (fields 0, 2, 1, 3, 7, 8). sender2 gets five
                    // per dated row (fields 0, 4, 5, 6, 9), so in sender2 index 1 is the amount
                    // and index 2 the date.
                    ArrayList sender2 = new ArrayList();
                    ArrayList sender = new ArrayList();

                    int plus1Pro = 0;
                    int plus2Pro = 0;
                    int plus3Pro = 0;
                    int isSetJ5 = 0;
                    // jobNoCheck holds the last job added to sender. Only a change from the
                    // previous matching row starts a new job, so rows of one job must be adjacent
                    // in SearchData's order to produce a single sheet row.
                    string jobNoCheck = "";
                    // Rows whose date month is none of the four months are dropped. A matching row
                    // is added the same way whichever month it falls in, and isSetJ5 steps ten
                    // entries per row. A field 5 shorter than seven characters throws, and the
                    // method then returns an empty string.
                    for (int ii = 0; ii < dt2.Count / 10; ii++) // Detect Row Data
                    {
                        if (string.Compare(monthCurrent, dt2[isSetJ5 + 5].ToString().Substring(5, 2)) == 0)
                        {
                            if (string.Compare(jobNoCheck, dt2[isSetJ5].ToString()) != 0)
                            {
                                jobNoCheck = dt2[isSetJ5].ToString();
                                sender.Add(dt2[isSetJ5].ToString());
                                sender.Add(dt2[isSetJ5 + 2].ToString());
                                sender.Add(dt2[isSetJ5 + 1].ToString());
                                sender.Add(dt2[isSetJ5 + 3].ToString());
                                sender.Add(dt2[isSetJ5 + 7].ToString());
                                sender.Add(dt2[isSetJ5 + 8].ToString());
                            }
                            sender2.Add(dt2[isSetJ5].ToString());
                            sender2.Add(dt2[isSetJ5 + 4].ToString());
                            sender2.Add(dt2[isSetJ5 + 5].ToString());
                            sender2.Add(dt2[isSetJ5 + 6].ToString());
                            sender2.Add(dt2[isSetJ5 + 9].ToString());
                        }
                        else if (string.Compare(plus1, dt2[isSetJ5 + 5].ToString().Substring(5, 2)) == 0)
                        {
                            if (string.Compare(jobNoCheck, dt2[isSetJ5].ToString()) != 0)
                            {
                                jobNoCheck = dt2[isSetJ5].ToString();
                                sender.Add(dt2[isSetJ5].ToString());
                                sender.Add(dt2[isSetJ5 + 2].ToString());
                                sender.Add(dt2[isSetJ5 + 1].ToString());
                                sender.Add(dt2[isSetJ5 + 3].ToString());
                                sender.Add(dt2[isSetJ5 + 7].ToString());
                                sender.Add(dt2[isSetJ5 + 8].ToString());
                            }
                            sender2.Add(dt2[isSetJ5].ToString());
                            sender2.Add(dt2[isSetJ5 + 4].ToString());
                            sender2.Add(dt2[isSetJ5 + 5].ToString());
                            sender2.Add(dt2[isSetJ5 + 6].ToString());
                            sender2.Add(dt2[isSetJ5 + 9].ToString());
                        }
                        else if (string.Compare(plus2, dt2[isSetJ5 + 5].ToString().Substring(5, 2)) == 0)
                        {
                            if (string.Compare(jobNoCheck, dt2[isSetJ5].ToString()) != 0)
                            {
                                jobNoCheck = dt2[isSetJ5].ToString();
                                sender.Add(dt2[isSetJ5].ToString());
                                sender.Add(dt2[isSetJ5 + 2].ToString());
                                sender.Add(dt2[isSetJ5 + 1].ToString());
                                sender.Add(dt2[isSetJ5 + 3].ToString());
                                sender.Add(dt2[isSetJ5 + 7].ToString());
                                sender.Add(dt2[isSetJ5 + 8].ToString());
                            }
                            sender2.Add(dt2[isSetJ5].ToString());
                            sender2.Add(dt2[isSetJ5 + 4].ToString());
                            sender2.Add(dt2[isSetJ5 + 5].ToString());
                            sender2.Add(dt2[isSetJ5 + 6].ToString());
                            sender2.Add(dt2[isSetJ5 + 9].ToString());
                        }
                        else if (string.Compare(plus3, dt2[isSetJ5 + 5].ToString().Substring(5, 2)) == 0)
                        {
                            if (string.Compare(jobNoCheck, dt2[isSetJ5].ToString()) != 0)
                            {
                                jobNoCheck = dt2[isSetJ5].ToString();
                                sender.Add(dt2[isSetJ5].ToString());
                                sender.Add(dt2[isSetJ5 + 2].ToString());
                                sender.Add(dt2[isSetJ5 + 1].ToString());
                                sender.Add(dt2[isSetJ5 + 3].ToString());
                                sender.Add(dt2[isSetJ5 + 7].ToString());
                                sender.Add(dt2[isSetJ5 + 8].ToString());
                            }
                            sender2.Add(dt2[isSetJ5].ToString());
                            sender2.Add(dt2[isSetJ5 + 4].ToString());
                            sender2.Add(dt2[isSetJ5 + 5].ToString());
                            sender2.Add(dt2[isSetJ5 + 6].ToString());
                            sender2.Add(dt2[isSetJ5 + 9].ToString());
                        }

                        isSetJ5 += 10;
                    }

                    // Insert to Excel
                    int isSetJ = 0;
                    oConn.Open();
                    
                    // B2 is written again further down with the plant's short name from obj_new,
                    // which replaces this fixed text.
                    OleDbCommand oCmd = new OleDbCommand("UPDATE [Plan$B2:B2] SET F1 = 'ตัวอย่าง เทรดดิ้ง (โรงงาน xxx)'", oConn);
                    oCmd.ExecuteNonQuery();
                    
                    int tempMon = Convert.ToInt16(Session["dateStr"].ToString().Trim().Substring(3, 2));
                    int tempYear = Convert.ToInt16(Session["dateStr"].ToString().Trim().Substring(6));
                    int idam = DateTime.DaysInMonth(tempYear, tempMon);
                    // idam - 27 maps months of 28, 29, 30 and 31 days to 1, 2, 3 and 4. Day labels
                    // 28 to 31 go to row 9, columns AI to AL, one per day that exists. Since idam
                    // is always 28 to 31, the final else is the 31-day case.
                    int tempPreview = idam - 27;
                    if (tempPreview == 1)
                    {
                        oCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", oConn);
                        oCmd.ExecuteNonQuery();
                    }
                    else if (tempPreview == 2)
                    {
                        oCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", oConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AJ9:AJ9] SET F1 = '29'", oConn);
                        oCmd.ExecuteNonQuery();
                    }
                    else if (tempPreview == 3)
                    {
                        oCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", oConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AJ9:AJ9] SET F1 = '29'", oConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AK9:AK9] SET F1 = '30'", oConn);
                        oCmd.ExecuteNonQuery();
                    }
                    else
                    {
                        oCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", oConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AJ9:AJ9] SET F1 = '29'", oConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AK9:AK9] SET F1 = '30'", oConn);
                        oCmd.ExecuteNonQuery();
                        oCmd = new OleDbCommand("UPDATE [Plan$AL9:AL9] SET F1 = '31'", oConn);
                        oCmd.ExecuteNonQuery();
                    }
                    
                    // Day in Month
                    int tempMonViz = Convert.ToInt32(Session["dateStr"].ToString().Trim().Substring(3, 2));
                    int tempYearViz = Convert.ToInt32(Session["dateStr"].ToString().Trim().Substring(6));
                    // Row 10 gets a weekday name for each day of the month from obj_new.DayName.
                    // Day d goes in column colDetail[4 + d], so day 1 is H10 and day 31 is AL10.
                    for (int idcr = 1; idcr <= idam; idcr++)
                    {
                        string day = obj_new.DayName(idcr, tempMonViz, tempYearViz); 
                        string strDay = "UPDATE [Plan$" + colDetail[5 + (idcr - 1)] + "10:" + colDetail[5 + (idcr - 1)] + "10] SET F1 = '" + day + "'";
                        oCmd = new OleDbCommand(strDay, oConn);
                        oCmd.ExecuteNonQuery();
                    }

                    // Month
                    string strMonth = obj_new.MonthName(1, tempMonViz, tempYearViz);
                    oCmd = new OleDbCommand("UPDATE [Plan$H7:H7] SET F1 = '" + strMonth + "'", oConn);
                    oCmd.ExecuteNonQuery();

                    // Month Detail
                    int monthDetail = 0;
                    int monthDetail1 = 0;
                    int monthDetail2 = 0;
                    int monthDetail3 = 0;
                    int monthDetail4 = 0;
                    int monthDetail5 = 0;
                    // The next three months and their years roll over at December and label AN10,
                    // AO10 and AP10. For month 11 of year Y they are 12/Y, 1/Y+1 and 2/Y+1.
                    if (tempMonViz == 12)
                    {
                        monthDetail = 1;
                        monthDetail3 = tempYearViz + 1;
                    }
                    else
                    {
                        monthDetail = tempMonViz + 1;
                        monthDetail3 = tempYearViz;
                    }
                    strMonth = obj_new.MonthName(1, monthDetail, monthDetail3);
                    oCmd = new OleDbCommand("UPDATE [Plan$AN10:AN10] SET F1 = '" + strMonth + "'", oConn);
                    oCmd.ExecuteNonQuery();

                    if (monthDetail == 12)
                    {
                        monthDetail1 = 1;
                        monthDetail4 = monthDetail3 + 1;
                    }
                    else
                    {
                        monthDetail1 = monthDetail + 1;
                        monthDetail4 = monthDetail3;
                    }
                    strMonth = obj_new.MonthName(1, monthDetail1, monthDetail4);
                    oCmd = new OleDbCommand("UPDATE [Plan$AO10:AO10] SET F1 = '" + strMonth + "'", oConn);
                    oCmd.ExecuteNonQuery();

                    if (monthDetail1 == 12)
                    {
                        monthDetail2 = 1;
                        monthDetail5 = monthDetail4 + 1;
                    }
                    else
                    {
                        monthDetail2 = monthDetail1 + 1;
                        monthDetail5 = monthDetail4;
                    }
                    strMonth = obj_new.MonthName(1, monthDetail2, monthDetail5);
                    oCmd = new OleDbCommand("UPDATE [Plan$AP10:AP10] SET F1 = '" + strMonth + "'", oConn);
                    oCmd.ExecuteNonQuery();

                    // Date
                    oCmd = new OleDbCommand("UPDATE [Plan$Y2:Y2] SET F1 = ?", oConn);
                    oCmd.Parameters.AddWithValue("?", Session["id_vender"].ToString() + ":" + lblCompany.Text);
                    oCmd.ExecuteNonQuery();
                    oCmd = new OleDbCommand("UPDATE [Plan$AM2:AM2] SET F1 = ?", oConn);
                    oCmd.Parameters.AddWithValue("?", lblMRP.Text + ":" + lblPlant.Text);
                    oCmd.ExecuteNonQuery();
                    oCmd = new OleDbCommand("UPDATE [Plan$AM3:AM3] SET F1 = ?", oConn);
                    oCmd.Parameters.AddWithValue("?", Session["USNAME"].ToString().Trim());
                    oCmd.ExecuteNonQuery();
                    oCmd = new OleDbCommand("UPDATE [Plan$AM4:AM4] SET F1 = ?", oConn);
                    oCmd.Parameters.AddWithValue("?", email_MRP);
                    oCmd.ExecuteNonQuery();
                    oCmd = new OleDbCommand("UPDATE [Plan$Y4:Y4] SET F1 = ?", oConn);
                    oCmd.Parameters.AddWithValue("?", VenderMobile);
                    oCmd.ExecuteNonQuery();
                    oCmd = new OleDbCommand("UPDATE [Plan$Y3:Y3] SET F1 = ?", oConn);
                    oCmd.Parameters.AddWithValue("?", venderTel);
                    oCmd.ExecuteNonQuery();
                    oCmd = new OleDbCommand("UPDATE [Plan$B4:B4] SET F1 = ?", oConn);
                    oCmd.Parameters.AddWithValue("?", obj_new.SummitNamePlant(lblPlant.Text.Trim()));
                    oCmd.ExecuteNonQuery();
                    oCmd = new OleDbCommand("UPDATE [Plan$B2:B2] SET F1 = ?", oConn);
                    oCmd.Parameters.AddWithValue("?", obj_new.SummitNamePlantShort(lblPlant.Text.Trim()));
                    oCmd.ExecuteNonQuery();
                    oCmd = new OleDbCommand("UPDATE [Plan$B3:B3] SET F1 = ?", oConn);
                    oCmd.Parameters.AddWithValue("?", obj_new.SummitNamePlantCen(lblPlant.Text.Trim()));
                    oCmd.ExecuteNonQuery();
                    // This is the count of matching sendmail rows computed earlier.
                    oCmd = new OleDbCommand("UPDATE [Plan$AO7:AO7] SET F1 = '" + loopCt + "'", oConn);
                    oCmd.ExecuteNonQuery();
                    // Event F2 labels AN9 as firm. Any other event that reaches this branch keeps
                    // the forecast label.
                    string flevel = "FORECAST (U)";
                    if (Session["event_f"] == "F2")
                        flevel = "FIRM (U)";
                    oCmd = new OleDbCommand("UPDATE [Plan$AN9:AN9] SET F1 = '" + flevel + "'", oConn);
                    oCmd.ExecuteNonQuery();

                    // Detail แต่ละใบสั่งผลิต
                    if (sender.Count > 0)
                    {
                        // Job i is written to sheet row 11 + i, above the grand totals in row 111.
                        // isSetJ advances six entries per job to that job's block in sender.
                        for (int i = 0; i < sender.Count / 6; i++)
                        {
                            // A -> Shipping Code
                            oCmd = new OleDbCommand("UPDATE [Plan$" + colDetail[0] + Convert.ToString(i + 11) +
                                ":" + colDetail[0] + Convert.ToString(i + 11) + "] SET F1 = ?", oConn);
                            // Column C gets the job key and field 2 joined by a colon, and is
                            // always written. Columns D to G are written only when their value is
                            // non-empty, so an empty value leaves the template cell as it was.
                            oCmd.Parameters.AddWithValue("?", sender[isSetJ].ToString() + ":" + sender[isSetJ + 1].ToString());
                            oCmd.ExecuteNonQuery();

                            // B -> Item ID
                            if (!string.IsNullOrEmpty(sender[isSetJ + 2].ToString()))
                            {
                                oCmd = new OleDbCommand("UPDATE [Plan$" + colDetail[1] + Convert.ToString(i + 11) +
                                    ":" + colDetail[1] + Convert.ToString(i + 11) + "] SET F1 = ?", oConn);
                                oCmd.Parameters.AddWithValue("?", sender[isSetJ + 2].ToString());
                                oCmd.ExecuteNonQuery();
                            }

                            // C -> Item Name
                            if (!string.IsNullOrEmpty(sender[isSetJ + 3].ToString()))
                            {
                                oCmd = new OleDbCommand("UPDATE [Plan$" + colDetail[2] + Convert.ToString(i + 11) +
                                    ":" + colDetail[2] + Convert.ToString(i + 11) + "] SET F1 = ?", oConn);
                                oCmd.Parameters.AddWithValue("?", sender[isSetJ + 3].ToString());
                                oCmd.ExecuteNonQuery();
                            }

                            // D -> จำนวนเดิม:Unit Rule : แสดง
                            if (!string.IsNullOrEmpty(sender[isSetJ + 4].ToString()))
                            {
                                oCmd = new OleDbCommand("UPDATE [Plan$" + colDetail[3] + Convert.ToString(i + 11) +
                                ":" + colDetail[3] + Convert.ToString(i + 11) + "] SET F1 = ?", oConn);
                                oCmd.Parameters.AddWithValue("?", sender[isSetJ + 4].ToString());
                                oCmd.ExecuteNonQuery();
                            }

                            // E -> Unit Rule:D : แสดง
                            if (!string.IsNullOrEmpty(sender[isSetJ + 5].ToString()))
                            {
                                oCmd = new OleDbCommand("UPDATE [Plan$" + colDetail[4] + Convert.ToString(i + 11) +
                                ":" + colDetail[4] + Convert.ToString(i + 11) + "] SET F1 = ?", oConn);
                                oCmd.Parameters.AddWithValue("?", sender[isSetJ + 5].ToString());
                                oCmd.ExecuteNonQuery();
                            }

                            int plusTot = 0;
                            // isSetJ5 is reused here as the index into sender2 and reset to 0 for
                            // each job. All sender2 entries are scanned, and only those with the
                            // current job's key are used.
                            isSetJ5 = 0;
                            ArrayList dt8 = new ArrayList();
                            ArrayList dt8s = new ArrayList();
                            for (int zz = 0; zz < sender2.Count / 5; zz++)
                            {
                                if (string.Compare(sender[isSetJ].ToString(), sender2[isSetJ5].ToString()) == 0)
                                {
                                    if (!string.IsNullOrEmpty(sender2[isSetJ5 + 2].ToString()))
                                    {
                                        // The date is reordered from year-month-day into
                                        // dd-MM-yyyy for CheckSysDate_FromTxtbox. Only entries for
                                        // which that check returns non-zero are counted at all.
                                        string startD = sender2[isSetJ5 + 2].ToString();
                                        string strD = startD.Substring(8, 2) + "-";
                                        strD = strD + startD.Substring(5, 2) + "-";
                                        strD = strD + startD.Substring(0, 4);
                                        int resconStP = CheckSysDate_FromTxtbox(strD);

                                        if (resconStP != 0) // Not Match 0 , available 1
                                        {
                                            // The month of the entry picks its bucket. The current
                                            // month feeds a day cell and the row total in AM. The
                                            // next three months feed per-job sums for AN, AO and
                                            // AP. Any other month is ignored.
                                            string monthSystem2TEMP = startD.Substring(5, 2);
                                            if (string.Compare(monthSystem2TEMP, monthCurrent) == 0)
                                            {
                                                // detect detail each date)
                                                dt8.Add(sender2[isSetJ5]);
                                                dt8.Add(sender2[isSetJ5 + 2]);
                                                dt8.Add(sender2[isSetJ5 + 1]);

                                                int plusChk = 0;
                                                int loopTest1 = 0;
                                                for (int ct = 0; ct < dt8.Count / 3; ct++)
                                                {
                                                    if (string.Compare(sender2[isSetJ5].ToString().Trim(), dt8[loopTest1].ToString().Trim()) == 0)
                                                    {
                                                        if (string.Compare(sender2[isSetJ5 + 2].ToString().Trim(), dt8[loopTest1 + 1].ToString().Trim()) == 0)
                                                        {
                                                            plusChk += System.Convert.ToInt32(System.Convert.ToDouble(dt8[loopTest1 + 2])); ;
                                                        }
                                                    }

                                                    loopTest1 += 3;
                                                }
                                                dt8s.Add(plusChk);

                                                // Characters 8-9 of the date give the day, and
                                                // colDetail[4 + day] gives its column, matching the
                                                // weekday header in row 10. Day 05 lands in column L
                                                // of row 11 + i.
                                                string c1 = sender2[isSetJ5 + 2].ToString().Substring(8, 2);
                                                oCmd.ExecuteNonQuery();
                                                oCmd = new OleDbCommand("UPDATE [Plan$" + colDetail[4 + System.Convert.ToInt32(c1)] +
                                                Convert.ToString(i + 11) + ":" + colDetail[4 + System.Convert.ToInt32(c1)] + Convert.ToString(i + 11) + "] SET F1 = '" +
                                                System.Convert.ToString(Convert.ToInt32(plusChk)) + "'", oConn);
                                                oCmd.ExecuteNonQuery();

                                                // The row total adds each counted current-month
                                                // entry's own amount once, independent of the
                                                // running day sums.
                                                plusTot += System.Convert.ToInt32(System.Convert.ToDouble(sender2[isSetJ5 + 1]));
                                            }
                                            else if (string.Compare(monthSystem2TEMP, plus1) == 0)
                                            {
                                                // These sums for the following three months keep
                                                // growing across this job's entries and are reset
                                                // only after the job's row is written.
                                                plus1Pro += System.Convert.ToInt32(System.Convert.ToDouble(sender2[isSetJ5 + 1]));
                                            }
                                            else if (string.Compare(monthSystem2TEMP, plus2) == 0)
                                            {
                                                plus2Pro += System.Convert.ToInt32(System.Convert.ToDouble(sender2[isSetJ5 + 1]));
                                            }
                                            else if (string.Compare(monthSystem2TEMP, plus3) == 0)
                                            {
                                                plus3Pro += System.Convert.ToInt32(System.Convert.ToDouble(sender2[isSetJ5 + 1]));
                                            }

                                        }
                                    }
                                }
                                isSetJ5 += 5;
                            }

                            // N. Total
                            oCmd = new OleDbCommand("UPDATE [Plan$AM" + Convert.ToString(i + 11) +
                               ":AM" + Convert.ToString(i + 11) + "] SET F1 = '" + plusTot + "'", oConn);
                            oCmd.ExecuteNonQuery();

                            // O.2
                            plusSupply1 += plus1Pro;
                            oCmd = new OleDbCommand("UPDATE [Plan$AN" + Convert.ToString(i + 11) +
                               ":AN" + Convert.ToString(i + 11) + "] SET F1 = '" + plus1Pro + "'", oConn);
                            oCmd.ExecuteNonQuery();

                            plusSupply2 += plus2Pro;
                            oCmd = new OleDbCommand("UPDATE [Plan$AO" + Convert.ToString(i + 11) +
                               ":AO" + Convert.ToString(i + 11) + "] SET F1 = '" + plus2Pro + "'", oConn);
                            oCmd.ExecuteNonQuery();

                            plusSupply3 += plus3Pro;
                            oCmd = new OleDbCommand("UPDATE [Plan$AP" + Convert.ToString(i + 11) +
                               ":AP" + Convert.ToString(i + 11) + "] SET F1 = '" + plus3Pro + "'", oConn);
                            oCmd.ExecuteNonQuery();

                            // The counters are reset so the next job starts from zero. Without
                            // this, its AN to AP cells would include this job's amounts.
                            plusTot = 0;
                            plus1Pro = 0;
                            plus2Pro = 0;
                            plus3Pro = 0;
                            isSetJ += 6;
                        }

                    }

                    // Total ทั้งหมด
                    String strTotal = "UPDATE [Plan$AN111:AN111] SET F1 = '" + plusSupply1 + "'";
                    oCmd = new OleDbCommand(strTotal, oConn);
                    oCmd.ExecuteNonQuery();
                    strTotal = "UPDATE [Plan$AO111:AO111] SET F1 = '" + plusSupply2 + "'";
                    oCmd = new OleDbCommand(strTotal, oConn);
                    oCmd.ExecuteNonQuery();
                    strTotal = "UPDATE [Plan$AP111:AP111] SET F1 = '" + plusSupply3 + "'";
                    oCmd = new OleDbCommand(strTotal, oConn);
                    oCmd.ExecuteNonQuery();
                }
                // The OLE DB connection is closed before Excel opens the same file, so the two do
                // not hold it open at once while Excel saves.
                oConn.Close();
                
                // Excel COM 
                excelApp = new Microsoft.Office.Interop.Excel.Application();
                var excelWorkbookII = excelApp.Workbooks.Open(Server.MapPath("~" +
                "/" + strSerB + "/" + "Plan.xlsx"));
                Microsoft.Office.Interop.Excel.Worksheet excelWorksheet = excelWorkbookII.ActiveSheet;

                // Range
                Microsoft.Office.Interop.Excel.Range dataRange = excelWorksheet.UsedRange;
                var excelRowsTotal = dataRange.Rows;

                if (arr1Dup.Count > 0)
                {
                    int loopArr1 = 0;
                    // Each list is read as consecutive row, column pairs, so a list of four
                    // entries colours two cells.
                    for (int ii = 0; ii < arr1Dup.Count / 2; ii++)
                    {
                        Microsoft.Office.Interop.Excel.Range excelRow = excelRowsTotal.Cells[Convert.ToInt32(arr1Dup[loopArr1]), Convert.ToInt32(arr1Dup[loopArr1 + 1])];
                        excelRow.Interior.Color = System.Drawing.Color.Yellow;
                        loopArr1 += 2;
                    }
                }

                if (arr2Dup.Count > 0)
                {
                    int loopArr1 = 0;
                    for (int ii = 0; ii < arr2Dup.Count / 2; ii++)
                    {
                        Microsoft.Office.Interop.Excel.Range excelRow = excelRowsTotal.Cells[Convert.ToInt32(arr2Dup[loopArr1]), Convert.ToInt32(arr2Dup[loopArr1 + 1])];
                        excelRow.Interior.Color = System.Drawing.Color.MediumPurple;
                        loopArr1 += 2;
                    }
                }

                if (arr3Dup.Count > 0)
                {
                    int loopArr1 = 0;
                    for (int ii = 0; ii < arr3Dup.Count / 2; ii++)
                    {
                        Microsoft.Office.Interop.Excel.Range excelRow = excelRowsTotal.Cells[Convert.ToInt32(arr3Dup[loopArr1]), Convert.ToInt32(arr3Dup[loopArr1 + 1])];
                        excelRow.Interior.Color = System.Drawing.Color.Red;
                        loopArr1 += 2;
                    }
                }

                if (arr4Dup.Count > 0)
                {
                    int loopArr1 = 0;
                    for (int ii = 0; ii < arr4Dup.Count / 2; ii++)
                    {
                        Microsoft.Office.Interop.Excel.Range excelRow = excelRowsTotal.Cells[Convert.ToInt32(arr4Dup[loopArr1]), Convert.ToInt32(arr4Dup[loopArr1 + 1])];
                        excelRow.Interior.Color = System.Drawing.Color.Gray;
                        loopArr1 += 2;
                    }
                }

                if (arr5Dup.Count > 0)
                {
                    int loopArr1 = 0;
                    for (int ii = 0; ii < arr5Dup.Count / 2; ii++)
                    {
                        Microsoft.Office.Interop.Excel.Range excelRow = excelRowsTotal.Cells[Convert.ToInt32(arr5Dup[loopArr1]), Convert.ToInt32(arr5Dup[loopArr1 + 1])];
                        excelRow.Interior.Color = System.Drawing.Color.Pink;
                        loopArr1 += 2;
                    }
                }

                // Save writes back to the same path. Setting excelApp to null after Quit makes the
                // catch block skip its own Quit call.
                excelWorkbookII.Save();
                excelWorkbookII.Close();
                excelApp.Quit();
                excelApp = null;

                // Return file
                string file1 = Session["dateStr"].ToString().Trim().Substring(6) + "-";
                file1 = file1 + Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
                file1 = file1 + Session["dateStr"].ToString().Trim().Substring(0, 2);

                string file2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
                file2 = file2 + Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
                file2 = file2 + Session["dateStp"].ToString().Trim().Substring(0, 2);

                string localPath = Server.MapPath("~" + "/" + strSerB + "/" + fileZIP);
                // The returned value is the physical path of the per-user copy that was just
                // saved.
                string retVal = excel;
                return retVal;
            }
            catch (Exception ex)
            {
                // On failure the OLE DB connection is closed and Excel is asked to quit. Errors
                // from Quit are swallowed so the empty-string return still happens.
                if (oConn != null)
                    oConn.Close();
                if (excelApp != null)
                {
                    try
                    {
                        excelApp.Quit();
                    }
                    catch (Exception) { }
                }
                return "";
            }
        }


    }
}
