/*
 * Exercises the plan, invoice and delivery report pages through planner, vendor and anonymous
 * browser sessions. Plan, Firm and Round insert forecast lines, firm lines and label-send rows,
 * tagged so a report row can be identified by its sequence or vendor. Rows named a, i, m, v or d
 * are meant to be found, while x and y rows sit just outside a filter. Table, Column and Options
 * scrape the rendered HTML: the report viewer's table, chart points and drop-down lists. Within a
 * test, later posts name only the fields they change and rely on the page keeping the rest.
 */
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>Plan, invoice and delivery reports (report_plan_*, report_invoice_*, DeliveryReport).</summary>
[Collection("site")]
public class ReportTests
{
    /// <summary>
    /// Asserted when the start date lies after the end date, as an alert on the plan and invoice
    /// pages and as a label on the delivery overview.
    /// </summary>
    const string DateOrder = "คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา";
    /// <summary>
    /// Asserted when a planner search is posted with the plant cleared.
    /// </summary>
    const string NeedMrpPlant = "คุณต้องใส่รหัส MRP และ Plant";
    /// <summary>
    /// Asserted when a date is empty or written without leading zeros.
    /// </summary>
    const string BadDate = "โปรดใส่ข้อมูลวันเดือนปีให้ถูกต้อง";

    /// <summary>A forecast line (tb_planing_plan); seq names the row in the report.</summary>
    static void Plan(string seq, string vender, string mrp, string plant, string date, string status = "F1", int workOn = 1) =>
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SANo, Item, Sequence, Vender, Company, Plant, MRPControl, MRPName, MatNo, Description, Date, Qty, Unit, StatusAck, WorkOn) " +
                        "VALUES ('5500017000', '00010', @p0, @p1, 'Co' + @p1, @p2, @p3, 'MRP name', 'MAT' + @p1, 'desc', @p4, 10, 'PC', @p5, @p6)",
                seq, vender, plant, mrp, date, status, workOn);

    /// <summary>A firm line (tb_planing_status); seq names the row in the report.</summary>
    static void Firm(string seq, string vender, string mrp, string plant, string date, string status, string invoice = null, int workOn = 1) =>
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_status (SANo_, Item_, Sequence_, VenderID_, Company_, Plant_, DocType_, MRP_Control_, MRP_Name_, MatNo_, Description_, " +
                        "MRP_Firm_Date_, MRP_Firm_Time_, MRP_Firm_Qty_, MRP_Firm_Unit_, Vender_Firm_Date_, Vender_Firm_Qty_, Status_, Invoice_, WorkOn_) " +
                        "VALUES ('5500017000', '00010', @p0, @p1, 'Co' + @p1, @p2, 'LPA', @p3, 'MRP name', 'MAT' + @p1, 'desc', @p4, '08:00:00', '100.000', 'PC', @p4, '90.000', @p5, @p6, @p7)",
                seq, vender, plant, mrp, date, status, invoice, workOn);

    /// <summary>A label send in a plant's round table.</summary>
    static void Round(string table, string vender, string mrpUser, string workdate, string sa = "5500017000") =>
        Db.Exec(Db.Edi, $"INSERT INTO tb_mrp_sendshiplabel_vender_round_{table} (vender_id, date, time, mrp_user, eventF, sa_no, workdate) VALUES (@p0, '01-01-2016', '08:00:00', @p1, 'F2', @p3, @p2)",
                vender, mrpUser, workdate, sa);

    /// <summary>The rows (cells by column) of the first table of the ReportViewer or Chart, header row left out.</summary>
    static List<List<string>> Table(Browser b, string kind)
    {
        // The non-greedy match ends at the first closing table tag, so only the first table whose
        // attributes begin with kind is read. With no match the value is empty, and the result has
        // no rows.
        var t = Regex.Match(b.Html, "<table " + kind + ".*?</table>", RegexOptions.Singleline);
        // Each row becomes a list of cell texts, and cells are matched only as bare td or th tags
        // without attributes. Inner tags are replaced by line breaks, which is why a chart tooltip
        // cell reads as percent, newline, label.
        return Regex.Matches(t.Value, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline)
            .Select(r => Regex.Matches(r.Groups[1].Value, "<t[hd]>(.*?)</t[hd]>", RegexOptions.Singleline)
                .Select(c => HttpUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]+>", "\n"))).ToList()).ToList();
    }

    /// <summary>One column of the report the viewer shows (empty when none).</summary>
    static List<string> Column(Browser b, string field)
    {
        // The first scraped row is treated as the header naming the columns; the rest are data.
        var rows = Table(b, "data-dataset");
        // The field's header position picks the cell of each data row, and a field missing from
        // the header gives index -1, which throws. A page without a table gives an empty list,
        // which Assert.Empty relies on after a refused search.
        return rows.Count == 0 ? [] : rows.Skip(1).Select(r => r[rows[0].IndexOf(field)]).ToList();
    }

    /// <summary>
    /// The id only has to end the select's id attribute, so prefixed server-control ids match.
    /// Option texts are HTML-decoded before comparing.
    /// </summary>
    static List<string> Options(Browser b, string id) =>
        Regex.Matches(Regex.Match(b.Html, "<select[^>]*id=\"[^\"]*" + id + "\".*?</select>", RegexOptions.Singleline).Value, "<option[^>]*>([^<]*)</option>")
             .Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();

    [Fact]
    public void PlanReportForPlannersShowsExactlyTheFilteredPlans()
    {
        Plan("a1", "0000017101", "R71", "1002", "2017-03-02");
        // F1* counts as forecast too, and the window's last day is included.
        Plan("a2", "0000017102", "R71", "1002", "2017-10-31", "F1*");
        Plan("x1", "0000017101", "R71", "1002", "2017-11-01");
        Plan("x2", "0000017101", "R71", "1002", "2017-02-28");
        // F1FC and F1W are left out of the forecast report even inside the window, as is a WorkOn
        // 0 line.
        Plan("x3", "0000017101", "R71", "1002", "2017-04-01", "F1FC");
        Plan("x4", "0000017101", "R71", "1002", "2017-04-01", "F1W");
        Plan("x5", "0000017101", "R71", "1002", "2017-04-01", workOn: 0);
        Plan("x6", "0000017101", "R72", "1002", "2017-04-01");
        Plan("x7", "0000017101", "R71", "1003", "2017-04-01");
        // m1 is the planner's MP Firm row and m2 belongs to another controller, so it shows only
        // in the store report. v1 has the F2* status that Vender Firm reads.
        Firm("m1", "0000017101", "R71", "1002", "2017-05-03", "F2");
        Firm("m2", "0000017102", "R73", "1002", "2017-05-10", "F2");
        Firm("v1", "0000017101", "R71", "1002", "2017-05-04", "F2*");
        Firm("y1", "0000017101", "R71", "1002", "2017-06-01", "F2");
        Firm("y2", "0000017101", "R71", "1003", "2017-05-05", "F2");
        Firm("y3", "0000017101", "R71", "1002", "2017-05-06", "F2", workOn: 0);
        var b = Seed.LoggedIn("rp17plan", "3");
        Assert.Contains("href='report_plan_mrp.aspx'", b.Html);
        b.Get("report_plan_mrp.aspx");

        // Forecast: any start day of March gives 01-03 to the end of October.
        b.Post("btnSearch", new() { ["txtMrpControl"] = "R71", ["txtPlant"] = "1002", ["_dateFrm"] = "15-03-2017", ["_dateTo"] = "15-03-2017" });
        Assert.Equal(["a1", "a2"], Column(b, "Sequence"));
        // MRP R71 and plant 1002 still apply from the last post. The vendor is typed without
        // leading zeros and still matches 0000017102.
        b.Post("btnSearch", new() { ["txtVender"] = "17102", ["_dateFrm"] = "01-03-2017", ["_dateTo"] = "31-10-2017" });
        Assert.Equal(["a2"], Column(b, "Sequence"));

        // The vendor filter is cleared before switching to the firm events, and a one-month window
        // is used because firm searches across months are refused below.
        b.Post("btnSearch", new() { ["txtVender"] = "", ["ddlF"] = "MP Firm", ["_dateFrm"] = "01-05-2017", ["_dateTo"] = "31-05-2017" });
        Assert.Equal(["m1"], Column(b, "Sequence_"));
        b.Post("btnSearch", new() { ["ddlF"] = "Vender Firm", ["_dateFrm"] = "01-05-2017", ["_dateTo"] = "31-05-2017" });
        Assert.Equal(["v1"], Column(b, "Sequence_"));
        // Vender Firm shows the vendor's quantity of 90.000, not the MRP firm quantity of 100.000.
        Assert.Equal(["90.000"], Column(b, "Vender_Firm_Qty_"));

        // Store report: plant only, MP Firm only, any MRP or vendor.
        b.Post("btnSearch", new() { ["txtMrpControl"] = "", ["ddlF"] = "MP Firm", ["_dateFrm"] = "01-05-2017", ["_dateTo"] = "31-05-2017" });
        // An empty controller with a plant gives every controller's MP Firm rows for that plant,
        // here m1 and m2.
        Assert.Equal(["m1", "m2"], Column(b, "Sequence_"));
        b.Post("btnSearch", new() { ["ddlF"] = "Vender Firm", ["_dateFrm"] = "01-05-2017", ["_dateTo"] = "31-05-2017" });
        Assert.Equal(["คุณต้องเลือกเฉพาะ MP Firm"], b.Alerts());
        // A refused search shows no report table.
        Assert.Empty(Column(b, "Sequence_"));

        b.Post("btnSearch", new() { ["txtPlant"] = "", ["ddlF"] = "MP Firm", ["_dateFrm"] = "01-05-2017", ["_dateTo"] = "31-05-2017" });
        Assert.Equal([NeedMrpPlant], b.Alerts());
        // Controller and plant are restored so the next refusal comes from a window spanning two
        // months.
        b.Post("btnSearch", new() { ["txtMrpControl"] = "R71", ["txtPlant"] = "1002", ["_dateFrm"] = "01-05-2017", ["_dateTo"] = "01-06-2017" });
        Assert.Equal(["อนุญาตให้เลือกโหลด MP Firm โดยต้องไม่เลือกโหลดข้ามเดือนกัน"], b.Alerts());
        b.Post("btnSearch", new() { ["_dateFrm"] = "10-05-2017", ["_dateTo"] = "01-05-2017" });
        Assert.Equal([DateOrder], b.Alerts());
        // slip: a date left empty answered HTTP 500
        b.Post("btnSearch", new() { ["_dateFrm"] = "", ["_dateTo"] = "31-05-2017" });
        // An empty start date gets an alert instead of an error page.
        Assert.Equal([BadDate], b.Alerts());
    }

    [Fact]
    public void VendorPlanReportsShowOnlyTheirOwnPlans()
    {
        // a1 and a2 differ in controller and plant but share the vendor; x rows belong to another
        // vendor.
        Plan("a1", "0000017111", "R75", "1001", "2017-03-01");
        Plan("a2", "0000017111", "R76", "1005", "2017-10-20");
        Plan("x1", "0000017112", "R75", "1001", "2017-03-01");
        Firm("m1", "0000017111", "R75", "1001", "2017-05-03", "F2");
        Firm("v1", "0000017111", "R75", "1001", "2017-05-04", "F2*");
        Firm("x2", "0000017112", "R75", "1001", "2017-05-03", "F2");
        var b = Seed.VendorLoggedIn("0000017111");
        Assert.Contains("href='report_plan_vender.aspx'", b.Html);
        b.Get("report_plan_vender.aspx");

        // Forecast window from the first of the start month to the last day of the seventh month
        // after it.
        b.Post("btnSearch", new() { ["txtSearchDate"] = "01-03-2017", ["txtSearchDateLast"] = "31-10-2017" });
        Assert.Equal(["a1", "a2"], Column(b, "Sequence"));
        b.Post("btnSearch", new() { ["ddlF"] = "MP Firm", ["txtSearchDate"] = "01-05-2017", ["txtSearchDateLast"] = "31-05-2017" });
        Assert.Equal(["m1"], Column(b, "Sequence_"));
        b.Post("btnSearch", new() { ["ddlF"] = "Vender Firm", ["txtSearchDate"] = "01-05-2017", ["txtSearchDateLast"] = "31-05-2017" });
        Assert.Equal(["v1"], Column(b, "Sequence_"));

        // A window stopping one month short is refused, and no table is shown.
        b.Post("btnSearch", new() { ["ddlF"] = "MP Forecast", ["txtSearchDate"] = "01-03-2017", ["txtSearchDateLast"] = "30-09-2017" });
        Assert.Equal(["อนุญาตให้โหลด Forecast วันแรกของเดือนปัจจุบันบวกอีก 7 เดือนล่วงหน้า"], b.Alerts());
        Assert.Empty(Column(b, "Sequence"));
        b.Post("btnSearch", new() { ["ddlF"] = "Vender Firm", ["txtSearchDate"] = "01-05-2017", ["txtSearchDateLast"] = "01-06-2017" });
        Assert.Equal(["อนุญาตให้เลือกโหลด Vender Firm โดยต้องไม่เลือกโหลดข้ามเดือนกัน"], b.Alerts());
    }

    [Fact]
    public void VendorForecastFromMidMonthStartsOnTheFirst()
    {
        Plan("a1", "0000017115", "R75", "1001", "2017-03-02");
        Plan("a2", "0000017115", "R75", "1001", "2017-03-20");
        var b = Seed.VendorLoggedIn("0000017115");
        b.Get("report_plan_vender.aspx");
        // A mid-month start still shows the line dated earlier that month, because the forecast
        // search begins on the first.
        b.Post("btnSearch", new() { ["txtSearchDate"] = "15-03-2017", ["txtSearchDateLast"] = "31-10-2017" });
        Assert.Equal(["a1", "a2"], Column(b, "Sequence"));
    }

    [Fact]
    public void InvoiceReportsForPlannersAndVendors()
    {
        // i rows carry F2* and an invoice number inside July. x rows lack an invoice, have status
        // F2, fall in August or have WorkOn 0. i3 belongs to another controller and shows only for
        // the vendor.
        Firm("i1", "0000017121", "R74", "1004", "2017-07-03", "F2*", "INV1");
        Firm("i2", "0000017122", "R74", "1004", "2017-07-20", "F2*", "INV2");
        Firm("i3", "0000017121", "R77", "1004", "2017-07-05", "F2*", "INV3");
        Firm("x1", "0000017121", "R74", "1004", "2017-07-04", "F2*");
        Firm("x2", "0000017121", "R74", "1004", "2017-07-04", "F2", "INV4");
        Firm("x3", "0000017121", "R74", "1004", "2017-08-01", "F2*", "INV5");
        Firm("x4", "0000017121", "R74", "1004", "2017-07-04", "F2*", "INV6", workOn: 0);
        // A role 2 login also reaches the planner invoice report.
        var b = Seed.LoggedIn("rp17inv", "2");
        Assert.Contains("href='report_invoice_mrp.aspx'", b.Html);
        b.Get("report_invoice_mrp.aspx");
        b.Post("btnSearch", new() { ["txtMrpControl"] = "R74", ["txtPlant"] = "1004", ["_dateFrm"] = "01-07-2017", ["_dateTo"] = "31-07-2017" });
        Assert.Equal(["i1", "i2"], Column(b, "Sequence_"));
        Assert.Equal(["INV1", "INV2"], Column(b, "Invoice_"));
        // The vendor number without leading zeros narrows the list to i2.
        b.Post("btnSearch", new() { ["txtVender"] = "17122", ["_dateFrm"] = "01-07-2017", ["_dateTo"] = "31-07-2017" });
        Assert.Equal(["i2"], Column(b, "Sequence_"));
        b.Post("btnSearch", new() { ["txtPlant"] = "", ["_dateFrm"] = "01-07-2017", ["_dateTo"] = "31-07-2017" });
        Assert.Equal([NeedMrpPlant], b.Alerts());
        // A refused search leaves no table behind.
        Assert.Empty(Column(b, "Sequence_"));
        b.Post("btnSearch", new() { ["txtPlant"] = "1004", ["_dateFrm"] = "01-07-2017", ["_dateTo"] = "01-08-2017" });
        Assert.Equal(["อนุญาตให้เลือกโหลด Invoice Complete โดยต้องไม่เลือกโหลดข้ามเดือนกัน"], b.Alerts());
        // slip: a date left empty, or typed without leading zeros, answered HTTP 500
        b.Post("btnSearch", new() { ["_dateFrm"] = "", ["_dateTo"] = "31-07-2017" });
        Assert.Equal([BadDate], b.Alerts());

        var v = Seed.VendorLoggedIn("0000017121");
        Assert.Contains("href='report_invoice_vender.aspx'", v.Html);
        v.Get("report_invoice_vender.aspx");
        v.Post("btnSearch", new() { ["txtSearchDate"] = "01-07-2017", ["txtSearchDateLast"] = "31-07-2017" });
        // The vendor sees its rows of any controller (i1, i3) but not the other vendor's i2.
        Assert.Equal(["i1", "i3"], Column(v, "Sequence_"));
        v.Post("btnSearch", new() { ["txtSearchDate"] = "31-07-2017", ["txtSearchDateLast"] = "01-07-2017" });
        Assert.Equal([DateOrder], v.Alerts());
        v.Post("btnSearch", new() { ["txtSearchDate"] = "1-7-2017", ["txtSearchDateLast"] = "31-7-2017" });
        Assert.Equal([BadDate], v.Alerts());
    }

    [Fact]
    public void InvoiceReportsWithoutLoginGoToTheLogin()
    {
        foreach (var page in new[] { "report_invoice_mrp.aspx", "report_invoice_vender.aspx" })
        {
            // A fresh browser carries no login.
            var b = new Browser();
            b.Get(page);
            // The redirect is followed, so the final answer is 200 on the login page.
            Assert.Equal(System.Net.HttpStatusCode.OK, b.Status);
            Assert.EndsWith("Default.aspx", b.Url);
        }
    }

    [Fact]
    public void DeliveryOverviewCountsLabelSendsPerPlantAndFillsTheLists()
    {
        // This user supplies the name text that the MRP list shows for Q71.
        Seed.User("Q71_1001", "secret1234", "3", "1001");
        // Four sends fall in the window across two plant tables, and the rjn send lies in the next
        // month. The 18:00 send on the last day checks that the whole end day counts.
        Round("kk", "0000017131", "Q71:P1001", "2016-02-01 08:00:00");
        Round("kk", "0000017131", "Q71:P1001", "2016-02-15 08:00:00");
        Round("kk", "0000017133", "Q72:P1001", "2016-02-29 18:00:00");
        Round("km23", "0000017132", "Q71:P1002", "2016-02-10 08:00:00");
        Round("rjn", "0000017132", "Q71:P1004", "2016-03-01 08:00:00");
        Firm("d1", "0000017131", "Q71", "1001", "2016-02-01", "F2");
        Firm("d2", "0000017133", "Q72", "1001", "2016-02-01", "F2");
        var b = Seed.LoggedIn("rp17dlv", "2");
        Assert.Contains("href='DeliveryReport.aspx'", b.Html);
        b.Get("DeliveryReport.aspx");
        Assert.EndsWith("DeliveryReport.aspx", b.Url);

        b.Post("btnSearchOverview", new() { ["txtSearchDate2"] = "01-02-2016", ["txtSearchDateLast2"] = "29-02-2016" });
        // One chart point per plant round table, in a fixed order. The kk table holds 3 of the 4
        // sends, giving 3 / 4 = 75.00%, and km23 holds 1 / 4 = 25.00%.
        Assert.Equal([["Kingkawe send order: 3", "3", "75.00%\nKingkawe send order: 3"], ["KM23 send order: 1", "1", "25.00%\nKM23 send order: 1"],
                      ["MPI send order: 0", "0", "0.00%\nMPI send order: 0"], ["Rojana send order: 0", "0", "0.00%\nRojana send order: 0"],
                      ["Banpho send order: 0", "0", "0.00%\nBanpho send order: 0"]], Table(b, "data-series=\"Default\""));
        // Clearing resets the overview before each new search.
        b.Post("btnClearOverview");
        b.Post("btnSearchOverview", new() { ["txtSearchDate2"] = "01-01-2015", ["txtSearchDateLast2"] = "31-12-2015" });
        Assert.Equal("ช่วงระหว่างเดือนที่ค้นหาไม่มีข้อมูล", b.Text("lblResult1"));
        // A range without sends fills lblResult1 and draws no chart.
        Assert.Empty(Table(b, "data-series"));
        b.Post("btnClearOverview");
        b.Post("btnSearchOverview", new() { ["txtSearchDate2"] = "02-02-2016", ["txtSearchDateLast2"] = "01-02-2016" });
        // For the overview, a reversed range is reported in the result label, not as an alert.
        Assert.Equal(DateOrder, b.Text("lblResult1"));

        // Choosing a plant posts back through the drop-down's event target. The MRP and vendor
        // lists are then refilled for that plant.
        b.Post(values: new() { ["ddlPlant"] = "1001 : KK" }, eventTarget: "ddlPlant");
        Assert.Contains("Q71 : Q71_1001 name", Options(b, "ddlMRP"));
        // Vendor entries show the number without leading zeros, followed by the company from the
        // firm lines.
        Assert.Contains("17131 : Co0000017131", Options(b, "ddlVender"));
        Assert.Contains("17133 : Co0000017133", Options(b, "ddlVender"));
        // 17132 sent only through other plants' tables, so it is not offered here.
        Assert.DoesNotContain("17132", string.Join("|", Options(b, "ddlVender")));
        b.Post(values: new() { ["ddlMRP"] = "Q71 : Q71_1001 name" }, eventTarget: "ddlMRP");
        // With controller Q71 chosen, only its vendor follows ALL, and the material list holds
        // that vendor's firm-line material.
        Assert.Equal(["ALL", "17131 : Co0000017131"], Options(b, "ddlVender"));
        Assert.Equal(["ALL", "MAT0000017131 : desc"], Options(b, "ddlMat"));
        b.Post(values: new() { ["ddlVender"] = "17131 : Co0000017131" }, eventTarget: "ddlVender");
        Assert.Equal(["ALL", "MAT0000017131 : desc"], Options(b, "ddlMat"));
    }

    [Fact]
    public void DeliveryReportListsAVendorWithoutCompany()
    {
        Seed.User("Q73_1003", "secret1234", "3", "1003");
        // A send by a vendor without any firm line, so no company or material is known for it.
        Round("mpi", "0000017141", "Q73:P1003", "2016-05-01 08:00:00");
        var b = Seed.LoggedIn("rp17nocomp", "3");
        b.Get("DeliveryReport.aspx");
        Assert.EndsWith("DeliveryReport.aspx", b.Url);
        b.Post(values: new() { ["ddlPlant"] = "1003 : MPI" }, eventTarget: "ddlPlant");
        // The option ends after the colon with no company, so it is trimmed before comparing.
        Assert.Contains("17141 :", Options(b, "ddlVender").Select(o => o.Trim()));
        b.Post(values: new() { ["ddlVender"] = Options(b, "ddlVender").First(o => o.StartsWith("17141")) }, eventTarget: "ddlVender");
        Assert.Equal(System.Net.HttpStatusCode.OK, b.Status);
        Assert.Equal(["None"], Options(b, "ddlMat"));
    }

    [Fact]
    public void DeliverySearchByCountsTheChosenRowsPerVendor()
    {
        // slip: Search by drew twelve fixed points whatever was chosen
        Seed.User("Q74_1001", "secret1234", "3", "1001");
        Seed.User("Q75_1001", "secret1234", "3", "1001");
        // Three firm lines tie SA, vendor, controller and material together. The sends below refer
        // to them by sa_no, which is how a material choice narrows the count.
        foreach (var (vender, mrp, sa, mat) in new[] { ("0000017151", "Q74", "5500017151", "MAT-19A"), ("0000017151", "Q75", "5500017152", "MAT-19B"), ("0000017152", "Q74", "5500017153", "MAT-19A") })
            Db.Exec(Db.Edi, "INSERT INTO tb_planing_status (SANo_, Item_, VenderID_, Company_, Plant_, MRP_Control_, MatNo_, Description_, MRP_Firm_Date_, Status_, WorkOn_) " +
                            "VALUES (@p0, '00010', @p1, 'Co' + @p1, '1001', @p2, @p3, 'desc', '2019-06-03', 'F2', 1)", sa, vender, mrp, mat);
        // Sends in the window for table kk: vendor 17151 three times (two by Q74, one by Q75) and
        // vendor 17152 once.
        Round("kk", "0000017151", "Q74:P1001", "2019-06-03 08:00:00", "5500017151");
        Round("kk", "0000017151", "Q74:P1001", "2019-06-30 18:00:00", "5500017151");
        Round("kk", "0000017151", "Q75:P1001", "2019-06-12 08:00:00", "5500017152");
        Round("kk", "0000017152", "Q74:P1001", "2019-06-20 08:00:00", "5500017153");
        Round("kk", "0000017152", "Q74:P1001", "2019-07-01 08:00:00", "5500017153");   // outside the range
        Round("km23", "0000017152", "Q74:P1002", "2019-06-05 08:00:00", "5500017153");  // another plant
        var b = Seed.LoggedIn("rp19dlv", "3");
        b.Get("DeliveryReport.aspx");
        List<string> Search()
        {
            // The same month range is posted on each call, and each chart point is read as label
            // and count.
            b.Post("btnSearchBy", new() { ["txtSearchDate"] = "01-06-2019", ["txtSearchDateLast"] = "30-06-2019" });
            return Table(b, "data-series=\"Default\"").Select(r => r[0] + " | " + r[1]).ToList();
        }

        b.Post(values: new() { ["ddlPlant"] = "1001 : KK" }, eventTarget: "ddlPlant");
        // The July send and the km23 send are not counted for plant KK.
        Assert.Equal(["17151 send order: 3 | 3", "17152 send order: 1 | 1"], Search());
        Assert.Equal("Table : tb_mrp_sendshiplabel_vender_round_kk", b.Text("lblResult2"));
        // Each of the two points carries its own colour, in this order.
        Assert.Equal(["MediumSeaGreen", "PaleGreen"], Regex.Matches(b.Html, "data-color=\"(\\w+)\"").Select(m => m.Groups[1].Value));
        // Posted without an event target, so only the material field changes. The count drops to
        // the single Q75 send, whose SA carries MAT-19B.
        b.Post(values: new() { ["ddlMat"] = "MAT-19B : desc" });
        Assert.Equal(["17151 send order: 1 | 1"], Search());
        // After the MRP postback, the MAT-19B choice no longer narrows the count: Q74 has two
        // sends for 17151 and one for 17152.
        b.Post(values: new() { ["ddlMRP"] = "Q74 : Q74_1001 name" }, eventTarget: "ddlMRP");
        Assert.Equal(["17151 send order: 2 | 2", "17152 send order: 1 | 1"], Search());
        b.Post(values: new() { ["ddlVender"] = "17152 : Co0000017152" }, eventTarget: "ddlVender");
        Assert.Equal(["17152 send order: 1 | 1"], Search());

        b.Post(values: new() { ["ddlPlant"] = "ALL" }, eventTarget: "ddlPlant");
        // With ALL, every plant table is read, so 17152 also counts its km23 send: 1 + 1 = 2.
        Assert.Equal(["17151 send order: 3 | 3", "17152 send order: 2 | 2"], Search());
        Assert.StartsWith("Table : tb_mrp_sendshiplabel_vender_round_kk, tb_mrp_sendshiplabel_vender_round_km23, ", b.Text("lblResult2"));
        b.Post("btnSearchBy", new() { ["txtSearchDate"] = "01-06-2018", ["txtSearchDateLast"] = "30-06-2018" });
        // A month without sends fills lblResult2 and draws no chart.
        Assert.Equal("ช่วงระหว่างเดือนที่ค้นหาไม่มีข้อมูล", b.Text("lblResult2"));
        Assert.Empty(Table(b, "data-series"));
    }
}
