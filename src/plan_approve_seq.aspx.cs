/*
 * Code-behind for a page that lists the plan lines of one SA number and item over a date range,
 * lets a user whose LEVELS is "1" and TYPES is "P" approve them, and exports them as an .xlsx
 * file. Page_Load takes the item from the DC query value and the rest of the selection (vender,
 * plant, SA, event code, dates) from session values, fills the header labels and calls
 * BindData_New. BindData_New picks one of eight queries from the event code and from whether a
 * vender is set, then binds the reader to the repeater. btnApproveAll_Click either mails the
 * buyers and flags F0 or CKD lines for buyer approval, or sends a status string to the SAP system
 * through RFC function ZMMI009_8 and marks the lines approved when the reply matches; both paths
 * re-bind the list. The protected static helpers are called from the repeater markup for each row,
 * and btnDLAll_Click runs the same selection as an export query and streams it as a workbook.
 */
using System;

using System.Linq;
using System.Web;
using System.Web.UI;

using System.Web.UI.WebControls;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.IO;
using System.Text;
using SAP.Middleware.Connector;



namespace edicenter
{
	public partial class plan_approve_seq : System.Web.UI.Page
	{
		/// <summary>
		/// Header labels are filled by Page_Load from the query string and session. lblItem shows
		/// the zero-padded item and lblResultSearch shows the row count from BindData_New.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblCompany;
		protected System.Web.UI.WebControls.Label Label20;
		protected System.Web.UI.WebControls.Label lblMGName;
		protected System.Web.UI.WebControls.Label Label22;
		protected System.Web.UI.WebControls.Label lblPlant;
		protected System.Web.UI.WebControls.Label lblVenderID;
		protected System.Web.UI.WebControls.Label lblVender;
		protected System.Web.UI.WebControls.Label Label23;
		protected System.Web.UI.WebControls.Label lblSANo;
		protected System.Web.UI.WebControls.Label Label13;
		protected System.Web.UI.WebControls.Label lblItem;
		protected System.Web.UI.WebControls.Label lblEvent;
		protected System.Web.UI.WebControls.Label lblDateFrm;
		protected System.Web.UI.WebControls.Label lblTo;
		protected System.Web.UI.WebControls.Label lblDateTo;
		protected System.Web.UI.WebControls.Label lblResultSearch;
		
		/// <summary>
		/// btnDLAll is shown only when the repeater has rows, and btnApproveAll only in the FA view
		/// with bfUpAll above zero. Both are hidden again on every load before BindData_New
		/// decides.
		/// </summary>
		protected System.Web.UI.WebControls.Button btnDLAll;
		protected System.Web.UI.WebControls.Button btnApproveAll;
		/// <summary>
		/// The repeater is bound directly to a SqlDataReader. Its row template calls the protected
		/// static helpers below with each row as dataItem.
		/// </summary>
		protected System.Web.UI.WebControls.Repeater myRepeater;

		/// <summary>
		/// Helper that supplies the connection string (str_con) and the SAP connection parameters
		/// (SAPConnect), and sends buyer mail (send_mailToPC).
		/// </summary>
		private Function obj_new = new Function();
		/// <summary>
		/// Each method that queries replaces objConn with a new connection, so it holds only the
		/// connection opened last. BindData_New reassigns objCmd.
		/// </summary>
		private SqlConnection objConn = new SqlConnection();
		private SqlCommand objCmd = new SqlCommand();
		private ArrayList dataSA = new ArrayList();
	
		public string flagFunc = "";

		/// <summary>
		/// BindData_New reads this to decide whether btnApproveAll is shown. This file only ever
		/// sets it to 0.
		/// </summary>
		public int bfUpAll = 0;
		
		private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
		/// <summary>
		/// SAP RFC connection parameters. btnApproveAll_Click replaces them with the result of
		/// SAPConnect before it looks up a destination.
		/// </summary>
		RfcConfigParameters rfc = new RfcConfigParameters();

		/// <summary>
		/// Runs on every request, postbacks included, so the list is re-bound before either button
		/// handler runs. Three try blocks run in order: read the item and user, fill the header and
		/// bind, then check the user's rights. Any failure redirects to Default.aspx, and because
		/// Response.Redirect ends the request, later blocks do not run.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				Session["session_flow"] = "approve_seq";

				// A missing USNAME session value throws here, and the catch below sends the user
				// back to Default.aspx.
				lblMGName.Text = Session["USNAME"].ToString();
				bfUpAll = 0;
				
				// Both buttons start hidden and BindData_New shows them when it binds, so a
				// failure before binding leaves them hidden.
				btnApproveAll.Visible = false;
				btnDLAll.Visible = false;

				// The browser confirm dialog cancels the postback when the user does not confirm,
				// so btnApproveAll_Click runs only after a yes.
				btnApproveAll.Attributes.Add("onclick", "javascript:return confirm('Press Button Yes to Confirm?');");
				

				// The raw DC value is kept in session before it is padded.
				Session["refresh_plan_approve"] = Request["DC"];

				string checkItem = Request["DC"];//เริ่มต้นดึง Quey String
				// Left-pads the item with zeros to five characters, so "12" becomes "00012".
				// Values of five or more characters stay as they are. A missing DC makes Length
				// throw, which redirects.
				if (checkItem.Length < 5)
				{
					string str_ = "";
					for (int i = 0; i < (5 - checkItem.Length); i++)
					{
						str_ += "0";
					}
					checkItem = str_ + checkItem;
				}
				// Only the label text is HTML-encoded. The unencoded value goes into session and
				// from there into every @item parameter.
				lblItem.Text = HttpUtility.HtmlEncode(checkItem);
				Session["selectItem"] = checkItem;

				Session["selectItem"] = Session["selectItem"].ToString().Trim();
			}
			catch 
			{
				Response.Redirect("Default.aspx");
			}

			try
			{
				// The page proceeds only when the session value PageApproveUpload_item is "1";
				// otherwise the user is redirected.
				if (Session["PageApproveUpload_item"] == "1")
				{
					#region.*** ค้นหา Company Name 

					// Looks up the company name for the selected SA among numSANo session pairs.
					// Entry i keeps the SA number under valeSA{i}_0 and the company under
					// valeSA{i}_1, so i = 2 reads valeSA2_0 and valeSA2_1. With no match the label
					// keeps its markup text.
					for (int count = Convert.ToInt32(Session["numSANo"]), i = 0; i < count; i++)
					{
						if (string.Compare(Session["selectSA"].ToString(), Session["valeSA" + i.ToString() + "_" + "0"].ToString()) == 0)
						{
							lblCompany.Text = Session["valeSA" + i.ToString() + "_" + "1"].ToString();
							break;
						}
					}

					lblVender.Text = Session["id_vender"].ToString().Trim();
					lblSANo.Text = Session["selectSA"].ToString();
					// FA, F1 and F2 each have their own label. Any other code shows as vender
					// firm, and BindData_New lists it as the F2* status view.
					if (Session["event_f"] == "FA")
					{
						lblEvent.Text = "Approve";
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
					lblPlant.Text = Session["id_plant"].ToString();
					lblDateFrm.Text = Session["dateStr"].ToString().Trim();
					lblDateTo.Text = Session["dateStp"].ToString().Trim(); 

					// Binds the list for the current selection before the rights check at the end
					// of Page_Load runs.
					BindData_New();

					//Back Page
					Session["BackofAppSeq"] = "1";
					// These are saved after BindData_New, so they hold the same values the list
					// was bound with.
					Session["bf_Company"] = lblCompany.Text;
					Session["bf_Plant"] = lblPlant.Text;
					Session["bf_Vender"] = lblVender.Text;
					Session["bf_SA"] = lblSANo.Text;
					Session["bf_dStr"] = lblDateFrm.Text;
					Session["bf_dStp"] = lblDateTo.Text;
					Session["bf_Event"] = Session["event_f"].ToString();
					


					#endregion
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

			// btnApproveAll_Click leaves a "0" here when it finds nothing to approve. The next
			// load shows a failure alert once and sets the flag back to "1", so a refresh does not
			// repeat the alert.
			if (Session["CheckMP_Confirm"] == "0")
			{
				Session["CheckMP_Confirm"] = "1";
				ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
			}

			try
			{
				string username = Session["USNAME"].ToString();
				// Only LEVELS "1" with TYPES "P" may stay. This check runs after the list is
				// already bound. A missing value throws and redirects too.
				if ((Session["LEVELS"].ToString()) == "1" && Session["TYPES"].ToString() == "P")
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
		}

		/// <summary>
		/// Registers an alert that runs when the page loads in the browser. The script key is
		/// fixed, so only the first message registered in a request is emitted.
		/// </summary>
		public static void ShowMessage(string MessageText, Page MyPage)
		{
			MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(), "MessageBox", "alert('" + MessageText.Replace("'", "'") + "');", true);
		}

		/// <summary>
		/// Binds the six values the plan and status queries use. Vender, plant, SA and item come
		/// from session, trimmed, and each caller passes the dates as yyyy-MM-dd strings. Every
		/// command gets all six, even when its text uses only some of them.
		/// </summary>
		private void AddPlanParameters(SqlCommand cmd, string dateFrm, string dateTo)
		{
			cmd.Parameters.AddWithValue("@vender", Session["id_vender"].ToString().Trim());
			cmd.Parameters.AddWithValue("@plant", Session["id_plant"].ToString().Trim());
			cmd.Parameters.AddWithValue("@sa", Session["selectSA"].ToString().Trim());
			cmd.Parameters.AddWithValue("@item", Session["selectItem"].ToString().Trim());
			cmd.Parameters.AddWithValue("@dateFrm", dateFrm);
			cmd.Parameters.AddWithValue("@dateTo", dateTo);
		}

		/// <summary>
		/// Approves the selected SA and item for the date range. It first takes one matching line;
		/// if there is none, it sets the failure flag and redirects. Lines whose F0 or CKD column
		/// holds "1" take the mail path, and other lines go to ZMMI009_8 and are updated only on
		/// the expected reply. The connection opened here is closed in the finally block on every
		/// path.
		/// </summary>
		protected void btnApproveAll_Click(object sender, System.EventArgs e)
		{

			// Turns the session date, read as dd-MM-yyyy, into yyyy-MM-dd: characters 6 onward
			// give the year, 3–4 the month and 0–1 the day. A shorter string makes Substring
			// throw, and nothing here catches it.
			string dirPath = Session["dateStr"].ToString().Trim().Substring(6) + "-";
			dirPath = dirPath + Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
			dirPath = dirPath + Session["dateStr"].ToString().Trim().Substring(0, 2);

			string dirPath2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
			dirPath2 = dirPath2 + Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
			dirPath2 = dirPath2 + Session["dateStp"].ToString().Trim().Substring(0, 2);

			string stQry = "";
				// approveConn keeps this connection so the finally block closes it, because
				// InsertLogSend replaces objConn with its own connection partway through.
				objConn = new SqlConnection(obj_new.str_con());
				objConn.Open();
				SqlConnection approveConn = objConn;
				try
				{
				// Picks one line that is still waiting for approval. Its status is F1 or F0 but
				// not waiting (W), cancelled (FC) or already starred (F1*, F0*); it is released
				// (F1Upload = 1) and not yet marked by the CKD, F0 or F2 upload flags. The final
				// UPDATE repeats these conditions, so the check and the update cover the same
				// lines.
				stQry = "SELECT TOP(1) Date,StatusAck,CKD,F0 FROM dbo.tb_planing_plan WHERE Vender = @vender AND SANo = @sa AND Item = @item AND Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND F1Upload = 1 AND (CKDUpload IS NULL OR CKDUpload <> 1) AND (F0Upload IS NULL OR F0Upload <> 1) AND (F2Upload IS NULL OR F2Upload <> 1) ORDER BY Item";

				SqlCommand cmd = new SqlCommand(stQry, objConn);
				AddPlanParameters(cmd, dirPath, dirPath2);
				SqlDataReader myReader = cmd.ExecuteReader();
				// TOP(1) gives at most four values: index 0 is Date, 1 is StatusAck, 2 is CKD and
				// 3 is F0.
				ArrayList dataMax = new ArrayList();
				while (myReader.Read())
				{
					dataMax.Add(myReader[0]);
					dataMax.Add(myReader[1]);
					dataMax.Add(myReader[2]);
					dataMax.Add(myReader[3]);
				}
				myReader.Close();
				
				int checkTrue = 0;

				if (dataMax.Count > 0)
				{
					stQry = "SELECT email_new FROM tb_useracess WHERE level_type = '2' ";
					//เลือก mail ของ Buyer ทุกคน
					SqlCommand cmd5 = new SqlCommand(stQry, objConn);
					SqlDataReader myReader5 = cmd5.ExecuteReader();
					ArrayList checkMailBuyer = new ArrayList();
					while (myReader5.Read())
					{
						checkMailBuyer.Add(myReader5[0].ToString().Trim());
					}
					myReader5.Close();

					ArrayList mailBuyer = new ArrayList();
					//ใส่ mail ใน array โดยไม่ให้ซ้ำ
					for (int i = 0; i < checkMailBuyer.Count; i++)
					{
						// Keeps the first copy of each trimmed address in the order read. Setting
						// j to the list count ends the inner scan at the first match. With no
						// buyer rows, the mail call gets an empty list.
						if (mailBuyer.Count > 0)
						{
							int checkDup = 1;
							for (int j = 0; j < mailBuyer.Count; j++)
							{
								if (string.Compare(mailBuyer[j].ToString().Trim(), checkMailBuyer[i].ToString().Trim()) == 0)
								{
									checkDup = 0;
									j = mailBuyer.Count;
								}
							}
							if (checkDup == 1)
								mailBuyer.Add(checkMailBuyer[i]);
						}
						else
							mailBuyer.Add(checkMailBuyer[i]);
					}

					// Fills rfc from SAPConnect for the destination lookup below.
					rfc = obj_new.SAPConnect(rfc);

					// Splits the Date text at its first two '-' characters. The part before the
					// first goes to YEAR and the part between them to MONTH in the RFC call, so
					// for yyyy-MM-dd text these are the year and the month. Text without two '-'
					// makes Substring throw.
					int CheckStart_PSC = dataMax[0].ToString().Trim().IndexOf("-", 0);
					int CheckStart_PSC_LOT = dataMax[0].ToString().Trim().IndexOf("-", CheckStart_PSC + 1);

					string PredecessorSA_Company = dataMax[0].ToString().Trim().Trim().Substring(0, CheckStart_PSC);
					string PredecessorSA_LOT = dataMax[0].ToString().Trim().Trim().Substring(CheckStart_PSC + 1, CheckStart_PSC_LOT - (CheckStart_PSC + 1));

					// StatusAck is read as two four-character blocks, at positions 0–3 and 5–8.
					// Each block is two month digits followed by a two-digit year, giving mm and
					// yy from the first block and mm2 and yy2 from the second. StatusAck shorter
					// than nine characters makes Substring throw.
					string PredecessorSA_Month = dataMax[1].ToString().Trim().Substring(0, 4);
					string PredecessorSA_Month2 = dataMax[1].ToString().Trim().Substring(5, 4);

					string yy = PredecessorSA_Month.Substring(2, 2);
					string yy2 = PredecessorSA_Month2.Substring(2, 2);

					string mm = PredecessorSA_Month.Substring(0, 2);
					string mm2 = PredecessorSA_Month2.Substring(0, 2);

					int diff_mm = Convert.ToInt16(mm2) - Convert.ToInt16(mm);
					// PMonth is the current month as two digits, so 7 becomes "07".
					string PMonth = DateTime.Now.Month.ToString();
					if (PMonth.Length == 1)
						PMonth = "0" + PMonth;

					// The status string begins with the current two-digit year, that month and
					// '$', in the form YYMM$.
					string send_edi_YRM = DateTime.Now.Year.ToString().Substring(2, 2) + PMonth + "$";


					// diff_total is the year gap between the two StatusAck blocks, in years. It is
					// added to the current month number as if it were a count of months. A negative gap,
					// as from 12 to 01, counts 12 more.
					int diff_total = Convert.ToInt16(yy2) - Convert.ToInt16(yy);
					if (diff_total < 0) diff_total += 12;
					string CheckUpdate_CycleMM = "";
					int diff_totalCycle = Convert.ToInt16(DateTime.Now.Month.ToString()) + diff_total;

					// Worked cases: current month 7 with diff_total 1 gives 8, which becomes "08".
					// Month 12 with diff_total 1 gives 13, and 13 % 12 = 1, which becomes "01". A
					// total of 24 is a multiple of 12 and is kept as "24".
					if (diff_totalCycle < 10)
					{
						CheckUpdate_CycleMM = "0" + diff_totalCycle.ToString();
					}
					else if (diff_totalCycle >= 10 && diff_totalCycle <= 12)
					{
						CheckUpdate_CycleMM = diff_totalCycle.ToString();
					}
					else
					{
						if (diff_totalCycle % 12 == 0)
							CheckUpdate_CycleMM = diff_totalCycle.ToString();
						else
							CheckUpdate_CycleMM = Convert.ToString(diff_totalCycle % 12);
					}
				
					// Pads the remainder case, so "1" from 13 % 12 becomes "01".
					if (CheckUpdate_CycleMM.Length == 1)
					{
						CheckUpdate_CycleMM = "0" + CheckUpdate_CycleMM;
					}

					// The cycle year is the current year plus one when the cycle month passed
					// December and the current year otherwise. diff_mm is reused only as that 0/1
					// increment.
					if (diff_totalCycle > 12)
						diff_mm = 1;
					else
						diff_mm = 0;

					// Two-digit current year plus the 0/1 increment, so a cycle month past 12
					// moves the cycle year forward by one.
					int CheckUpdate_CycleYY = Convert.ToInt16(DateTime.Now.Year.ToString().Substring(2, 2)) + diff_mm;
					string CheckUpdate_CycleYYY = CheckUpdate_CycleYY.ToString();
					// F0 lines end with "$F0*W" and all others with "$F1*W", giving current YYMM,
					// '$', cycle YYMM, '$', suffix. The trailing 'W' is sent only to SAP; the
					// database update drops it.
					if (dataMax[3].ToString().Contains("1"))
						send_edi_YRM = send_edi_YRM + CheckUpdate_CycleYYY + CheckUpdate_CycleMM + "$F0*W";
					else
						send_edi_YRM = send_edi_YRM + CheckUpdate_CycleYYY + CheckUpdate_CycleMM + "$F1*W";



					// The destination and function metadata are fetched before the branch, so an
					// SAP lookup failure here stops the method on the mail path as well.
					RfcDestination rfcDest = RfcDestinationManager.GetDestination(rfc);

					// Get the function module metadata from the R/3 system.
					IRfcFunction myZrfc = rfcDest.Repository.CreateFunction("ZMMI009_8");

					// CKD or F0 set to "1" takes the mail path. F0 is tested first, so a line with
					// both flags gets F0Upload. Only lines with neither flag go to SAP.
					if (dataMax[2].ToString().Contains("1") || dataMax[3].ToString().Contains("1"))
					{
						if (dataMax[3].ToString().Contains("1"))
						{
							int checkSendMail = 0;
							// Subject and body carry the vender, SA, date range and plant. The
							// link's DC value joins vender, plant and both dates, with their '-'
							// removed, using '_'.
							string strSubject = "โปรดอนุมัติรายการ Forecast : Vender ID:" + Session["id_vender"].ToString().Trim() + " SA No:" + Session["selectSA"].ToString().Trim() + " " + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + " by Plant:" + lblPlant.Text.Trim();
							string strBody = "เรียน ฝ่ายจัดซื้อ" + "\r\n" + "Forecast รอการอนุมัติ" + "\r\n" + lblCompany.Text.Trim() + "\r\n" + "Vender ID:" + Session["id_vender"].ToString().Trim() + "\r\n" + "SA No:" + Session["selectSA"].ToString().Trim() + "\r\n" + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + "\r\n" + "คลิกลิ๊งเพื่อทำรายการ http://portal.example/page_login_pc.aspx?DC=" + Session["id_vender"].ToString().Trim() + "_" + lblPlant.Text.Trim() + "_" + Session["dateStr"].ToString().Trim().Replace("-", "") + "_" + Session["dateStp"].ToString().Trim().Replace("-", "");
							checkSendMail = obj_new.send_mailToPC("noreply@portal.example", mailBuyer, strBody, strSubject);

							// Only a return of 1 counts as sent. Any other value leaves the lines
							// unchanged, sets no flag and does not re-bind the list.
							if (checkSendMail == 1)
							{
								// Filters only on vender, SA, item, WorkOn and the date range, not
								// on plant or status. Every such line in range gets F0Upload = 1,
								// which removes it from the FA list and from the approve query.
								stQry = "UPDATE dbo.tb_planing_plan SET F0Upload = 1 WHERE  Vender = @vender AND SANo = @sa AND Item = @item AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) ";
								SqlDataAdapter da = new SqlDataAdapter();
								da.UpdateCommand = new SqlCommand(stQry, objConn);
								AddPlanParameters(da.UpdateCommand, dirPath, dirPath2);
								da.UpdateCommand.ExecuteNonQuery();
								// Logged after the update. InsertLogSend opens its own connection
								// and does not use this one.
								InsertLogSend(mailBuyer, Session["id_vender"].ToString().Trim(), Session["selectSA"].ToString().Trim(), Session["dateStr"].ToString().Trim(), Session["dateStp"].ToString().Trim(), lblPlant.Text.Trim());
								Session["CheckMP_Confirm"] = "1";
								// Re-binds so the flagged lines drop out of the FA list shown
								// after the postback.
								BindData_New();
							}
						}
						else
						{
							int checkSendMail = 0;
							string strSubject = "โปรดอนุมัติรายการ Forecast : Vender ID:" + Session["id_vender"].ToString().Trim() + " SA No:" + Session["selectSA"].ToString().Trim() + " " + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + " by Plant:" + lblPlant.Text.Trim();
							string strBody = "เรียน ฝ่ายจัดซื้อ" + "\r\n" + "Forecast รอการอนุมัติ" + "\r\n" + lblCompany.Text.Trim() + "\r\n" + "Vender ID:" + Session["id_vender"].ToString().Trim() + "\r\n" + "SA No:" + Session["selectSA"].ToString().Trim() + "\r\n" + Session["dateStr"].ToString().Trim() + " to " + Session["dateStp"].ToString().Trim() + "\r\n" + "คลิกลิ๊งเพื่อทำรายการ http://portal.example/page_login_pc.aspx?DC=" + Session["id_vender"].ToString().Trim() + "_" + lblPlant.Text.Trim() + "_" + Session["dateStr"].ToString().Trim().Replace("-", "") + "_" + Session["dateStp"].ToString().Trim().Replace("-", "");
							checkSendMail = obj_new.send_mailToPC("noreply@portal.example", mailBuyer, strBody, strSubject);

							if (checkSendMail == 1)
							{
								// Same as the F0 path but for CKD lines: sets CKDUpload = 1 on all
								// WorkOn lines of the vender, SA and item in range, which the FA
								// list then excludes.
								stQry = "UPDATE dbo.tb_planing_plan SET CKDUpload = 1 WHERE  Vender = @vender AND SANo = @sa AND Item = @item AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) ";
								SqlDataAdapter da = new SqlDataAdapter();
								da.UpdateCommand = new SqlCommand(stQry, objConn);
								AddPlanParameters(da.UpdateCommand, dirPath, dirPath2);
								da.UpdateCommand.ExecuteNonQuery();
								InsertLogSend(mailBuyer, Session["id_vender"].ToString().Trim(), Session["selectSA"].ToString().Trim(), Session["dateStr"].ToString().Trim(), Session["dateStp"].ToString().Trim(), lblPlant.Text.Trim());
								Session["CheckMP_Confirm"] = "1";
								BindData_New();
							}
						}
					}
					else
					{
						// "U" is passed to INSERT_OR_UPDATE. The SA number, item, status string,
						// version "1" and the YEAR and MONTH parts taken from the Date text are
						// sent with it.
						myZrfc.SetValue("INSERT_OR_UPDATE", "U");
						myZrfc.SetValue("SA_NO", Session["selectSA"].ToString().Trim());
						myZrfc.SetValue("SA_ITEM", Session["selectItem"].ToString().Trim());
						myZrfc.SetValue("STATUS", send_edi_YRM);
						myZrfc.SetValue("VERSION", "1");
						myZrfc.SetValue("MONTH", PredecessorSA_LOT);
						myZrfc.SetValue("YEAR", PredecessorSA_Company);
						// Invoke the function to execute the search.
						myZrfc.Invoke(rfcDest);

						// The function's first field is read as text, and everything after its
						// first '=' is compared. With no '=', IndexOf gives -1 and the whole text
						// is compared.
						int checkStr2_ = myZrfc[0].ToString().Trim().IndexOf("=", 0);
						string checkStr3_ = myZrfc[0].ToString().Trim().Substring(checkStr2_ + 1);

						// Only "Update Acknowledge Complete" approves: version 1, F2Upload = 1, and
						// StatusAck set to the status string without its trailing 'W'. Any other
						// reply leaves the lines unapproved.
						if (string.Compare(checkStr3_, "Update Acknowledge Complete") == 0)
						{
							// The status value is concatenated into the SQL text, not bound. It is
							// built only from digits, '$' and the fixed suffix above.
							// Only the lines the selection above takes are updated, so a cancelled line keeps its status.
							stQry = "UPDATE dbo.tb_planing_plan SET Version='1',F2Upload = 1,StatusAck = '" + send_edi_YRM.Substring(0, send_edi_YRM.Length - 1) + "' WHERE  Vender = @vender AND SANo = @sa AND Item = @item AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND Plant = @plant AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND F1Upload = 1 AND (CKDUpload IS NULL OR CKDUpload <> 1) AND (F0Upload IS NULL OR F0Upload <> 1) AND (F2Upload IS NULL OR F2Upload <> 1) ";
							// Runs on the same connection. BindData_New afterwards opens its own
							// connection, and the approved lines, now F1* or F0* with F2Upload =
							// 1, no longer match the FA list.
							SqlDataAdapter da = new SqlDataAdapter();
							da.UpdateCommand = new SqlCommand(stQry, objConn);
							AddPlanParameters(da.UpdateCommand, dirPath, dirPath2);
							da.UpdateCommand.ExecuteNonQuery();
							Session["CheckMP_Confirm"] = "1";
							BindData_New();
						}
					}
				}
				else
				{
					// No line matched, so the failure flag is left for the next Page_Load alert
					// and the user is sent to Default.aspx. The finally block still closes the
					// connection.
					Session["CheckMP_Confirm"] = "0";
					Response.Redirect("Default.aspx");
				}
				}
				finally
				{
					approveConn.Close();
				}
		}

		/// <summary>
		/// Binds the log insert's eight parameters. eventF comes from session rather than from an
		/// argument, and the time parameter receives "All" from InsertLogSend.
		/// </summary>
		private void AddLogParameters(SqlCommand cmd, string vender, string sa, string dateF, string dateT, string time, string plant, string mail)
		{
			cmd.Parameters.AddWithValue("@vender", vender);
			cmd.Parameters.AddWithValue("@dateFrm", dateF);
			cmd.Parameters.AddWithValue("@dateTo", dateT);
			cmd.Parameters.AddWithValue("@time", time);
			cmd.Parameters.AddWithValue("@plant", plant);
			cmd.Parameters.AddWithValue("@eventF", Session["event_f"].ToString());
			cmd.Parameters.AddWithValue("@sa", sa);
			cmd.Parameters.AddWithValue("@mail", mail);
		}

		/// <summary>
		/// Writes one row to tb_mrp_sendmail_pc for a sent mail. The addresses are joined with a
		/// space after each, so two addresses a and b become "a b ". The time column gets "All" and
		/// the mrp_user column gets the plant. If the insert throws, a second row is tried with
		/// "Overmail" in place of the addresses, and an exception there is not caught.
		/// </summary>
		private void InsertLogSend(ArrayList lstMail, string vender, string sa, string dateF, string dateT, string plant)
		{
			string strMail = "";
			for (int i = 0; i < lstMail.Count; i++)
			{
				strMail = strMail + lstMail[i].ToString().Trim() + " "; 
			}

			string firstCode = dateF;
			string secondCode = dateT;
			string thirdCode = "All";

			try
			{
				objConn = new SqlConnection(obj_new.str_con());
				objConn.Open();
				string stQry = "INSERT INTO tb_mrp_sendmail_pc (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate) VALUES (@vender,@dateFrm,@dateTo,@time,@plant,@eventF,@sa,@mail,GETDATE())";
				SqlDataAdapter da = new SqlDataAdapter();
				da.InsertCommand = new SqlCommand(stQry, objConn);
				AddLogParameters(da.InsertCommand, vender, sa, firstCode, secondCode, thirdCode, plant, strMail);
				da.InsertCommand.ExecuteNonQuery();
				objConn.Close();
			}
			catch 
			{
				// Same insert on a new connection with the fixed mail text, so a row is still
				// written for the send.
				objConn = new SqlConnection(obj_new.str_con());
				objConn.Open();
				string stQry = "INSERT INTO tb_mrp_sendmail_pc (vender_id,dateFrm,dateTo,time,mrp_user,eventF,sa_no,mail,workdate) VALUES (@vender,@dateFrm,@dateTo,@time,@plant,@eventF,@sa,@mail,GETDATE())";
				SqlDataAdapter da = new SqlDataAdapter();
				da.InsertCommand = new SqlCommand(stQry, objConn);
				AddLogParameters(da.InsertCommand, vender, sa, firstCode, secondCode, thirdCode, plant, "Overmail");
				da.InsertCommand.ExecuteNonQuery();
				objConn.Close();
			}

			
		}

		/// <summary>
		/// Rebuilds the list for the session selection. FA and F1 read dbo.tb_planing_plan, while
		/// F2 and any other code read dbo.tb_planing_status with '_' column names. Each event has
		/// one query filtered by plant only and one also filtered by vender, chosen by whether
		/// id_vender is empty. The repeater is bound from a live reader, the reader and connection
		/// are then closed, and the count label and both buttons are set from the bound items.
		/// </summary>
		public void BindData_New()
		{
			Session["Revise_mgr"] = "1";
			Session["ShowBtnUpAll"] = "";

			bfUpAll = 0;

			// Same dd-MM-yyyy to yyyy-MM-dd conversion as in btnApproveAll_Click.
			string dirPath = Session["dateStr"].ToString().Trim().Substring(6) + "-";
			dirPath = dirPath + Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
			dirPath = dirPath + Session["dateStr"].ToString().Trim().Substring(0, 2);

			string dirPath2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
			dirPath2 = dirPath2 + Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
			dirPath2 = dirPath2 + Session["dateStp"].ToString().Trim().Substring(0, 2);

			objConn = new SqlConnection(obj_new.str_con());
			objConn.Open();
			string stQry = "";

			// FA lists lines waiting for manager approval: F1 or F0 status, not F1*, W or FC,
			// released with F1Upload = 1 and not yet marked by the CKD, F0 or F2 upload flags.
			// Unlike the approve and export queries, it does not exclude F0*.
			if (Session["event_f"] == "FA")
			{
				if (Session["id_vender"] == "")
				{
					stQry = "SELECT indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND SANo = @sa AND Item = @item AND F1Upload = 1 AND (CKDUpload IS NULL OR CKDUpload <> 1) AND (F0Upload IS NULL OR F0Upload <> 1) AND (F2Upload IS NULL OR F2Upload <> 1) GROUP BY indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr ORDER BY SANo,Item,Date,Sequence";
				}
				else 
				{
					stQry = "SELECT indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Vender = @vender AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND Plant = @plant AND SANo = @sa AND Item = @item AND F1Upload = 1 AND (CKDUpload IS NULL OR CKDUpload <> 1) AND (F0Upload IS NULL OR F0Upload <> 1) AND (F2Upload IS NULL OR F2Upload <> 1) GROUP BY indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr ORDER BY SANo,Item,Date,Sequence";
				}
			}
			else if (Session["event_f"] == "F1")
			{
				if (Session["id_vender"] == "")
				{
					stQry = "SELECT indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FCMP%' OR StatusAck Like '%FCMG%' OR StatusAck Like '%FCVD%') AND NOT (StatusAck Like '%W%') AND SANo = @sa AND Item = @item GROUP BY indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr ORDER BY SANo,Item,Date,Sequence";
				}
				else 
				{
					stQry = "SELECT indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr FROM dbo.tb_planing_plan WHERE Vender = @vender AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FCMP%' OR StatusAck Like '%FCMG%' OR StatusAck Like '%FCVD%') AND NOT (StatusAck Like '%W%') AND Plant = @plant AND SANo = @sa AND Item = @item GROUP BY indexes,SANo,Item,Sequence,Date,Vender,MatNo,Description,Qty,Plant,Unit,StatusAck,StatusModify,F1Upload,F2Upload,MRPControl,MRPName,ArticleMat,UnForecast,Location,F0,CKD,CKDUpload,Price,F0Upload,ReschedDate,ExmStr ORDER BY SANo,Item,Date,Sequence";
				}
			}
			else if (Session["event_f"] == "F2")
			{
				if (Session["id_vender"] == "")
				{
					stQry = "SELECT indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrm AND @dateTo) AND (Status_ = 'F2' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND SANo_ = @sa AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,ReschedDate_,ExmStr_ ORDER BY SANo_,Item_,MRP_Firm_Date_,Sequence_";
				}
				else 
				{
					stQry = "SELECT indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrm AND @dateTo) AND (Status_ = 'F2' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND Plant_ = @plant AND SANo_ = @sa AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,ReschedDate_,ExmStr_ ORDER BY SANo_,Item_,MRP_Firm_Date_,Sequence_";
				}
			}
			else 
			{
				if (Session["id_vender"] == "")
				{
					stQry = "SELECT indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrm AND @dateTo) AND (Status_ = 'F2*' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND SANo_ = @sa AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,ReschedDate_,ExmStr_ ORDER BY SANo_,Item_,MRP_Firm_Date_,Sequence_";
				}
				else 
				{
					stQry = "SELECT indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,ReschedDate_,ExmStr_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrm AND @dateTo) AND (Status_ = 'F2*' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND Plant_ = @plant AND SANo_ = @sa AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,VenderID_,MatNo_,MRP_Firm_Date_,Description_,Status_,MRP_Firm_Qty_,Plant_,MRP_Firm_Unit_,Vender_Firm_Qty_,Status_Ack_,Status_Modify_,F1Upload_,F2Upload_,MRP_Control_,MRP_Name_,ArticleMat_,MRP_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Time_,UnForecast_,Location_,F0_,CKD_,Price_,ReschedDate_,ExmStr_ ORDER BY SANo_,Item_,MRP_Firm_Date_,Sequence_";
				}
			}

			objCmd = new SqlCommand(stQry, objConn);
			AddPlanParameters(objCmd, dirPath, dirPath2);
			SqlDataReader myReader = objCmd.ExecuteReader();
			// The repeater reads the reader during DataBind, so the reader must stay open until
			// then and is closed only afterwards.
			myRepeater.DataSource = myReader;
			myRepeater.DataBind();

			myReader.Close();
			myReader = null;
			objConn.Close();

			// Shows the number of repeater items inside the fixed label text.
			lblResultSearch.Text = "พบ " + Convert.ToString(myRepeater.Items.Count) + " ข้อมูล";

			// btnApproveAll is offered only in the FA view and only when bfUpAll is above zero.
			if (Session["event_f"] == "FA")
			{
				if (bfUpAll > 0)
				{
					btnApproveAll.Visible = true;
				}
				else
				{
					btnApproveAll.Visible = false;
				}
			}
			else 
			{
				btnApproveAll.Visible = false;
			}

			// The export button is offered whenever the list has at least one row.
			if (myRepeater.Items.Count > 0)
			{
				btnDLAll.Visible = true;
			}
			else
			{
				btnDLAll.Visible = false;
			}
		}

		/// <summary>
		/// Splits text of the form a-b-c at its first two '-' characters. Flag 0 returns the part
		/// after the second, flag 1 the middle part, and any other flag the part before the first,
		/// each trimmed. For "ab-cd-ef", 0 gives "ef", 1 gives "cd" and 2 gives "ab".
		/// </summary>
		private string DecodeCalendar(int flag, string dat)
		{
			string decodeDate = "";

			int start = dat.IndexOf("-", 0);
			int stop = dat.IndexOf("-", start + 1);

			if (flag == 0)
				decodeDate = dat.Substring(stop + 1).Trim();
			else if (flag == 1)
				decodeDate = dat.Substring(start + 1, stop - (start + 1)).Trim();
			else
				decodeDate = dat.Substring(0, start).Trim();

			return decodeDate;
		}

		/// <summary>
		/// Compares two dd-MM-yyyy strings: the year at positions 6–9 first, then the month at 3–4,
		/// then the day at 0–1. It returns 0 when the first string is later and 1 when it is
		/// earlier or equal. Each part is a weighted sum of character codes. Digit codes differ by
		/// at most 9 per position, so a higher place outweighs all lower ones and the order matches
		/// numeric order. Strings shorter than ten characters make the index throw.
		/// </summary>
		private int CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
		{
			int iRs = 1;

			int start = 0;
			int stop = 0;

			start = (((int)txtFrm[6]) * 1000) + (((int)txtFrm[7]) * 100) + (((int)txtFrm[8]) * 10) + (((int)txtFrm[9]));
			stop = (((int)txtTo[6]) * 1000) + (((int)txtTo[7]) * 100) + (((int)txtTo[8]) * 10) + (((int)txtTo[9]));

			if (start > stop)
			{
				iRs = 0;
			}
			else if (start < stop)
			{
				iRs = 1;
			}
			else
			{
				start = (((int)txtFrm[3]) * 10) + (((int)txtFrm[4]));
				stop = (((int)txtTo[3]) * 10) + (((int)txtTo[4]));
				if (start > stop)
				{
					iRs = 0;
				}
				else if (start < stop)
				{
					iRs = 1;
				}
				else
				{
					start = (((int)txtFrm[0]) * 10) + (((int)txtFrm[1]));
					stop = (((int)txtTo[0]) * 10) + (((int)txtTo[1]));
					if (start > stop)
					{
						iRs = 0;
					}
					else if (start < stop)
					{
						iRs = 1;
					}
				}
			}

			return iRs;
		}

		//HTML CODE
		protected static string Button_CheckModify(object dataItem)
		{
			string showButton = "button";
			try
			{
				string strSt = Convert.ToString(DataBinder.Eval(dataItem, "StatusModify"));
				if (strSt == "0")
				{
					showButton = "hidden";
				}
			}
			catch 
			{
				string strSt = Convert.ToString(DataBinder.Eval(dataItem, "Status_Modify_"));
				if (strSt == "0")
				{
					showButton = "hidden";
				}
			}

			return showButton;
		}
	
		/// <summary>
		/// Shows the button only in the F2 view, and only for rows whose Status_ contains no "FC".
		/// Other events hide it without reading the row.
		/// </summary>
		protected static string Button_CheckQtyLk(string eventx,object dataItem)
		{
			string showButton = "button";
			if (eventx != "F2")
			{
				showButton = "hidden";
			}
			else
			{
				string strSt = Convert.ToString(DataBinder.Eval(dataItem, "Status_"));
				if (strSt.Contains("FC"))
				{
					showButton = "hidden";
				}
			}
			return showButton;
		}

		/// <summary>
		/// Shows the button for released lines (F1Upload "1") whose StatusAck has F1 but not F0 or
		/// F1*, or F0 but not F1. An F0Upload or CKDUpload of "1" then hides it again. Rows without
		/// these columns, such as status-table rows, throw inside the try and stay hidden.
		/// </summary>
		protected static string Button_CheckVenderFirm(object dataItem)
		{
			string showButton = "hidden"; 
			try
			{
				string strSt = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
				string strUp = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
				string strF0 = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();
				string strCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();
				if (!strSt.Contains("F0") && strSt.Contains("F1") && !strSt.Contains("F1*") && strUp.Contains("1"))
				{
					showButton = "button";
				}
				else if (!strSt.Contains("F1") && strSt.Contains("F0") && !strSt.Contains("F1*") && strUp.Contains("1"))
				{
					showButton = "button";
				}
				if (strF0.Contains("1")) 
				{
					showButton = "hidden";
				}
				else if (strCKD.Contains("1")) 
				{
					showButton = "hidden"; 
				}
			}
			catch
			{
			
			}

			return showButton;
		}

		/// <summary>
		/// Applies only to FA and F1, which list plan rows. Shows the button when StatusAck holds
		/// F1 or F0 (F1* included) and no FC code. Other events return hidden without reading the
		/// row.
		/// </summary>
		protected static string Button_CancelFirm(string e, object dataItem)
		{
			string showButton = "hidden";
			if (e == "FA" || e == "F1")
			{
				string strSt = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
				if ((strSt.Contains("F1") || strSt.Contains("F1*")) && !strSt.Contains("FC"))
				{
					showButton = "button";
				}
				else if ((strSt.Contains("F0") || strSt.Contains("F1*")) && !strSt.Contains("FC"))
				{
					showButton = "button";
				}
			}

			return showButton;
		}

		/// <summary>
		/// Builds the status text for a row. For plan rows, the first block labels by CKD and the
		/// second block then relabels. With neither F0 nor CKD, it repeats the plain labels. With
		/// F0 = "1", it replaces everything with "(F0) " labels. With only CKD = "1", the "(CKD) "
		/// labels from the first block stand, so F0 wins over CKD. In each block the else-if chain
		/// picks a wait state, and the later separate ifs override it.
		/// </summary>
		protected static string Text_CheckVenderFirm(object dataItem)
		{
			string txtColor = "";
			try
			{
				string strSt = Convert.ToString(DataBinder.Eval(dataItem, "StatusAck")).Trim();
				string strUp = Convert.ToString(DataBinder.Eval(dataItem, "F1Upload")).Trim();
				string strOK = Convert.ToString(DataBinder.Eval(dataItem, "F2Upload")).Trim();
				string strF0 = Convert.ToString(DataBinder.Eval(dataItem, "F0")).Trim();
				string strUpF0 = Convert.ToString(DataBinder.Eval(dataItem, "F0Upload")).Trim();

				string strCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKD")).Trim();
				string strUpCKD = Convert.ToString(DataBinder.Eval(dataItem, "CKDUpload")).Trim();

				if (!strCKD.Contains("1"))
				{
					// The wait states follow the flow: not yet released (F1Upload not "1"),
					// released and waiting for manager approval, approved (F1* with F2Upload "1")
					// and waiting for the SAP firm, then F2 waiting for the vender.
					if (!strSt.Contains("F1") && strSt.Contains("F0") && !strSt.Contains("F1*") && !strUp.Contains("1"))
					{
						txtColor = "Wait MP Release"; ///ครั้งแรก
					}
					else if (!strSt.Contains("F1") && strSt.Contains("F0") && !strSt.Contains("F1*") && strUp.Contains("1"))
					{
						txtColor = "Wait MNGRMP Approve";//ครั้งแรก
					}
					else if (strSt.Contains("F1*") && strOK.Contains("1"))
					{
						txtColor = "Wait MP Firm(SAP)";
					}
					else if (!strSt.Contains("F0") && strSt.Contains("F1") && !strSt.Contains("F1*") && !strUp.Contains("1"))
					{
						txtColor = "Wait MP Release"; ///ครั้งแรก
					}
					else if (!strSt.Contains("F0") && strSt.Contains("F1") && !strSt.Contains("F1*") && strUp.Contains("1"))
					{
						txtColor = "Wait MNGRMP Approve";//ครั้งแรก
					}
					else if (!strSt.Contains("F0") && strSt.Contains("F1*") && strOK.Contains("1"))
					{
						txtColor = "Wait MP Firm(SAP)";
					}
					else if (strSt.Contains("F2") && !strSt.Contains("F2*"))
					{
						txtColor = "Wait Vender Confirm";
					}

					// These checks run in order, so text holding both FCMP and F2* ends as "OK".
					if (strSt.Contains("FCMP"))
					{
						txtColor = "MP Cancel";
					}
					if (strSt.Contains("FCMG"))
					{
						txtColor = "MNGRMP Cancel";
					}
					if (strSt.Contains("F2*"))
					{
						txtColor = "OK";
					}

					if (strF0.Contains("1"))
					{
						txtColor = "(F0) " + txtColor;
					}
				}
				else 
				{
					// For CKD lines, the CKDUpload and F1Upload flags give release, manager
					// approval and buyer approval. F1* is tested last here, so it overrides the
					// cancel and OK texts.
					if (!strUpCKD.Contains("1") && !strUp.Contains("1"))
					{
						txtColor = "(CKD) Wait MP Release"; ///ครั้งแรก
					}
					else if (!strUpCKD.Contains("1") && strUp.Contains("1"))
					{
						txtColor = "(CKD) Wait MNGRMP Approve";//ครั้งแรก
					}
					else if (strUpCKD.Contains("1") && strUp.Contains("1") && !strSt.Contains("F1*"))
					{
						txtColor = "(CKD) Wait Buyer Approve";//ครั้งแรก
					}
					else if (strUpCKD.Contains("1") && strUp.Contains("1") && strSt.Contains("F1*"))
					{
						txtColor = "(CKD) Wait MP Firm(SAP)";
					}
					else if (strSt.Contains("F2") && !strSt.Contains("F2*"))
					{
						txtColor = "(CKD) Wait Vender Confirm";
					}

					if (strSt.Contains("FCMP"))
					{
						txtColor = "(CKD) MP Cancel";
					}
					if (strSt.Contains("FCMG"))
					{
						txtColor = "(CKD) MNGRMP Cancel";
					}
					if (strSt.Contains("F2*"))
					{
						txtColor = "(CKD) OK";
					}
					if (strSt.Contains("F1*"))
					{
						txtColor = "(CKD) Wait MP Firm(SAP)";
					}
				}
				// Runs after the first block and overwrites txtColor. For lines with neither F0
				// nor CKD, it gives the same result as the first block.
				if (!strF0.Contains("1") && !strCKD.Contains("1"))
				{
					if (!strSt.Contains("F1") && strSt.Contains("F0") && !strSt.Contains("F1*") && !strUp.Contains("1"))
					{
						txtColor = "Wait MP Release"; ///ครั้งแรก
					}
					else if (!strSt.Contains("F1") && strSt.Contains("F0") && !strSt.Contains("F1*") && strUp.Contains("1"))
					{
						txtColor = "Wait MNGRMP Approve";//ครั้งแรก
					}
					else if (strSt.Contains("F1*") && strOK.Contains("1"))
					{
						txtColor = "Wait MP Firm(SAP)";
					}
					else if (!strSt.Contains("F0") && strSt.Contains("F1") && !strSt.Contains("F1*") && !strUp.Contains("1"))
					{
						txtColor = "Wait MP Release"; ///ครั้งแรก
					}
					else if (!strSt.Contains("F0") && strSt.Contains("F1") && !strSt.Contains("F1*") && strUp.Contains("1"))
					{
						txtColor = "Wait MNGRMP Approve";//ครั้งแรก
					}
					else if (!strSt.Contains("F0") && strSt.Contains("F1*") && strOK.Contains("1"))
					{
						txtColor = "Wait MP Firm(SAP)";
					}
					else if (strSt.Contains("F2") && !strSt.Contains("F2*"))
					{
						txtColor = "Wait Vender Confirm";
					}

					if (strSt.Contains("FCMP"))
					{
						txtColor = "MP Cancel";
					}
					if (strSt.Contains("FCMG"))
					{
						txtColor = "MNGRMP Cancel";
					}
					if (strSt.Contains("F2*"))
					{
						txtColor = "OK";
					}

					if (strF0.Contains("1"))
					{
						txtColor = "(F0) " + txtColor;
					}
				}
				else if (strF0.Contains("1"))
				{
					if (!strUpF0.Contains("1") && !strUp.Contains("1"))
					{
						txtColor = "(F0) Wait MP Release"; ///ครั้งแรก
					}
					else if (!strUpF0.Contains("1") && strUp.Contains("1"))
					{
						txtColor = "(F0) Wait MNGRMP Approve";//ครั้งแรก
					}
					else if (strUpF0.Contains("1") && strUp.Contains("1") && !strSt.Contains("F0*"))
					{
						txtColor = "(F0) Wait Buyer Approve";//ครั้งแรก
					}
					else if (strUpF0.Contains("1") && strUp.Contains("1") && strSt.Contains("F0*"))
					{
						txtColor = "(F0) Wait MP Firm(SAP)";
					}
					else if (strSt.Contains("F2") && !strSt.Contains("F2*"))
					{
						txtColor = "(F0) Wait Vender Confirm";
					}

					if (strSt.Contains("FCMP"))
					{
						txtColor = "(F0) MP Cancel";
					}
					if (strSt.Contains("FCMG"))
					{
						txtColor = "(F0) MNGRMP Cancel";
					}
					if (strSt.Contains("F2*"))
					{
						txtColor = "(F0) OK";
					}
					if (strSt.Contains("F0*"))
					{
						txtColor = "(F0) Wait MP Firm(SAP)";
					}
				}
			}
			catch
			{
				// Status-table rows: a Status_ of exactly F2 or F2*, or one containing FCMP or
				// FCVD, sets the base text, and FCMG has no text here. Prefixes are added in
				// order, so an OK F0 line with UnForecast_ "1" reads "(F0) (Not App.) OK". F0 is
				// preferred over CKD.
				string strSt = Convert.ToString(DataBinder.Eval(dataItem, "Status_")).Trim();
				string move = Convert.ToString(DataBinder.Eval(dataItem, "F0_")).Trim();
                string move1 = Convert.ToString(DataBinder.Eval(dataItem, "CKD_")).Trim();

				if (strSt == "F2") 
				{
					txtColor = "Wait Vender Confirm";
				}
				if (strSt.Contains("FCMP"))
				{
					txtColor = "MP Cancel";
				}
				if (strSt.Contains("FCVD"))
				{
					txtColor = "Vender Cancel";
				}
				if (strSt == "F2*")
				{
					txtColor = "OK";
				}

				string strMod = Convert.ToString(DataBinder.Eval(dataItem, "UnForecast_")).Trim();
				
				if (strMod.Contains("1"))
				{
					txtColor = "(Not App.) " + txtColor;
				}

                if (move.Contains("1"))
                {
                    txtColor = "(F0) " + txtColor;
                }
                else if (move1.Contains("1")) 
                {
                    txtColor = "(CKD) " + txtColor;
                }

			}
			return txtColor;
		}

		/// <summary>
		/// Returns one trimmed display field, chosen by func from 1 to 21. Plan rows use the plain
		/// column names and status rows use the '_' names through the catch. Fields 10 and 17
		/// return the same column, as do 11 and 18. Fields 13, 15 and 16 are filled only when
		/// eventF is F2*, and 14 only for F2 or F2*; otherwise they are empty.
		/// </summary>
		protected static string Text_CheckColumn(int func,string eventF, object dataItem)
		{
			string txtColor = "";
			try
			{
				switch (func)
				{
					case 1:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
						break;
					case 2:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Sequence")).Trim();
						break;
					case 3:
						{
							string strTemp = Convert.ToString(DataBinder.Eval(dataItem, "Date")).Trim();
							// Rearranges yyyy-MM-dd text as dd-MM-yyyy, from the last two
							// characters, characters 5–6 and the first four.
							txtColor = strTemp.Substring(strTemp.Length - 2) + "-" + strTemp.Substring(5, 2) + "-" + strTemp.Substring(0, 4);
						}
						break;
					case 4:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Description")).Trim();
						break;
					case 5:
						{
							// Groups the integer part in threes and keeps the decimal part.
							// "1234567.50" is reversed to "7654321", and a comma goes after every
							// third digit unless it is the last, giving "765,432,1". Reversed back
							// this is "1,234,567", and ".50" is appended. The i != 0 test stops a
							// leading comma, so "123456" becomes "123,456".
							txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();
							string checkQty = "";
							if (txtColor.IndexOf(".", 0) != -1)
							{
								checkQty = txtColor.Substring(0, txtColor.IndexOf(".", 0));
							}
							else
							{
								checkQty = txtColor;
							}


							int count = 0;
							char[] strCk = checkQty.ToCharArray();
							string check = "";
							for (int i = checkQty.Length - 1; i >= 0; i--)
							{
								count += 1;
								check = check + strCk[i].ToString();
								if (i != 0 && (count % 3) == 0)
								{
									check = check + ",";
								}
							}

							checkQty = "";
							for (int i = check.Length - 1; i >= 0; i--)
							{
								checkQty = checkQty + check[i].ToString();
							}

							if (txtColor.IndexOf(".", 0) != -1)
							{
								txtColor = checkQty + txtColor.Substring(txtColor.IndexOf(".", 0));
							}
							else
							{
								txtColor = checkQty;
							}
						}
						break;
					case 6:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Unit")).Trim();
						break;
					case 7:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();
						break;
					case 8:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
						break;
					case 9:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
						break;
					case 10:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
						break;
					case 11:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
						break;
					case 12:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat")).Trim();
						break;
					case 13:
						if (eventF == "F2*")
						{
							// Same grouping as the quantity field, applied to the vender's firm
							// quantity.
							txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

							string checkQty = "";
							if (txtColor.IndexOf(".", 0) != -1)
							{
								checkQty = txtColor.Substring(0, txtColor.IndexOf(".", 0));
							}
							else
							{
								checkQty = txtColor;
							}


							int count = 0;
							char[] strCk = checkQty.ToCharArray();
							string check = "";
							for (int i = checkQty.Length - 1; i >= 0; i--)
							{
								count += 1;
								check = check + strCk[i].ToString();
								if (i != 0 && (count % 3) == 0)
								{
									check = check + ",";
								}
							}

							checkQty = "";
							for (int i = check.Length - 1; i >= 0; i--)
							{
								checkQty = checkQty + check[i].ToString();
							}

							if (txtColor.IndexOf(".", 0) != -1)
							{
								txtColor = checkQty + txtColor.Substring(txtColor.IndexOf(".", 0));
							}
							else
							{
								txtColor = checkQty;
							}
						}
						break;
					case 14:
						if (eventF == "F2" || eventF == "F2*")
						{
							txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
						}
						break;
					case 15:
						if (eventF == "F2*")
						{
							string strTemp = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
							txtColor = strTemp.Substring(strTemp.Length - 2) + "-" + strTemp.Substring(5, 2) + "-" + strTemp.Substring(0, 4);
						}
						break;
					case 16:
						if (eventF == "F2*")
						{
							txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
						}
						break;
					case 17:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRPControl")).Trim();
						break;
					case 18:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRPName")).Trim();
						break;
					case 19:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Location")).Trim();
						break;
					case 20:
                        {
                            // An empty reschedule date stays empty. Others are rearranged from
                            // yyyy-MM-dd like the main date.
                            string strTemp = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate")).Trim();
                            if (!String.IsNullOrEmpty(strTemp))
                                txtColor = strTemp.Substring(strTemp.Length - 2) + "-" + strTemp.Substring(5, 2) + "-" + strTemp.Substring(0, 4);
                        }
						break;
					case 21:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr")).Trim();
						break;

				}
			}
			catch 
			{
				// Status-table version of the same switch. The date comes from MRP_Firm_Date_, and
				// the quantity and unit come from the MRP firm columns.
				switch (func)
				{
					case 1:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
						break;
					case 2:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Sequence_")).Trim();
						break;
					case 3:
						{
							string strTemp = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Date_")).Trim();
							txtColor = strTemp.Substring(strTemp.Length - 2) + "-" + strTemp.Substring(5, 2) + "-" + strTemp.Substring(0, 4);
						}
						break;
					case 4:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Description_")).Trim();
						break;
					case 5:
						{
							// Same thousands grouping as the plan quantity.
							txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
							string checkQty = "";
							if (txtColor.IndexOf(".", 0) != -1)
							{
								checkQty = txtColor.Substring(0, txtColor.IndexOf(".", 0));
							}
							else
							{
								checkQty = txtColor;
							}


							int count = 0;
							char[] strCk = checkQty.ToCharArray();
							string check = "";
							for (int i = checkQty.Length - 1; i >= 0; i--)
							{
								count += 1;
								check = check + strCk[i].ToString();
								if (i != 0 && (count % 3) == 0)
								{
									check = check + ",";
								}
							}

							checkQty = "";
							for (int i = check.Length - 1; i >= 0; i--)
							{
								checkQty = checkQty + check[i].ToString();
							}

							if (txtColor.IndexOf(".", 0) != -1)
							{
								txtColor = checkQty + txtColor.Substring(txtColor.IndexOf(".", 0));
							}
							else
							{
								txtColor = checkQty;
							}
						}
						break;
					case 6:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Unit_")).Trim();
						break;
					case 7:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
						break;
					case 8:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
						break;
					case 9:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
						break;
					case 10:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
						break;
					case 11:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
						break;
					case 12:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "ArticleMat_")).Trim();
						break;
					case 13:
						if (eventF == "F2*")
						{
							txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();

							string checkQty = "";
							if (txtColor.IndexOf(".", 0) != -1)
							{
								checkQty = txtColor.Substring(0, txtColor.IndexOf(".", 0));
							}
							else
							{
								checkQty = txtColor;
							}


							int count = 0;
							char[] strCk = checkQty.ToCharArray();
							string check = "";
							for (int i = checkQty.Length - 1; i >= 0; i--)
							{
								count += 1;
								check = check + strCk[i].ToString();
								if (i != 0 && (count % 3) == 0)
								{
									check = check + ",";
								}
							}

							checkQty = "";
							for (int i = check.Length - 1; i >= 0; i--)
							{
								checkQty = checkQty + check[i].ToString();
							}

							if (txtColor.IndexOf(".", 0) != -1)
							{
								txtColor = checkQty + txtColor.Substring(txtColor.IndexOf(".", 0));
							}
							else
							{
								txtColor = checkQty;
							}
						}
						break;
					case 14:
						if (eventF == "F2" || eventF == "F2*")
						{
							txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Time_")).Trim();
						}
						break;
					case 15:
						if (eventF == "F2*")
						{
							string strTemp = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Date_")).Trim();
							txtColor = strTemp.Substring(strTemp.Length - 2) + "-" + strTemp.Substring(5, 2) + "-" + strTemp.Substring(0, 4);
						}
						break;
					case 16:
						if (eventF == "F2*")
						{
							txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Time_")).Trim();
						}
						break;
					case 17:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Control_")).Trim();
						break;
					case 18:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Name_")).Trim();
						break;
					case 19:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Location_")).Trim();
						break;
					case 20:
                        {
                            string strTemp = Convert.ToString(DataBinder.Eval(dataItem, "ReschedDate_")).Trim();
                            if (!String.IsNullOrEmpty(strTemp))
                                txtColor = strTemp.Substring(strTemp.Length - 2) + "-" + strTemp.Substring(5, 2) + "-" + strTemp.Substring(0, 4);
                        }
						break;
					case 21:
						txtColor = Convert.ToString(DataBinder.Eval(dataItem, "ExmStr_")).Trim();
						break;
				}
			}
			return txtColor;
		}

		/// <summary>
		/// Raw vender firm quantity, only in the F2* view. Any read error returns empty text.
		/// </summary>
		protected static string Text_VenderQty(string evenF,object dataItem)
		{
			string txtColor = "";
			try
			{
				if (evenF == "F2*")
				{
					txtColor = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
				}
			}
			catch
			{

			}
			return txtColor;
		}
	
		/// <summary>
		/// Returns the fixed text "RV" for every row.
		/// </summary>
		protected static string Text_CheckModify(object dataItem)
		{
			string txtIndex = "RV";

			return txtIndex;
		}

		/// <summary>
		/// Returns its argument unchanged.
		/// </summary>
		protected static string Text_Qty(string data)
		{
			return data;
		}

		/// <summary>
		/// Returns "LK", or "Un" in the F2 view when the row's QtyLk_ value is "1".
		/// </summary>
		protected static string Text_CheckQtyLk(string eventx, object dataItem)
		{
			string txtIndex = "LK";

			if (eventx == "F2")
			{
				string strMat = Convert.ToString(DataBinder.Eval(dataItem, "QtyLk_")).Trim();
				if (strMat == "1") //ท่ี lock
				{
					txtIndex = "Un"; //ที่ unlock
				}
			}

			return txtIndex;
		}

		/// <summary>
		/// Maps a "button"/"hidden" value, as the Button_* helpers return, to a flag: "button"
		/// gives "1" and anything else gives "0".
		/// </summary>
		protected static string Text_CheckBtnUpload(string dat)
		{
			string txtCheck = "0";

			if (dat == "button")
			{
				txtCheck = "1";
			}

			return txtCheck;
		}

		/// <summary>
		/// Row key from indexes, or from indexes_ for status rows.
		/// </summary>
		protected static string ID_indexes(object dataItem)
		{
			string strTemp = "";
			try
			{
				strTemp = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
			}
			catch 
			{
				strTemp = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
			}
			return strTemp;
		}

		/// <summary>
		/// Row key joined to the plant with no separator, so indexes "12" and plant "AB" give
		/// "12AB".
		/// </summary>
		protected static string ID_indexes_plant(object dataItem)
		{
			string strTemp = "";
			try
			{
				strTemp = Convert.ToString(DataBinder.Eval(dataItem, "indexes")).Trim();
				strTemp = strTemp + Convert.ToString(DataBinder.Eval(dataItem, "Plant")).Trim();

			}
			catch
			{
				strTemp = Convert.ToString(DataBinder.Eval(dataItem, "indexes_")).Trim();
				strTemp = strTemp + Convert.ToString(DataBinder.Eval(dataItem, "Plant_")).Trim();
			}
			return strTemp;
		}

		/// <summary>
		/// Formats the unit price with thousands commas and a decimal part, so "1500" gives
		/// "1,500.0" and "1234.5" gives "1,234.5". An empty price is fetched from SAP through
		/// ZMMI009_9 for the row's SA, material and vender. The first returned row whose field 1
		/// equals the row's item supplies field 4 as the price. Any SAP failure is swallowed and
		/// leaves the text empty.
		/// </summary>
		protected static string Text_Price(object dataItem)
		{
			string txtStr = "";
			try
			{
				string checkPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price")).Trim();
				if (!String.IsNullOrEmpty(checkPrice))
				{
					string checkQty_2 = "0";
					string txt = checkPrice;
					if (txt.IndexOf(".", 0) != -1)
					{
						txtStr = txt.Substring(0, txt.IndexOf(".", 0));
						checkQty_2 = txt.Substring(txt.IndexOf(".", 0) + 1);
					}
					else
					{
						txtStr = txt;
					}


					int count = 0;
					char[] strCk = txtStr.ToCharArray();
					string check = "";
					for (int i = txtStr.Length - 1; i >= 0; i--)
					{
						count += 1;
						check = check + strCk[i].ToString();
						if (i != 0 && (count % 3) == 0)
						{
							check = check + ",";
						}
					}

					txtStr = "";
					for (int i = check.Length - 1; i >= 0; i--)
					{
						txtStr = txtStr + check[i].ToString();
					}

					// checkQty_2 starts as "0", so a price without a fraction ends in ".0".
					txtStr = txtStr + "." + checkQty_2;
				}
				else
				{
					string SANo = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim();
					string Mat = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
					string Vender = Convert.ToString(DataBinder.Eval(dataItem, "Vender")).Trim();
					string Item = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
					//Re get price

					try
					{

						// Each row with an empty price builds its own parameters, destination and
						// call, so a list with many such rows makes one SAP call per row.
						Function obj_quick = new Function();

						RfcConfigParameters rfc1 = new RfcConfigParameters();
						rfc1 = obj_quick.SAPConnect(rfc1);

						RfcDestination rfcDest = RfcDestinationManager.GetDestination(rfc1);

						// Get the function module metadata from the R/3 system.
						IRfcFunction myZrfc = rfcDest.Repository.CreateFunction("ZMMI009_9");

						myZrfc.SetValue("SA_DOC_FROM", SANo);
						myZrfc.SetValue("SA_DOC_TO", SANo);
						myZrfc.SetValue("MATERIAL_FROM", Mat);
						myZrfc.SetValue("MATERIAL_FROM", Mat);
						myZrfc.SetValue("VENDOR_FROM", Vender);
						myZrfc.SetValue("VENDOR_TO", Vender);

						myZrfc.Invoke(rfcDest);

						IRfcTable ellaza = myZrfc.GetTable("GT_OUTPUT");
						if (ellaza.Count > 0)
						{
							for (int i = 0; i < ellaza.Count; i++)
							{
								// Field 4 of the matching row is the price. Setting i to the row
								// count ends the loop at the first match, and with no match the
								// text stays empty.
								if (ellaza[i].GetString(1).ToString().Trim() == Item.Trim())//SA Item
								{
									string checkQty_2 = "0";
									string txt = ellaza[i].GetString(4).ToString().Trim();

									if (txt.IndexOf(".", 0) != -1)
									{
										txtStr = txt.Substring(0, txt.IndexOf(".", 0));
										checkQty_2 = txt.Substring(txt.IndexOf(".", 0) + 1);
									}
									else
									{
										txtStr = txt;
									}


									int count = 0;
									char[] strCk = txtStr.ToCharArray();
									string check = "";
									for (int z = txtStr.Length - 1; z >= 0; z--)
									{
										count += 1;
										check = check + strCk[z].ToString();
										if (z != 0 && (count % 3) == 0)
										{
											check = check + ",";
										}
									}

									txtStr = "";
									for (int z = check.Length - 1; z >= 0; z--)
									{
										txtStr = txtStr + check[z].ToString();
									}

									txtStr = txtStr + "." + checkQty_2;
									i = ellaza.Count;
								}
							}
						}
					}
					catch
					{
					}
				}

			}
			catch 
			{
				// Status-table rows: the same formatting from Price_, with the SAP lookup keyed by
				// SANo_, MatNo_, VenderID_ and Item_.
				string checkPrice = Convert.ToString(DataBinder.Eval(dataItem, "Price_")).Trim();
				if (!String.IsNullOrEmpty(checkPrice))
				{
					string checkQty_2 = "0";
					string txt = checkPrice;
					if (txt.IndexOf(".", 0) != -1)
					{
						txtStr = txt.Substring(0, txt.IndexOf(".", 0));
						checkQty_2 = txt.Substring(txt.IndexOf(".", 0) + 1);
					}
					else
					{
						txtStr = txt;
					}


					int count = 0;
					char[] strCk = txtStr.ToCharArray();
					string check = "";
					for (int i = txtStr.Length - 1; i >= 0; i--)
					{
						count += 1;
						check = check + strCk[i].ToString();
						if (i != 0 && (count % 3) == 0)
						{
							check = check + ",";
						}
					}

					txtStr = "";
					for (int i = check.Length - 1; i >= 0; i--)
					{
						txtStr = txtStr + check[i].ToString();
					}

					txtStr = txtStr + "." + checkQty_2;
				}
				else
				{
					string SANo = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
					string Mat = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
					string Vender = Convert.ToString(DataBinder.Eval(dataItem, "VenderID_")).Trim();
					string Item = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
					//Re get price

					try
					{

						Function obj_quick = new Function();

						RfcConfigParameters rfc1 = new RfcConfigParameters();
						rfc1 = obj_quick.SAPConnect(rfc1);

						RfcDestination rfcDest = RfcDestinationManager.GetDestination(rfc1);

						// Get the function module metadata from the R/3 system.
						IRfcFunction myZrfc = rfcDest.Repository.CreateFunction("ZMMI009_9");

						myZrfc.SetValue("SA_DOC_FROM", SANo);
						myZrfc.SetValue("SA_DOC_TO", SANo);
						myZrfc.SetValue("MATERIAL_FROM", Mat);
						myZrfc.SetValue("MATERIAL_FROM", Mat);
						myZrfc.SetValue("VENDOR_FROM", Vender);
						myZrfc.SetValue("VENDOR_TO", Vender);

						myZrfc.Invoke(rfcDest);

						IRfcTable ellaza = myZrfc.GetTable("GT_OUTPUT");
						if (ellaza.Count > 0)
						{
							for (int i = 0; i < ellaza.Count; i++)
							{
								if (ellaza[i].GetString(1).ToString().Trim() == Item.Trim())//SA Item
								{
									string checkQty_2 = "0";
									string txt = ellaza[i].GetString(4).ToString().Trim();

									if (txt.IndexOf(".", 0) != -1)
									{
										txtStr = txt.Substring(0, txt.IndexOf(".", 0));
										checkQty_2 = txt.Substring(txt.IndexOf(".", 0) + 1);
									}
									else
									{
										txtStr = txt;
									}


									int count = 0;
									char[] strCk = txtStr.ToCharArray();
									string check = "";
									for (int z = txtStr.Length - 1; z >= 0; z--)
									{
										count += 1;
										check = check + strCk[z].ToString();
										if (z != 0 && (count % 3) == 0)
										{
											check = check + ",";
										}
									}

									txtStr = "";
									for (int z = check.Length - 1; z >= 0; z--)
									{
										txtStr = txtStr + check[z].ToString();
									}

									txtStr = txtStr + "." + checkQty_2;
									i = ellaza.Count;
								}
							}
						}
					}
					catch
					{
					}
				}
			}

			return txtStr;
		}

		/// <summary>
		/// Shows price times quantity as a whole number with thousands commas. With '.' as the
		/// decimal separator, the fraction is cut off, not rounded: price 12.5 and quantity 100
		/// give 1250 and "1,250", and 3.5 × 3 = 10.5 gives "10". With an empty price, the unit
		/// price is fetched from SAP as in Text_Price and multiplied the same way.
		/// </summary>
		protected static string Text_TotalPrice(string eventF, object dataItem)
		{
			string txtStr = "";
			try
			{
				string Price = Convert.ToString(DataBinder.Eval(dataItem, "Price")).Trim();
				string Qty = Convert.ToString(DataBinder.Eval(dataItem, "Qty")).Trim();

				if (!String.IsNullOrEmpty(Price))
				{
					double Price_d = Convert.ToDouble(Price);
					double Qty_d = Convert.ToDouble(Qty);
					string Val = Convert.ToString(Price_d * Qty_d);

					// Convert.ToString writes the product in the current culture, and only the
					// part before the first '.' is kept.
					if (Val.IndexOf(".", 0) != -1)
					{
						txtStr = Val.Substring(0, Val.IndexOf(".", 0));
					}
					else
					{
						txtStr = Val;
					}


					int count = 0;
					char[] strCk = txtStr.ToCharArray();
					string check = "";
					for (int i = txtStr.Length - 1; i >= 0; i--)
					{
						count += 1;
						check = check + strCk[i].ToString();
						if (i != 0 && (count % 3) == 0)
						{
							check = check + ",";
						}
					}

					txtStr = "";
					for (int i = check.Length - 1; i >= 0; i--)
					{
						txtStr = txtStr + check[i].ToString();
					}
				}
				else
				{
					string SANo = Convert.ToString(DataBinder.Eval(dataItem, "SANo")).Trim();
					string Mat = Convert.ToString(DataBinder.Eval(dataItem, "MatNo")).Trim();
					string Vender = Convert.ToString(DataBinder.Eval(dataItem, "Vender")).Trim();
					string Item = Convert.ToString(DataBinder.Eval(dataItem, "Item")).Trim();
					//Re get price

					try
					{

						Function obj_quick = new Function();

						RfcConfigParameters rfc1 = new RfcConfigParameters();
						rfc1 = obj_quick.SAPConnect(rfc1);

						RfcDestination rfcDest = RfcDestinationManager.GetDestination(rfc1);

						// Get the function module metadata from the R/3 system.
						IRfcFunction myZrfc = rfcDest.Repository.CreateFunction("ZMMI009_9");

						myZrfc.SetValue("SA_DOC_FROM", SANo);
						myZrfc.SetValue("SA_DOC_TO", SANo);
						myZrfc.SetValue("MATERIAL_FROM", Mat);
						myZrfc.SetValue("MATERIAL_FROM", Mat);
						myZrfc.SetValue("VENDOR_FROM", Vender);
						myZrfc.SetValue("VENDOR_TO", Vender);

						myZrfc.Invoke(rfcDest);

						IRfcTable ellaza = myZrfc.GetTable("GT_OUTPUT");
						if (ellaza.Count > 0)
						{
							for (int i = 0; i < ellaza.Count; i++)
							{
								if (ellaza[i].GetString(1).ToString().Trim() == Item.Trim())//SA Item
								{
									// The SAP price from field 4 times the row's Qty, cut to its
									// whole part and grouped as above.
									double Price1_d = Convert.ToDouble(ellaza[i].GetString(4).ToString().Trim());
									double Qty1_d = Convert.ToDouble(Qty);
									string Val = Convert.ToString(Price1_d * Qty1_d);

									if (Val.IndexOf(".", 0) != -1)
									{
										txtStr = Val.Substring(0, Val.IndexOf(".", 0));
									}
									else
									{
										txtStr = Val;
									}


									int count = 0;
									char[] strCk = txtStr.ToCharArray();
									string check = "";
									for (int z = txtStr.Length - 1; z >= 0; z--)
									{
										count += 1;
										check = check + strCk[z].ToString();
										if (z != 0 && (count % 3) == 0)
										{
											check = check + ",";
										}
									}

									txtStr = "";
									for (int z = check.Length - 1; z >= 0; z--)
									{
										txtStr = txtStr + check[z].ToString();
									}
									i = ellaza.Count;
								}
							}
						}
					}
					catch
					{
					}
				}
			}
			catch 
			{
				// Status-table rows use the vender firm quantity in the F2* view and the MRP firm
				// quantity otherwise. Both price and quantity must be non-empty, or the SAP lookup
				// runs; there, an empty quantity makes the conversion throw inside its own try and
				// the text stays empty.
				string Price = Convert.ToString(DataBinder.Eval(dataItem, "Price_")).Trim();
				string Qty = "";
				if (eventF == "F2*")
				{
					Qty = Convert.ToString(DataBinder.Eval(dataItem, "Vender_Firm_Qty_")).Trim();
				}
				else
				{
					Qty = Convert.ToString(DataBinder.Eval(dataItem, "MRP_Firm_Qty_")).Trim();
				}

				if (!String.IsNullOrEmpty(Price) && !String.IsNullOrEmpty(Qty))
				{
					double Price_d = Convert.ToDouble(Price);
					double Qty_d = Convert.ToDouble(Qty);
					string Val = Convert.ToString(Price_d * Qty_d);

					if (Val.IndexOf(".", 0) != -1)
					{
						txtStr = Val.Substring(0, Val.IndexOf(".", 0));
					}
					else
					{
						txtStr = Val;
					}


					int count = 0;
					char[] strCk = txtStr.ToCharArray();
					string check = "";
					for (int i = txtStr.Length - 1; i >= 0; i--)
					{
						count += 1;
						check = check + strCk[i].ToString();
						if (i != 0 && (count % 3) == 0)
						{
							check = check + ",";
						}
					}

					txtStr = "";
					for (int i = check.Length - 1; i >= 0; i--)
					{
						txtStr = txtStr + check[i].ToString();
					}
				}
				else
				{
					string SANo = Convert.ToString(DataBinder.Eval(dataItem, "SANo_")).Trim();
					string Mat = Convert.ToString(DataBinder.Eval(dataItem, "MatNo_")).Trim();
					string Vender = Convert.ToString(DataBinder.Eval(dataItem, "VenderID_")).Trim();
					string Item = Convert.ToString(DataBinder.Eval(dataItem, "Item_")).Trim();
					//Re get price

					try
					{

						Function obj_quick = new Function();

						RfcConfigParameters rfc1 = new RfcConfigParameters();
						rfc1 = obj_quick.SAPConnect(rfc1);

						RfcDestination rfcDest = RfcDestinationManager.GetDestination(rfc1);

						// Get the function module metadata from the R/3 system.
						IRfcFunction myZrfc = rfcDest.Repository.CreateFunction("ZMMI009_9");

						myZrfc.SetValue("SA_DOC_FROM", SANo);
						myZrfc.SetValue("SA_DOC_TO", SANo);
						myZrfc.SetValue("MATERIAL_FROM", Mat);
						myZrfc.SetValue("MATERIAL_FROM", Mat);
						myZrfc.SetValue("VENDOR_FROM", Vender);
						myZrfc.SetValue("VENDOR_TO", Vender);

						myZrfc.Invoke(rfcDest);

						IRfcTable ellaza = myZrfc.GetTable("GT_OUTPUT");
						if (ellaza.Count > 0)
						{
							for (int i = 0; i < ellaza.Count; i++)
							{
								if (ellaza[i].GetString(1).ToString().Trim() == Item.Trim())//SA Item
								{
									double Price1_d = Convert.ToDouble(ellaza[i].GetString(4).ToString().Trim());
									double Qty1_d = Convert.ToDouble(Qty);
									string Val = Convert.ToString(Price1_d * Qty1_d);

									if (Val.IndexOf(".", 0) != -1)
									{
										txtStr = Val.Substring(0, Val.IndexOf(".", 0));
									}
									else
									{
										txtStr = Val;
									}


									int count = 0;
									char[] strCk = txtStr.ToCharArray();
									string check = "";
									for (int z = txtStr.Length - 1; z >= 0; z--)
									{
										count += 1;
										check = check + strCk[z].ToString();
										if (z != 0 && (count % 3) == 0)
										{
											check = check + ",";
										}
									}

									txtStr = "";
									for (int z = check.Length - 1; z >= 0; z--)
									{
										txtStr = txtStr + check[z].ToString();
									}
									i = ellaza.Count;
								}
							}
						}
					}
					catch
					{
					}
				}
			}

			return txtStr;
		}
		
		/// <summary>
		/// Exports the list's selection as an .xlsx attachment. The query is chosen the way
		/// BindData_New chooses its query, but selects export columns renamed through aliases
		/// (FileNo, Reschedule, RescheduleStatus, PriceOfUnit), and the FA version also excludes
		/// F0* lines. The workbook is built in memory with ClosedXML, written to the response, and
		/// the response is then ended, so none of the page is rendered after it.
		/// </summary>
		protected void btnDLAll_Click(object sender, EventArgs e)
		{
			string dirPath = Session["dateStr"].ToString().Trim().Substring(6) + "-";
			dirPath = dirPath + Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
			dirPath = dirPath + Session["dateStr"].ToString().Trim().Substring(0, 2);

			string dirPath2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
			dirPath2 = dirPath2 + Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
			dirPath2 = dirPath2 + Session["dateStp"].ToString().Trim().Substring(0, 2);

			string consString = ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;
			using (SqlConnection con = new SqlConnection(obj_new.str_con()))
			{
				string stQry = "";
				if (Session["event_f"] == "FA")
				{
					if (Session["id_vender"] == "")
					{
						stQry = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,Price AS PriceOfUnit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND(StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND F1Upload = 1 AND (CKDUpload IS NULL OR CKDUpload <> 1) AND (F0Upload IS NULL OR F0Upload <> 1) AND (F2Upload IS NULL OR F2Upload <> 1) AND SANo = @sa AND Item = @item GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,Price,MRPControl,MRPName ORDER BY Item,Date,Sequence";
					}
					else 
					{
						stQry = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,Price AS PriceOfUnit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND(StatusAck Like '%F1%' OR StatusAck Like '%F0%') AND NOT (StatusAck Like '%W%') AND NOT (StatusAck Like '%FC%') AND NOT (StatusAck Like '%F1*%') AND NOT (StatusAck Like '%F0*%') AND F1Upload = 1 AND (CKDUpload IS NULL OR CKDUpload <> 1) AND (F0Upload IS NULL OR F0Upload <> 1) AND (F2Upload IS NULL OR F2Upload <> 1) AND Vender = @vender AND SANo = @sa AND Item = @item GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,Price,MRPControl,MRPName ORDER BY Item,Date,Sequence";
					}
				}
				else if (Session["event_f"] == "F1")
				{
					if (Session["id_vender"] == "")
					{
						stQry = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,Price AS PriceOfUnit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Plant = @plant AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FCMP%' OR StatusAck Like '%FCMG%' OR StatusAck Like '%FCVD%') AND NOT (StatusAck Like '%W%') AND SANo = @sa AND Item = @item GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,Price,MRPControl,MRPName ORDER BY Item,Date,Sequence";
					}
					else 
					{
						stQry = "SELECT indexes AS FileNo,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate AS Reschedule,ExmStr AS RescheduleStatus,Qty,Unit,Price AS PriceOfUnit,MRPControl,MRPName FROM dbo.tb_planing_plan WHERE Vender = @vender AND WorkOn = 1 AND (Date BETWEEN @dateFrm AND @dateTo) AND (StatusAck Like '%F1%' OR StatusAck Like '%F0%' OR StatusAck Like '%FCMP%' OR StatusAck Like '%FCMG%' OR StatusAck Like '%FCVD%') AND NOT (StatusAck Like '%W%') AND Plant = @plant AND SANo = @sa AND Item = @item GROUP BY indexes,SANo,Item,Sequence,Location,Plant,ArticleMat,MatNo,Description,Date,ReschedDate,ExmStr,Qty,Unit,Price,MRPControl,MRPName ORDER BY Item,Date,Sequence";
					}
				}
				else if (Session["event_f"] == "F2")
				{
					if (Session["id_vender"] == "")
					{
						stQry = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_ AS PriceOfUnit,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrm AND @dateTo) AND (Status_ = 'F2' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND SANo_ = @sa AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
					}
					else 
					{
						stQry = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_ AS PriceOfUnit,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrm AND @dateTo) AND (Status_ = 'F2' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND Plant_ = @plant AND SANo_ = @sa AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
					}
				}
				else 
				{
					if (Session["id_vender"] == "")
					{
						stQry = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_ AS PriceOfUnit,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE Plant_ = @plant AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrm AND @dateTo) AND (Status_ = 'F2*' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND SANo_ = @sa AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
					}
					else 
					{
						stQry = "SELECT indexes_ AS FileNo,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_ AS Reschedule,ExmStr_ AS RescheduleStatus,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_ AS PriceOfUnit,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ FROM dbo.tb_planing_status WHERE VenderID_ = @vender AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @dateFrm AND @dateTo) AND (Status_ = 'F2*' OR Status_ = 'FCMP' OR Status_ = 'FCMG' OR Status_ = 'FCVD') AND Plant_ = @plant AND SANo_ = @sa AND Item_ = @item GROUP BY indexes_,SANo_,Item_,Sequence_,Location_,Plant_,ArticleMat_,MatNo_,Description_,MRP_Firm_Time_,MRP_Firm_Date_,ReschedDate_,ExmStr_,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_,Vender_Firm_Time_,Vender_Firm_Date_,Vender_Firm_Qty_,MRP_Control_,MRP_Name_ ORDER BY Item_,MRP_Firm_Date_,Sequence_";
					}
				}

				// The connection is not opened here. SqlDataAdapter.Fill opens it and closes it
				// again because it was closed when Fill started.
				using (SqlCommand cmd = new SqlCommand(stQry))
				{
					AddPlanParameters(cmd, dirPath, dirPath2);
					using (SqlDataAdapter sda = new SqlDataAdapter())
					{
						cmd.Connection = con;
						sda.SelectCommand = cmd;
						using (DataTable dt = new DataTable())
						{
							sda.Fill(dt);
							using (ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook())
							{
								// Adds the table as one worksheet named Sheet1, with a header row
								// taken from the column names and aliases.
								wb.Worksheets.Add(dt, "Sheet1");

								// Clears anything already buffered for the page, so only the file
								// is sent.
								Response.Clear();
								Response.Buffer = true;
								Response.Charset = "";
								Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
								// The file name is a prefix for the event, then SA, item and the
								// two yyyy-MM-dd dates, such as
								// SAS_Plan_Firm_<SA>_<item>_<from>_to_<to>.xlsx for F2.
								if (Session["event_f"] == "FA")
									Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Approve_Forecast_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + dirPath + "_to_" + dirPath2 + ".xlsx");
								else if (Session["event_f"] == "F1")
									Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Forecast_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + dirPath + "_to_" + dirPath2 + ".xlsx");
								else if (Session["event_f"] == "F2")
									Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Firm_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + dirPath + "_to_" + dirPath2 + ".xlsx");
								else
									Response.AddHeader("content-disposition", "attachment;filename=SAS_Plan_Vender_Firm_" + Session["selectSA"].ToString() + "_" + Session["selectItem"].ToString() + "_" + dirPath + "_to_" + dirPath2 + ".xlsx");

								using (MemoryStream MyMemoryStream = new MemoryStream())
								{
									// The workbook is saved into memory and copied to the response
									// in one write. Response.End then stops the request, and the
									// using blocks dispose as it unwinds.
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
	}
}
