/*
 * Lists a vendor's open firm-plan rows (status F2*, WorkOn_ = 1, no invoice yet) for a chosen date
 * range, lets the user download them as an Excel sheet, and takes the same sheet back with invoice
 * numbers filled in. All state that must survive a postback lives in Session: the search dates,
 * padded vendor ID and event code saved by btnSearch_Click are read again by BindData_New,
 * btnDownload_Click and SetData_Prepare. On upload, SetData_Prepare first reloads the rows into
 * valueBF. btnUpload_Click then checks each sheet row against that list cell by cell. Only rows
 * that match and carry an invoice reach Update_SAP, which writes the invoice into
 * tb_planing_status and tb_planing_plan over the connection the caller opened.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using ClosedXML.Excel;
using OfficeOpenXml;
using SAP.Middleware.Connector;
using System.Collections;
using System.IO;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace edicenter
{
	public partial class plan_invoice_home : System.Web.UI.Page
	{
		Function obj_new = new Function();
		/// <summary>
		/// Shared connection: SetData_Prepare and btnUpload_Click each open a new one here, and
		/// Update_SAP runs its commands on whichever one btnUpload_Click left open.
		/// </summary>
		SqlConnection objConn = new SqlConnection();
		SqlCommand objCmd = new SqlCommand();

		/// <summary>
		/// Five values per distinct SANo_, in the order indexes_, SANo_, VenderID_, Company_,
		/// summed MRP_Firm_Qty_; filled by BindData_New.
		/// </summary>
		public ArrayList valueTB = new ArrayList();
		/// <summary>
		/// Holds only the indexes_ of each SANo_ group, one entry per group, and is the repeater's
		/// data source.
		/// </summary>
		public ArrayList valueSH = new ArrayList();
		/// <summary>
		/// Snapshot of the rows read from the database, stored flat with cellFirm values per row,
		/// so row r column c sits at r * cellFirm + c.
		/// </summary>
		ArrayList valueBF = new ArrayList();
		public Int32 cntTB = 0;

		public string flagFunc = "";
		public Int32 bfUpAll = 0;
		/// <summary>
		/// Today's date in the same dd-MM-yyyy form the text boxes use, which the date-check
		/// methods read by character position.
		/// </summary>
		private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
		private string VenderID = "";
		/// <summary>
		/// Column count of the download/upload sheet; column 19, the last one, is Invoice_.
		/// </summary>
		private const Int32 cellFirm = 20;

		RfcConfigParameters rfc = new RfcConfigParameters();
		/// <summary>
		/// Built in code rather than on the page; it exists only to turn the uploaded sheet into
		/// rows and cells for comparison.
		/// </summary>
		GridView GridView1 = new GridView();


		protected void Page_Load(object sender, EventArgs e)
		{
			// Every request starts with calendars, download, upload and file controls hidden;
			// later branches turn back on only what the current state needs.
			bfUpAll = 0;
			Calendar.Visible = false;
			Calendar2.Visible = false;

			FileUpload1.Visible = true;
			btnUpload.Visible = true;

			btnDownload.Visible = false;
			btnUpExcel.Visible = false;
			FileUpload1.Visible = false;
			btnUpload.Visible = false;

			txtVender.ReadOnly = true;
			txtVender.BackColor = Color.LightGray;

			try
			{
				// Coming from any page other than main, this page or the item page resets all page
				// session keys through ClearToPage.
				if (Session["session_flow"] != "main" && Session["session_flow"] != "plan_invoice_home" && Session["session_flow"] != "plan_invoice_item")
					ClearToPage();

				Session["session_flow"] = "plan_invoice_home";
				Session["BackofVdSeq"] = "0";

				// swPlanOrder is "1" only just after ClearToPage, which marks the first load of a
				// fresh visit.
				if (Session["swPlanOrder"].ToString() == "1")
				{
					Session["swPlanOrder"] = "0";

					Session["PagePlanUpload"] = "1";


					// BackofVdItem "1" means a return from the item page, so the previous search
					// is restored from Session and rebound instead of defaulting to today.
					if (Session["BackofVdItem"] != "1")
					{
						txtSearchDate.Text = DateSearch;
						txtSearchDateLast.Text = DateSearch;

						ddlF.Items.Add("Insert invoice");

						txtVender.Text = Session["ULogin"].ToString();

						if (ddlF.SelectedIndex == 0)
						{
							txtSearchDate.Text = DateSearch;
							txtSearchDateLast.Text = DateSearch;
						}
					}
					else
					{
						Session["BackofVdItem"] = "0";
						ddlF.Items.Add("Insert invoice");

						txtVender.Text = Session["id_vender"].ToString();

						if (Session["event_f"] == "F2*")
						{
							ddlF.SelectedIndex = 0;
						}
						else
						{
							ddlF.SelectedIndex = 1;
						}




						txtSearchDate.Text = Session["dateStr"].ToString();
						txtSearchDateLast.Text = Session["dateStp"].ToString();

						BindData_New();
					}
				}
				else
				{
					// An empty dropdown means the list was not rebuilt from view state, so it is
					// refilled and the last search is rebound from Session.
					if (string.IsNullOrEmpty(ddlF.Text))
					{
						Session["BackofVdItem"] = "0";
						ddlF.Items.Add("Insert invoice");

						txtVender.Text = Session["id_vender"].ToString();

						if (Session["event_f"] == "F2*")
						{
							ddlF.SelectedIndex = 0;
						}
						else
						{
							ddlF.SelectedIndex = 1;
						}

						txtSearchDate.Text = Session["dateStr"].ToString();
						txtSearchDateLast.Text = Session["dateStp"].ToString();
						BindData_New();
					}
				}
			}
			catch
			{
				// Any missing session key makes ToString throw, and the user is sent back to the
				// start page.
				Response.Redirect("Default.aspx");
			}

			// A "0" left by another page is shown once as a failure alert, then reset so it does
			// not repeat.
			if (Session["CheckMP_Confirm"] == "0")
			{
				Session["CheckMP_Confirm"] = "1";
				ShowMessage("ทำรายการไม่สำเร็จ", this.Page);
			}
			//================


			try
			{
				string vFlagIndex = Session["USNAME"].ToString();

				// Only sessions with LEVELS "0" and TYPES "P" may stay; any other value, or a
				// missing key, redirects.
				if (Session["LEVELS"].ToString() == "0" && Session["TYPES"].ToString() == "P")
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

		//=====================================================================================
		private void ClearToPage()
		{
			// Sets every page session key to its start value so that later ToString calls on them
			// do not throw; it requires VENDER, SearchMRP, SearchPlant and id_plant to exist
			// already.
			Session["swPlanOrder"] = "1";
			Session["CheckMP_Confirm"] = "1";
			Session["id_user"] = Session["VENDER"].ToString();
			Session["id_vender"] = "";

			Session["selectSA"] = "";
			Session["selectItem"] = "";

			// These three keep any non-empty value from earlier pages and only blank out empty
			// ones.
			if (string.IsNullOrEmpty(Session["SearchMRP"].ToString()))
				Session["SearchMRP"] = "";

			if (string.IsNullOrEmpty(Session["SearchPlant"].ToString()))
				Session["SearchPlant"] = "";

			if (string.IsNullOrEmpty(Session["id_plant"].ToString()))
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

		//Function
		//=====================================================================================
		//Function show msg
		//=====================================================================================
		public static void ShowMessage(string MessageText, Page MyPage)
		{
			//'Clean up the message to ensure that the JavaScript is not broken.

			MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(),
			"MessageBox",
			"alert('" + MessageText.Replace("'", "\\'") + "');",
			true);
		}

		//=====================================================================================

		protected void Calendar_SelectionChanged(Object sender, EventArgs e)
		{
			// Both boxes hold dd-MM-yyyy, the form every later Substring and index read depends
			// on.
			txtSearchDate.Text = Calendar.SelectedDate.ToString("dd-MM-yyyy");
		}

		protected void Calendar2_SelectionChanged(Object sender, EventArgs e)
		{
			txtSearchDateLast.Text = Calendar2.SelectedDate.ToString("dd-MM-yyyy");
		}

		/// <summary>
		/// Page_Load hides the calendar on each postback, so paging the month must show it again.
		/// </summary>
		protected void Calendar_VisibleMonthChanged(System.Object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
		{
			Calendar.Visible = true;
		}

		protected void Calendar2_VisibleMonthChanged(System.Object sender, System.Web.UI.WebControls.MonthChangedEventArgs e)
		{
			Calendar2.Visible = true;
		}

		protected void imgCalendar_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Calendar.Visible = true;
		}

		protected void imgCalendar2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Calendar2.Visible = true;
		}

		//*****************************************************************************
		//Download Excel
		//*****************************************************************************
		protected void btnDownload_Click(object sender, System.EventArgs e)
		{
			// Turns the saved dd-MM-yyyy into yyyy-MM-dd for the BETWEEN filter: characters 6
			// onward give the year, 3–4 the month, 0–1 the day.
			string vDateFilter1 = Session["dateStr"].ToString().Trim().Substring(6) + "-";
			vDateFilter1 += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
			vDateFilter1 += Session["dateStr"].ToString().Trim().Substring(0, 2);

			string vDateFilter2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
			vDateFilter2 += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
			vDateFilter2 += Session["dateStp"].ToString().Trim().Substring(0, 2);

			string constr = System.Configuration.ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString;

			using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
			{
				string vCMD = "";

				// Same filter as SetData_Prepare, so the downloaded sheet has the same rows,
				// columns and order that the upload check later expects.
				if (Session["event_f"] == "F2*")
				{
					vCMD = "SELECT indexes_ AS FileNo_," +
						"VenderID_," +
						"SANo_," +
						"Item_," +
						"Sequence_," +
						 "Location_," +
						 "Plant_," +
						 "ArticleMat_," +
						 "MatNo_," +
						 "Description_," +
						 "MRP_Firm_Time_," +
						"MRP_Firm_Date_," +
						"MRP_Firm_Qty_," +
						"MRP_Firm_Unit_," +
						"Vender_Firm_Time_," +
						"Vender_Firm_Date_," +
						"Vender_Firm_Qty_," +
						  "MRP_Control_," +
						 "MRP_Name_," +
						 "Invoice_" +
						 " FROM dbo.tb_planing_status " +
						 "WHERE VenderID_ = @VenderID " +
						 "AND WorkOn_ = 1 " +
						 "AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND  Status_ = 'F2*' " +
						 "AND NOT (Status_ Like '%W%') " +
						 "AND Invoice_ IS NULL " +
						 "GROUP BY indexes_," +
						 "VenderID_," +
						 "SANo_," +
						 "Item_," +
						 "Sequence_," +
							"Location_," +
							 "Plant_," +
							 "ArticleMat_," +
							 "MatNo_," +
							 "Description_," +
							 "MRP_Firm_Time_," +
						 "MRP_Firm_Date_," +
						 "MRP_Firm_Qty_," +
						 "MRP_Firm_Unit_," +
						 "Vender_Firm_Time_," +
						 "Vender_Firm_Date_," +
						 "Vender_Firm_Qty_," +
						 "MRP_Control_," +
						 "MRP_Name_," +
						 "Invoice_ " +
						 "ORDER BY VenderID_,SANo_";
				}

				using (SqlCommand cmd = new SqlCommand(vCMD))
				{
					cmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
					cmd.Parameters.AddWithValue("@DateFrom", vDateFilter1);
					cmd.Parameters.AddWithValue("@DateTo", vDateFilter2);

					using (SqlDataAdapter sda = new SqlDataAdapter())
					{
						cmd.Connection = conn;
						sda.SelectCommand = cmd;
						using (DataTable dt = new DataTable())
						{
							sda.Fill(dt);
							using (XLWorkbook wb = new XLWorkbook())
							{
								wb.Worksheets.Add(dt, "Sheet1");

								// The workbook is written to a memory stream and then to the
								// response as an .xlsx attachment named with the two filter dates.
								Response.Clear();
								Response.Buffer = true;
								Response.Charset = "";
								Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

								if (Session["event_f"] == "F2*")
									Response.AddHeader("content-disposition", "attachment;filename=SAS_Insert_Invoice_" + vDateFilter1 + "_to_" + vDateFilter2 + ".xlsx");

								using (MemoryStream MyMemoryStream = new MemoryStream())
								{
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

			BindData_New();
		}

		//*****************************************************************************
		//Check upload excel and search data
		//*****************************************************************************
		protected void btnUpExcel_Click(object sender, EventArgs e)
		{
			// Toggles the upload controls; BindData_New is then called again so the list and the
			// download/upload buttons reappear after Page_Load hid them.
			if (FileUpload1.Visible)
			{
				FileUpload1.Visible = false;
				btnUpload.Visible = false;
			}
			else
			{
				FileUpload1.Visible = true;
				btnUpload.Visible = true;
			}

			BindData_New();
		}

		protected void btnSearch_Click(object sender, EventArgs e)
		{
			Session["dateStr"] = txtSearchDate.Text;
			Session["dateStp"] = txtSearchDateLast.Text;

			// Left-pads the vendor code with zeros to 10 characters, e.g. "12345" becomes
			// "0000012345".
			if (txtVender.Text.Trim().Length < 10)
			{
				Int32 vFlag = 10 - txtVender.Text.Trim().Length;

				string vTmpID = "";
				for (Int32 i = 0; i < vFlag; i++)
				{
					vTmpID += "0";
				}

				VenderID = vTmpID + txtVender.Text.Trim();
			}
			else
			{
				VenderID = txtVender.Text.Trim();
			}

			Session["id_vender"] = VenderID;
			// Index 0 is the "Insert invoice" entry, which maps to status F2*.
			if (ddlF.SelectedIndex == 0)
			{
				Session["event_f"] = "F2*";
			}

			// A start date later than the end date stops the search with an alert.
			Int32 vFlagDate = CheckCalandar_FromTxtbox(txtSearchDate.Text, txtSearchDateLast.Text);

			if (vFlagDate == 0)
			{
				ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
			}
			else
			{
				if (txtVender.Text != "")
				{
					if (ddlF.SelectedIndex == 0)
					{
						Int32 vFlag = CheckSysDate_FromTxtbox(txtSearchDate.Text);

						if (vFlag == 0)
						{
							ClearRepeater();

							ShowMessage("คุณเลือกเดือนและปีเริ่มต้นค้นหาน้อยกว่าเดือนและปีของระบบ", this.Page);
						}
						else
						{
							// The range must stay in one month of one year: characters 3–4 are the
							// month and 6–9 the year.
							if (txtSearchDate.Text.Substring(3, 2) != txtSearchDateLast.Text.Substring(3, 2) || txtSearchDate.Text.Substring(6, 4) != txtSearchDateLast.Text.Substring(6, 4))
							{
								ClearRepeater();

								ShowMessage("อนุญาตให้เลือกโหลด Insert invoice โดยต้องไม่เลือกโหลดข้ามเดือนกัน", this.Page);
							}
							else
							{
								BindData_New();
							}
						}
					}

				}
				else
				{
					ClearRepeater();

					ShowMessage("ตอนนี้อยู่ในช่วงทดสอบระบบ คุณต้องใส่รหัส Vender แต่เมื่อระบบเปิดใช้งานสมบูรณ์จะระบุ VenderID จากข้อมูลของ ID ที่ LogIn", this.Page);
				}
			}
		}

		public void BindData_New()
		{
			// Reads the open rows for the saved vendor and dates, groups them by SANo_ and binds
			// one repeater item per group.
			myRepeater.Visible = true;

			// Needs dateStr and dateStp in dd-MM-yyyy; shorter strings make Substring throw.
			string vDateFilter1 = Session["dateStr"].ToString().Trim().Substring(6) + "-";
			vDateFilter1 += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
			vDateFilter1 += Session["dateStr"].ToString().Trim().Substring(0, 2);

			string vDateFilter2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
			vDateFilter2 += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
			vDateFilter2 += Session["dateStp"].ToString().Trim().Substring(0, 2);

			objConn = new SqlConnection(obj_new.str_con());
			objConn.Open();

			string vCMD = "";
			if (ddlF.SelectedIndex == 0)
			{
				vCMD = "SELECT indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,Invoice_ " +
					"FROM dbo.tb_planing_status " +
					"WHERE VenderID_ = @VenderID AND WorkOn_ = 1 " +
					"AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND  Status_ = 'F2*' " +
					"AND NOT (Status_ Like '%W%') " +
					"AND Invoice_ IS NULL " +
					"GROUP BY indexes_,SANo_,VenderID_,Company_,MRP_Firm_Qty_,Invoice_ " +
					"ORDER BY VenderID_,SANo_";
			}

			SqlCommand objCmd = new SqlCommand(vCMD, objConn);
			objCmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
			objCmd.Parameters.AddWithValue("@DateFrom", vDateFilter1);
			objCmd.Parameters.AddWithValue("@DateTo", vDateFilter2);
			SqlDataReader objData = objCmd.ExecuteReader();

			ArrayList valueAR = new ArrayList();
			// Keeps the first five of the six selected columns, so each row takes exactly five
			// slots in valueAR.
			while (objData.Read())
			{
				valueAR.Add(objData[0]);
				valueAR.Add(objData[1]);
				valueAR.Add(objData[2]);
				valueAR.Add(objData[3]);
				valueAR.Add(objData[4]);
			}
			objData.Close();
			objConn.Close();

			if (valueAR.Count > 0)
			{
				//=========== Create Data =======================
				cntTB = 0;
				valueTB.Clear();

				// Row count, because every row adds five values.
				Int32 vFlag = valueAR.Count / 5;

				Int32 p = 0;
				string vSAKey = valueAR[p + 1].ToString().Trim();

				ArrayList valueTmp = new ArrayList();
				valueTmp.Add(valueAR[p + 1].ToString().Trim());

				//===============================================
				valueTB.Add(valueAR[p].ToString().Trim());
				valueTB.Add(valueAR[p + 1].ToString().Trim());
				valueTB.Add(valueAR[p + 2].ToString().Trim());
				valueTB.Add(valueAR[p + 3].ToString().Trim());
				valueTB.Add(valueAR[p + 4].ToString().Trim());
				//===============================================

				for (Int32 i = 0; i < vFlag; i++)
				{
					// Only a change of SANo_ from the previous row can start a new group; valueTmp
					// then stops a SANo_ from being added twice if it comes back later.
					if (string.Compare(vSAKey, valueAR[p + 1].ToString().Trim()) != 0)
					{
						//เช็คก่อน
						Int32 k = 1;
						for (Int32 j = 0; j < valueTmp.Count; j++)
						{
							if (string.Compare(valueAR[p + 1].ToString().Trim(), valueTmp[j].ToString().Trim()) == 0)
							{
								k = 0;
								break;
							}
						}

						if (k != 0)
						{
							valueTmp.Add(valueAR[p + 1].ToString().Trim());

							//===============================================
							valueTB.Add(valueAR[p].ToString().Trim());
							valueTB.Add(valueAR[p + 1].ToString().Trim());
							valueTB.Add(valueAR[p + 2].ToString().Trim());
							valueTB.Add(valueAR[p + 3].ToString().Trim());
							valueTB.Add(valueAR[p + 4].ToString().Trim());
							//===============================================
						}
						//===============================================

						vSAKey = valueAR[p + 1].ToString().Trim();
					}

					p = p + 5;
				}

				//****** Update Qty ******
				p = 0;
				// Replaces each group's quantity slot (offset 4, then every 5) with the sum over
				// all rows sharing that SANo_, e.g. quantities 2 and 3 become "5".
				double vSumValue = 0;
				Int32 vRunSA = 4;

				for (Int32 i = 0; i < valueTmp.Count; i++)
				{
					for (Int32 j = 0; j < vFlag; j++)
					{
						if (string.Compare(valueTmp[i].ToString().Trim(), valueAR[p + 1].ToString().Trim()) == 0)
						{
							vSumValue += Convert.ToDouble(valueAR[p + 4].ToString().Trim());
							valueTB[vRunSA] = vSumValue.ToString();
						}

						p = p + 5;
					}

					vSumValue = 0;
					p = 0;
					vRunSA = vRunSA + 5;
				}

				//********************************************
				Int32 k2 = 0;
				// Stores the group count and, for group k, its SANo_ under valeSA{k}_0 and its
				// Company_ under valeSA{k}_1.
				Session["numSANo"] = (valueTB.Count / 5);
				//********************************************

				for (Int32 k = 0; k < valueTB.Count / 5; k++)
				{
					Session["valeSA" + k + "_0"] = valueTB[k2 + 1].ToString().Trim();
					Session["valeSA" + k + "_1"] = valueTB[k2 + 3].ToString().Trim();
					k2 = k2 + 5;
				}

				//**************** Repeater ****************
				valueSH.Clear();
				Int32 n = 0;
				for (Int32 i = 0; i < (valueTB.Count / 5); i++)
				{
					valueSH.Add(valueTB[n]);
					n = n + 5;
				}

				myRepeater.DataSource = valueSH;
				myRepeater.DataBind();

				lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";

				//************ Button on ***************
				btnDownload.Visible = true;
				btnUpExcel.Visible = true;
			}
			else
			{
				// No rows: all lists are cleared, the repeater is bound empty and the download and
				// upload controls are hidden.
				lblResultSearch.Text = "พบ " + "0" + " ข้อมูล";

				cntTB = 0;
				valueTB.Clear();
				valueSH.Clear();

				myRepeater.DataSource = valueSH;
				myRepeater.DataBind();

				btnDownload.Visible = false;
				btnUpExcel.Visible = false;
				FileUpload1.Visible = false;
				btnUpload.Visible = false;
			}
		}

		private string DecodeCalendar(Int32 flag, string dat)
		{
			string retvalue = "";
			// Splits on the first two dashes: flag 0 returns the part after the second dash, 1 the
			// middle part, any other value the part before the first.
			Int32 i1 = dat.IndexOf("-", 0);
			Int32 i2 = dat.IndexOf("-", i1 + 1);

			if (flag == 0)
				retvalue = dat.Substring(i2 + 1).Trim();
			else if (flag == 1)
				retvalue = dat.Substring(i1 + 1, i2 - (i1 + 1)).Trim();
			else
				retvalue = dat.Substring(0, i1).Trim();

			return retvalue;
		}

		private Int32 CheckCalandar_FromTxtbox(string txtFrm, string txtTo)
		{
			Int32 retvalue = 1;

			Int32 vYF = 0;
			Int32 vYT = 0;

			// Returns 0 only when the start date is later than the end date, comparing year, then
			// month, then day. It weights the character codes at fixed positions, so both strings
			// must be dd-MM-yyyy and at least 10 characters long. Equal dates return 1.
			vYF = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + txtFrm[9];
			vYT = (txtTo[6] * 1000) + (txtTo[7] * 100) + (txtTo[8] * 10) + txtTo[9];

			if (vYF > vYT)
			{
				retvalue = 0;
			}
			else if (vYF < vYT)
			{
				retvalue = 1;
			}
			else
			{
				vYF = (txtFrm[3] * 10) + txtFrm[4];
				vYT = (txtTo[3] * 10) + txtTo[4];

				if (vYF > vYT)
				{
					retvalue = 0;
				}
				else if (vYF < vYT)
				{
					retvalue = 1;
				}
				else
				{
					vYF = (txtFrm[0] * 10) + txtFrm[1];
					vYT = (txtTo[0] * 10) + txtTo[1];

					if (vYF > vYT)
					{
						retvalue = 0;
					}
					else if (vYF < vYT)
					{
						retvalue = 1;
					}
				}
			}

			return retvalue;
		}

		private Int32 CheckSysDate_FromTxtbox(string txtFrm)
		{
			string vDateCurr = DateTime.Now.ToString("dd-MM-yyyy");
			Int32 retvalue = 1;

			Int32 vYF = 0;
			Int32 vYT = 0;

			// Returns 0 when the start's year, or its month in the current year, is earlier than
			// today's; the day is not compared, so any day of the current month passes.
			vYF = (txtFrm[6] * 1000) + (txtFrm[7] * 100) + (txtFrm[8] * 10) + txtFrm[9];
			vYT = (vDateCurr[6] * 1000) + (vDateCurr[7] * 100) + (vDateCurr[8] * 10) + vDateCurr[9];

			if (vYF > vYT)
			{
				retvalue = 1;
			}
			else if (vYF < vYT)
			{
				retvalue = 0;
			}
			else
			{
				vYF = (txtFrm[3] * 10) + txtFrm[4];
				vYT = (vDateCurr[3] * 10) + vDateCurr[4];

				if (vYF >= vYT)
				{
					retvalue = 1;
				}
				else if (vYF < vYT)
				{
					retvalue = 0;
				}
			}

			return retvalue;
		}

		private void ClearRepeater()
		{
			// Empties the result label and lists and hides the repeater without rebinding it.
			lblResultSearch.Text = "";

			cntTB = 0;
			valueTB.Clear();
			valueSH.Clear();

			myRepeater.Visible = false;
		}

		protected static string Text_Qty(string data)
		{
			string retvalue = "";

			// Inserts thousands separators into the integer part and keeps any fraction as it is:
			// "1234567.50" becomes "1,234,567.50".
			if (data.IndexOf(".", 0) != -1)
			{
				retvalue = data.Substring(0, data.IndexOf(".", 0));
			}
			else
			{
				retvalue = data;
			}

			Int32 n = 0;
			Char[] r = retvalue.ToCharArray();
			string newData = "";

			// Builds the digits in reverse with a comma after every third one, except after the
			// leading digit ("7654321" gives "765,432,1"); the next loop reverses it back to
			// "1,234,567".
			for (Int32 k = retvalue.Length - 1; k >= 0; k--)
			{
				n++;
				newData += r[k].ToString();
				if (k != 0 && ((n % 3) == 0))
				{
					newData += ",";
				}
			}

			retvalue = "";
			for (Int32 k = newData.Length - 1; k >= 0; k--)
			{
				retvalue += newData[k].ToString();
			}

			if (data.IndexOf(".", 0) != -1)
			{
				data = retvalue + data.Substring(data.IndexOf(".", 0));
			}
			else
			{
				data = retvalue;
			}

			return data;
		}

		protected void btnUpload_Click(object sender, EventArgs e)
		{
			// Clears rows left over from an earlier bind before the new file is read.
			GridView1.DataSource = null;
			GridView1.DataBind();

			if (FileUpload1.HasFile)
			{
				ArrayList valueError = new ArrayList();

				try
				{
					string FileType = Path.GetExtension(FileUpload1.FileName);
					if (FileType == ".xlsx")
					{
						Int32 vCheckD = SetData_Prepare();

						if (vCheckD != 0)//Select
						{
							ExcelPackage package = new ExcelPackage(this.FileUpload1.FileContent);

							GridView1.DataSource = ExcelPackageExtensions.ToDataTable(package);
							GridView1.DataBind();

							// The sheet must have exactly as many rows as the database snapshot;
							// otherwise nothing is updated and an alert is shown.
							if (GridView1.Rows.Count == (valueBF.Count / cellFirm))
							{
								rfc = obj_new.SAPConnect(rfc);
								objConn = new SqlConnection(obj_new.str_con());
								objConn.Open();

								for (Int32 i = 0; i < GridView1.Rows.Count; i++)
								{
									for (Int32 j = 0; j < cellFirm; j++)
									{
										// Columns are checked from left to right, so the invoice
										// column is reached only after columns 0–18 have all
										// matched.
										if (j == 19)
										{
											// GridView renders an empty cell as "&nbsp;"; an empty
											// invoice counts as an error for that row.
											if ((string.Compare(GridView1.Rows[i].Cells[j].Text.Trim(), "&nbsp;") != 0))
											{
												//Update SAP
												Int32 vFlag = Update_SAP(i * cellFirm);
												if (vFlag == 0)
												{
													valueError.Add(i * cellFirm);
													j = cellFirm;
												}
											}
											else
											{
												valueError.Add(i * cellFirm);
												j = cellFirm;
											}
										}
										else
										{
											if ((string.Compare(GridView1.Rows[i].Cells[j].Text.Trim(), "&nbsp;") != 0))
											{
												// Cells are HTML-decoded before comparison because
												// the grid encodes their text. Setting j to cellFirm
												// ends the row, so each row adds at most one error
												// entry.
												if ((string.Compare(HttpUtility.HtmlDecode(GridView1.Rows[i].Cells[j].Text.Trim()), valueBF[(i * cellFirm) + j].ToString().Trim())) != 0)
												{
													valueError.Add(i * cellFirm);
													j = cellFirm;
												}
											}
											else
											{
												// An empty sheet cell matches only an empty database
												// value.
												if (!string.IsNullOrEmpty(valueBF[(i * cellFirm) + j].ToString().Trim()))
												{
													valueError.Add(i * cellFirm);
													j = cellFirm;
												}
											}
										}
									}
								}
								objConn.Close();
							}
							else
							{
								ShowMessage("error ไม่สามารถอัพโหลดไฟล์ได้ เนื่องจากจำนวนแถวของข้อมูลไม่ตรงกัน", this.Page);
							}
						}

						// The alert gives only the number of failed rows, not which rows they are.
						if (valueError.Count > 0)
						{
							string msgError = "Error มีจำนวน " + valueError.Count.ToString() + " รายการนี้ภายใต้รายการที่ระบบแสดง ที่ไม่สามารถทำรายการได้";
							ShowMessage(msgError, this.Page);
						}

						BindData_New();
					}
					else
					{
						ShowMessage("ชนิดไฟล์ที่อัพโหลดต้องเป็น Excel เวอร์ชั่น 2007 ขึ้นไป", this.Page);
					}
				}
				catch
				{
					ShowMessage("อัพโหลดไฟล์ไม่สำเร็จ โปรดลองใหม่อีกครั้ง", this.Page);
				}
			}
			else
			{
				ShowMessage("คลิกปุ่ม Browse เพื่อเลือกไฟล์อัพโหลดยืนยัน", this.Page);
			}
		}

		private Int32 SetData_Prepare()
		{
			Int32 retvalue = 0;

			// Reloads the same rows and column order as the download into valueBF, cellFirm values
			// per row, and shows the upload controls only if rows exist.
			valueBF.Clear();

			string vDateFilter1 = Session["dateStr"].ToString().Trim().Substring(6) + "-";
			vDateFilter1 += Session["dateStr"].ToString().Trim().Substring(3, 2) + "-";
			vDateFilter1 += Session["dateStr"].ToString().Trim().Substring(0, 2);

			string vDateFilter2 = Session["dateStp"].ToString().Trim().Substring(6) + "-";
			vDateFilter2 += Session["dateStp"].ToString().Trim().Substring(3, 2) + "-";
			vDateFilter2 += Session["dateStp"].ToString().Trim().Substring(0, 2);

			objConn = new SqlConnection(obj_new.str_con());
			objConn.Open();

			string vCMD = "SELECT indexes_ AS FileNo_," +
						"VenderID_," +
						"SANo_," +
						"Item_," +
						"Sequence_," +
						 "Location_," +
						 "Plant_," +
						 "ArticleMat_," +
						 "MatNo_," +
						 "Description_," +
						 "MRP_Firm_Time_," +
						"MRP_Firm_Date_," +
						"MRP_Firm_Qty_," +
						"MRP_Firm_Unit_," +
						"Vender_Firm_Time_," +
						"Vender_Firm_Date_," +
						"Vender_Firm_Qty_," +
						  "MRP_Control_," +
						 "MRP_Name_," +
						 "Invoice_" +
						 " FROM dbo.tb_planing_status " +
						 "WHERE VenderID_ = @VenderID " +
						 "AND WorkOn_ = 1 " +
						 "AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) AND  Status_ = 'F2*' " +
						 "AND NOT (Status_ Like '%W%') " +
						 "AND Invoice_ IS NULL " +
						 "GROUP BY indexes_," +
						 "VenderID_," +
						 "SANo_," +
						 "Item_," +
						 "Sequence_," +
							"Location_," +
							 "Plant_," +
							 "ArticleMat_," +
							 "MatNo_," +
							 "Description_," +
							 "MRP_Firm_Time_," +
						 "MRP_Firm_Date_," +
						 "MRP_Firm_Qty_," +
						 "MRP_Firm_Unit_," +
						 "Vender_Firm_Time_," +
						 "Vender_Firm_Date_," +
						 "Vender_Firm_Qty_," +
						 "MRP_Control_," +
						 "MRP_Name_," +
						 "Invoice_ " +
						 "ORDER BY VenderID_,SANo_";

			objCmd = new SqlCommand(vCMD, objConn);
			objCmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString().Trim());
			objCmd.Parameters.AddWithValue("@DateFrom", vDateFilter1);
			objCmd.Parameters.AddWithValue("@DateTo", vDateFilter2);
			SqlDataReader objData = objCmd.ExecuteReader();

			// Relies on the SELECT returning exactly cellFirm columns; a different count would
			// shift every later row in valueBF.
			while (objData.Read())
			{
				for (Int32 i = 0; i < cellFirm; i++)
				{
					valueBF.Add(objData[i]);
				}
			}
			objData.Close();
			objConn.Close();

			// Returns 1 when there is at least one row, else 0, which makes the caller skip the
			// sheet.
			if (valueBF.Count > 0)
			{
				FileUpload1.Visible = true;
				btnUpload.Visible = true;

				retvalue = 1;
			}
			else
			{
				FileUpload1.Visible = false;
				btnUpload.Visible = false;
				ShowMessage("ไม่มีรายการใดให้ Vender Confirm", this.Page);
			}

			return retvalue;
		}

		private Int32 Update_SAP(Int32 index)
		{
			Int32 retvalue = 0;

			Int32 vFlag = 1;

			Int32 n = 0;

			try
			{
				// index is row * cellFirm, so this recovers the grid row, and vCell points at the
				// invoice column.
				Int32 vRow = index / cellFirm;
				Int32 vCell = cellFirm - 1;
				string vData = HttpUtility.HtmlDecode(GridView1.Rows[vRow].Cells[vCell].Text.Trim());

				if (!string.IsNullOrEmpty(vData))
				{
					// valueBF[index] is the row's FileNo_ (indexes_), used to find the row's
					// SAKey_.
					string vflag = valueBF[index].ToString().Trim();

					string vCMD = "SELECT SAKey_ " +
						"FROM dbo.tb_planing_status " +
						"WHERE indexes_ = @Index";

					SqlCommand objCmd2 = new SqlCommand(vCMD, objConn);
					objCmd2.Parameters.AddWithValue("@Index", vflag);
					SqlDataReader objData2 = objCmd2.ExecuteReader();

					ArrayList valueAR2 = new ArrayList();
					while (objData2.Read())
					{
						valueAR2.Add(objData2[0]);
					}
					objData2.Close();

					// With no matching indexes_, nothing is written and 0 is returned. With
					// several matches, the first SAKey_ read is the one used.
					if (valueAR2.Count > 0)
					{
						vCMD = "UPDATE dbo.tb_planing_status " +
							"SET Invoice_ = @Invoice  " +
							"WHERE indexes_ = @Index";

						SqlDataAdapter sda1 = new SqlDataAdapter();
						sda1.UpdateCommand = new SqlCommand(vCMD, objConn);
						sda1.UpdateCommand.Parameters.AddWithValue("@Invoice", vData);
						sda1.UpdateCommand.Parameters.AddWithValue("@Index", vflag);
						sda1.UpdateCommand.ExecuteNonQuery();

						// The same invoice is then written to every tb_planing_plan row with that
						// SAKey; the two updates run as separate commands.
						vCMD = "UPDATE dbo.tb_planing_plan " +
							"SET Invoice = @Invoice " +
							"WHERE SAKey = @SAKey";

						SqlDataAdapter sda2 = new SqlDataAdapter();
						sda2.UpdateCommand = new SqlCommand(vCMD, objConn);
						sda2.UpdateCommand.Parameters.AddWithValue("@Invoice", vData);
						sda2.UpdateCommand.Parameters.AddWithValue("@SAKey", valueAR2[0].ToString().Trim());
						sda2.UpdateCommand.ExecuteNonQuery();

						retvalue = 1;
					}
					else
					{
						retvalue = 0;
					}
				}
				else
				{
					retvalue = 0;
				}
			}
			catch
			{
				// Any database or grid error is reported to the caller only as 0, and the caller
				// counts that row as failed.
				retvalue = 0;
			}

			return retvalue;
		}


		//================================================================
	}
}
