/*
 * Lists, searches, adds and exports the e-mail addresses stored per vendor code in tb_user_vender,
 * and hands editing and deletion to email_update.aspx and email_delete.aspx through session keys.
 * A search saves its filters in Session["email_vender"] and Session["email_vender_txtmail"] and
 * its kind in Session["email_event"]. A bind that finds rows sets Session["email_update"] to "1",
 * which those pages require before acting. When they send the browser back, they set
 * Session["email_update_page"], and Page_Load reads it on the first GET to rebuild the same list
 * and show a result alert.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.IO;

using SAP.Middleware.Connector;
using Microsoft.Reporting.WebForms;
using ICSharpCode.SharpZipLib;

using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics.Eventing.Reader;

using ClosedXML.Excel;

namespace edicenter
{
    public partial class email : System.Web.UI.Page
    {
        /// <summary>
        /// Its str_con() supplies the connection string for every query on this page, including the
        /// Excel export.
        /// </summary>
        Function obj_new = new Function();

        /// <summary>
        /// Each bind method and btnAdd_Click assign a new connection to this field before opening
        /// it, so the connection created here is never opened on this page.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        SqlCommand objCmd = new SqlCommand();

        public string flagFunc = "";

        string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
        /// <summary>
        /// valueSH is cleared and bound to the repeater whenever a search finds no rows, so the
        /// repeater renders no items.
        /// </summary>
        ArrayList PercentDiv = new ArrayList();
        ArrayList valueSH = new ArrayList();
        ArrayList valueBF = new ArrayList();

        /// <summary>
        /// Runs in two independent parts. The first restores the list after an edit or delete. The
        /// second checks access on every request, postbacks included.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Arriving from outside the main/email flow resets the shared session keys. An
                // exception there, such as a missing key, lands in the outer catch and redirects
                // to Default.aspx.
                if (Session["session_flow"] != "main" && Session["session_flow"] != "email")
                    ClearToPage();
                Session["session_flow"] = "email";
                // Only the first GET restores a list; on postbacks, binding is left to the button
                // handlers.
                if (!IsPostBack)
                {
                    try
                    {
                        // A value other than "0" means email_update.aspx or email_delete.aspx has
                        // just changed a row. A missing key makes ToString throw, and the catch
                        // resets the form.
                        if (String.Compare(Session["email_update_page"].ToString(), "0") != 0)
                        {
                            // Page value "1" (after a search) or "3" (after an add) replays the
                            // saved filters through BindData_Re. "2" (after a search-all) reruns
                            // BindData_All.
                            if (String.Compare(Session["email_update_page"].ToString(), "1") == 0 || String.Compare(Session["email_update_page"].ToString(), "3") == 0)
                                BindData_Re();
                            else
                                BindData_All();
                            // Reset so that a later plain load does not repeat the rebind and the
                            // alert.
                            Session["email_update_page"] = "0";

                            try
                            {
                                // Only email_delete.aspx sets this flag, so it selects the
                                // deletion alert and is cleared at once. Otherwise, or if the key
                                // was never set, the update alert is shown.
                                if (String.Compare(Session["email_update_delete"].ToString().Trim(), "1") == 0)
                                {
                                    Session["email_update_delete"] = "0";
                                    ShowMessage("ลบอีเมลล์แอดเดรสเรียบร้อย", this.Page);
                                }
                                else
                                    ShowMessage("อัพเดทอีเมลล์แอดเดรสเรียบร้อย", this.Page);
                            }
                            catch
                            {
                                ShowMessage("อัพเดทอีเมลล์แอดเดรสเรียบร้อย", this.Page);
                            }
                        }
                        else
                        {
                            // Plain first visit: clear the edit hand-off flag, empty the inputs
                            // and the result label, and hide the export button until a search
                            // binds rows.
                            Session["email_update"] = "0";
                            lblResultSearch.Text = "";
                            txtAddmail.Text = "";
                            txtVender.Text = "";
                            txtMail.Text = "";
                            btnExcel.Visible = false;
                        }
                    }
                    catch
                    {
                        // Same reset when any session key read above is missing.
                        Session["email_update"] = "0";
                        lblResultSearch.Text = "";
                        txtAddmail.Text = "";
                        txtVender.Text = "";
                        txtMail.Text = "";
                        btnExcel.Visible = false;
                    }
                }
            }
            catch
            {
                Response.Redirect("Default.aspx");
            }

            // USNAME must exist, because ToString throws on a missing key. Only LEVELS "3"
            // together with TYPES "P" stays on the page; every other case redirects.
            try
            {
                String vb = Session["USNAME"].ToString();
                if (Session["LEVELS"].ToString() == "3" && Session["TYPES"].ToString() == "P")
                {
                    //ALREADY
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

        //ALERT
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            // Cleans the message to allow single quotation marks
            string cleanMessage = HttpUtility.JavaScriptStringEncode(MessageText);

            // The fixed key "MessageBox" registers at most one alert per page type in a request,
            // so if two calls happen only the first message appears. The true flag makes ASP.NET
            // add the script tags.
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + cleanMessage + "');", true);
        }


        /// <summary>
        /// Needs a vendor code or an address. Event "0" makes a later return from edit or delete
        /// replay these filters via BindData_Re.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            if (txtVender.Text.Trim().Length > 0 || txtMail.Text.Trim().Length > 0)
            {
                txtAddmail.Text = "";
                BindData();
                Session["email_event"] = "0";
            }
            else
            {
                // With nothing to search, the list and export button are hidden and an alert asks
                // for a vendor code.
                lblResultSearch.Text = "";
                btnExcel.Visible = false;
                myRepeater.Visible = false;
                ShowMessage("กรุณาใส่รหัส vender ที่ต้องการค้นหา", this.Page);
            }
        }

        /// <summary>
        /// Clears the vendor filter and records event "1", so a return from edit or delete reloads
        /// the full list. txtMail keeps its text, but BindData_All ignores it.
        /// </summary>
        protected void btnSearchAll_Click(object sender, EventArgs e)
        {
            txtVender.Text = "";
            txtAddmail.Text = "";
            BindData_All();
            Session["email_event"] = "1";
        }

        /// <summary>
        /// Adds an address to a vendor code unless that exact pair already exists, logs an ADD row,
        /// then lists the vendor's addresses.
        /// </summary>
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            // Clearing the mail filter first makes the BindData call that follows list every
            // address of the vendor, not just the one typed.
            txtMail.Text = "";
            Session["email_vender_txtmail"] = "";
            if (txtVender.Text.Trim().Length > 0 && txtAddmail.Text.Trim().Length > 0)
            {
                String v_code = "";
                if (txtVender.Text.Trim().Length > 0)
                {
                    // Codes shorter than 10 characters are left-padded with zeros, so "12345"
                    // becomes "0000012345". Codes of 10 or more characters are kept as typed.
                    if (txtVender.Text.Trim().Length < 10)
                    {
                        int z1 = 10 - txtVender.Text.Trim().Length;
                        String zINS = "";
                        for (int Fs = 0; Fs < z1; Fs++)
                        {
                            zINS += "0";
                        }
                        v_code = zINS + txtVender.Text.Trim();
                        // Written back to the box so the duplicate check, both inserts and
                        // BindData all use the padded code.
                        txtVender.Text = v_code;
                    }
                }

                try
                {
                    objConn = new SqlConnection(obj_new.str_con());
                    objConn.Open();
                    String sql = "SELECT mail FROM tb_user_vender WHERE mail = @mail AND vendor_sap = @vendor_sap ";
                    SqlCommand objCmd5 = new SqlCommand(sql, objConn);
                    objCmd5.Parameters.AddWithValue("@mail", txtAddmail.Text.Trim());
                    objCmd5.Parameters.AddWithValue("@vendor_sap", txtVender.Text.Trim());
                    SqlDataReader dr5 = objCmd5.ExecuteReader();
                    // This local list is separate from the field of the same name. Any row it
                    // collects means the pair already exists.
                    ArrayList valueBF = new ArrayList();
                    while (dr5.Read())
                    {
                        valueBF.Add(dr5[0]);
                    }
                    dr5.Close();

                    if (valueBF.Count == 0)
                    {
                        // Set before the inserts; BindData sets it again when it finds rows, which
                        // lets the edit and delete pages act.
                        Session["email_update"] = "1";

                        // New rows get a fixed field_name and zeros for the other vendor columns;
                        // only mail and vendor_sap come from the form.
                        String sqlINT = "INSERT INTO tb_user_vender (field_name,vendor_qad,mail,vendor_sap,vendor_oldcode,vendor_value) VALUES ('ii_supplier_email','0',@mail,@vendor_sap,'0','0') ";
                        SqlDataAdapter objINT = new SqlDataAdapter();
                        objINT.InsertCommand = new SqlCommand(sqlINT, objConn);
                        objINT.InsertCommand.Parameters.AddWithValue("@mail", txtAddmail.Text.Trim());
                        objINT.InsertCommand.Parameters.AddWithValue("@vendor_sap", txtVender.Text.Trim());
                        objINT.InsertCommand.ExecuteNonQuery();

                        // Log row with event 'ADD', the login from Session["ULogin"] and the
                        // server time. A missing ULogin throws here, and the catch shows the
                        // generic failure alert.
                        String sqlINTSet = "INSERT INTO tb_user_vender_setting (vendor_sap,mail,eventF,mrp_user,workdate) VALUES (@vendor_sap,@mail,'ADD',@mrp_user,GETDATE()) ";
                        SqlDataAdapter objINTSet = new SqlDataAdapter();
                        objINTSet.InsertCommand = new SqlCommand(sqlINTSet, objConn);
                        objINTSet.InsertCommand.Parameters.AddWithValue("@vendor_sap", txtVender.Text.Trim());
                        objINTSet.InsertCommand.Parameters.AddWithValue("@mail", txtAddmail.Text.Trim());
                        objINTSet.InsertCommand.Parameters.AddWithValue("@mrp_user", Session["ULogin"].ToString().Trim());
                        objINTSet.InsertCommand.ExecuteNonQuery();

                        ShowMessage("ทำรายการเรียบร้อย", this.Page);
                        // Closed before BindData, which opens its own connection in the same
                        // field. Event "2" then makes a return from edit or delete replay the
                        // filters via BindData_Re.
                        objConn.Close();
                        BindData();
                        Session["email_event"] = "2";
                    }
                    else
                    {
                        // Duplicate pair: the list is hidden and the alert names the padded vendor
                        // code.
                        lblResultSearch.Text = "";
                        btnExcel.Visible = false;
                        myRepeater.Visible = false;
                        ShowMessage("ทำรายการไม่สำเร็จ เนื่องจากอีเมลล์นี้มีอยู่ในฐานข้อมูลของ vender:" + txtVender.Text.Trim() + " แล้ว", this.Page);
                    }
                }
                catch
                {
                    // Any database or session failure hides the list and shows a generic error
                    // alert.
                    lblResultSearch.Text = "";
                    btnExcel.Visible = false;
                    myRepeater.Visible = false;
                    ShowMessage("ผิดพลาดไม่สามารถทำรายการ", this.Page);
                }
                finally
                {
                    objConn.Close();
                }

            }
            else
            {
                Session["email_vender_txtmail"] = "";
                txtMail.Text = "";
                lblResultSearch.Text = "";
                btnExcel.Visible = false;
                myRepeater.Visible = false;
                // The alert names the first empty field, checking the vendor code before the
                // address.
                if (txtVender.Text.Trim().Length == 0)
                    ShowMessage("กรุณาใส่รหัส vender ที่ต้องการเพิ่มอีเมลล์", this.Page);
                else if (txtAddmail.Text.Trim().Length == 0)
                    ShowMessage("กรุณาใส่อีเมลล์แอดเดรสที่ต้องการเพิ่ม", this.Page);
                else
                    ShowMessage("กรุณาใส่ข้อมูลที่ต้องการทำรายการ", this.Page);
            }
        }

        /// <summary>
        /// Sends an .xlsx download of the list for Session["email_vender"]: every vendor when it is
        /// empty, otherwise only that code. The saved mail filter is not applied.
        /// </summary>
        protected void btnExcel_Click(object sender, EventArgs e)
        {
            string consString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            using (SqlConnection con = new SqlConnection(obj_new.str_con()))
            {
                String strSql = "";
                // ROW_NUMBER fills the No column with 1, 2, 3 and so on in vendor order. Rows with
                // vendor_sap '#N/A' are excluded, as in the on-page list.
                if (String.IsNullOrEmpty(Session["email_vender"].ToString().Trim()))
                    strSql = "SELECT ROW_NUMBER() OVER(ORDER BY vendor_sap ASC) AS No,vendor_sap AS VenderID,mail AS Email FROM tb_user_vender WHERE vendor_sap <> '#N/A' ORDER BY vendor_sap ASC ";
                else
                    strSql = "SELECT ROW_NUMBER() OVER(ORDER BY vendor_sap ASC) AS No,vendor_sap AS VenderID,mail AS Email FROM tb_user_vender WHERE vendor_sap <> '#N/A' AND vendor_sap = @vendor_sap ORDER BY vendor_sap ASC ";

                
                using (SqlCommand cmd = new SqlCommand(strSql))
                {
                    // The parameter is added in both cases; the all-vendors query simply does not
                    // reference it.
                    cmd.Parameters.AddWithValue("@vendor_sap", Session["email_vender"].ToString());
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = con;
                        sda.SelectCommand = cmd;
                        using (DataTable dt = new DataTable())
                        {
                            // Fill opens and closes the connection by itself, which is why con is
                            // never opened explicitly here.
                            sda.Fill(dt);
                            //Create a new Workbook.
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                //Add the DataTable as Worksheet.
                                wb.Worksheets.Add(dt, "Sheet1");
                                //Export the Excel file.
                                Response.Clear();
                                // The DataTable columns No, VenderID and Email become the header
                                // row of Sheet1. The response is cleared and buffered so only the
                                // workbook bytes are sent.
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                                // The file name carries the vendor code, for example
                                // VenderID-Email_0000012345.xlsx, or All_VenderID-Email.xlsx for
                                // the full list.
                                if (String.IsNullOrEmpty(Session["email_vender"].ToString().Trim()))
                                    Response.AddHeader("content-disposition", "attachment;filename=All_VenderID-Email.xlsx");
                                else
                                    Response.AddHeader("content-disposition", "attachment;filename=VenderID-Email_" + Session["email_vender"].ToString() + ".xlsx");
                                
                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    // Saved to memory and copied to the output. Response.End then
                                    // stops the page so no page HTML is appended to the file.
                                    wb.SaveAs(MyMemoryStream);
                                    MyMemoryStream.WriteTo(Response.OutputStream);
                                    Response.Flush();
                                    Response.End();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the session keys shared with other pages when entering this flow. VENDER,
        /// SearchMRP, SearchPlant and id_plant are read with ToString, so they must already exist,
        /// or the exception reaches Page_Load's catch. Those last three keep any non-empty value.
        /// </summary>
        private void ClearToPage()
        {
            //Load 
            Session["swPlanOrder"] = "1";
            Session["CheckMP_Confirm"] = "1";

            // id_user takes the signed-in vendor value from Session["VENDER"].
            Session["id_user"] = Session["VENDER"].ToString();
            Session["id_vender"] = "";
            Session["selectSA"] = "";
            Session["selectItem"] = "";
            if (String.IsNullOrEmpty(Session["SearchMRP"].ToString())) { Session["SearchMRP"] = ""; }
            if (String.IsNullOrEmpty(Session["SearchPlant"].ToString())) { Session["SearchPlant"] = ""; }

            if (String.IsNullOrEmpty(Session["id_plant"].ToString()))
            { Session["id_plant"] = ""; }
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
        /// Lists every address except those for vendor '#N/A'. It sets Session["email_vender"] to
        /// "" so the export covers all vendors, then updates the count label and export button.
        /// </summary>
        public void BindData_All()
        {
            myRepeater.Visible = true;

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
            String sql = "SELECT id_index,vendor_sap,mail FROM tb_user_vender WHERE vendor_sap <> '#N/A' ORDER BY vendor_sap ASC ";
            objCmd = new SqlCommand(sql, objConn);
            SqlDataReader dr = objCmd.ExecuteReader();
            // The repeater reads the open SqlDataReader during DataBind, so binding has to finish
            // before the reader and connection close.
            myRepeater.DataSource = dr;
            myRepeater.DataBind();
            dr.Close();
            objConn.Close();
            dr = null;

            Session["email_vender"] = "";
            // When rows are found, email_update "1" lets the edit and delete pages act on the next
            // request.
            if (myRepeater.Items.Count > 0)
            {
                Session["email_update"] = "1";
                btnExcel.Visible = true;
                String sum = Convert.ToString(myRepeater.Items.Count);
                // Four-digit counts get a comma after the first digit, so 1234 gives "1,234".
                // Counts of any other length print unchanged.
                if (sum.Length > 3 && sum.Length <= 4)
                {
                    char[] str = sum.ToCharArray();
                    String last = "";
                    for (int t = 0; t < sum.Length; t++)
                    {
                        if (t == 1) { last = last + ","; }
                        last = last + str[t].ToString();
                    }
                    lblResultSearch.Text = "พบ " + last + " ข้อมูล";
                }
                else
                    lblResultSearch.Text = "พบ " + sum + " ข้อมูล";
            }
            else
            {
                // No rows: an empty list is bound so the repeater renders nothing, and the export
                // button is hidden.
                btnExcel.Visible = false;
                lblResultSearch.Text = "พบ 0 ข้อมูล";
                valueSH.Clear();
                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();
            }
        }

        /// <summary>
        /// Searches by vendor code, address or both from the text boxes. It saves both filters to
        /// session for BindData_Re and the export, then applies the same count and button logic as
        /// BindData_All.
        /// </summary>
        public void BindData()
        {
            string v_vender = "";
            if (txtVender.Text.Trim().Length > 0)
            {
                // Same zero padding to 10 characters as btnAdd_Click, written back to the box
                // before it is saved to session.
                if (txtVender.Text.Trim().Length < 10)
                {
                    int z1 = 10 - txtVender.Text.Trim().Length;
                    String zINS = "";
                    for (int Fs = 0; Fs < z1; Fs++)
                    {
                        zINS += "0";
                    }
                    v_vender = zINS + txtVender.Text.Trim();
                    txtVender.Text = v_vender;
                }

                Session["email_vender"] = txtVender.Text;
            }
            else
                Session["email_vender"] = "";
            Session["email_vender_txtmail"] = txtMail.Text.Trim();
            myRepeater.Visible = true;

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();
            
            String sql = "";
            // The WHERE clause depends on which boxes are filled. If both are empty, the last
            // branch matches only rows whose mail is an empty string.
            if(txtVender.Text.Trim().Length > 0 && txtMail.Text.Trim().Length > 0)
            {
                sql = "SELECT id_index,vendor_sap,mail FROM tb_user_vender WHERE vendor_sap <> '#N/A' AND vendor_sap = @vendor_sap AND mail = @mail ORDER BY vendor_sap ASC ";
            }
            else if(txtVender.Text.Trim().Length > 0)
            {
                sql = "SELECT id_index,vendor_sap,mail FROM tb_user_vender WHERE vendor_sap <> '#N/A' AND vendor_sap = @vendor_sap ORDER BY vendor_sap ASC ";
            }
            else
            {
                sql = "SELECT id_index,vendor_sap,mail FROM tb_user_vender WHERE vendor_sap <> '#N/A' AND mail = @mail ORDER BY vendor_sap ASC ";
            }

            objCmd = new SqlCommand(sql, objConn);
            // Both parameters are always added; SQL Server accepts a parameter that the chosen
            // query does not use.
            objCmd.Parameters.AddWithValue("@vendor_sap", txtVender.Text.Trim());
            objCmd.Parameters.AddWithValue("@mail", txtMail.Text.Trim());
            SqlDataReader dr = objCmd.ExecuteReader();
            myRepeater.DataSource = dr;
            myRepeater.DataBind();
            dr.Close();
            objConn.Close();
            dr = null;
            if (myRepeater.Items.Count > 0)
            {
                Session["email_update"] = "1";
                btnExcel.Visible = true;
                String sum = Convert.ToString(myRepeater.Items.Count);
                if (sum.Length > 3 && sum.Length <= 4)
                {
                    char[] str = sum.ToCharArray();
                    String last = "";
                    for (int t = 0; t < sum.Length; t++)
                    {
                        if (t == 1) { last = last + ","; }
                        last = last + str[t].ToString();
                    }
                    lblResultSearch.Text = "พบ " + last + " ข้อมูล";
                }
                else
                    lblResultSearch.Text = "พบ " + sum + " ข้อมูล";
            }
            else
            {
                // No match clears both saved filters, so the export lists all vendors and a later
                // BindData_Re sees empty filters.
                Session["email_vender"] = "";
                Session["email_vender_txtmail"] = "";
                btnExcel.Visible = false;
                lblResultSearch.Text = "พบ 0 ข้อมูล";
                valueSH.Clear();
                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();
            }
        }

        /// <summary>
        /// Replays the last search from the saved session filters after the edit or delete pages
        /// return. It refills the boxes so the form shows the filters it used.
        /// </summary>
        public void BindData_Re()
        {
            myRepeater.Visible = true;

            // A missing key throws here. The call comes from Page_Load's inner try, whose catch
            // then resets the form.
            if (!String.IsNullOrEmpty(Session["email_vender"].ToString()))
                txtVender.Text = Session["email_vender"].ToString();
            else
                txtVender.Text = "";

            if (!String.IsNullOrEmpty(Session["email_vender_txtmail"].ToString()))
                txtMail.Text = Session["email_vender_txtmail"].ToString();
            else
                txtMail.Text = "";

            objConn = new SqlConnection(obj_new.str_con());
            objConn.Open();

            String sql = "";
            // Same three-way choice as BindData, decided by the saved values instead of the boxes.
            // With both empty, it falls to the mail-only query with an empty address.
            if (!String.IsNullOrEmpty(Session["email_vender"].ToString()) && !String.IsNullOrEmpty(Session["email_vender_txtmail"].ToString()))
            {
                sql = "SELECT id_index,vendor_sap,mail FROM tb_user_vender WHERE vendor_sap <> '#N/A' AND vendor_sap = @vendor_sap AND mail = @mail ORDER BY vendor_sap ASC ";
            }
            else if (!String.IsNullOrEmpty(Session["email_vender"].ToString()))
            {
                sql = "SELECT id_index,vendor_sap,mail FROM tb_user_vender WHERE vendor_sap <> '#N/A' AND vendor_sap = @vendor_sap ORDER BY vendor_sap ASC ";
            }
            else
            {
                sql = "SELECT id_index,vendor_sap,mail FROM tb_user_vender WHERE vendor_sap <> '#N/A' AND mail = @mail ORDER BY vendor_sap ASC ";
            }

            objCmd = new SqlCommand(sql, objConn);
            objCmd.Parameters.AddWithValue("@vendor_sap", Session["email_vender"].ToString());
            objCmd.Parameters.AddWithValue("@mail", Session["email_vender_txtmail"].ToString());
            SqlDataReader dr = objCmd.ExecuteReader();
            myRepeater.DataSource = dr;
            myRepeater.DataBind();
            dr.Close();
            objConn.Close();
            dr = null;
            if (myRepeater.Items.Count > 0)
            {
                Session["email_update"] = "1";
                btnExcel.Visible = true;
                String sum = Convert.ToString(myRepeater.Items.Count);
                if (sum.Length > 3 && sum.Length <= 4)
                {
                    char[] str = sum.ToCharArray();
                    String last = "";
                    for (int t = 0; t < sum.Length; t++)
                    {
                        if (t == 1) { last = last + ","; }
                        last = last + str[t].ToString();
                    }
                    lblResultSearch.Text = "พบ " + last + " ข้อมูล";
                }
                else
                    lblResultSearch.Text = "พบ " + sum + " ข้อมูล";
            }
            else
            {
                // Unlike BindData, the saved filters are kept when nothing matches.
                btnExcel.Visible = false;
                lblResultSearch.Text = "พบ 0 ข้อมูล";
                valueSH.Clear();
                myRepeater.DataSource = valueSH;
                myRepeater.DataBind();
            }
        }

        /// <summary>
        /// Returns one trimmed field of a bound row object: func 0 gives id_index, 1 gives
        /// vendor_sap and 2 gives mail. Any other func, a missing field or any exception gives an
        /// empty string.
        /// </summary>
        protected static String Text_CheckColumn(int func, object dataItem)
        {
            String v_text = "";
            try
            {
                switch (func)
                {
                    case 0:
                        v_text = Convert.ToString(DataBinder.Eval(dataItem, "id_index")).Trim();
                        break;
                    case 1:
                        v_text = Convert.ToString(DataBinder.Eval(dataItem, "vendor_sap")).Trim();
                        break;
                    case 2:
                        v_text = Convert.ToString(DataBinder.Eval(dataItem, "mail")).Trim();
                        break;
                }
            }
            catch { }
            return v_text;
        }

        /// <summary>
        /// Trimmed mail of a bound row object, or "" when the lookup fails.
        /// </summary>
        protected static String Value_TxtMail(object dataItem)
        {
            String v_text = "";
            try
            {
                v_text = Convert.ToString(DataBinder.Eval(dataItem, "mail")).Trim();
            }
            catch { }
            return v_text;
        }

        /// <summary>
        /// Trimmed id_index of a bound row object, or "" on failure. email_delete.aspx and
        /// email_update.aspx look rows up by this key.
        /// </summary>
        protected static String ID_indexes(object dataItem)
        {
            String v_text = "";
            try
            {
                v_text = Convert.ToString(DataBinder.Eval(dataItem, "id_index")).Trim();
            }
            catch { }
            return v_text;
        }
    }
}
