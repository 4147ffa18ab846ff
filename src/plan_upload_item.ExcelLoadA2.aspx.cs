/*
 * Builds a per-user copy of an Excel plan template, fills it with header data and daily and
 * monthly quantities, and sends it to the browser as a download. ExcelLoadA2 first copies the
 * template and runs several SqlConnection lookups for contacts, a plan count and a phone number.
 * It then takes item records from SearchData. When the session event code matches FA, F1 or F2, it
 * writes cells into the copy through an OLE DB connection. It then reopens the file with Excel
 * interop to set cell colours and save it. The file has to be fully written and saved before
 * TransmitFile streams it, and any exception ends in a page message and an empty result.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using ClosedXML.Excel;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Configuration;
using System.Collections;
using Excel = Microsoft.Office.Interop.Excel;
using System.Threading;


namespace edicenter
{
    public partial class plan_upload_item : System.Web.UI.Page
    {

        /// <summary>
        /// Returns the physical path of the filled workbook after sending it as an attachment, or
        /// an empty string when any step throws. It reads the Session keys ULogin, event_f,
        /// dateStr, id_vender and USNAME, and the page labels for MRP, plant, vendor, SA number and
        /// date range. A missing session key or a label too short for the Substring calls raises an
        /// exception that lands in the catch at the end.
        /// </summary>
        public string ExcelLoadA2()
        {
            try
            {
                // The template at the site root is the source for every download; it is copied and
                // never edited in place.
                string str_location = Server.MapPath("~/Plan.xlsx");
                string str_path = "FormatA";
                // Directories are created on demand: first the shared FormatA folder, then a
                // subfolder named after the logged-in user, so each user's download is built in
                // that user's own folder.
                if (!Directory.Exists(Server.MapPath("~/" + str_path + "/")))
                    Directory.CreateDirectory(Server.MapPath("~/" + str_path + "/"));

                string str_path_user = str_path + "/" + Session["ULogin"].ToString().Trim();
                string str_file_name = "Plan.xlsx";

                if (!Directory.Exists(Server.MapPath("~/" + str_path_user + "/")))
                    Directory.CreateDirectory(Server.MapPath("~/" + str_path_user + "/"));
                // Any earlier copy is deleted before copying, because File.Copy without overwrite
                // throws when the target exists; each request therefore starts from the untouched
                // template rather than one that still holds a previous run's values.
                if (!File.Exists(Server.MapPath("~/" + str_path_user + "/" + str_file_name)))
                    File.Copy(str_location, Server.MapPath("~/" + str_path_user + "/" + str_file_name));
                else
                {
                    File.Delete(Server.MapPath("~/" + str_path_user + "/" + str_file_name));
                    File.Copy(str_location, Server.MapPath("~/" + str_path_user + "/" + str_file_name));
                }

                string str_result = Server.MapPath("~/" + str_path_user + "/" + str_file_name);


                //---------------Address E-mail---------------
                string str_spm_user_mobile = "";
                string str_cen_user_mobile = "";

                // One connection serves the three lookups below in turn; each reader is closed
                // before the next command runs, since a SqlConnection allows only one open reader
                // unless MARS is enabled.
                SqlConnection con_u = new SqlConnection(obj_new.str_con());
                con_u.Open();

                string str_s_u = "SELECT mobile,email_new FROM tb_useracess WHERE user_name = @user_name ";
                SqlCommand com_u = new SqlCommand(str_s_u, con_u);
                // The user key joins MRP and plant with a bare P, e.g. MRP "M01" and plant "1000"
                // give "M01P1000"; the plan lookup further down joins them with ":P" instead.
                com_u.Parameters.AddWithValue("@user_name", lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim());
                SqlDataReader dr_u = com_u.ExecuteReader();
                ArrayList al_spm_user_mobile = new ArrayList();
                // Each row adds two entries, mobile then email_new, so a count above zero means at
                // least two entries and index 1 exists; only the first row's pair is used.
                while (dr_u.Read())
                {
                    al_spm_user_mobile.Add(dr_u[0].ToString().Trim());
                    al_spm_user_mobile.Add(dr_u[1].ToString().Trim());
                }
                dr_u.Close();
                // Both strings stay empty when no user row exists, and the sheet cell that takes
                // the second one is then written as empty text.
                if (al_spm_user_mobile.Count > 0)
                {
                    str_spm_user_mobile = al_spm_user_mobile[0].ToString();
                    str_cen_user_mobile = al_spm_user_mobile[1].ToString();
                }

                string str_vender_user_mobile = "";

                // The vendor contact is the first mail value found for the vendor code; later rows
                // are ignored and no row leaves the string empty.
                str_s_u = "SELECT mail FROM tb_user_vender WHERE vendor_sap = @vendor_sap ";
                SqlCommand com_vu = new SqlCommand(str_s_u, con_u);
                com_vu.Parameters.AddWithValue("@vendor_sap", lblVender.Text.Trim());
                SqlDataReader dr_vu = com_vu.ExecuteReader();
                ArrayList al_vender_mobile = new ArrayList();
                while (dr_vu.Read())
                {
                    al_vender_mobile.Add(dr_vu[0].ToString().Trim());
                }
                dr_vu.Close();
                if (al_vender_mobile.Count > 0)
                {
                    str_vender_user_mobile = al_vender_mobile[0].ToString().Trim();
                }
                //--------------------------------------------


                string str_plan = "";
                // Takes the two characters at positions 3–4 of the start date, which is the month
                // for a dd/MM/yyyy value, e.g. "05/03/2024" gives "03"; this same month text is
                // passed for both dateFrm and dateTo.
                string str_date_mount = lblDateFrm.Text.Trim().Substring(3, 2);
                str_s_u = "SELECT * FROM tb_mrp_sendmail_vender WHERE vender_id = @vender_id " +
                "AND dateFrm = @dateFrm AND dateTo = @dateTo " +
                "AND mrp_user = @mrp_user AND eventF = @eventF AND sa_no = @sa_no ORDER BY dateTo";
                SqlCommand com_anv = new SqlCommand(str_s_u, con_u);
                com_anv.Parameters.AddWithValue("@vender_id", lblVender.Text.Trim());
                com_anv.Parameters.AddWithValue("@dateFrm", str_date_mount);
                com_anv.Parameters.AddWithValue("@dateTo", str_date_mount);
                // Here the key has the form "M01:P1000", unlike the bare P used for tb_useracess.
                com_anv.Parameters.AddWithValue("@mrp_user", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                com_anv.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                com_anv.Parameters.AddWithValue("@sa_no", lblSANo.Text.Trim());
                SqlDataReader dr_anv = com_anv.ExecuteReader();
                ArrayList al_tb_mrp_sendemail_vender = new ArrayList();

                while (dr_anv.Read())
                {
                    // Each row contributes its first eight columns as strings, so the list length
                    // is always a multiple of eight; SELECT * must return at least eight columns
                    // or the index throws.
                    for (int i = 0; i < 8; i++)
                    {
                        al_tb_mrp_sendemail_vender.Add(dr_anv[i].ToString().Trim());
                    }
                }
                dr_anv.Close();
                con_u.Close();

                if (al_tb_mrp_sendemail_vender.Count > 0)
                {
                    int row_plan = 0;
                    // The loop only counts rows, giving Count / 8; e.g. 24 stored values mean 3
                    // rows. The result is written as text to cell AO7, and no rows gives "0".
                    for (int i = 0; i < (al_tb_mrp_sendemail_vender.Count / 8); i++)
                    {
                        row_plan++;
                    }

                    str_plan = row_plan.ToString();
                }
                else
                {
                    str_plan = "0";
                }


                // The phone lookup uses a second database, named by the VenderProfile connection
                // string, opened and closed around its single query.
                string str_conn_s = System.Configuration.ConfigurationManager.ConnectionStrings["VenderProfile"].ConnectionString;
                SqlConnection con_v = new SqlConnection(str_conn_s);
                con_v.Open();

                string str_phone = "",
                str_vendor_sap = "";

                char[] carr_vendor_sap = lblVender.Text.Trim().ToCharArray();
                int ints_vendor_sap = 0;
                // Strips leading zeros from the vendor code. The flag turns on at the first
                // character that is not '0' and stays on, so inner zeros are kept: "0000120345"
                // becomes "120345". An all-zero or empty code leaves str_vendor_sap empty, and it
                // is sent that way as VID2.
                for (int i = 0; i < carr_vendor_sap.Length; i++)
                {
                    if (string.Compare(carr_vendor_sap[i].ToString(), "0") != 0
                    && ints_vendor_sap == 0)
                    {
                        ints_vendor_sap = 1;
                    }

                    if (ints_vendor_sap == 1)
                    {
                        str_vendor_sap += carr_vendor_sap[i].ToString();
                    }
                }

                str_s_u = "SELECT VCTel1 FROM tb_vender WHERE VID2 = @vid2 ";
                SqlCommand com_v = new SqlCommand(str_s_u, con_v);
                com_v.Parameters.AddWithValue("@vid2", str_vendor_sap);
                SqlDataReader dr_v = com_v.ExecuteReader();
                ArrayList al_phone = new ArrayList();
                while (dr_v.Read())
                {
                    al_phone.Add(dr_v[0].ToString().Trim());
                }
                dr_v.Close();
                con_v.Close();

                // The first phone value wins; no row leaves str_phone empty for cell Y3.
                if (al_phone.Count > 0)
                {
                    str_phone = al_phone[0].ToString().Trim();
                }

                // The configured OLE DB string is a format template: {0} receives the path of the
                // user's copy and {1} receives "No". The connection is created here but opened
                // only inside the event branch, while the Close after that branch runs in every
                // case.
                string cs = ConfigurationManager.ConnectionStrings["Excel07ConString"].ConnectionString;
                string path = Server.MapPath("~/" + str_path_user + "/" + str_file_name);
                cs = string.Format(cs, path, "No");
                OleDbConnection conn = new OleDbConnection(cs);
                // Column letters from C to AP, 40 entries: index 0 is C, index 5 is H and index 39
                // is AP. Columns C–G hold item fields and H onward one column per day, with day d
                // at index 4 + d, so day 1 is H and day 31 is AL. AM–AP hold the totals.
                string[] mulzArr = { "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z", "AA", "AB", "AC", "AD", "AE", "AF", "AG", "AH", "AI", "AJ", "AK", "AL", "AM", "AN", "AO", "AP" };
                // str_date is the month of Session["dateStr"], read from positions 3–4 the same
                // way as the label dates.
                string str_date = Session["dateStr"].ToString().Trim().Substring(3, 2);
                string str_date1 = "",
                str_date2 = "",
                str_date3 = "";

                // Computes the next three months as two-digit text, with December wrapping to
                // January: "11" gives "12", "01", "02" and "04" gives "05", "06", "07".
                // Single-digit results get a leading zero so they compare equal to the month cut
                // from yyyy-MM-dd record dates.
                if (string.Compare(str_date, "12") == 0)
                {
                    str_date1 = "01";
                }
                else
                {
                    str_date1 = Convert.ToString(Convert.ToInt32(str_date) + 1);
                    if (str_date1.Length == 1)
                        str_date1 = "0" + str_date1;
                }

                if (string.Compare(str_date1, "12") == 0)
                {
                    str_date2 = "01";
                }
                else
                {
                    str_date2 = Convert.ToString(Convert.ToInt32(str_date1) + 1);
                    if (str_date2.Length == 1)
                        str_date2 = "0" + str_date2;
                }

                if (string.Compare(str_date2, "12") == 0)
                {
                    str_date3 = "01";
                }
                else
                {
                    str_date3 = Convert.ToString(Convert.ToInt32(str_date2) + 1);
                    if (str_date3.Length == 1)
                        str_date3 = "0" + str_date3;
                }

                // These three sums collect quantities for the first, second and third following
                // month of the item being written; they are reset after each item's row.
                int i_imp_all_f1 = 0;
                int i_imp_all_f2 = 0;
                int i_imp_all_f3 = 0;




                // SearchData returns a flat list of ten values per record. As used here, value 0
                // is the grouping key, value 4 the quantity, and value 5 a yyyy-MM-dd date whose
                // positions 5–6 give the month; the other values are copied into item and detail
                // lists.
                ArrayList al_tb_planitem_vender_all = new ArrayList();
                al_tb_planitem_vender_all = SearchData();


                // Each colour list holds row and column pairs, read two entries at a time by the
                // colouring loops after the OLE DB pass.
                ArrayList al_gray = new ArrayList();
                ArrayList al_pupul = new ArrayList();
                ArrayList al_red = new ArrayList();
                ArrayList al_gray_cell = new ArrayList();
                ArrayList al_pink = new ArrayList();

                /************************************** F1   ************************************************/
                if (Session["event_f"] == "FA" || Session["event_f"] == "F1"
                    || Session["event_f"] == "F2"
                    )
                {


                    // al_plan_export1a gets six values per item: fields 0, 2, 1, 3, 7 and 8 of the
                    // first record in a run of one key. al_plan_export1b gets five values for
                    // every kept record: fields 0, 4, 5, 6 and 9, so key, quantity and date sit at
                    // offsets 0, 1 and 2.
                    ArrayList al_plan_export1a = new ArrayList();

                    ArrayList al_plan_export1b = new ArrayList();


                    /************************************************************/

                    int inR1 = 0;

                    int inC1 = 0;

                    string strTransectionNo1 = "";

                    // Walks the records ten values at a time, with inC1 as the offset of the
                    // current record. A record is kept only when its date month equals the current
                    // month or one of the three that follow; only the month text is compared.
                    for (int inC = 0; inC < (al_tb_planitem_vender_all.Count / 10); inC++)
                    {
                        if (string.Compare(str_date, al_tb_planitem_vender_all[inC1 + 5].ToString().Substring(5, 2)) == 0)
                        {

                            // A header entry is added only when the key differs from the previous
                            // kept record's key. The list must arrive grouped by key for each key
                            // to appear once, because the same key returning after another key
                            // yields a second header row. The four branches differ only in the
                            // month they match.
                            if (string.Compare(strTransectionNo1, al_tb_planitem_vender_all[inC1].ToString()) != 0)
                            {
                                strTransectionNo1 = al_tb_planitem_vender_all[inC1].ToString();

                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 2].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 1].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 3].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 7].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 8].ToString());

                            }

                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 4].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 5].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 6].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 9].ToString());
                        }
                        else if (string.Compare(str_date1, al_tb_planitem_vender_all[inC1 + 5].ToString().Substring(5, 2)) == 0)
                        {
                            if (string.Compare(strTransectionNo1, al_tb_planitem_vender_all[inC1].ToString()) != 0)
                            {
                                strTransectionNo1 = al_tb_planitem_vender_all[inC1].ToString();

                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 2].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 1].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 3].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 7].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 8].ToString());

                            }

                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 4].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 5].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 6].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 9].ToString());

                        }
                        else if (string.Compare(str_date2, al_tb_planitem_vender_all[inC1 + 5].ToString().Substring(5, 2)) == 0)
                        {
                            if (string.Compare(strTransectionNo1, al_tb_planitem_vender_all[inC1].ToString()) != 0)
                            {
                                strTransectionNo1 = al_tb_planitem_vender_all[inC1].ToString();

                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 2].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 1].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 3].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 7].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 8].ToString());

                            }
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 4].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 5].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 6].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 9].ToString());

                        }
                        else if (string.Compare(str_date3, al_tb_planitem_vender_all[inC1 + 5].ToString().Substring(5, 2)) == 0)
                        {
                            if (string.Compare(strTransectionNo1, al_tb_planitem_vender_all[inC1].ToString()) != 0)
                            {
                                strTransectionNo1 = al_tb_planitem_vender_all[inC1].ToString();

                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 2].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 1].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 3].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 7].ToString());
                                al_plan_export1a.Add(al_tb_planitem_vender_all[inC1 + 8].ToString());

                            }

                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 4].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 5].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 6].ToString());
                            al_plan_export1b.Add(al_tb_planitem_vender_all[inC1 + 9].ToString());
                        }

                        // Ten values per record, so the offset moves to the start of the next
                        // record.
                        inC1 = inC1 + 10;
                    }




                    //----------------------------

                    inR1 = 0;
                    // inC1 is reused from here as the offset into al_plan_export1a, six values per
                    // item.
                    inC1 = 0;

                    conn.Open();

                    //*********************A-I*********************
                    OleDbCommand oSetCmd = new OleDbCommand("UPDATE [Plan$B2:B2] SET F1 = 'บริษัท ตัวอย่าง จำกัด (โรงงาน xxx)'", conn);
                    // B2 is written again further down with a plant description, which replaces
                    // this value.
                    oSetCmd.ExecuteNonQuery();

                    // Month and year come from dateStr: positions 3–4 and everything from position
                    // 6, e.g. "15/02/2024" gives 2 and 2024.
                    int intMounth = Convert.ToInt16(Session["dateStr"].ToString().Trim().Substring(3, 2));

                    int intYear = Convert.ToInt16(Session["dateStr"].ToString().Trim().Substring(6));

                    int intDayG = DateTime.DaysInMonth(intYear, intMounth);





                    // The days past 27 decide which day headers 28–31 in row 9 are written.
                    // February 2024 has 29 days, giving 2, so AI9 and AJ9 are filled; a 31-day
                    // month gives 4 and falls to the default, writing 28 through 31. Any value
                    // other than 1, 2 or 3 takes the default branch.
                    int intDayG2 = intDayG - 27;

                    switch (intDayG2)
                    {
                        case 1:
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", conn);
                            oSetCmd.ExecuteNonQuery();
                            break;
                        case 2:
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", conn);
                            oSetCmd.ExecuteNonQuery();
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AJ9:AJ9] SET F1 = '29'", conn);
                            oSetCmd.ExecuteNonQuery();
                            break;
                        case 3:
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", conn);
                            oSetCmd.ExecuteNonQuery();
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AJ9:AJ9] SET F1 = '29'", conn);
                            oSetCmd.ExecuteNonQuery();
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AK9:AK9] SET F1 = '30'", conn);
                            oSetCmd.ExecuteNonQuery();
                            break;
                        default:
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AI9:AI9] SET F1 = '28'", conn);
                            oSetCmd.ExecuteNonQuery();
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AJ9:AJ9] SET F1 = '29'", conn);
                            oSetCmd.ExecuteNonQuery();
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AK9:AK9] SET F1 = '30'", conn);
                            oSetCmd.ExecuteNonQuery();
                            oSetCmd = new OleDbCommand("UPDATE [Plan$AL9:AL9] SET F1 = '31'", conn);
                            oSetCmd.ExecuteNonQuery();
                            break;

                    }


                    int intMount1 = Convert.ToInt32(Session["dateStr"].ToString().Trim().Substring(3, 2));
                    int intYear1 = Convert.ToInt32(Session["dateStr"].ToString().Trim().Substring(6));
                    // Row 10 gets the DayName text for each day of the month, from H10 for day 1
                    // to AL10 for day 31, the same column mapping the quantities use.
                    for (int i = 1; i <= intDayG; i++)
                    {
                        string _dayrunning = obj_new.DayName(i, intMount1, intYear1);
                        string _dayre = "UPDATE [Plan$" + mulzArr[5 + (i - 1)] + "10:" + mulzArr[5 + (i - 1)] + "10] SET F1 = '" + _dayrunning + "'";
                        oSetCmd = new OleDbCommand(_dayre, conn);
                        oSetCmd.ExecuteNonQuery();
                    }

                    // The current month's name goes to H7.
                    string monthString1 = obj_new.MonthName(1, intMount1, intYear1);
                    oSetCmd = new OleDbCommand("UPDATE [Plan$H7:H7] SET F1 = '" + monthString1 + "'", conn);
                    oSetCmd.ExecuteNonQuery();
                    //--------------
                    int intMount2 = 0;
                    int int_m1 = 0;
                    int int_m2 = 0;
                    int intYear2_ = 0;
                    int int_y1 = 0;
                    int int_y2 = 0;
                    // Each of the next three months rolls December into January of the following
                    // year before its name is written to AN10, AO10 and AP10. November 2024 gives
                    // December 2024, January 2025 and February 2025, the same months whose
                    // quantities are summed into AN, AO and AP.
                    if (intMount1 == 12)
                    {
                        intMount2 = 1;
                        intYear2_ = intYear1 + 1;
                    }
                    else
                    {
                        intMount2 = intMount1 + 1;
                        intYear2_ = intYear1;
                    }
                    monthString1 = obj_new.MonthName(1, intMount2, intYear2_);
                    oSetCmd = new OleDbCommand("UPDATE [Plan$AN10:AN10] SET F1 = '" + monthString1 + "'", conn);
                    oSetCmd.ExecuteNonQuery();

                    if (intMount2 == 12)
                    {
                        int_m1 = 1;
                        int_y1 = intYear2_ + 1;
                    }
                    else
                    {
                        int_m1 = intMount2 + 1;
                        int_y1 = intYear2_;
                    }
                    monthString1 = obj_new.MonthName(1, int_m1, int_y1);
                    oSetCmd = new OleDbCommand("UPDATE [Plan$AO10:AO10] SET F1 = '" + monthString1 + "'", conn);
                    oSetCmd.ExecuteNonQuery();

                    if (int_m1 == 12)
                    {
                        int_m2 = 1;
                        int_y2 = int_y1 + 1;
                    }
                    else
                    {
                        int_m2 = int_m1 + 1;
                        int_y2 = int_y1;
                    }
                    monthString1 = obj_new.MonthName(1, int_m2, int_y2);
                    oSetCmd = new OleDbCommand("UPDATE [Plan$AP10:AP10] SET F1 = '" + monthString1 + "'", conn);
                    oSetCmd.ExecuteNonQuery();

                    // These header values use a positional ? placeholder. OLE DB binds by order
                    // and ignores the parameter name, so each command must carry exactly one
                    // parameter.
                    oSetCmd = new OleDbCommand("UPDATE [Plan$Y2:Y2] SET F1 = ?", conn);
                    oSetCmd.Parameters.AddWithValue("@value", Session["id_vender"].ToString() + ":" + lblCompany.Text);
                    oSetCmd.ExecuteNonQuery();

                    oSetCmd = new OleDbCommand("UPDATE [Plan$AM2:AM2] SET F1 = ?", conn);
                    oSetCmd.Parameters.AddWithValue("@value", lblMRP.Text + ":" + lblPlant.Text);
                    oSetCmd.ExecuteNonQuery();

                    oSetCmd = new OleDbCommand("UPDATE [Plan$AM3:AM3] SET F1 = ?", conn);
                    oSetCmd.Parameters.AddWithValue("@value", Session["USNAME"].ToString().Trim());
                    oSetCmd.ExecuteNonQuery();

                    // AM4 gets the email_new value from the user lookup, Y4 the vendor mail and Y3
                    // the phone found above.
                    oSetCmd = new OleDbCommand("UPDATE [Plan$AM4:AM4] SET F1 = ?", conn);
                    oSetCmd.Parameters.AddWithValue("@value", str_cen_user_mobile);
                    oSetCmd.ExecuteNonQuery();

                    oSetCmd = new OleDbCommand("UPDATE [Plan$Y4:Y4] SET F1 = ?", conn);
                    oSetCmd.Parameters.AddWithValue("@value", str_vender_user_mobile);
                    oSetCmd.ExecuteNonQuery();

                    oSetCmd = new OleDbCommand("UPDATE [Plan$Y3:Y3] SET F1 = ?", conn);
                    oSetCmd.Parameters.AddWithValue("@value", str_phone);
                    oSetCmd.ExecuteNonQuery();

                    // B2–B4 take the text returned by three obj_new helpers, each given the
                    // trimmed plant label.
                    oSetCmd = new OleDbCommand("UPDATE [Plan$B4:B4] SET F1 = ?", conn);
                    oSetCmd.Parameters.AddWithValue("@value", obj_new.SummitNamePlant(lblPlant.Text.Trim()));
                    oSetCmd.ExecuteNonQuery();

                    oSetCmd = new OleDbCommand("UPDATE [Plan$B2:B2] SET F1 = ?", conn);
                    oSetCmd.Parameters.AddWithValue("@value", obj_new.SummitNamePlantShort(lblPlant.Text.Trim()));
                    oSetCmd.ExecuteNonQuery();

                    oSetCmd = new OleDbCommand("UPDATE [Plan$B3:B3] SET F1 = ?", conn);
                    oSetCmd.Parameters.AddWithValue("@value", obj_new.SummitNamePlantCen(lblPlant.Text.Trim()));
                    oSetCmd.ExecuteNonQuery();

                    // AO7 receives the row count of matching entries in tb_mrp_sendmail_vender.
                    oSetCmd = new OleDbCommand("UPDATE [Plan$AO7:AO7] SET F1 = '" + str_plan + "'", conn);
                    oSetCmd.ExecuteNonQuery();

                    // AN9 labels the following-month columns "FIRM (U)" when the event code is F2
                    // and "FORECAST (U)" otherwise.
                    string str_event_f = "FORECAST (U)";
                    if (Session["event_f"] == "F2")
                        str_event_f = "FIRM (U)";
                    oSetCmd = new OleDbCommand("UPDATE [Plan$AN9:AN9] SET F1 = '" + str_event_f + "'", conn);
                    oSetCmd.ExecuteNonQuery();



                    // Column totals over all items for AN, AO and AP, written to row 111 after the
                    // loop.
                    int int_AN = 0;

                    int int_AO = 0;

                    int int_AP = 0;

                    // Writes one sheet row per header entry, starting at row 11 (k = 0 gives row
                    // 11), with inC1 stepping by six. Column C gets the key and field 2 joined by
                    // a colon. D to G get the remaining four values, each written only when it is
                    // not empty, so otherwise the template cell keeps its content.
                    for (int k = 0; k < (al_plan_export1a.Count / 6); k++)
                    {
                        string _buffer_ir = "UPDATE [Plan$" + mulzArr[0] + Convert.ToString(k + 11) + ":" + mulzArr[0] + Convert.ToString(k + 11) + "] SET F1 = ?";
                        oSetCmd = new OleDbCommand(_buffer_ir, conn);
                        oSetCmd.Parameters.AddWithValue("@value", al_plan_export1a[inC1].ToString() + ":" + al_plan_export1a[inC1 + 1].ToString());
                        oSetCmd.ExecuteNonQuery();

                        if (!String.IsNullOrEmpty(al_plan_export1a[inC1 + 2].ToString()))
                        {
                            _buffer_ir = "UPDATE [Plan$" + mulzArr[1] + Convert.ToString(k + 11) + ":" + mulzArr[1] + Convert.ToString(k + 11) + "] SET F1 = ?";
                            oSetCmd = new OleDbCommand(_buffer_ir, conn);
                            oSetCmd.Parameters.AddWithValue("@value", al_plan_export1a[inC1 + 2].ToString());
                            oSetCmd.ExecuteNonQuery();
                        }

                        if (!String.IsNullOrEmpty(al_plan_export1a[inC1 + 3].ToString()))
                        {
                            _buffer_ir = "UPDATE [Plan$" + mulzArr[2] + Convert.ToString(k + 11) + ":" + mulzArr[2] + Convert.ToString(k + 11) + "] SET F1 = ?";
                            oSetCmd = new OleDbCommand(_buffer_ir, conn);
                            oSetCmd.Parameters.AddWithValue("@value", al_plan_export1a[inC1 + 3].ToString());
                            oSetCmd.ExecuteNonQuery();
                        }

                        if (!String.IsNullOrEmpty(al_plan_export1a[inC1 + 4].ToString()))
                        {
                            _buffer_ir = "UPDATE [Plan$" + mulzArr[3] + Convert.ToString(k + 11) + ":" + mulzArr[3] + Convert.ToString(k + 11) + "] SET F1 = ?";
                            oSetCmd = new OleDbCommand(_buffer_ir, conn);
                            oSetCmd.Parameters.AddWithValue("@value", al_plan_export1a[inC1 + 4].ToString());
                            oSetCmd.ExecuteNonQuery();
                        }

                        if (!String.IsNullOrEmpty(al_plan_export1a[inC1 + 5].ToString()))
                        {
                            _buffer_ir = "UPDATE [Plan$" + mulzArr[4] + Convert.ToString(k + 11) + ":" + mulzArr[4] + Convert.ToString(k + 11) + "] SET F1 = ?";
                            oSetCmd = new OleDbCommand(_buffer_ir, conn);
                            oSetCmd.Parameters.AddWithValue("@value", al_plan_export1a[inC1 + 5].ToString());
                            oSetCmd.ExecuteNonQuery();
                        }

                        // Per-item sums start at zero, and inR1 rescans al_plan_export1b from its
                        // start for every item, five values per record.
                        int i_imp_allDate = 0;

                        inR1 = 0;

                        // al_From_ToDate holds key, date and quantity triples for this item's
                        // current-month records, and al_numbersss collects each running sum; both
                        // are recreated for every item.
                        ArrayList al_From_ToDate = new ArrayList();

                        ArrayList al_numbersss = new ArrayList();

                        for (int n = 0; n < (al_plan_export1b.Count / 5); n++)
                        {

                            // Only records whose key equals the current item's key and whose date
                            // is not empty are counted.
                            if (string.Compare(al_plan_export1a[inC1].ToString(), al_plan_export1b[inR1].ToString()) == 0)
                            {

                                if (!String.IsNullOrEmpty(al_plan_export1b[inR1 + 2].ToString()))
                                {
                                    // Reorders yyyy-MM-dd into dd-MM-yyyy for
                                    // CheckSysDate_FromTxtbox, e.g. "2024-11-05" becomes
                                    // "05-11-2024"; a record counts only when that call returns
                                    // non-zero.
                                    string strDate2 = al_plan_export1b[inR1 + 2].ToString();
                                    string strDate2_yyyymmdd = strDate2.Substring(8, 2) + "-";
                                    strDate2_yyyymmdd = strDate2_yyyymmdd + strDate2.Substring(5, 2) + "-";
                                    strDate2_yyyymmdd = strDate2_yyyymmdd + strDate2.Substring(0, 4);

                                    int intCheckSysDae = CheckSysDate_FromTxtbox(strDate2_yyyymmdd);


                                    if (intCheckSysDae != 0)
                                    {

                                        string strDateMount = strDate2.Substring(5, 2);

                                        // Current-month records go to a day column and records in
                                        // the next three months go to the month sums; months
                                        // outside the four are dropped.
                                        if (string.Compare(strDateMount, str_date) == 0)
                                        {
                                            al_From_ToDate.Add(al_plan_export1b[inR1]);
                                            al_From_ToDate.Add(al_plan_export1b[inR1 + 2]);
                                            al_From_ToDate.Add(al_plan_export1b[inR1 + 1]);


                                            // After the triple is appended, this loop sums every
                                            // stored triple with the same key and date, so several
                                            // records for one day add up. Quantities 10 then 15 on
                                            // the 5th write 10 and then 25 to that day's cell, and
                                            // the later write replaces the earlier one.
                                            int int_su111 = 0;

                                            int int_m_idx = 0;
                                            for (int m = 0; m < (al_From_ToDate.Count / 3); m++)
                                            {
                                                if (string.Compare(al_plan_export1b[inR1].ToString().Trim(), al_From_ToDate[int_m_idx].ToString().Trim()) == 0)
                                                {
                                                    if (string.Compare(al_plan_export1b[inR1 + 2].ToString().Trim(), al_From_ToDate[int_m_idx + 1].ToString().Trim()) == 0)
                                                    {
                                                        int_su111 = int_su111 + Convert.ToInt32(Convert.ToDouble(al_From_ToDate[int_m_idx + 2]));
                                                    }
                                                }
                                                int_m_idx = int_m_idx + 3;
                                            }

                                            al_numbersss.Add(int_su111);

                                            string dated_3 = al_plan_export1b[inR1 + 2].ToString().Substring(8, 2);

                                            oSetCmd.ExecuteNonQuery();

                                            // The day of the month picks the column as mulzArr[4 +
                                            // day]: day 5 gives index 9, column L. The row is k +
                                            // 11, the item's row.
                                            _buffer_ir = "UPDATE [Plan$" + mulzArr[4 + Convert.ToInt32(dated_3)] + Convert.ToString(k + 11) + ":" + mulzArr[4 + Convert.ToInt32(dated_3)] + Convert.ToString(k + 11) + "] SET F1 = '" + Convert.ToString(Convert.ToInt32(int_su111)) + "'";

                                            oSetCmd = new OleDbCommand(_buffer_ir, conn);
                                            oSetCmd.ExecuteNonQuery();

                                            // The month total adds each record's own quantity once
                                            // rather than the running sum, so AM stays right when
                                            // one day has several records.
                                            i_imp_allDate = i_imp_allDate + Convert.ToInt32(Convert.ToDouble(al_plan_export1b[inR1 + 1]));
                                        }
                                        else if (string.Compare(strDateMount, str_date1) == 0)
                                        {
                                            i_imp_all_f1 = i_imp_all_f1 + Convert.ToInt32(Convert.ToDouble(al_plan_export1b[inR1 + 1]));
                                        }
                                        else if (string.Compare(strDateMount, str_date2) == 0)
                                        {
                                            i_imp_all_f2 = i_imp_all_f2 + Convert.ToInt32(Convert.ToDouble(al_plan_export1b[inR1 + 1]));
                                        }
                                        else if (string.Compare(strDateMount, str_date3) == 0)
                                        {
                                            i_imp_all_f3 = i_imp_all_f3 + Convert.ToInt32(Convert.ToDouble(al_plan_export1b[inR1 + 1]));
                                        }
                                    }

                                }

                            }

                            // Five values per record in al_plan_export1b.
                            inR1 = inR1 + 5;

                        }

                        // Writes the item's current-month total to AM and its three
                        // following-month totals to AN, AO and AP on the same row, adding the
                        // latter three into the column totals.
                        _buffer_ir = "UPDATE [Plan$AM" + Convert.ToString(k + 11) + ":AM" + Convert.ToString(k + 11) + "] SET F1 = '" + i_imp_allDate + "'";
                        oSetCmd = new OleDbCommand(_buffer_ir, conn);
                        oSetCmd.ExecuteNonQuery();

                        int_AN = int_AN + i_imp_all_f1;
                        _buffer_ir = "UPDATE [Plan$AN" + Convert.ToString(k + 11) + ":AN" + Convert.ToString(k + 11) + "] SET F1 = '" + i_imp_all_f1 + "'";
                        oSetCmd = new OleDbCommand(_buffer_ir, conn);
                        oSetCmd.ExecuteNonQuery();

                        int_AO = int_AO + i_imp_all_f2;
                        _buffer_ir = "UPDATE [Plan$AO" + Convert.ToString(k + 11) + ":AO" + Convert.ToString(k + 11) + "] SET F1 = '" + i_imp_all_f2 + "'";
                        oSetCmd = new OleDbCommand(_buffer_ir, conn);
                        oSetCmd.ExecuteNonQuery();

                        int_AP = int_AP + i_imp_all_f3;
                        _buffer_ir = "UPDATE [Plan$AP" + Convert.ToString(k + 11) + ":AP" + Convert.ToString(k + 11) + "] SET F1 = '" + i_imp_all_f3 + "'";
                        oSetCmd = new OleDbCommand(_buffer_ir, conn);
                        oSetCmd.ExecuteNonQuery();

                        // Resetting here keeps one item's sums from carrying into the next row.
                        i_imp_allDate = 0;

                        i_imp_all_f1 = 0;

                        i_imp_all_f2 = 0;

                        i_imp_all_f3 = 0;

                        // Six values per item in al_plan_export1a.
                        inC1 = inC1 + 6;
                    }

                    string str_111 = "";

                    // The column totals land in row 111 of AN, AO and AP, below the item rows that
                    // start at row 11.
                    str_111 = "UPDATE [Plan$AN111:AN111] SET F1 = '" + int_AN + "'";
                    oSetCmd = new OleDbCommand(str_111, conn);
                    oSetCmd.ExecuteNonQuery();

                    str_111 = "UPDATE [Plan$AO111:AO111] SET F1 = '" + int_AO + "'";
                    oSetCmd = new OleDbCommand(str_111, conn);
                    oSetCmd.ExecuteNonQuery();

                    str_111 = "UPDATE [Plan$AP111:AP111] SET F1 = '" + int_AP + "'";
                    oSetCmd = new OleDbCommand(str_111, conn);
                    oSetCmd.ExecuteNonQuery();

                }

                conn.Close();



                // After the OLE DB connection is closed, the same file is opened through Excel
                // interop to set fill colours, which OLE DB UPDATE statements cannot do. This
                // requires Excel to be installed on the server.
                Excel.Application objExcel = new Excel.Application();

                Excel.Workbooks books = null;
                Excel.Workbook book = null;
                Excel.Worksheet sheet = null;



                books = objExcel.Workbooks;
                // Type.Missing fills each optional Open argument so that Excel uses its defaults.
                book = books.Open(Server.MapPath("~/" + str_path_user + "/" + str_file_name)
                , Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                sheet = (Excel.Worksheet)(book.ActiveSheet);

                // Cells[row, column] on range.Rows counts from the top-left cell of the used
                // range, starting at 1, so the stored pairs must use that origin.
                Excel.Range range = sheet.UsedRange;
                Excel.Range cells = range.Rows;
                /*Color*/
                if (al_gray.Count > 0)
                {
                    int igray = 0;
                    for (int kgray = 0; kgray < (al_gray.Count / 2); kgray++)
                    {
                        Excel.Range grayRow = cells.Cells[Convert.ToInt32(al_gray[igray]), Convert.ToInt32(al_gray[igray + 1])];
                        grayRow.Interior.Color = System.Drawing.Color.Yellow;
                        igray = igray + 2;
                    }
                }
                if (al_pupul.Count > 0)
                {
                    int ipupul = 0;
                    for (int kpupul = 0; kpupul < (al_pupul.Count / 2); kpupul++)
                    {
                        Excel.Range pupleRow = cells.Cells[Convert.ToInt32(al_pupul[ipupul]), Convert.ToInt32(al_pupul[ipupul + 1])];
                        pupleRow.Interior.Color = System.Drawing.Color.MediumPurple;
                        ipupul = ipupul + 2;
                    }
                }
                if (al_red.Count > 0)
                {
                    int ired = 0;
                    for (int kred = 0; kred < (al_red.Count / 2); kred++)
                    {
                        Excel.Range redRow = cells.Cells[Convert.ToInt32(al_red[ired]), Convert.ToInt32(al_red[ired + 1])];
                        redRow.Interior.Color = System.Drawing.Color.Red;
                        ired = ired + 2;
                    }
                }

                if (al_gray_cell.Count > 0)
                {
                    int igraycell = 0;
                    for (int kgraycell = 0; kgraycell < (al_gray_cell.Count / 2); kgraycell++)
                    {
                        Excel.Range grayCellRow = cells.Cells[Convert.ToInt32(al_gray_cell[igraycell]), Convert.ToInt32(al_gray_cell[igraycell + 1])];
                        grayCellRow.Interior.Color = System.Drawing.Color.Gray;
                        igraycell = igraycell + 2;
                    }
                }

                if (al_pink.Count > 0)
                {
                    int ipink = 0;
                    for (int kpink = 0; kpink < (al_pink.Count / 2); kpink++)
                    {
                        Excel.Range pinkRow = cells.Cells[Convert.ToInt32(al_pink[ipink]), Convert.ToInt32(al_pink[ipink + 1])];
                        pinkRow.Interior.Color = System.Drawing.Color.Pink;
                        ipink = ipink + 2;
                    }
                }

                // Saving before closing puts the colours into the file that is streamed next, and
                // Quit ends the Excel instance started above.
                book.Save();

                //-----------File path download------------
                book.Close(System.Type.Missing, System.Type.Missing, System.Type.Missing);

                objExcel.Quit();

                String filepath = Server.MapPath("~/" + str_path_user + "/" + str_file_name);

                string file_type = "";

                // Builds compact dates for the file name from dd/MM/yyyy labels: the year's last
                // two digits, then month, then day, e.g. "05/03/2024" gives "240305".
                string str_date_start = lblDateFrm.Text.Trim().Substring(8, 2) + lblDateFrm.Text.Trim().Substring(3, 2) + lblDateFrm.Text.Trim().Substring(0, 2);
                string str_date_to = lblDateTo.Text.Trim().Substring(8, 2) + lblDateTo.Text.Trim().Substring(3, 2) + lblDateTo.Text.Trim().Substring(0, 2);

                // Only event code F1 names the file Forecast; every other code, FA and F2
                // included, names it Firm. The name also carries the SA number, date range, MRP
                // and plant joined by P, and the vendor code.
                if (Session["event_f"] == "F1")
                    file_type = "Example_Plan_Forecast_" + lblSANo.Text.Trim() + "_" + str_date_start + "_to_" + str_date_to + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + lblVender.Text.Trim();
                else
                    file_type = "Example_Plan_Firm_" + lblSANo.Text.Trim() + "_" + str_date_start + "_to_" + str_date_to + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + lblVender.Text.Trim();

                string header_name = "attachment; filename=" + file_type + ".xlsx";

                // Clearing the buffered content first keeps page markup out of the download, and
                // the attachment header makes the browser save the file under the built name.
                System.Web.HttpContext.Current.Response.ClearContent();

                System.Web.HttpContext.Current.Response.AddHeader("content-disposition", header_name);

                System.Web.HttpContext.Current.Response.ContentType = "application/ms-excel";

                // TransmitFile streams the saved file from disk, and Response.End ends the request
                // after it.
                System.Web.HttpContext.Current.Response.TransmitFile(filepath);

                System.Web.HttpContext.Current.Response.End();

                return str_result;
            }
            catch (Exception)
            {
                // An exception in any step, a missing session key included, shows an error message
                // on the page and returns an empty string instead of a path.
                ShowMessage("ผิดพลาด ไม่สามารถดาวน์โหลดไฟล์", this.Page);

                return "";
            }

        }

    }
}
