/*
 * Shows the delivery schedule of one vendor for a chosen SA number, MRP, plant, event and date
 * range, and lets the user download or mail the matching shipping and label PDFs. Page_Load runs
 * on every request. It restores the selection from session into the header labels and calls
 * BindData_New, which reads tb_planing_status, groups the rows by date and time into index-aligned
 * ArrayLists bound to the repeater, and looks up the last send round per group. The click handlers
 * run after that and rebuild distinct date/time/location triples from valueLocat. They download
 * one or two PDFs per triple over FTP into a per-SA, per-login folder emptied by
 * CreateDirForSaveFTP, then stream a zip, or zip to disk and mail it; btnDLAll_Click streams an
 * Excel export instead. A successful mail is logged by InsertLogSend, whose round rows
 * BindData_New reads back on its next bind.
 */
using ClosedXML.Excel;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using SAP.Middleware.Connector;
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration;
using System.Web.UI;
using System.Threading.Tasks;

namespace edicenter
{
    public partial class plan_mrp_label : System.Web.UI.Page
    {
        #region SMTP Configuration
        /// <summary>
        /// Mail host, read once from appSettings when the class is first used and assigned to
        /// SmtpClient.Host by both senders. If the key is absent the value is null, and assigning
        /// null to Host throws inside the senders' try blocks, so send_mail then returns 0 with the
        /// exception text in msg_except.
        /// </summary>
        private static readonly string SMTP_SERVER = ConfigurationManager.AppSettings["smtp-relay.mailhost.example"];
        private const int SMTP_PORT = 25;
        private const bool SMTP_USE_SSL = false;
        /// <summary>
        /// Address and display name placed in the From header of every message built here, by both
        /// send_mail and SendEmailAsync.
        /// </summary>
        private const string SMTP_FROM_EMAIL = "edi-notify@mailhost.example";
        private const string SMTP_FROM_NAME = "Vendor Notification - EDI Center";
        private const bool SMTP_USE_AUTH = false;
        #endregion

        /// <summary>
        /// Header labels filled by Page_Load from session. Later code also reads several of them
        /// back as data. lblVender, lblMRP, lblPlant and lblSANo feed SQL parameters, FTP file
        /// names, zip names, mail text and log rows, and lblDateFrm and lblDateTo feed
        /// InsertLogSend. They must be set before BindData_New or any handler uses them.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblCompany;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.Label lblMRP;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.Label lblMRPName;
        protected System.Web.UI.WebControls.Label Label8;
        protected System.Web.UI.WebControls.Label lblPlant;
        protected System.Web.UI.WebControls.Label lblVenderID;
        protected System.Web.UI.WebControls.Label lblVender;
        protected System.Web.UI.WebControls.Label Label23;
        protected System.Web.UI.WebControls.Label lblSANo;
        protected System.Web.UI.WebControls.Label lblEvent;
        protected System.Web.UI.WebControls.Label lblDateFrm;
        protected System.Web.UI.WebControls.Label lblTo;
        protected System.Web.UI.WebControls.Label lblDateTo;
        protected System.Web.UI.WebControls.Label lblResultSearch;
        /// <summary>
        /// Action buttons. Page_Load hides all five on each request, and BindData_New shows them
        /// again only when its query returns rows, so with no data none of the click handlers can
        /// be reached from the page.
        /// </summary>
        protected System.Web.UI.WebControls.Button btnDLAll;
        protected System.Web.UI.WebControls.Button btnDLSH;
        protected System.Web.UI.WebControls.Button btnDLLB;
        protected System.Web.UI.WebControls.Button btnDLCommon;
        protected System.Web.UI.WebControls.Button btnSendMail;
        /// <summary>
        /// Bound to valueSH in BindData_New, one item per distinct date/time group, so its item
        /// count is the number reported in lblResultSearch.
        /// </summary>
        protected System.Web.UI.WebControls.Repeater myRepeater;
        /// <summary>
        /// Shared helper that supplies the connection string, FTP roots, paths and site
        /// credentials, local directory roots, month and plant names, RFC setup and file versions
        /// to the methods below.
        /// </summary>
        Function obj_new = new Function();
        private SqlConnection objConn = new SqlConnection();
        private SqlCommand objCmd = new SqlCommand();
        /// <summary>
        /// Flat list with five slots per date/time group, written by BindData_New. The slots are
        /// month name, date as dd-MM-yyyy, time as its first 8 characters, the 1-based position of
        /// that time within its date, and the group's quantity as an integer string. Group g
        /// occupies indexes 5g to 5g+4.
        /// </summary>
        public ArrayList valueTB = new ArrayList();
        /// <summary>
        /// Month name of each valueTB group, index-aligned with it (valueSH[g] equals valueTB[5g]);
        /// it is the repeater's data source.
        /// </summary>
        public ArrayList valueSH = new ArrayList();
        /// <summary>
        /// Every raw value from BindData_New's query, five per row in select order: indexes_, firm
        /// date, firm time, firm quantity, Location_. The download and mail handlers walk it in
        /// steps of five to build their file list. This works because Page_Load rebinds before
        /// their Click events run.
        /// </summary>
        public ArrayList valueLocat = new ArrayList();
        /// <summary>
        /// Date/time pairs per valueTB group, two slots each (dd-MM-yyyy, then time), used for the
        /// last-round lookup. InsertLogSend clears and refills it from file names, and the next
        /// BindData_New clears it again before rebuilding.
        /// </summary>
        public ArrayList valueDM = new ArrayList();
        /// <summary>
        /// One entry per valueDM pair: the latest round as "HH:mm dd/MM/yyyy" built from SQL styles
        /// 108 and 103, or N/A when the round table has no matching row. valueDML[g] therefore
        /// always lines up with valueDM[2g].
        /// </summary>
        public ArrayList valueDML = new ArrayList();
        /// <summary>
        /// Addresses that send_mail actually added to the message. SendShipLabel clears it before
        /// sending, then passes it to InsertLogSend and lists it in the success alert.
        /// </summary>
        private ArrayList valueSM = new ArrayList();

        public int cntTB = 0;
        public int cntDT = 0; //count json data
        public string flagFunc = ""; //flag for 1st load from defult.aspx and selectchange on plan mrp
        public int bfUpAll = 0;

        private string DateSearch = System.DateTime.Now.ToString("dd-MM-yyyy"); //'รอรับการเปลี่ยนแปลง
        /// <summary>
        /// RFC connection parameters, refreshed through obj_new.SAPConnect once per handler call,
        /// before the loop that asks obj_new.CheckVersion for each file's version suffix.
        /// </summary>
        private RfcConfigParameters rfc = new RfcConfigParameters();

        /// <summary>
        /// Runs on every request, postbacks included, and in the ASP.NET page lifecycle it runs
        /// before any button Click handler. Each call rebuilds the labels and, through
        /// BindData_New, the value lists that the handlers depend on. Errors in each region show an
        /// alert with a Z-code prefix, and anything escaping them is swallowed by the outer catch.
        /// </summary>
        protected void Page_Load(System.Object sender, System.EventArgs e)
        {
            try
            {
                Session["lockSendMailSeq"] = "0";
                Session["session_flow"] = "plan_mrp_label"; //'For Re Login Guard in Site.Master
                // Never changed after this line, so the branch choice below depends only on the
                // PagePlanUpload session value.
                int check_backpage = 0;
                bfUpAll = 0;
                // All buttons start hidden on every request; only a BindData_New call that finds
                // rows turns them back on.
                btnDLAll.Visible = false;
                btnDLSH.Visible = false;
                btnDLLB.Visible = false;
                btnDLCommon.Visible = false;
                btnSendMail.Visible = false;
                // Client-side confirm. Returning false from the dialog cancels the postback, so
                // btnSendMail_Click runs only after the user accepts.
                btnSendMail.Attributes.Add("onclick", "javascript:return confirm('Press Button Yes to Confirm?');");

                #region 'CHECK COME FROM BACK BUTTON
                try
                {
                    // When BackofUpSeq is not "1", the SA number comes from the DC query-string
                    // parameter and is trimmed; a missing DC makes ToString throw and the Z03
                    // alert is shown. Otherwise the flag is set back to "0" and the selectSA
                    // already in session is kept.
                    if (Session["BackofUpSeq"] != "1")
                    {
                        Session["selectSA"] = Request["DC"]; //'รับค่า sa no ที่เลือกจาก url param from dflt.aspx
                        Session["selectSA"] = Session["selectSA"].ToString().Trim();
                    }
                    else
                    {
                        Session["BackofUpSeq"] = "0";
                    }
                }
                catch (Exception ex)
                {
                    ShowMessage("Z03" + ex.Message, this.Page);
                }
                #endregion

                #region '2. SET VALUE IN levelbreak SHOW IN DATA
                try
                {
                    // Two ways to fill the header. The first branch reads from the numbered
                    // session entries and the current search keys; the else branch copies the bf_
                    // keys into the working keys. Both end by calling BindData_New and setting the
                    // same two flags.
                    if ((Session["PagePlanUpload"] == "1") && (check_backpage != 1))
                    {
                        Session["PagePlanUpload_item"] = "1";
                        // Loops j from 0 to numSANo-1 over entries valeSA{j}_0, _1 and _2 (SA,
                        // company, vendor) and stops at the first whose SA equals selectSA. If
                        // none matches, the company and vendor labels are not set and id_vender
                        // keeps whatever it held, and that value then drives the query.
                        for (int i = (Convert.ToInt32(Session["numSANo"])), j = 0; j < i; j++)
                        {
                            if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + j.ToString() + "_0"].ToString()) == 0)
                            {
                                lblCompany.Text = Session["valeSA" + j.ToString() + "_1"].ToString();
                                lblVender.Text = Session["valeSA" + j.ToString() + "_2"].ToString();
                                Session["id_vender"] = Session["valeSA" + j.ToString() + "_2"].ToString();
                                break;
                            }
                        }
                        lblMRPName.Text = Session["USNAME"].ToString();
                        lblMRP.Text = Session["SearchMRP"].ToString().Trim();
                        lblPlant.Text = Session["SearchPlant"].ToString().Trim();

                        lblSANo.Text = Session["selectSA"].ToString();
                        // Event code to label: FA is Release, F1 is MP Forecast, F2 is MP Firm,
                        // and any other value, including a missing one, shows as Vender Firm.
                        // BindData_New treats every non-F2 code alike and reads the vendor firm
                        // columns.
                        if (Session["event_f"] == "FA")
                        {
                            lblEvent.Text = "Release";
                        }
                        else if (Session["event_f"] == "F1")
                        {
                            lblEvent.Text = "MP Forecast";
                        }
                        else if (Session["event_f"] == "F2")
                        {
                            lblEvent.Text = "MP Firm";
                        }
                        else
                        {
                            lblEvent.Text = "Vender Firm";
                        }
                        // Dates are stored as dd-MM-yyyy text. BindData_New, btnDLAll_Click and
                        // the zip and mail names slice them at fixed positions (day at 0, month at
                        // 3, year from 6 or its last two digits from 8), so any other layout
                        // throws or yields a wrong range.
                        lblDateFrm.Text = Session["dateStr"].ToString().Trim();
                        lblDateTo.Text = Session["dateStp"].ToString().Trim();
                        // Must come after all the session keys and labels above are set.
                        // BindData_New reads id_vender, selectSA, SearchMRP, SearchPlant, dateStr,
                        // dateStp and event_f from session, and lblVender, lblMRP, lblPlant and
                        // lblSANo for the round lookup.
                        BindData_New();
                        Session["BackofUpItem"] = "1";
                        Session["swPlanOrder"] = "1"; //'enable back btn
                    }
                    else
                    {

                        // Restores the whole search context from the bf_ keys into the working
                        // keys, then mirrors it in the labels, so later code sees the same values
                        // as on a first visit. Any missing bf_ key throws here and the Z02 alert
                        // is shown, and BindData_New is not called.
                        lblMRPName.Text = Session["USNAME"].ToString();
                        lblCompany.Text = Session["bf_Company"].ToString();
                        Session["SearchMRP"] = Session["bf_MRP"].ToString();
                        Session["SearchPlant"] = Session["bf_Plant"].ToString();
                        Session["id_vender"] = Session["bf_Vender"].ToString();
                        Session["selectSA"] = Session["bf_SA"].ToString();
                        Session["dateStr"] = Session["bf_dStr"].ToString();
                        Session["dateStp"] = Session["bf_dStp"].ToString();
                        Session["event_f"] = Session["bf_Event"].ToString();
                        lblMRP.Text = Session["SearchMRP"].ToString();
                        lblPlant.Text = Session["SearchPlant"].ToString();
                        lblVender.Text = Session["id_vender"].ToString();
                        lblSANo.Text = Session["selectSA"].ToString();
                        lblDateFrm.Text = Session["dateStr"].ToString();
                        lblDateTo.Text = Session["dateStp"].ToString();
                        if (Session["event_f"] == "FA")
                        {
                            lblEvent.Text = "Release";
                        }
                        else if (Session["event_f"] == "F1")
                        {
                            lblEvent.Text = "MP Forecast";
                        }
                        else if (Session["event_f"] == "F2")
                        {
                            lblEvent.Text = "MP Firm";
                        }
                        else
                        {
                            lblEvent.Text = "Vender Firm";
                        }
                        BindData_New();

                        Session["BackofUpItem"] = "1";
                        Session["swPlanOrder"] = "1"; //'enable back btn
                    }
                }
                catch (Exception ex)
                {
                    ShowMessage("Z02" + ex.Message, this.Page);
                }
                #endregion

                #region '1.1 CHECK AUTHORIZE
                // Access check. Only LEVELS "3" with TYPES "P" stays on the page; any other pair,
                // or a missing session key reaching the catch, redirects to Default.aspx. It runs
                // after the data above has been bound.
                try
                {
                    string USout = Session["USNAME"].ToString();
                    if ((Session["LEVELS"].ToString() == "3") && (Session["TYPES"].ToString() == "P"))
                    {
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
                #endregion
            }
            catch
            {

            }
        }

        /// <summary>
        /// Registers a startup alert. Single quotes are backslash-escaped so text such as an
        /// exception message cannot close the JavaScript string. The type and key are fixed, and
        /// ClientScript registers a given type/key pair only once per request, so only the first
        /// message of a request is shown.
        /// </summary>
        public static void ShowMessage(string MessageText, System.Web.UI.Page MyPage)
        {
            MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "\\'") + "');", true);
        }

        /// <summary>
        /// Builds the page data for the current selection in one pass. It queries, copies raw rows
        /// to valueLocat, finds and sorts distinct dates, then finds and sorts distinct times per
        /// date. It emits one five-slot valueTB group per date/time with summed quantity, splits
        /// the groups into valueSH and valueDM, and looks up the latest send round per group into
        /// valueDML. Called from Page_Load and again from SendShipLabel after logging.
        /// </summary>
        public void BindData_New()
        {
            Session["ShowBtnUpAll"] = "";
            bfUpAll = 0;
            string smpSQL = "";
            // Turns dd-MM-yyyy into yyyy-MM-dd for the BETWEEN bounds: Substring(6) is the year,
            // (3,2) the month and (0,2) the day. A string shorter than 10 characters after
            // trimming throws here, before the connection opens.
            string smpDateS = Session["dateStr"].ToString().Trim().Substring(6) + "-" + Session["dateStr"].ToString().Trim().Substring(3, 2) + "-" + Session["dateStr"].ToString().Trim().Substring(0, 2);
            string smpDateP = Session["dateStp"].ToString().Trim().Substring(6) + "-" + Session["dateStp"].ToString().Trim().Substring(3, 2) + "-" + Session["dateStp"].ToString().Trim().Substring(0, 2);

            #region GET DATE ARRAY LIST
            // One connection serves the main query and every round lookup below. Each reader is
            // closed before the next ExecuteReader because SqlClient allows only one open reader
            // per connection unless MARS is enabled.
            using (SqlConnection Con = new SqlConnection(obj_new.str_con()))
            {
                Con.Open();
                //SAP System Times	(MRP Firm Date)	(MRP Firm Time)#
                if (Session["event_f"] == "F2")
                {
                    // F2 reads the MRP firm date, time and quantity of rows whose status is
                    // exactly F2; every other event reads the vendor firm columns of rows with
                    // status F2*. Both filter on MRP_Firm_Date_ within the range and group by all
                    // selected columns, which drops duplicate rows. The loops below rely on the
                    // column order: slot 1 date, 2 time, 3 quantity, 4 location.
                    smpSQL = "SELECT indexes_,MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_,Location_ " +
                    "FROM dbo.tb_planing_status " +
                    "WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 " +
                    "AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND Status_ = 'F2' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant " +
                    "GROUP BY indexes_,MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_,Location_ " +
                    "ORDER BY MRP_Firm_Date_";
                }
                else
                {
                    smpSQL = "SELECT indexes_,Vender_Firm_Date_,Vender_Firm_Time_,Vender_Firm_Qty_,Location_ " +
                    "FROM dbo.tb_planing_status " +
                    "WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 " +
                    "AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND Status_ = 'F2*' AND NOT (Status_ Like '%FC%') AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant " +
                    "GROUP BY indexes_,Vender_Firm_Date_,Vender_Firm_Time_,Vender_Firm_Qty_,Location_ " +
                    "ORDER BY Vender_Firm_Date_";
                }
                // Values go in as parameters, with the date bounds as yyyy-MM-dd strings.
                // SearchMRP goes through Convert.ToString, so a null there becomes an empty string
                // rather than throwing.
                SqlCommand Cmd = new SqlCommand(smpSQL, Con);
                Cmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
                Cmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
                Cmd.Parameters.AddWithValue("@DateFrom", smpDateS);
                Cmd.Parameters.AddWithValue("@DateTo", smpDateP);
                Cmd.Parameters.AddWithValue("@MRPControl", Convert.ToString(Session["SearchMRP"]));
                Cmd.Parameters.AddWithValue("@Plant", Session["SearchPlant"].ToString());
                SqlDataReader dr_check = Cmd.ExecuteReader();
                System.Collections.ArrayList al_chkDate = new ArrayList();
                // Flattens each row into five trimmed strings, so row r's date is at 5r+1, time at
                // 5r+2, quantity at 5r+3 and location at 5r+4. Every loop below steps by five over
                // this layout.
                while (dr_check.Read())
                {
                    al_chkDate.Add(dr_check[0].ToString().Trim());
                    al_chkDate.Add(dr_check[1].ToString().Trim());
                    al_chkDate.Add(dr_check[2].ToString().Trim());
                    al_chkDate.Add(dr_check[3].ToString().Trim());
                    al_chkDate.Add(dr_check[4].ToString().Trim());
                }
                dr_check.Close();

                // With no rows nothing is rebuilt and the buttons stay hidden, which also keeps
                // the handlers from being reached on an empty selection.
                if (al_chkDate.Count > 0)
                {
                    #region 'LOAD DATA PROCESSING
                    // The lists are cleared because SendShipLabel calls this method a second time
                    // within one request, after InsertLogSend has overwritten valueDM. Without
                    // clearing, groups would be appended twice.
                    cntTB = 0;
                    this.valueTB.Clear();
                    this.valueLocat.Clear();
                    this.valueDM.Clear();

                    //' 1. FIRST FILTERING DATE FROM ARRAY
                    ArrayList al_Date = new ArrayList();
                    ArrayList al_Location = new ArrayList();
                    // Seeded with the first row's date so the dedup loop below always has an entry
                    // to compare; row 0 then matches itself and is not added again.
                    al_Date.Add(al_chkDate[1]);
                    int init_time = 0;

                    // valueLocat gets every raw value unchanged, in the same five-slot layout, for
                    // the handlers.
                    for (int i = 0; i < (al_chkDate.Count); i++)
                    {
                        this.valueLocat.Add(al_chkDate[i].ToString().Trim());
                    }

                    // Collects distinct dates in first-seen order. Each row's date is compared
                    // with al_Date, and the inner loop ends at the first equal entry by pushing j
                    // to Count; for example, dates A, B, A give A, B. The later Sort orders them
                    // chronologically, given the yyyy-MM-dd layout that the slicing in step 5
                    // requires.
                    for (int i = 0; i < (al_chkDate.Count / 5); i++)
                    {
                        int chksame = 1;
                        for (int j = 0; j < (al_Date.Count); j++)
                        {
                            if (string.Compare(al_Date[j].ToString(), al_chkDate[init_time + 1].ToString()) == 0)
                            {
                                chksame = 0;
                                j = al_Date.Count;
                            }
                        }
                        if (chksame == 1) al_Date.Add(al_chkDate[init_time + 1].ToString());
                        init_time += 5;
                    }

                    //' 2. SORT DATE
                    al_Date.Sort();

                    //' 3. SUMMARY DATE
                    init_time = 0;
                    // Per-date totals. Each quantity is parsed as a double and converted with
                    // Convert.ToInt32, which rounds half to even before adding, so 2.5 and 3.5 add
                    // as 2 + 4 = 6.
                    String[] sumDateQTY = new String[al_Date.Count];
                    for (int i = 0; i < al_Date.Count; i++)
                    {
                        init_time = 0;
                        int sum = 0;
                        for (int j = 0; j < (al_chkDate.Count / 5); j++)
                        {
                            if (string.Compare(al_Date[i].ToString(), al_chkDate[init_time + 1].ToString()) == 0)
                            {
                                sum += Convert.ToInt32(Convert.ToDouble(al_chkDate[init_time + 3]));
                            }
                            init_time += 5;
                        }
                        sumDateQTY[i] = sum.ToString();
                    }
                    init_time = 0;
                    // 3.1 BY DATE & TIME
                    String[] al_DateTime = new String[(al_chkDate.Count / 5)];
                    // al_DateTime collects distinct keys of the form "dateIndex_time", e.g.
                    // "0_08:30:00" for a time on the first sorted date. It is sized to the row
                    // count, the most keys possible. al_sizeDT is the next free slot, and unused
                    // slots stay null.
                    int al_sizeDT = 0;
                    for (int i = 0; i < (al_Date.Count); i++)
                    {
                        init_time = 0;
                        for (int j = 0; j < (al_chkDate.Count / 5); j++)
                        {
                            if (string.Compare(al_Date[i].ToString(), al_chkDate[init_time + 1].ToString()) == 0)
                            {
                                int chksame = 1;
                                // Linear search over all slots for an equal key, ending early by
                                // pushing k to Length; null slots are skipped.
                                for (int k = 0; k < (al_DateTime.Length); k++)
                                {
                                    if (!String.IsNullOrEmpty(al_DateTime[k]))
                                    {
                                        if (string.Compare(al_DateTime[k], i.ToString() + "_" + al_chkDate[init_time + 2].ToString()) == 0)
                                        {
                                            chksame = 0;
                                            k = al_DateTime.Length;
                                        }
                                    }
                                }
                                if (chksame == 1)
                                {
                                    al_DateTime[al_sizeDT++] = i.ToString() + "_" + al_chkDate[init_time + 2].ToString();
                                }
                            }
                            init_time += 5;
                        }
                    }
                    // The whole array, trailing nulls included, is copied into an ArrayList and
                    // sorted. Its default comparer orders null before any string, and keys sort as
                    // text, so "10_..." precedes "2_...". That is harmless because the next step
                    // picks keys by date index, and only the time order within one index matters.
                    ArrayList al_DT2 = new ArrayList();
                    for (int i = 0; i < (al_chkDate.Count / 5); i++)
                    {
                        al_DT2.Add(al_DateTime[i]);
                    }
                    al_DT2.Sort();
                    // Wipes the array so it can be refilled from the sorted list; without this,
                    // stale keys from the unsorted pass would remain after the packed entries.
                    for (int i = 0; i < (al_chkDate.Count / 5); i++) //สำคัญ
                    {
                        al_DateTime[i] = null;
                    }
                    int sic7 = 0;
                    // Copies the non-empty keys back from slot 0, packed and sorted, skipping the
                    // leading nulls the sort produced.
                    for (int i = 0; i < (al_DT2.Count); i++)
                    {
                        if ((al_DT2[i] != null) && (al_DT2[i] != ""))
                        {
                            al_DateTime[sic7++] = al_DT2[i].ToString().Trim();
                        }
                    }
                    //' 5. BIND VALUE TO JSON
                    for (int i = 0; i < (al_Date.Count); i++)
                    {
                        // For each sorted date, each key with that date index produces one valueTB
                        // group. cntDtTime numbers the times within the date from 1, so times
                        // 08:00:00 and 14:00:00 on one date get 1 and 2.
                        int cntDtTime = 0;
                        for (int k = 0; k < (al_DateTime.Length); k++)
                        {
                            if (!String.IsNullOrEmpty(al_DateTime[k]))
                            {
                                // Compares the text before the first underscore with the index as
                                // a whole string, so index 1 does not match a key starting "10_".
                                if (string.Compare(i.ToString(), al_DateTime[k].Substring(0, al_DateTime[k].IndexOf("_"))) == 0)
                                {
                                    cntDtTime++;
                                    // Builds the display date dd-MM-yyyy from yyyy-MM-dd slices.
                                    // The month number, e.g. "03" read as 3, goes to
                                    // obj_new.monthToTHName for the first slot. Date text in any
                                    // other layout throws or gives a wrong value here.
                                    string dtConvert = al_Date[i].ToString().Substring(8, 2) + "-" + al_Date[i].ToString().Substring(5, 2) + "-" + al_Date[i].ToString().Substring(0, 4);
                                    this.valueTB.Add(obj_new.monthToTHName(Convert.ToInt16(al_Date[i].ToString().Substring(5, 2))));
                                    this.valueTB.Add(dtConvert);
                                    // The time slot is the first eight characters after the
                                    // underscore, e.g. "08:30:00"; a shorter time text throws.
                                    this.valueTB.Add(al_DateTime[k].Substring(al_DateTime[k].IndexOf("_") + 1, 8));
                                    this.valueTB.Add(cntDtTime);
                                    double sumQTY = 0;
                                    int initE = 0;
                                    // Sums the quantities of all raw rows with this date and this
                                    // exact time text, then rounds once with Convert.ToInt32 (half
                                    // to even). For example, 10.5 + 4 = 14.5 gives "14", while
                                    // 15.5 gives "16".
                                    for (int j = 0; j < (al_chkDate.Count / 5); j++)
                                    {
                                        if ((string.Compare(al_chkDate[initE + 1].ToString(), al_Date[i].ToString().Trim()) == 0) && (string.Compare(al_chkDate[initE + 2].ToString().Trim(), al_DateTime[k].Substring(al_DateTime[k].IndexOf("_") + 1)) == 0))
                                        {
                                            sumQTY += Convert.ToDouble(al_chkDate[initE + 3].ToString().Trim());
                                        }
                                        initE += 5;
                                    }
                                    this.valueTB.Add(Convert.ToInt32(sumQTY).ToString());
                                }
                            }
                        }
                    }

                    // Splits every group: valueSH[g] gets the month name, and valueDM[2g] and
                    // valueDM[2g+1] get its date and time. All three lists stay index-aligned with
                    // valueTB, which the round lookup below relies on.
                    valueSH.Clear();
                    int initSH = 0;
                    for (int i = 0; i < (this.valueTB.Count / 5); i++)
                    {
                        valueSH.Add(this.valueTB[initSH]);
                        valueDM.Add(this.valueTB[initSH + 1].ToString().Trim());
                        valueDM.Add(this.valueTB[initSH + 2].ToString().Trim());
                        initSH += 5;
                    }

                    #endregion

                    #region 'GET LAST ROUND FILES
                    // The plant label picks the round-table suffix, and any plant not listed uses
                    // the last one. The suffix is concatenated into the table name because a table
                    // name cannot be a SQL parameter; it can only be one of these five literals.
                    // InsertLogSend uses the same mapping.
                    string flo = "";
                    if (string.Compare(lblPlant.Text.Trim(), "1001") == 0) flo = "kk";
                    else if (string.Compare(lblPlant.Text.Trim(), "1002") == 0) flo = "km23";
                    else if (string.Compare(lblPlant.Text.Trim(), "1003") == 0) flo = "mpi";
                    else if (string.Compare(lblPlant.Text.Trim(), "1004") == 0) flo = "rjn";
                    else flo = "banpho";

                    // One lookup per valueDM pair; initLast advances by two so it always points at
                    // the pair's date slot.
                    int initLast = 0;
                    cntDT = 0;
                    this.valueDML.Clear();
                    for (int i = 0; i < (valueDM.Count / 2); i++)
                    {
                        // Takes the newest round row (highest id_index) for vendor, date, time,
                        // user and SA, and returns its workdate as dd/MM/yyyy (style 103) and
                        // HH:mm (style 108 cut to 5 characters). @date and @time carry dd-MM-yyyy
                        // and HH:mm:ss text, the same form InsertLogSend writes, so a round logged
                        // after a send is found here.
                        smpSQL = "SELECT TOP(1) CONVERT(NVARCHAR(10),workdate,103),CONVERT(VARCHAR(5),workdate, 108) FROM tb_mrp_sendshiplabel_vender_round_" + flo +
                        " WHERE vender_id = @vender_id AND date = @date AND time = @time" +
                        " AND mrp_user = @mrp_user AND sa_no = @sa_no ORDER BY id_index DESC ";
                        SqlCommand Cmd3 = new SqlCommand(smpSQL, Con);
                        Cmd3.Parameters.AddWithValue("@vender_id", lblVender.Text.Trim());
                        Cmd3.Parameters.AddWithValue("@date", valueDM[initLast].ToString().Trim());
                        Cmd3.Parameters.AddWithValue("@time", valueDM[initLast + 1].ToString().Trim());
                        // The user key joins MRP and plant as MRP:P plus plant, so MRP M1 at plant
                        // 2000 gives "M1:P2000"; InsertLogSend writes the same form.
                        Cmd3.Parameters.AddWithValue("@mrp_user", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                        Cmd3.Parameters.AddWithValue("@sa_no", lblSANo.Text.Trim());
                        SqlDataReader dr_check3 = Cmd3.ExecuteReader();
                        System.Collections.ArrayList al_chkLast = new ArrayList();
                        while (dr_check3.Read())
                        {
                            al_chkLast.Add(dr_check3[0].ToString().Trim());
                            al_chkLast.Add(dr_check3[1].ToString().Trim());
                        }
                        dr_check3.Close();
                        // A found row becomes "time date"; otherwise N/A is stored, so every pair
                        // yields exactly one valueDML entry.
                        if (al_chkLast.Count > 0)
                        {
                            string monP = al_chkLast[0].ToString().Trim();
                            string timeP = al_chkLast[1].ToString().Trim();
                            this.valueDML.Add(timeP + " " + monP);
                        }
                        else this.valueDML.Add("N/A"); //become color cancel
                        initLast += 2;
                    }
                    #endregion

                    // The count in lblResultSearch is the repeater's item count, one per date/time
                    // group, after a fixed Thai prefix. The buttons become visible only here.
                    myRepeater.DataSource = valueSH;
                    myRepeater.DataBind();
                    lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";
                    btnDLAll.Visible = true;
                    btnDLSH.Visible = true;
                    btnDLLB.Visible = true;
                    btnDLCommon.Visible = true;
                    btnSendMail.Visible = true;
                }
                else
                {
                    btnDLAll.Visible = false;
                    btnDLSH.Visible = false;
                    btnDLLB.Visible = false;
                    btnDLCommon.Visible = false;
                    btnSendMail.Visible = false;
                }
                Con.Close();
            }
            #endregion


        }

        /// <summary>
        /// Joins a date and a time into one yyyyMMddHHmmss stamp followed by round. The date is
        /// read as dd-MM-yyyy and the time as HH:mm:ss, so time "08:30:15" with round "2" ends in
        /// "0830152". Inputs shorter than 10 and 8 characters throw.
        /// </summary>
        public string ConvertDate(string date, string time, string round)
        {
            string full_schedule = date.Substring(6, 4) + date.Substring(3, 2) + date.Substring(0, 2);
            full_schedule += time.Substring(0, 2) + time.Substring(3, 2) + time.Substring(6, 2);
            full_schedule += round;

            return full_schedule;
        }

        /// <summary>
        /// Adds thousands separators to the part before the first dot and keeps the rest as given.
        /// For example, "1234567.50" gives "1,234,567.50" and "999" stays "999".
        /// </summary>
        protected static string Text_Qty(string data)
        {
            string ret = "";
            if (data.IndexOf(".", 0) != -1)
            {
                ret = data.Substring(0, data.IndexOf(".", 0));
            }
            else
            {
                ret = data;
            }

            int ivale = 0;

            char[] bvale = ret.ToCharArray();
            string cvale = "";
            // Walks the integer part right to left, adding a comma after every third digit unless
            // it is the leftmost one. For "1234567" this builds "765,432,1", which the next loop
            // reverses into "1,234,567".
            for (int i = (ret.Length - 1); i >= 0; i--)
            {
                ivale++;
                cvale += bvale[i].ToString();
                if ((i != 0) && ((ivale % 3) == 0))
                {
                    cvale += ",";
                }
            }

            ret = "";
            for (int i = (cvale.Length - 1); i >= 0; i--)
            {
                ret += cvale[i].ToString();
            }

            // Reattaches the fractional part, dot included, taken from the original text.
            if (data.IndexOf(".", 0) != -1)
            {
                data = ret + data.Substring(data.IndexOf(".", 0));
            }
            else
            {
                data = ret;
            }

            return data;
        }
        /// <summary>
        /// Maps status text to a label with substring tests in order; the first matching branch
        /// wins, and no match returns an empty string. For F1, a status with F0 but no F1, or with
        /// F1 but no F1*, gives Wait MP Release when statUp has no 1 and Wait MNGRMP Approve when
        /// it does. F1* with a 1 in statUp2 gives Wait MP Firm(SAP); then F2 without a star, FCMP,
        /// FCMG and F2* are tried. For example, stat "F1" with statUp "1" gives Wait MNGRMP
        /// Approve.
        /// </summary>
        protected static string Text_UpStatus(string event_f, string stat, string statUp, string statUp2)
        {
            string sts = "";
            if (event_f == "F1")
            {
                if (((!stat.Contains("F1") && (stat.Contains("F0"))) && ((!stat.Contains("F1*"))) && (!statUp.Contains("1"))))
                {
                    sts = "Wait MP Release";
                }
                else if (((!stat.Contains("F1") && (stat.Contains("F0"))) && ((!stat.Contains("F1*"))) && (statUp.Contains("1"))))
                {
                    sts = "Wait MNGRMP Approve";
                }
                else if ((stat.Contains("F1*")) && (statUp2.Contains("1")))
                {
                    sts = "Wait MP Firm(SAP)";
                }
                else if (((!stat.Contains("F0") && (stat.Contains("F1"))) && ((!stat.Contains("F1*"))) && (!statUp.Contains("1"))))
                {
                    sts = "Wait MP Release";
                }
                else if (((!stat.Contains("F0") && (stat.Contains("F1"))) && ((!stat.Contains("F1*"))) && (statUp.Contains("1"))))
                {
                    sts = "Wait MNGRMP Approve";
                }
                else if ((!stat.Contains("F0") && (stat.Contains("F1*"))) && (statUp2.Contains("1")))
                {
                    sts = "Wait MP Firm(SAP)";
                }
                else if ((stat.Contains("F2")) && (!stat.Contains("F2*")))
                {
                    sts = "Wait Vender Confirm";
                }
                else if (stat.Contains("FCMP"))
                {
                    sts = "MP Cancel";
                }
                else if (stat.Contains("FCMG"))
                {
                    sts = "MNGRMP Cancel";
                }
                else if (stat.Contains("F2*"))
                {
                    sts = "OK";
                }
            }
            else
            {
                // Other events compare F2 and F2* exactly and test FCMP and FCVD as substrings.
                // Only a status of exactly "F2" or "F2*" gets the Wait Vender Confirm or OK label.
                if (stat == "F2")
                {
                    sts = "Wait Vender Confirm";
                }
                else if (stat.Contains("FCMP"))
                {
                    sts = "MP Cancel";
                }
                else if (stat.Contains("FCVD"))
                {
                    sts = "Vender Cancel";
                }
                else if (stat == "F2*")
                {
                    sts = "OK";
                }
            }
            return sts;
        }

        /// <summary>
        /// Chooses a base label from sta and f1up, then adjusts it: any 1 in f1up forces Final
        /// Release. A 1 in statF0 adds "(F0) ", or, failing that, a 1 in statCKD adds "(CKD) ". For
        /// example, sta "F1", f1up "0", statF0 "1" gives "(F0) Wait MP Release", and sta "F0", f1up
        /// "1", statF0 "0", statCKD "1" gives "(CKD) Final Release".
        /// </summary>
        protected static string Text_Status(string sta, string f1up, string statF0, string statCKD)
        {
            string stat = "";
            if ((sta.Contains("F1")) && (!sta.Contains("F1*")) && (!f1up.Contains("1")))
            {
                stat = "Wait MP Release";
            }
            else if ((sta.Contains("F1")) && (!sta.Contains("F1*")) && (f1up.Contains("1")))
            {
                stat = "Wait Release";
            }
            else if ((sta.Contains("F0")) && (!sta.Contains("F0*")) && (f1up.Contains("1")))
            {
                stat = "Wait Release";
            }
            else
            {
                stat = "Final Release";
            }
            if (f1up.Contains("1"))
            {
                stat = "Final Release";
            }
            if (statF0.Contains("1"))
            {
                stat = "(F0) " + stat;
            }
            else if (statCKD.Contains("1"))
            {
                stat = "(CKD) " + stat;
            }
            return stat;
        }

        private int CheckSysDate_FromTxtbox(string txtFrm)
        {
            string objsysdate = System.DateTime.Now.ToString("dd-MM-yyyy");
            int cms = 1; //correct defualt
            int valTextfm = 0;
            int valSys = 0;
            valTextfm = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + (txtFrm[9]);
            valSys = (objsysdate[6] * 1000) + (objsysdate[7] * 100) + (objsysdate[8] * 10) + (objsysdate[9]);
            if (valTextfm > valSys)
            {
                cms = 1;
            }
            else if (valTextfm < valSys)
            {
                cms = 0;
            }
            else
            {
                valTextfm = (txtFrm[3] * 10) + (txtFrm[4]);
                valSys = (objsysdate[3] * 10) + (objsysdate[4]);
                if (valTextfm >= valSys)
                {
                    cms = 1;
                }
                else if (valTextfm < valSys)
                {
                    cms = 0;
                }
            }
            return cms;
        }

        /// <summary>
        /// Exports the selection as an .xlsx file. The query mirrors BindData_New's event and range
        /// filter but returns item-level columns ordered by date, item and sequence. ClosedXML
        /// writes the resulting DataTable to Sheet1, and the workbook is streamed back as an
        /// attachment whose name carries the range in yyyy-MM-dd form.
        /// </summary>
        protected void btnDLAll_Click(object sender, System.EventArgs e)
        {
            string smpFrm = Session["dateStr"].ToString().Trim().Substring(6) + "-" + Session["dateStr"].ToString().Trim().Substring(3, 2) + "-" + Session["dateStr"].ToString().Trim().Substring(0, 2);
            string smpTo = Session["dateStp"].ToString().Trim().Substring(6) + "-" + Session["dateStp"].ToString().Trim().Substring(3, 2) + "-" + Session["dateStp"].ToString().Trim().Substring(0, 2);
            string myexcel = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
            using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
            {
                string d_all = "";
                // Same event split as BindData_New: F2 exports the MRP firm columns of F2 rows,
                // and anything else exports the vendor firm columns of F2* rows.
                if (Session["event_f"] == "F2")
                {
                    d_all = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                             "FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND Status_ = 'F2' AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant" +
                             " GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,MRP_Firm_Qty_,MRP_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY MRP_Firm_Date_,Item_,Sequence_";
                }
                else
                {
                    d_all = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ " +
                            "FROM dbo.tb_planing_status WHERE VenderID_ = @VenderID AND SANo_ = @SANo AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND Status_ = 'F2*' AND NOT (Status_ Like '%W%') AND MRP_Control_ = @MRPControl AND Plant_ = @Plant" +
                            " GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,Vender_Firm_Unit_,MRP_Control_,MRP_Name_ ORDER BY Vender_Firm_Date_,Item_,Sequence_";
                }

                using (SqlCommand cmd = new SqlCommand(d_all))
                {
                    cmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
                    cmd.Parameters.AddWithValue("@SANo", Session["selectSA"].ToString());
                    cmd.Parameters.AddWithValue("@DateFrom", smpFrm);
                    cmd.Parameters.AddWithValue("@DateTo", smpTo);
                    cmd.Parameters.AddWithValue("@MRPControl", Convert.ToString(Session["SearchMRP"]));
                    cmd.Parameters.AddWithValue("@Plant", Session["SearchPlant"].ToString());
                    using (SqlDataAdapter sda = new SqlDataAdapter())
                    {
                        cmd.Connection = conn;
                        sda.SelectCommand = cmd;
                        using (DataTable dt2 = new DataTable())
                        {
                            // Fill opens and closes the connection itself, which is why conn is
                            // never opened explicitly here.
                            sda.Fill(dt2);
                            using (XLWorkbook wb = new XLWorkbook())
                            {
                                wb.Worksheets.Add(dt2, "Sheet1");
                                // Clears anything already buffered for the page so the response
                                // carries only the workbook.
                                Response.Clear();
                                Response.Buffer = true;
                                Response.Charset = "";
                                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                                if (Session["event_f"] == "F2") Response.AddHeader("content-disposition", "attachment;filename=GARRETRA_Shipping_Firm_" + Session["selectSA"].ToString() + "_" + smpFrm + "_to_" + smpTo + ".xlsx");
                                else Response.AddHeader("content-disposition", "attachment;filename=GARRETRA_Shipping_Vender_Firm_" + Session["selectSA"].ToString() + "_" + smpFrm + "_to_" + smpTo + ".xlsx");
                                using (MemoryStream MyMemoryStream = new MemoryStream())
                                {
                                    // The workbook is saved to memory and copied to the output.
                                    // Response.End ends the request right after the flush, so the
                                    // page's own HTML is never appended to the file.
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
        /// Throws unless baseDir/segment resolves to an entry directly inside baseDir: the parent
        /// of its full path must equal baseDir's full path, compared case-insensitively with
        /// trailing separators removed. A plain name such as "A123" passes. ".." resolves above
        /// baseDir and "x/y" has parent baseDir/x, so both throw ArgumentException.
        /// </summary>
        private static void CheckPathSegment(string baseDir, string segment)
        {
            // Appending "/" before GetFullPath and trimming separators afterwards gives one
            // canonical form of the root, whether or not baseDir already ended with a separator.
            string root = Path.GetFullPath(baseDir + "/").TrimEnd('\\', '/');
            string parent = Path.GetDirectoryName(Path.GetFullPath(baseDir + "/" + segment));
            if (parent == null || !string.Equals(parent.TrimEnd('\\', '/'), root, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid folder name: " + segment);
        }

        /// <summary>
        /// Prepares the per-SA, per-login work folders under MRP_FTPDir3 and MRP_FTPDirShip. Both
        /// segments are checked against both roots before any directory is touched, so a bad value
        /// throws with nothing created or deleted. Callers pass the SA number as id and the trimmed
        /// login as uid.
        /// </summary>
        private void CreateDirForSaveFTP(string id, string uid)
        {
            CheckPathSegment(obj_new.MRP_FTPDir3, id);
            CheckPathSegment(obj_new.MRP_FTPDir3 + "/" + id, uid);
            CheckPathSegment(obj_new.MRP_FTPDirShip, id);
            CheckPathSegment(obj_new.MRP_FTPDirShip + "/" + id, uid);
            if (!Directory.Exists(obj_new.MRP_FTPDir1)) Directory.CreateDirectory(obj_new.MRP_FTPDir1);
            if (!Directory.Exists(obj_new.MRP_FTPDir2)) Directory.CreateDirectory(obj_new.MRP_FTPDir2);
            if (!Directory.Exists(obj_new.MRP_FTPDir3)) Directory.CreateDirectory(obj_new.MRP_FTPDir3);
            if (!Directory.Exists(obj_new.MRP_FTPDir3 + "/" + id)) Directory.CreateDirectory(obj_new.MRP_FTPDir3 + "/" + id); //id vender
            if (!Directory.Exists(obj_new.MRP_FTPDirShip + "/" + id)) Directory.CreateDirectory(obj_new.MRP_FTPDirShip + "/" + id); //id vender
            //create folder login user
            if (!Directory.Exists(obj_new.MRP_FTPDir3 + "/" + id + "/" + uid)) Directory.CreateDirectory(obj_new.MRP_FTPDir3 + "/" + id + "/" + uid); //id vender + uid
            // Deletes every file and subfolder in the download folder. Each handler relies on this
            // so the later zip holds only files fetched in this request and the SL_ and BC_ counts
            // are not skewed by earlier runs.
            DirectoryInfo dir = new DirectoryInfo(obj_new.MRP_FTPDir3 + "/" + id + "/" + uid);
            // Empty out the directory.
            foreach (FileInfo file in dir.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in dir.GetDirectories())
            {
                subDirectory.Delete(true);
            }
            // The Ship folder is emptied the same way, which removes a previously written zip
            // before btnSendMail_Click writes a new one.
            if (!Directory.Exists(obj_new.MRP_FTPDirShip + "/" + id + "/" + uid)) Directory.CreateDirectory(obj_new.MRP_FTPDirShip + "/" + id + "/" + uid); //id vender + uid
            DirectoryInfo dirShip = new DirectoryInfo(obj_new.MRP_FTPDirShip + "/" + id + "/" + uid);
            // Empty out the directory.
            foreach (FileInfo file in dirShip.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in dirShip.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Downloads the shipping PDFs for the selection and returns them as one zip. It rebuilds
        /// distinct (date, time, location) triples from valueLocat and fetches one SL_ file per
        /// triple over FTP into MRP_FTPDir3/SA/login. It then zips that folder to the response if
        /// at least one file arrived. Every failure path shows the same alert text.
        /// </summary>
        protected void btnDLSH_Click(object sender, System.EventArgs e)
        {
            try
            {
                // swDtDL and ewDtDL are yyMMdd forms of the range for the zip name: from
                // dd-MM-yyyy, Substring(8) gives the last two year digits, followed by month and
                // day.
                string swDtDL = Session["dateStr"].ToString().Trim().Substring(8);
                swDtDL += Session["dateStr"].ToString().Trim().Substring(3, 2);
                swDtDL += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string ewDtDL = Session["dateStp"].ToString().Trim().Substring(8);
                ewDtDL += Session["dateStp"].ToString().Trim().Substring(3, 2);
                ewDtDL += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int chk_cpy_ok = 0;

                // Runs before any download so the folder starts empty. A missing selectSA or
                // ULogin session key throws here and ends in the outer alert.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                #region  //1 DUTY SORT TO DATE & TIME
                // al_dtdt holds distinct triples, three slots each (date, time, location), in the
                // order of BindData_New's query rows. A row's triple is appended only when no
                // existing triple matches on all three, and the inner loop ends early by pushing
                // sa to Count. valueLocat here is what Page_Load's BindData_New call produced in
                // this same request.
                ArrayList al_dtdt = new ArrayList(); //date & time
                int cntLoc = 0;
                for (int i = 0; i < (valueLocat.Count / 5); i++)
                {
                    string chkDate = valueLocat[cntLoc + 1].ToString().Trim();
                    string chkTime = valueLocat[cntLoc + 2].ToString().Trim();
                    string chkRd = valueLocat[cntLoc + 4].ToString().Trim();
                    if (al_dtdt.Count > 0)
                    {
                        int loky = 0;
                        int chch = 0;
                        for (int sa = 0; sa < (al_dtdt.Count / 3); sa++)
                        {
                            int ch_same1 = 0;
                            int ch_same2 = 0;
                            int ch_same3 = 0;
                            if (string.Compare(chkDate, al_dtdt[loky].ToString().Trim()) == 0) ch_same1 = 1;
                            if (string.Compare(chkTime, al_dtdt[loky + 1].ToString().Trim()) == 0) ch_same2 = 1;
                            if (string.Compare(chkRd, al_dtdt[loky + 2].ToString().Trim()) == 0) ch_same3 = 1;
                            if ((ch_same1 == 1) && (ch_same2 == 1) && (ch_same3 == 1))
                            {
                                chch = 1;
                                sa = (al_dtdt.Count);
                            }
                            loky += 3;
                        }
                        if (chch == 0)
                        {
                            al_dtdt.Add(chkDate);
                            al_dtdt.Add(chkTime);
                            al_dtdt.Add(chkRd);
                        }
                    }
                    else
                    {
                        al_dtdt.Add(chkDate);
                        al_dtdt.Add(chkTime);
                        al_dtdt.Add(chkRd);
                    }
                    cntLoc += 5;
                }
                #endregion

                #region //2 DOWNLOAD FILE FROM FTPHOST - WORKING
                try
                {
                    //2.1 GET VENDER ID
                    int cntVender = 0;
                    // Vendor folder name without leading zeros: deg_vender switches to 1 at the
                    // first non-zero character and stays on, so "0012003" gives "12003" with the
                    // inner zeros kept.
                    char[] vender = Session["id_vender"].ToString().ToCharArray();
                    String a_vender = "";
                    int deg_vender = 0;
                    for (int i = 0; i < (vender.Length); i++)
                    {
                        if (string.Compare(vender[i].ToString(), "0") != 0) deg_vender = 1;
                        if (deg_vender == 1) a_vender += vender[i].ToString();
                    }
                    // Refreshed once per click, before the loop, because CheckVersion receives it
                    // for every triple.
                    rfc = obj_new.SAPConnect(rfc);  //check SAP Version
                    int ck_q_cpy = 0;
                    int init_al_dt = 0;
                    // cntVender points at the current triple's first slot and init_al_dt counts
                    // triples. Both advance after each try, whether or not it succeeded.
                    while (init_al_dt < (al_dtdt.Count / 3))
                    {
                        try
                        {
                            // The remote folder is FTP_Path_Ship + vendor + "/20yy/MM/", built
                            // from characters 2-3 and 5-6 of the yyyy-MM-dd date.
                            string getFTPFile = obj_new.FTP_Path_Ship + a_vender + "/20" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + "/" + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + "/";
                            // Remote and local file name: SL_<SA>_<MRP><location>_<yyMMdd>_<time
                            // without colons>_<version>.PDF. For example, SA 5500012345, MRP M1,
                            // location L1 and time 08:30:00 give
                            // SL_5500012345_M1L1_<yyMMdd>_083000_<version>.PDF.
                            string fileName = "SL_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                            // The same name without prefix and version is the key CheckVersion
                            // uses to return the version suffix.
                            string fileName2 = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                            //get version 01-99
                            string verFileName = obj_new.CheckVersion(fileName2, rfc);
                            fileName += ("_" + verFileName + ".PDF");
                            // FTPDownload_PDF returns 1 on success, 2 when the server reports the
                            // file unavailable, and 0 on any other network error. Only a 1 counts
                            // in ck_q_cpy.
                            Int32 chkDLS = FTPDownload_PDF(getFTPFile + fileName, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName);

                            if (chkDLS == 0)
                            {
                                // After a 0, up to ten further attempts follow. The loop stops at
                                // the first 2 (no such file) or 1 (counted), so at most eleven
                                // requests are made per file.
                                for (int i = 0; i < 10; i++)
                                {
                                    Int32 chkDLS2 = FTPDownload_PDF(getFTPFile + fileName, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName);
                                    if (chkDLS2 == 2)
                                    {
                                        i = 10;
                                        break;
                                    }
                                    else if (chkDLS2 == 1)
                                    {
                                        ck_q_cpy++;
                                        i = 10;
                                        break;
                                    }
                                }
                            }
                            else if (chkDLS == 1)
                            {
                                ck_q_cpy++;
                            }
                        }
                        catch
                        {

                        }
                        // Placed outside the try, so a triple whose date text or version lookup
                        // throws is skipped rather than retried.
                        cntVender += 3; //for download file
                        init_al_dt++; //for download file
                    }
                    // ck_q_cpy > 0 means at least one PDF is in the folder. FTPDownload_ZIP
                    // streams the folder and ends the response, so no alert follows a successful
                    // download.
                    if (ck_q_cpy > 0)
                    {
                        string nameZIP = "Shipping_" + Session["selectSA"].ToString() + "_" + swDtDL + "_to_" + ewDtDL + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + Session["id_vender"].ToString() + ".zip";
                        FTPDownload_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), nameZIP);
                    }
                    else
                    {
                        ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                    }
                }
                catch
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }
                #endregion
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }

        /// <summary>
        /// Same flow as btnDLSH_Click, but for label PDFs: BC_ prefix, FTP_Path_Label folder and a
        /// Label_ zip name. The retry, counting and alert rules are identical.
        /// </summary>
        protected void btnDLLB_Click(object sender, System.EventArgs e)
        {
            try
            {
                string swDtDL = Session["dateStr"].ToString().Trim().Substring(8);
                swDtDL += Session["dateStr"].ToString().Trim().Substring(3, 2);
                swDtDL += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string ewDtDL = Session["dateStp"].ToString().Trim().Substring(8);
                ewDtDL += Session["dateStp"].ToString().Trim().Substring(3, 2);
                ewDtDL += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int chk_cpy_ok = 0;

                // Shares the download folder with the other handlers and empties it here, so a
                // label zip never contains shipping files from an earlier click.
                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                #region  //1 DUTY SORT TO DATE & TIME
                ArrayList al_dtdt = new ArrayList(); //date & time
                int cntLoc = 0;
                for (int i = 0; i < (valueLocat.Count / 5); i++)
                {
                    string chkDate = valueLocat[cntLoc + 1].ToString().Trim();
                    string chkTime = valueLocat[cntLoc + 2].ToString().Trim();
                    string chkRd = valueLocat[cntLoc + 4].ToString().Trim();
                    if (al_dtdt.Count > 0)
                    {
                        int loky = 0;
                        int chch = 0;
                        for (int sa = 0; sa < (al_dtdt.Count / 3); sa++)
                        {
                            int ch_same1 = 0;
                            int ch_same2 = 0;
                            int ch_same3 = 0;
                            if (string.Compare(chkDate, al_dtdt[loky].ToString().Trim()) == 0) ch_same1 = 1;
                            if (string.Compare(chkTime, al_dtdt[loky + 1].ToString().Trim()) == 0) ch_same2 = 1;
                            if (string.Compare(chkRd, al_dtdt[loky + 2].ToString().Trim()) == 0) ch_same3 = 1;
                            if ((ch_same1 == 1) && (ch_same2 == 1) && (ch_same3 == 1))
                            {
                                chch = 1;
                                sa = (al_dtdt.Count);
                            }
                            loky += 3;
                        }
                        if (chch == 0)
                        {
                            al_dtdt.Add(chkDate);
                            al_dtdt.Add(chkTime);
                            al_dtdt.Add(chkRd);
                        }
                    }
                    else
                    {
                        al_dtdt.Add(chkDate);
                        al_dtdt.Add(chkTime);
                        al_dtdt.Add(chkRd);
                    }
                    cntLoc += 5;
                }
                #endregion

                #region //2 DOWNLOAD FILE FROM FTPHOST - OK
                try
                {
                    //2.1 GET VENDER ID
                    int cntVender = 0;
                    char[] vender = Session["id_vender"].ToString().ToCharArray();
                    String a_vender = "";
                    int deg_vender = 0;
                    for (int i = 0; i < (vender.Length); i++)
                    {
                        if (string.Compare(vender[i].ToString(), "0") != 0) deg_vender = 1;
                        if (deg_vender == 1) a_vender += vender[i].ToString();
                    }
                    rfc = obj_new.SAPConnect(rfc);  //check SAP Version
                    int ck_q_cpy = 0;
                    int init_al_dt = 0;
                    while (init_al_dt < (al_dtdt.Count / 3))
                    {
                        try
                        {
                            // Label files sit under FTP_Path_Label in the same vendor/20yy/MM
                            // layout as shipping files.
                            string getFTPFile = obj_new.FTP_Path_Label + a_vender + "/20" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + "/" + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + "/";
                            // Same name pattern as the shipping file, with a BC_ prefix and the
                            // same CheckVersion key, so a triple's shipping and label files share
                            // one version.
                            string fileName = "BC_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                            string fileName2 = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                            //get version 01-99
                            string verFileName = obj_new.CheckVersion(fileName2, rfc);
                            fileName += ("_" + verFileName + ".PDF");
                            Int32 chkDLS = FTPDownload_PDF(getFTPFile + fileName, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName);

                            if (chkDLS == 0)
                            {
                                for (int i = 0; i < 10; i++)
                                {
                                    Int32 chkDLS2 = FTPDownload_PDF(getFTPFile + fileName, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName);
                                    if (chkDLS2 == 2)
                                    {
                                        i = 10;
                                        break;
                                    }
                                    else if (chkDLS2 == 1)
                                    {
                                        ck_q_cpy++;
                                        i = 10;
                                        break;
                                    }
                                }
                            }
                            else if (chkDLS == 1)
                            {
                                ck_q_cpy++;
                            }
                        }
                        catch
                        {

                        }
                        cntVender += 3; //for download file
                        init_al_dt++; //for download file
                    }
                    // Same rule as for shipping: one downloaded label is enough to send a zip.
                    if (ck_q_cpy > 0)
                    {
                        string nameZIP = "Label_" + Session["selectSA"].ToString() + "_" + swDtDL + "_to_" + ewDtDL + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + Session["id_vender"].ToString() + ".zip";
                        FTPDownload_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), nameZIP);
                    }
                    else
                    {
                        ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                    }
                }
                catch
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }
                #endregion
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }

        /// <summary>
        /// Fetches both the SL_ shipping PDF and the BC_ label PDF for each triple, using one
        /// CheckVersion result for both, into the same folder. It streams a ShippingAndLabel_ zip
        /// only when every triple that produced a file produced both.
        /// </summary>
        protected void btnDLCommon_Click(object sender, System.EventArgs e)
        {
            try
            {
                string swDtDL = Session["dateStr"].ToString().Trim().Substring(8);
                swDtDL += Session["dateStr"].ToString().Trim().Substring(3, 2);
                swDtDL += Session["dateStr"].ToString().Trim().Substring(0, 2);
                string ewDtDL = Session["dateStp"].ToString().Trim().Substring(8);
                ewDtDL += Session["dateStp"].ToString().Trim().Substring(3, 2);
                ewDtDL += Session["dateStp"].ToString().Trim().Substring(0, 2);
                int chk_cpy_ok = 0;

                CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                #region  //1 DUTY SORT TO DATE & TIME
                ArrayList al_dtdt = new ArrayList(); //date & time
                int cntLoc = 0;
                for (int i = 0; i < (valueLocat.Count / 5); i++)
                {
                    string chkDate = valueLocat[cntLoc + 1].ToString().Trim();
                    string chkTime = valueLocat[cntLoc + 2].ToString().Trim();
                    string chkRd = valueLocat[cntLoc + 4].ToString().Trim();
                    if (al_dtdt.Count > 0)
                    {
                        int loky = 0;
                        int chch = 0;
                        for (int sa = 0; sa < (al_dtdt.Count / 3); sa++)
                        {
                            int ch_same1 = 0;
                            int ch_same2 = 0;
                            int ch_same3 = 0;
                            if (string.Compare(chkDate, al_dtdt[loky].ToString().Trim()) == 0) ch_same1 = 1;
                            if (string.Compare(chkTime, al_dtdt[loky + 1].ToString().Trim()) == 0) ch_same2 = 1;
                            if (string.Compare(chkRd, al_dtdt[loky + 2].ToString().Trim()) == 0) ch_same3 = 1;
                            if ((ch_same1 == 1) && (ch_same2 == 1) && (ch_same3 == 1))
                            {
                                chch = 1;
                                sa = (al_dtdt.Count);
                            }
                            loky += 3;
                        }
                        if (chch == 0)
                        {
                            al_dtdt.Add(chkDate);
                            al_dtdt.Add(chkTime);
                            al_dtdt.Add(chkRd);
                        }
                    }
                    else
                    {
                        al_dtdt.Add(chkDate);
                        al_dtdt.Add(chkTime);
                        al_dtdt.Add(chkRd);
                    }
                    cntLoc += 5;
                }

                #endregion

                #region //2 DOWNLOAD FILE FROM FTPHOST - OK
                try
                {
                    //2.1 GET VENDER ID
                    int cntVender = 0;
                    char[] vender = Session["id_vender"].ToString().ToCharArray();
                    String a_vender = "";
                    int deg_vender = 0;
                    for (int i = 0; i < (vender.Length); i++)
                    {
                        if (string.Compare(vender[i].ToString(), "0") != 0) deg_vender = 1;
                        if (deg_vender == 1) a_vender += vender[i].ToString();
                    }
                    rfc = obj_new.SAPConnect(rfc);  //check SAP Version
                    int ck_q_cpy = 0;
                    int ckSHIP = 0;
                    int ckLABEL = 0;
                    int chk2DLCom = 0;
                    int init_al_dt = 0;
                    while (init_al_dt < (al_dtdt.Count / 3))
                    {
                        try
                        {
                            // fileName_dir1 and fileName_dir2 differ only in the shipping or label
                            // root; the vendor, year and month part is the same.
                            string fileName_dir1 = obj_new.FTP_Path_Ship + a_vender + "/20" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + "/" + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + "/";
                            string fileName_dir2 = obj_new.FTP_Path_Label + a_vender + "/20" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + "/" + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + "/";
                            string fileName_1 = "SL_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                            string fileName_2 = "BC_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                            string fileName2 = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                            //get version 01-99
                            string verFileName = obj_new.CheckVersion(fileName2, rfc);
                            fileName_1 += ("_" + verFileName + ".PDF");
                            fileName_2 += ("_" + verFileName + ".PDF");
                            // Snapshots of the running totals taken before this triple's two
                            // downloads; comparing them afterwards shows which of the two files
                            // arrived in this iteration.
                            Int32 chkDLS = ckSHIP;
                            Int32 chkDLL = ckLABEL;
                            Int32 chkDLS2 = FTPDownload_PDF(fileName_dir1 + fileName_1, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName_1);

                            if (chkDLS2 == 0)
                            {
                                for (int i = 0; i < 10; i++)
                                {
                                    Int32 chkDLS2_1 = FTPDownload_PDF(fileName_dir1 + fileName_1, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName_1);
                                    if (chkDLS2_1 == 2)
                                    {
                                        i = 10;
                                        break;
                                    }
                                    else if (chkDLS2_1 == 1)
                                    {
                                        ckSHIP++;
                                        i = 10;
                                        break;
                                    }
                                }
                            }
                            else if (chkDLS2 == 1)
                            {
                                ckSHIP++;
                            }

                            Int32 chkDLL2 = FTPDownload_PDF(fileName_dir2 + fileName_2, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName_2);


                            if (chkDLL2 == 0)
                            {
                                for (int i = 0; i < 10; i++)
                                {
                                    Int32 chkDLL2_1 = FTPDownload_PDF(fileName_dir2 + fileName_2, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName_2);
                                    if (chkDLL2_1 == 2)
                                    {
                                        i = 10;
                                        break;
                                    }
                                    else if (chkDLL2_1 == 1)
                                    {
                                        ckLABEL++;
                                        i = 10;
                                        break;
                                    }
                                }
                            }
                            else if (chkDLL2 == 1)
                            {
                                ckLABEL++;
                            }
                            // chk2DLCom counts triples that gained at least one file, and ck_q_cpy
                            // counts those that gained both. For example, three triples yielding
                            // both, both and shipping only give ckSHIP 3, ckLABEL 2, chk2DLCom 3
                            // and ck_q_cpy 2.
                            if ((chkDLS != ckSHIP) || (chkDLL != ckLABEL)) chk2DLCom++;
                            if (((chkDLS + 1) == ckSHIP) && ((chkDLL + 1) == ckLABEL)) ck_q_cpy++;
                        }
                        catch
                        {

                        }
                        cntVender += 3; //for download file
                        init_al_dt++; //for download file
                    }
                    if (ck_q_cpy > 0)
                    {
                        // Accepts only complete pairs: the totals must be equal and every triple
                        // with a file must have both. The example above fails both tests. Triples
                        // yielding both, shipping only and label only give equal totals of 2, but
                        // chk2DLCom 3 against ck_q_cpy 1, so the incomplete-files alert is shown.
                        if ((ckSHIP == ckLABEL) && (chk2DLCom == ck_q_cpy))
                        {
                            string nameZIP = "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" + swDtDL + "_to_" + ewDtDL + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + Session["id_vender"].ToString() + ".zip";
                            FTPDownload_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), nameZIP);
                        }
                        else ShowMessage("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", this.Page);
                    }
                    else
                    {
                        ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                    }
                }
                catch
                {
                    ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                }
                #endregion
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }

        /// <summary>
        /// Downloads one FTP file to SaveToDir, which is a full file path, creating its folder
        /// first. Returns 1 after a complete copy, 2 when the server answers with the
        /// file-unavailable status (FTP 550), and 0 for any other WebException. Other exception
        /// types, such as a local IO error or a missing SITE_LOGIN in the credential lookups, are
        /// not caught and reach the caller's try.
        /// </summary>
        int FTPDownload_PDF(string FTPFileName, string SaveToDir)
        {
            Int32 chk_dir = 0; //success
            try
            {

                string directory = Path.GetDirectoryName(SaveToDir);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory)) Directory.CreateDirectory(directory);

                FtpWebRequest reqFTP;
                reqFTP = (FtpWebRequest)WebRequest.Create(FTPFileName);
                // Three-minute limits on the whole request and on each read or write of the data
                // stream.
                reqFTP.Timeout = (180 * 1000);
                reqFTP.ReadWriteTimeout = (180 * 1000);
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;

                // User and password are chosen by the login site, not by the selected plant.
                string FTPUserID = FTP_User_Login();

                string FTPPassword = FTP_Pass_Login();

                reqFTP.Credentials = new NetworkCredential(FTPUserID, FTPPassword);
                // Passive binary transfer over a fresh control connection (KeepAlive off), with no
                // TLS and no proxy.
                reqFTP.UsePassive = true;
                reqFTP.UseBinary = true;
                reqFTP.KeepAlive = false;
                reqFTP.EnableSsl = false;
                reqFTP.Proxy = null;

                using (FtpWebResponse resp = (FtpWebResponse)reqFTP.GetResponse())
                using (Stream respStream = resp.GetResponseStream())
                using (FileStream outStream = new FileStream(SaveToDir, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    if (respStream == null) throw new InvalidOperationException("FTP response stream is null.");

                    // Copies in 32 KB chunks until Read returns 0; FileMode.Create replaces any
                    // earlier file of the same name.
                    byte[] buffer = new byte[32 * 1024];
                    int read;
                    while ((read = respStream.Read(buffer, 0, buffer.Length)) > 0)
                        outStream.Write(buffer, 0, read);
                }
                chk_dir = 1;
            }
            catch (WebException ex)
            {
                // Only a server reply carries a status code; a failure with no FtpWebResponse,
                // such as a refused connection, gives 0.
                var ftpResp = ex.Response as FtpWebResponse;
                if (ftpResp != null)
                {
                    if (ftpResp.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable) chk_dir = 2;
                    else chk_dir = 0;
                }
                else
                {
                    chk_dir = 0;
                }
            }
            return chk_dir;
        }
        /// <summary>
        /// Picks the FTP user from the trimmed SITE_LOGIN. Any value other than the five listed
        /// falls to FTP_User_1006, and a missing SITE_LOGIN throws NullReferenceException.
        /// </summary>
        String FTP_User_Login()
        {
            string FTPUserID = "";
            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) FTPUserID = obj_new.FTP_User_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) FTPUserID = obj_new.FTP_User_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) FTPUserID = obj_new.FTP_User_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) FTPUserID = obj_new.FTP_User_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) FTPUserID = obj_new.FTP_User_1005;
            else FTPUserID = obj_new.FTP_User_1006;

            return FTPUserID;
        }
        /// <summary>
        /// Same branch order as FTP_User_Login, so the user and password always come from the same
        /// numbered pair.
        /// </summary>
        String FTP_Pass_Login()
        {
            string FTPPassword = "";
            if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1001") == 0) FTPPassword = obj_new.FTP_Pass_1001;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1002") == 0) FTPPassword = obj_new.FTP_Pass_1002;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1003") == 0) FTPPassword = obj_new.FTP_Pass_1003;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1004") == 0) FTPPassword = obj_new.FTP_Pass_1004;
            else if (string.Compare(Session["SITE_LOGIN"].ToString().Trim(), "1005") == 0) FTPPassword = obj_new.FTP_Pass_1005;
            else FTPPassword = obj_new.FTP_Pass_1006;

            return FTPPassword;
        }
        /// <summary>
        /// Streams each file directly inside FTPDir, subfolders excluded, into a zip written
        /// straight to the response at compression level 3, each under its bare file name.
        /// Response.End ends the request, so a caller gets no control back after a successful call.
        /// </summary>
        private void FTPDownload_ZIP(string FTPDir, string zipFileName)
        {
            Response.ContentType = "application/zip";
            Response.AddHeader("content-disposition", "attachment;filename=" + zipFileName);

            byte[] buffer = new byte[4096];
            // The zip goes directly into the response stream rather than to a file, so bytes reach
            // the browser while later files are still being read.
            ZipOutputStream zipOutputStream = new ZipOutputStream(Response.OutputStream);
            zipOutputStream.SetLevel(3);

            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(FTPDir);
                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    Stream fs = File.OpenRead(fileInfo.FullName);
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ZipEntry.CleanName(fileInfo.Name));
                    // Setting Size before PutNextEntry records the uncompressed length in the
                    // entry header.
                    entry.Size = fs.Length;
                    zipOutputStream.PutNextEntry(entry);

                    int count = fs.Read(buffer, 0, buffer.Length);
                    while (count > 0)
                    {
                        zipOutputStream.Write(buffer, 0, count);
                        count = fs.Read(buffer, 0, buffer.Length);
                        // If the browser disconnects, copying of the current file stops after the
                        // chunk just written and the outer loop moves on to the next file.
                        // Otherwise each 4 KB chunk is flushed at once.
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
        /// Zips the folder zipIn, recursively, into the file zipOut. Returns 1 when the zip is
        /// written and closed and 0 if anything throws; the exception itself is discarded, so
        /// callers see only the flag.
        /// </summary>
        private int FTPDownloadSend_ZIP(string zipIn, string zipOut)
        {
            int retval = 0;
            try
            {
                System.IO.FileStream target = File.Create(zipOut);
                ZipOutputStream zipStream = new ZipOutputStream(target);
                zipStream.SetLevel(3); //'0-9, 9 being the highest level of compression

                // Offset past zipIn and one separator, so entry names are relative to zipIn. For
                // zipIn "base/dir" (8 characters) the offset is 9, and the file "base/dir/a.pdf"
                // becomes entry "a.pdf". A zipIn ending in a backslash needs no extra character.
                int folderOffset = zipIn.Length + (zipIn.EndsWith("\\") ? 0 : 1);

                // Call function
                CompressFolder(zipIn, zipStream, folderOffset);

                // With IsStreamOwner set, closing the zip stream also closes the target
                // FileStream, releasing zipOut before SendShipLabel attaches it.
                zipStream.IsStreamOwner = true;
                zipStream.Close();
                retval = 1;
            }
            catch { }
            return retval;
        }
        /// <summary>
        /// Adds every file in path, then recurses into each subfolder with the same offset, so
        /// entries keep their subfolder prefix. Each entry carries the file's last-write time and
        /// length, and its bytes are copied through a 4 KB buffer before CloseEntry.
        /// </summary>
        private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            try
            {
                string[] files = Directory.GetFiles(path);

                foreach (string filename in files)
                {
                    System.IO.FileInfo fi = new FileInfo(filename);
                    string entryName = filename.Substring(folderOffset);
                    entryName = ZipEntry.CleanName(entryName);
                    ZipEntry newEntry = new ZipEntry(entryName);
                    newEntry.DateTime = fi.LastWriteTime;
                    newEntry.Size = fi.Length;

                    zipStream.PutNextEntry(newEntry);

                    byte[] buffer = new byte[4096];
                    using (System.IO.FileStream streamReader = File.OpenRead(filename))
                    {
                        StreamUtils.Copy(streamReader, zipStream, buffer);
                    }
                    zipStream.CloseEntry();
                }

                string[] folders = Directory.GetDirectories(path);
                foreach (string folder in folders)
                {
                    CompressFolder(folder, zipStream, folderOffset);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Builds the same shipping and label pairs as btnDLCommon_Click, but zips them into a file
        /// under MRP_FTPDirShip and mails it through SendShipLabel instead of streaming it. The
        /// lockSendMailAll session key must be "0" to start. It is set to "1" before any work and
        /// nothing in this class sets it back, so a second send in the session is refused with an
        /// alert.
        /// </summary>
        protected void btnSendMail_Click(object sender, System.EventArgs e)
        {
            try
            {
                // A missing lockSendMailAll key throws here, and the outer catch shows the
                // not-found alert, so the key must already be in session before a send.
                if (String.Compare(Session["lockSendMailAll"].ToString(), "0") == 0)
                {
                    // Set before the downloads begin, so the lock holds even if a later step
                    // fails.
                    Session["lockSendMailAll"] = "1";
                    string swDtDL = Session["dateStr"].ToString().Trim().Substring(8);
                    swDtDL += Session["dateStr"].ToString().Trim().Substring(3, 2);
                    swDtDL += Session["dateStr"].ToString().Trim().Substring(0, 2);
                    string ewDtDL = Session["dateStp"].ToString().Trim().Substring(8);
                    ewDtDL += Session["dateStp"].ToString().Trim().Substring(3, 2);
                    ewDtDL += Session["dateStp"].ToString().Trim().Substring(0, 2);
                    int chk_cpy_ok = 0;

                    // Empties both the download folder and the Ship folder for this SA and login,
                    // which also removes any zip from an earlier send.
                    CreateDirForSaveFTP(Session["selectSA"].ToString(), Session["ULogin"].ToString().Trim());

                    #region  //1 DUTY SORT TO DATE & TIME
                    ArrayList al_dtdt = new ArrayList(); //date & time
                    int cntLoc = 0;
                    for (int i = 0; i < (valueLocat.Count / 5); i++)
                    {
                        string chkDate = valueLocat[cntLoc + 1].ToString().Trim();
                        string chkTime = valueLocat[cntLoc + 2].ToString().Trim();
                        string chkRd = valueLocat[cntLoc + 4].ToString().Trim();
                        if (al_dtdt.Count > 0)
                        {
                            int loky = 0;
                            int chch = 0;
                            for (int sa = 0; sa < (al_dtdt.Count / 3); sa++)
                            {
                                int ch_same1 = 0;
                                int ch_same2 = 0;
                                int ch_same3 = 0;
                                if (string.Compare(chkDate, al_dtdt[loky].ToString().Trim()) == 0) ch_same1 = 1;
                                if (string.Compare(chkTime, al_dtdt[loky + 1].ToString().Trim()) == 0) ch_same2 = 1;
                                if (string.Compare(chkRd, al_dtdt[loky + 2].ToString().Trim()) == 0) ch_same3 = 1;
                                if ((ch_same1 == 1) && (ch_same2 == 1) && (ch_same3 == 1))
                                {
                                    chch = 1;
                                    sa = (al_dtdt.Count);
                                }
                                loky += 3;
                            }
                            if (chch == 0)
                            {
                                al_dtdt.Add(chkDate);
                                al_dtdt.Add(chkTime);
                                al_dtdt.Add(chkRd);
                            }
                        }
                        else
                        {
                            al_dtdt.Add(chkDate);
                            al_dtdt.Add(chkTime);
                            al_dtdt.Add(chkRd);
                        }
                        cntLoc += 5;
                    }
                    #endregion

                    #region //2 DOWNLOAD FILE FROM FTPHOST - OK
                    try
                    {
                        //2.1 GET VENDER ID
                        int cntVender = 0;
                        char[] vender = Session["id_vender"].ToString().ToCharArray();
                        String a_vender = "";
                        int deg_vender = 0;
                        for (int i = 0; i < (vender.Length); i++)
                        {
                            if (string.Compare(vender[i].ToString(), "0") != 0) deg_vender = 1;
                            if (deg_vender == 1) a_vender += vender[i].ToString();
                        }
                        // Version lookups for every triple in this send use these freshly
                        // refreshed parameters.
                        rfc = obj_new.SAPConnect(rfc);  //check SAP Version
                        int ck_q_cpy = 0;
                        int ckSHIP = 0;
                        int ckLABEL = 0;
                        int chk2DLCom = 0;
                        int init_al_dt = 0;
                        while (init_al_dt < (al_dtdt.Count / 3))
                        {
                            try
                            {
                                string fileName_dir1 = obj_new.FTP_Path_Ship + a_vender + "/20" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + "/" + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + "/";
                                string fileName_dir2 = obj_new.FTP_Path_Label + a_vender + "/20" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + "/" + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + "/";
                                string fileName_1 = "SL_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                                string fileName_2 = "BC_" + lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                                string fileName2 = lblSANo.Text.Trim() + "_" + lblMRP.Text.Trim() + al_dtdt[cntVender + 2].ToString().Trim() + "_" + al_dtdt[cntVender].ToString().Trim().Substring(2, 2) + al_dtdt[cntVender].ToString().Trim().Substring(5, 2) + al_dtdt[cntVender].ToString().Trim().Substring(8, 2) + "_" + al_dtdt[cntVender + 1].ToString().Trim().Replace(":", "");
                                //get version 01-99
                                string verFileName = obj_new.CheckVersion(fileName2, rfc);
                                fileName_1 += ("_" + verFileName + ".PDF");
                                fileName_2 += ("_" + verFileName + ".PDF");
                                // As in btnDLCommon_Click, these snapshots let the two checks at
                                // the end of the iteration see which files arrived for this
                                // triple.
                                Int32 chkDLS_copy = ckSHIP;
                                Int32 chkDLL_copy = ckLABEL;
                                Int32 chkDLS2 = FTPDownload_PDF(fileName_dir1 + fileName_1, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName_1);

                                if (chkDLS2 == 0)
                                {
                                    for (int i = 0; i < 10; i++)
                                    {
                                        Int32 chkDLS2_1 = FTPDownload_PDF(fileName_dir1 + fileName_1, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName_1);
                                        if (chkDLS2_1 == 2)
                                        {
                                            i = 10;
                                            break;
                                        }
                                        else if (chkDLS2_1 == 1)
                                        {
                                            ckSHIP++;
                                            i = 10;
                                            break;
                                        }
                                    }
                                }
                                else if (chkDLS2 == 1)
                                {
                                    ckSHIP++;
                                }

                                Int32 chkDLL2 = FTPDownload_PDF(fileName_dir2 + fileName_2, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName_2);


                                if (chkDLL2 == 0)
                                {
                                    for (int i = 0; i < 10; i++)
                                    {
                                        Int32 chkDLL2_1 = FTPDownload_PDF(fileName_dir2 + fileName_2, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + fileName_2);
                                        if (chkDLL2_1 == 2)
                                        {
                                            i = 10;
                                            break;
                                        }
                                        else if (chkDLL2_1 == 1)
                                        {
                                            ckLABEL++;
                                            i = 10;
                                            break;
                                        }
                                    }
                                }
                                else if (chkDLL2 == 1)
                                {
                                    ckLABEL++;
                                }
                                // Same pair bookkeeping as btnDLCommon_Click: one count for
                                // triples with any file and one for triples with both.
                                if ((chkDLS_copy != ckSHIP) || (chkDLL_copy != ckLABEL)) chk2DLCom++;
                                if (((chkDLS_copy + 1) == ckSHIP) && ((chkDLL_copy + 1) == ckLABEL)) ck_q_cpy++;
                            }
                            catch
                            {

                            }
                            cntVender += 3; //for download file
                            init_al_dt++; //for download file
                        }
                        if (ck_q_cpy > 0)
                        {
                            // Only complete pairs are mailed; otherwise the incomplete-files alert
                            // is shown and nothing is sent.
                            if ((ckSHIP == ckLABEL) && (chk2DLCom == ck_q_cpy))
                            {
                                // The zip path lies in the Ship folder, not in the folder being
                                // compressed. The archive therefore never includes itself, and
                                // InsertLogSend later scans a folder that holds only PDFs.
                                string nameZIP = obj_new.MRP_FTPDirShip + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim() + "/" + "ShippingAndLabel_" + Session["selectSA"].ToString() + "_" + swDtDL + "_to_" + ewDtDL + "_" + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + "_" + Session["id_vender"].ToString() + ".zip";
                                // Only a zip that was written and closed (return 1) is sent.
                                if (FTPDownloadSend_ZIP(obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim(), nameZIP) == 1)
                                    SendShipLabel(nameZIP);
                                else ShowMessage("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", this.Page);
                            }
                            else ShowMessage("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", this.Page);
                        }
                        else
                        {
                            ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                        }
                    }
                    catch
                    {
                        ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
                    }
                    #endregion
                }
                else
                {
                    ShowMessage("ระบบ lock กันส่งเมลล์ซ้ำซ้อน ถ้าหากต้องการส่งเมลล์ซ้ำต้องกลับสู่หน้าก่อนหน้านี้หรือหน้าหลัก", this.Page);
                }
            }
            catch
            {
                ShowMessage("ไม่พบไฟล์ โปรดตรวจสอบว่าคุณได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", this.Page);
            }
        }

        /// <summary>
        /// Builds the plain-text body, sends the zip to the vendor's stored addresses and reports
        /// the outcome. On success it logs the send, rebinds so the new rounds appear, and lists
        /// the recipients in an alert. Result 2 means no usable address, and anything else shows
        /// msg_except.
        /// </summary>
        private void SendShipLabel(string filesend)
        {
            // yyMMdd range for the body text, built from dd-MM-yyyy as in the handlers.
            string swDtDL1 = Session["dateStr"].ToString().Trim().Substring(8);
            swDtDL1 += Session["dateStr"].ToString().Trim().Substring(3, 2);
            swDtDL1 += Session["dateStr"].ToString().Trim().Substring(0, 2);
            string ewDtDL1 = Session["dateStp"].ToString().Trim().Substring(8);
            ewDtDL1 += Session["dateStp"].ToString().Trim().Substring(3, 2);
            ewDtDL1 += Session["dateStp"].ToString().Trim().Substring(0, 2);

            string to_mail = "it-developer@mailhost.example";
            string msg_mail = "EDI ShippingAndLabel " + Session["selectSA"].ToString() + " " + swDtDL1 + " to " +
            ewDtDL1 + " " + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + " " + Session["id_vender"].ToString() + "\r\n";
            msg_mail += "Please Download File attachment." + "\r\n\r\n";
            msg_mail += "Site: http://edicenter.portal.example" + " \r\n";
            // Two plant description lines come from obj_new for the plant label.
            msg_mail += obj_new.SummitNamePlantCen(lblPlant.Text.Trim()) + "\r\n";
            msg_mail += obj_new.SummitNamePlant(lblPlant.Text.Trim()) + "\r\n\r\n";

            // Cleared right before send_mail, so valueSM lists only this message's recipients when
            // InsertLogSend records them.
            valueSM.Clear();
            int chkSendMail = send_mail(SMTP_FROM_EMAIL, to_mail, msg_mail, filesend);
            if (chkSendMail == 1)
            {
                // InsertLogSend gets the download folder, not the zip path, because it reads the
                // PDF names there to log one round per date/time.
                InsertLogSend(valueSM, obj_new.MRP_FTPDir3 + "/" + Session["selectSA"].ToString() + "/" + Session["ULogin"].ToString().Trim());
                // Rebinding after the log insert refreshes valueDML with the rounds just written.
                BindData_New();
                string objValueMail = "ส่งถึง";
                for (int iSend = 0; iSend < valueSM.Count; iSend++)
                {
                    objValueMail += "  " + valueSM[iSend].ToString().Trim();
                }
                objValueMail += "   ถึงเมลล์ผู้ขายเสร็จเรียบร้อย";
                ShowMessage(objValueMail, this.Page);
            }
            else if (chkSendMail == 2)
            {
                ShowMessage("ไม่สามารถส่งเมลล์ถึงผู้ขาย เนื่องจากไม่มีอีเมลล์แอดเดรสในฐานข้อมูล", this.Page);
            }
            else
            {
                ShowMessage("ผิดพลาด ไม่สามารถส่งเมลล์ได้ สาเหตุคือ " + Session["msg_except"].ToString(), this.Page);
            }
        }

        /// <summary>
        /// Sends email using SMTP configuration
        /// </summary>
        public int send_mail(string F_mail, string T_mail, string D_mail, string filepath)
        {
            // msg_except is reset first, so a failure message shown by SendShipLabel belongs to
            // this attempt. The result is 1 when sent, 2 when no usable address exists, and 0 on
            // any exception.
            Session["msg_except"] = "";
            string swDtDL1 = Session["dateStr"].ToString().Trim().Substring(8);
            swDtDL1 += Session["dateStr"].ToString().Trim().Substring(3, 2);
            swDtDL1 += Session["dateStr"].ToString().Trim().Substring(0, 2);
            string ewDtDL1 = Session["dateStp"].ToString().Trim().Substring(8);
            ewDtDL1 += Session["dateStp"].ToString().Trim().Substring(3, 2);
            ewDtDL1 += Session["dateStp"].ToString().Trim().Substring(0, 2);

            int chk_num = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
                {
                    conn.Open();
                    // Every mail value stored for the vendor in lblVender becomes a candidate
                    // recipient.
                    string smpSQL = "SELECT mail FROM tb_user_vender WHERE vendor_sap = @vendor_sap ";
                    SqlCommand Cmd = new SqlCommand(smpSQL, conn);
                    Cmd.Parameters.AddWithValue("@vendor_sap", lblVender.Text.Trim());
                    SqlDataReader dr_check = Cmd.ExecuteReader();
                    System.Collections.ArrayList al_chk = new ArrayList();
                    while (dr_check.Read())
                    {
                        al_chk.Add(dr_check[0].ToString().Trim());
                    }
                    dr_check.Close();
                    // No rows gives 2 without building a message.
                    if (al_chk.Count > 0)
                    {
                        try
                        {
                            using (MailMessage message = new MailMessage())
                            {
                                message.From = new MailAddress(SMTP_FROM_EMAIL, SMTP_FROM_NAME);

                                // Add multiple recipients
                                for (int i = 0; i < al_chk.Count; i++)
                                {
                                    // Spaces are removed anywhere in the stored value. An address
                                    // the collection rejects is skipped without stopping the loop,
                                    // and only accepted ones are added to valueSM.
                                    string recipient = al_chk[i].ToString().Trim().Replace(" ", "");
                                    if (!string.IsNullOrEmpty(recipient))
                                    {
                                        try
                                        {
                                            message.To.Add(recipient);
                                            valueSM.Add(recipient);
                                        }
                                        catch
                                        {
                                            // Skip invalid email addresses
                                        }
                                    }
                                }

                                // Check if any valid recipients were added
                                if (message.To.Count == 0)
                                {
                                    // Rows that yield no valid address also return 2, so
                                    // SendShipLabel shows the same no-address message as when no
                                    // row exists.
                                    Session["msg_except"] = "No valid email addresses found";
                                    return 2;
                                }

                                // The subject repeats the selection summary from the body's first
                                // line and appends the MRP user name.
                                message.Subject = "EDI ShippingAndLabel " + Session["selectSA"].ToString() + " " + swDtDL1 + " to " +
                                ewDtDL1 + " " + lblMRP.Text.Trim() + "P" + lblPlant.Text.Trim() + " " + Session["id_vender"].ToString() + " by " + lblMRPName.Text.Trim();
                                message.Body = D_mail;
                                message.IsBodyHtml = false;
                                message.Priority = MailPriority.Normal;

                                // Attach file if exists
                                if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
                                {
                                    // Attached only when the file exists; if it is missing the
                                    // mail is still sent, without an attachment, and counts as
                                    // success.
                                    System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(filepath);
                                    message.Attachments.Add(attachment);
                                }

                                // SMTP Client Configuration
                                using (SmtpClient smtpClient = new System.Net.Mail.SmtpClient())
                                {
                                    // Plain SMTP to SMTP_SERVER on port 25, without TLS or
                                    // credentials and with a two-minute timeout. Send blocks until
                                    // the server accepts the message or throws.
                                    smtpClient.Host = SMTP_SERVER;
                                    smtpClient.Port = SMTP_PORT;
                                    smtpClient.EnableSsl = false;
                                    smtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                                    smtpClient.UseDefaultCredentials = false;
                                    smtpClient.Timeout = 120000; // 2 minutes

                                    // Send email
                                    smtpClient.Send(message);
                                    chk_num = 1; // Success
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The inner exception's message, when present, is appended so the
                            // alert in SendShipLabel shows both.
                            Session["msg_except"] = ex.Message;
                            if (ex.InnerException != null)
                            {
                                Session["msg_except"] += " | Inner: " + ex.InnerException.Message;
                            }
                            chk_num = 0;
                        }
                    }
                    else
                    {
                        chk_num = 2; // No email in database
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Database errors, such as a failed connection or query, land here and also give
                // 0.
                Session["msg_except"] = ex.Message;
                chk_num = 0;
            }
            return chk_num;
        }

        /// <summary>
        /// Async version of email sending
        /// </summary>
        public async Task<bool> SendEmailAsync(string toEmailAddress, string emailSubject, 
            string emailMessage, string attachmentPath = null)
        {
            // Single-recipient counterpart of send_mail with the same server settings. It returns
            // true once SendMailAsync completes and false on any exception, including an address
            // that To.Add rejects, and it does not touch session or valueSM.
            try
            {
                using (MailMessage message = new MailMessage())
                {
                    message.To.Add(toEmailAddress);
                    message.From = new MailAddress(SMTP_FROM_EMAIL, SMTP_FROM_NAME);
                    message.Subject = emailSubject;
                    message.Body = emailMessage;
                    message.IsBodyHtml = false;

                    // Add attachment if provided
                    if (!string.IsNullOrEmpty(attachmentPath) && File.Exists(attachmentPath))
                    {
                        System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(attachmentPath);
                        message.Attachments.Add(attachment);
                    }

                    using (SmtpClient smtpClient = new SmtpClient())
                    {
                        smtpClient.Host = SMTP_SERVER;
                        smtpClient.Port = SMTP_PORT;
                        smtpClient.EnableSsl = false;
                        smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Timeout = 120000;

                        // Non-blocking async send
                        await smtpClient.SendMailAsync(message);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Logs a completed send in two steps. First it writes one summary row to
        /// tb_mrp_sendshiplabel_vender with the range labels, time "All" and all recipients joined;
        /// if that insert throws, a second insert stores 'Overmail' instead of the list. Then it
        /// writes one row per sent date/time to the plant's round table, which BindData_New reads
        /// for valueDML.
        /// </summary>
        private void InsertLogSend(ArrayList lstMail, String filepath)
        {
            string MailToValue = "";
            // Each address is followed by one space, so two recipients give "first second " with a
            // trailing space.
            for (int i = 0; i < lstMail.Count; i++)
            {
                MailToValue += lstMail[i].ToString().Trim() + " ";
            }
            // The range is logged as shown in the labels, in dd-MM-yyyy form.
            string dateFrm_f = lblDateFrm.Text.Trim();
            string dateTo_f = lblDateTo.Text.Trim();
            string timeAll = "All";
            try
            {
                using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
                {

                    conn.Open();
                    string smpSQL = "INSERT INTO tb_mrp_sendshiplabel_vender (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate) VALUES " +
                    "(@vender_id,@dateFrm,@dateTo,@time,@mrp_user,@eventF,@sa_no,@mail,GETDATE())";

                    SqlDataAdapter objAdapterLog = new SqlDataAdapter();
                    objAdapterLog.InsertCommand = new SqlCommand(smpSQL, conn);
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@vender_id", lblVender.Text.Trim());
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@dateFrm", dateFrm_f);
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@dateTo", dateTo_f);
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@time", timeAll);
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@mrp_user", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@sa_no", lblSANo.Text.Trim());
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@mail", MailToValue);
                    objAdapterLog.InsertCommand.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch //if eMail is over size 
            {
                // Fallback insert without the recipient list. An error here is not caught; it
                // leaves InsertLogSend and the round rows are skipped.
                using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
                {
                    conn.Open();
                    string smpSQL = "INSERT INTO tb_mrp_sendshiplabel_vender (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate) VALUES " +
                    "(@vender_id,@dateFrm,@dateTo,@time,@mrp_user,@eventF,@sa_no,'Overmail',GETDATE())";

                    SqlDataAdapter objAdapterLog = new SqlDataAdapter();
                    objAdapterLog.InsertCommand = new SqlCommand(smpSQL, conn);
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@vender_id", lblVender.Text.Trim());
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@dateFrm", dateFrm_f);
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@dateTo", dateTo_f);
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@time", timeAll);
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@mrp_user", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                    objAdapterLog.InsertCommand.Parameters.AddWithValue("@sa_no", lblSANo.Text.Trim());
                    objAdapterLog.InsertCommand.ExecuteNonQuery();
                    conn.Close();
                }
            }

            //for round
            try
            {
                // Round rows are written in a separate try whose catch drops every error. A
                // failure here leaves the send logged, but BindData_New then shows N/A for the
                // missing rounds.
                using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
                {

                    conn.Open();
                    // Same plant-to-suffix mapping as BindData_New; the two must match, or rounds
                    // are written to one table and read from another.
                    string flo = "";
                    if (string.Compare(lblPlant.Text.Trim(), "1001") == 0) flo = "kk";
                    else if (string.Compare(lblPlant.Text.Trim(), "1002") == 0) flo = "km23";
                    else if (string.Compare(lblPlant.Text.Trim(), "1003") == 0) flo = "mpi";
                    else if (string.Compare(lblPlant.Text.Trim(), "1004") == 0) flo = "rjn";
                    else flo = "banpho";

                    // Names of the PDFs in the download folder. btnSendMail_Click reaches this
                    // only when both counts match, so the folder holds one BC_ and one SL_ file
                    // per date/time. The first half of the sorted names therefore gives one name
                    // per date/time.
                    ArrayList savefile = new ArrayList();
                    DirectoryInfo dir1 = new DirectoryInfo(filepath);

                    foreach (FileInfo file in dir1.GetFiles())
                    {
                        savefile.Add(file.Name.ToString().Trim());
                    }
                    savefile.Sort(); //the BC_ half first: GetFiles has no order on Linux
                    ArrayList savefile2 = new ArrayList();
                    for (int i = 0; i < (savefile.Count / 2); i++) //division by 2 cause filebase
                    {
                        savefile2.Add(savefile[i]);
                    }
                    //GET DATE
                    valueDM.Clear();
                    for (int i = 0; i < (savefile2.Count); i++)
                    {
                        //_251120230600
                        int point1 = savefile2[i].ToString().IndexOf("_", 0);
                        // Underscore positions in
                        // BC_<SA>_<MRP><location>_<yyMMdd>_<HHmmss>_<version>.PDF: the date lies
                        // between the third and fourth underscores and the time between the fourth
                        // and fifth.
                        int point2 = savefile2[i].ToString().IndexOf("_", point1 + 1);
                        int point3 = savefile2[i].ToString().IndexOf("_", point2 + 1);
                        int point4 = savefile2[i].ToString().IndexOf("_", point3 + 1);
                        int point5 = savefile2[i].ToString().IndexOf("_", point4 + 1);
                        string dateSend = savefile2[i].ToString().Substring(point3 + 1, (point4 - (point3 + 1)));
                        string timeSend = savefile2[i].ToString().Substring(point4 + 1, (point5 - (point4 + 1)));
                        // yyMMdd becomes dd-MM-20yy and HHmmss becomes HH:mm:ss, so 083015 gives
                        // 08:30:15. This is the same text BindData_New passes as @date and @time
                        // in its lookup.
                        dateSend = dateSend.Substring(4, 2) + "-" + dateSend.Substring(2, 2) + "-20" + dateSend.Substring(0, 2);
                        timeSend = timeSend.Substring(0, 2) + ":" + timeSend.Substring(2, 2) + ":" + timeSend.Substring(4, 2);
                        valueDM.Add(dateSend);
                        valueDM.Add(timeSend);
                    }

                    int initLast = 0;

                    // One insert per pair, each stamped with GETDATE(); the newest of these is
                    // what BindData_New shows for each date/time.
                    for (int i = 0; i < (valueDM.Count / 2); i++)
                    {
                        // The table name is built from the fixed suffix, while the row values go
                        // in as parameters.
                        string smpSQL = "INSERT INTO tb_mrp_sendshiplabel_vender_round_" + flo + " (vender_id,date,time,mrp_user,eventF,sa_no,workdate) VALUES " +
                        "(@vender_id,@date,@time,@mrp_user,@eventF,@sa_no,GETDATE())";

                        SqlDataAdapter objAdapterLog = new SqlDataAdapter();
                        objAdapterLog.InsertCommand = new SqlCommand(smpSQL, conn);
                        objAdapterLog.InsertCommand.Parameters.AddWithValue("@vender_id", lblVender.Text.Trim());
                        objAdapterLog.InsertCommand.Parameters.AddWithValue("@date", valueDM[initLast].ToString().Trim());
                        objAdapterLog.InsertCommand.Parameters.AddWithValue("@time", valueDM[initLast + 1].ToString().Trim());
                        objAdapterLog.InsertCommand.Parameters.AddWithValue("@mrp_user", lblMRP.Text.Trim() + ":P" + lblPlant.Text.Trim());
                        objAdapterLog.InsertCommand.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
                        objAdapterLog.InsertCommand.Parameters.AddWithValue("@sa_no", lblSANo.Text.Trim());
                        objAdapterLog.InsertCommand.ExecuteNonQuery();
                        initLast += 2;
                    }
                    conn.Close();
                }
            }
            catch
            {

            }
        }
    }
}
