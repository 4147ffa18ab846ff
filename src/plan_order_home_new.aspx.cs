/*
 * Lets a logged-in vendor pick an event and a date range, stores that search in session keys, and
 * lists the distinct SA, item and company rows found for its own vendor id. Page_Load fills the
 * event list on the first request and checks the login session, sending anyone else to
 * Default.aspx. btnSearch_Click checks the dates, widens them for F1, writes the search keys and
 * then calls BindData_New, which reads those keys back to build and run the query. The rows found
 * are also copied into numbered session keys for the pages the repeater links to.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;

namespace edicenter
{
	/// <summary>
	/// The vendor's plan home: searches its own plans of one event (F1 by the month of the start
	/// date, F2 / F2* by the date range) and lists the SA items with links to plan_order.aspx and,
	/// for firm plans, plan_vender_label.aspx. Sets the session keys those pages read.
	/// </summary>
	public partial class plan_order_home_new : System.Web.UI.Page
	{
		/// <summary>
		/// Supplies the connection string to BindData_New through str_con.
		/// </summary>
		Function obj_new = new Function();
		/// <summary>
		/// Today's date as dd-MM-yyyy, taken when the page object is created; it is the default for
		/// both date boxes.
		/// </summary>
		private string DateSearch = DateTime.Now.ToString("dd-MM-yyyy");
		/// <summary>
		/// BindData_New sets this to true for every event except F1; it starts false on each
		/// request because each request gets a new page object.
		/// </summary>
		public bool showLabel = false;

		protected void Page_Load(object sender, EventArgs e)
		{
			Session["session_flow"] = "plan_order_home_new";

			// An empty drop-down is taken to mean the first request. The three events are added in
			// the order btnSearch_Click relies on: index 0 is F1, 1 is F2 and 2 is F2*.
			if (string.IsNullOrEmpty(ddlF.Text))
			{
				ddlF.Items.Add("MP Forecast");
				ddlF.Items.Add("MP Firm");
				ddlF.Items.Add("Vender Firm");
				txtSearchDate.Text = DateSearch;
				txtSearchDateLast.Text = DateSearch;
			}

			try
			{
				// Reading USNAME throws when the key is missing, and the catch then redirects.
				// Only level 0 with type P stays on the page.
				string vFlagIndex = Session["USNAME"].ToString();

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

		public static void ShowMessage(string MessageText, Page MyPage)
		{
			// Escaping the quotes keeps the message from ending the JavaScript string literal
			// early.
			MyPage.ClientScript.RegisterStartupScript(MyPage.GetType(),
			"MessageBox",
			"alert('" + MessageText.Replace("'", "\\'") + "');",
			true);
		}

		protected void btnSearch_Click(object sender, EventArgs e)
		{
			try
			{
				// ParseExact throws on text that is not exactly dd-MM-yyyy, such as day 31 in a
				// 30-day month, and the general catch below then shows the date alert.
				DateTime dFrom = DateTime.ParseExact(txtSearchDate.Text.Trim(), "dd-MM-yyyy", null);
				DateTime dTo = DateTime.ParseExact(txtSearchDateLast.Text.Trim(), "dd-MM-yyyy", null);

				if (ddlF.SelectedIndex == 0)
				{
					Session["event_f"] = "F1";
					// F1 ignores the chosen end date and covers the whole month of the start. For
					// example, a start on the 15th of a 30-day month gives the 1st to the 30th.
					dFrom = new DateTime(dFrom.Year, dFrom.Month, 1);
					dTo = dFrom.AddMonths(1).AddDays(-1);
				}
				else if (ddlF.SelectedIndex == 1)
				{
					Session["event_f"] = "F2";
				}
				else
				{
					Session["event_f"] = "F2*";
				}

				// Only F2 and F2* can fail this check, because the F1 range always ends after it
				// starts.
				if (dFrom > dTo)
				{
					ShowMessage("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", this.Page);
					return;
				}

				Session["dateStr"] = dFrom.ToString("dd-MM-yyyy");
				Session["dateStp"] = dTo.ToString("dd-MM-yyyy");
				Session["selectMonthYear"] = dFrom.ToString("yyyy-MM");
				// ULogin is left-padded with zeros to 10 characters, the form the query compares
				// with the vendor column.
				Session["id_vender"] = Session["ULogin"].ToString().Trim().PadLeft(10, '0');
				Session["selectSA"] = "";
				Session["CheckMP_Confirm"] = "1";
				Session["Revise_vender"] = "1";
				Session["PagePlanUpload_item"] = "1";

				BindData_New();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// A thread abort is passed on instead of being reported as a bad date.
				throw;
			}
			catch
			{
				ShowMessage("โปรดใส่ข้อมูลวันเดือนปีให้ถูกต้อง", this.Page);
			}
		}

		public void BindData_New()
		{
			string vCMD = "";
			// F1 reads the plan table by its Date column. The other events read the status table
			// by firm date and also match the exact event in @Status.
			if (Session["event_f"] == "F1")
			{
				vCMD = "SELECT SANo AS SANo_,Item AS Item_,Company AS Company_ FROM dbo.tb_planing_plan " +
					"WHERE Vender = @VenderID AND WorkOn = 1 AND (Date BETWEEN @DateFrom AND @DateTo) " +
					"AND (StatusAck Like '%F1*%' OR StatusAck Like '%FC%') AND NOT (StatusAck Like '%W%') AND (F0 IS NULL OR F0 <> 1) " +
					"GROUP BY SANo,Item,Company ORDER BY SANo,Item";
			}
			else
			{
				vCMD = "SELECT SANo_,Item_,Company_ FROM dbo.tb_planing_status " +
					"WHERE VenderID_ = @VenderID AND WorkOn_ = 1 AND (MRP_Firm_Date_ BETWEEN @DateFrom AND @DateTo) " +
					"AND (Status_ = @Status OR Status_ Like '%FC%') AND NOT (Status_ Like '%W%') " +
					"GROUP BY SANo_,Item_,Company_ ORDER BY SANo_,Item_";
				showLabel = true;
			}

			// The stored dd-MM-yyyy dates are rearranged into yyyy-MM-dd for the BETWEEN filter.
			string vDateFilter1 = Session["dateStr"].ToString().Substring(6) + "-" + Session["dateStr"].ToString().Substring(3, 2) + "-" + Session["dateStr"].ToString().Substring(0, 2);
			string vDateFilter2 = Session["dateStp"].ToString().Substring(6) + "-" + Session["dateStp"].ToString().Substring(3, 2) + "-" + Session["dateStp"].ToString().Substring(0, 2);

			DataTable dt = new DataTable();
			using (SqlConnection conn = new SqlConnection(obj_new.str_con()))
			using (SqlCommand cmd = new SqlCommand(vCMD, conn))
			{
				cmd.Parameters.AddWithValue("@VenderID", Session["id_vender"].ToString());
				cmd.Parameters.AddWithValue("@DateFrom", vDateFilter1);
				cmd.Parameters.AddWithValue("@DateTo", vDateFilter2);
				// @Status is added for both queries, but only the status-table query uses it.
				cmd.Parameters.AddWithValue("@Status", Session["event_f"].ToString());
				new SqlDataAdapter(cmd).Fill(dt);
			}

			// valeSA{k}_0 and _1 hold the SANo and company of each row. Keys left over from an
			// earlier, longer result are not removed, so numSANo is what bounds them.
			Session["numSANo"] = dt.Rows.Count;
			for (int k = 0; k < dt.Rows.Count; k++)
			{
				Session["valeSA" + k + "_0"] = dt.Rows[k]["SANo_"].ToString().Trim();
				Session["valeSA" + k + "_1"] = dt.Rows[k]["Company_"].ToString().Trim();
			}
			// Empty when the search finds nothing.
			Session["lblCompany"] = dt.Rows.Count > 0 ? dt.Rows[0]["Company_"].ToString().Trim() : "";

			myRepeater.DataSource = dt;
			myRepeater.DataBind();

			lblResultSearch.Text = "พบ " + myRepeater.Items.Count + " ข้อมูล";
		}
	}
}
