/*
 * Exercises the vendor's side of forecast and firm plans through a browser logged in as a seeded
 * vendor. Status and Plan insert tb_planing_status and tb_planing_plan rows, Search posts the home
 * search for one event (MP Forecast, MP Firm or Vender Firm), and the tests open plan_order,
 * confirm lines by button or by uploading the downloaded sheet, view revision history and export
 * files. SAP's ZMMI009_7 reply is faked with a canned JSON file, and each call is read back from
 * calls.log by SA key. Confirmation results are checked through Firm, which reads a status row's
 * status, vendor quantity, date, time and Status_Ack_.
 */
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>The vendor's plan forecast and firm: plan_order_home_new, plan_order, Vender_Confirm, plan_revise_vender, Vender_ExportExcel.</summary>
[Collection("site")]
public class VendorPlanTests
{
    /// <summary>A firm line of tb_planing_status; returns its indexes_.</summary>
    public static string Status(string vendor, string sa, string item, string seq, string key, string date, string qty, string status,
                                int qtyLk = 0, string time = "08:00:00", string vfDate = null, string vfTime = null, int workOn = 1,
                                string workDate = null, string mrp = "M01", string location = "L001")
    {
        // Company, plant, MRP name and material are fixed; Status_Ack_ always starts as
        // "2401$2402$F2", and the MRP firm quantity @p7 also fills Vender_Firm_Qty_, so an
        // unchanged confirm sends that quantity back.
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_status (SAKey_,SANo_,Item_,Sequence_,VenderID_,Company_,Plant_,Location_,MRP_Control_,MRP_Name_," +
                        "MatNo_,ArticleMat_,Description_,MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_,MRP_Firm_Unit_,Status_,Status_Ack_," +
                        "Status_Modify_,QtyLk_,WorkOn_,Vender_Firm_Date_,Vender_Firm_Time_,Vender_Firm_Qty_,WorkDate_,ReschedDate_,ExmStr_) " +
                        "VALUES (@p0,@p1,@p2,@p3,@p4,'ACME Co','1001',@p14,@p13,'Planner One','MAT1','ART1','Widget',@p5,@p6,@p7,'PC',@p8," +
                        "'2401$2402$F2',1,@p9,@p10,@p11,@p12,@p7,@p15,'','')",
                key, sa, item, seq, vendor, date, time, qty, status, qtyLk, workOn, vfDate, vfTime, mrp, location, workDate);
        // Takes the highest indexes_ as the new row's; tests in the site collection run one at a
        // time, so no other insert comes between.
        return Db.Scalar(Db.Edi, "SELECT MAX(indexes_) FROM tb_planing_status").ToString();
    }

    /// <summary>
    /// A plan row that shares its SAKey with a status row is updated too when that firm line is
    /// confirmed.
    /// </summary>
    static void Plan(string vendor, string sa, string item, string key, string date, string statusAck = "2401$2402$F1*") =>
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SAKey,SANo,Item,Sequence,Vender,Company,Location,Plant,Date,Qty,Unit,StatusAck,WorkOn,MRPControl,MRPName) " +
                        "VALUES (@p0,@p1,@p2,'0001',@p3,'ACME Co','L001','1001',@p4,100,'PC',@p5,1,'M01','Planner One')",
                key, sa, item, vendor, date, statusAck);

    /// <summary>Logs the vendor in and searches its plans of one event on plan_order_home_new.</summary>
    public static Browser Search(string vendor, string evt, string from = "01-01-2031", string to = "31-01-2031", Browser browser = null)
    {
        // When a browser is passed, its session is reused and vendor is ignored, so later searches
        // pass null.
        browser ??= Seed.VendorLoggedIn(vendor);
        browser.Get("plan_order_home_new.aspx");
        browser.Post("btnSearch", new() { ["ddlF"] = evt, ["txtSearchDate"] = from, ["txtSearchDateLast"] = to });
        return browser;
    }

    /// <summary>
    /// Any JSON written here is the reply to every ZMMI009_7 call until the next write.
    /// </summary>
    static void SapAnswer(string json) => File.WriteAllText(Path.Combine(SiteFixture.RunDir, "sap", "ZMMI009_7.json"), json);

    static string[] SapCalls(string key)
    {
        var log = Path.Combine(SiteFixture.RunDir, "sap", "calls.log");
        // The spaces around the key keep one key from matching a longer one; no log yields an
        // empty array.
        return File.Exists(log) ? File.ReadAllLines(log).Where(l => l.Contains(" SA_KEY=" + key + " ")).ToArray() : [];
    }

    /// <summary>
    /// Columns come back in the order status, vendor qty, date, time, Status_Ack_.
    /// </summary>
    static object[] Firm(string idx) =>
        Db.Rows(Db.Edi, "SELECT Status_,Vender_Firm_Qty_,Vender_Firm_Date_,Vender_Firm_Time_,Status_Ack_ FROM tb_planing_status WHERE indexes_ = @p0", idx)[0];

    /// <summary>
    /// Reopens the downloaded workbook, applies edit to its first sheet and returns the saved bytes
    /// for upload.
    /// </summary>
    static byte[] Edit(byte[] xlsx, Action<IXLWorksheet> edit)
    {
        using var wb = new XLWorkbook(new MemoryStream(xlsx));
        edit(wb.Worksheet(1));
        var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    [Fact]
    public void HomeSearchOpensAnSaItemOfEachEvent()
    {
        // One line of each event: an F1* plan row (MP Forecast), an F2 firm row (MP Firm) and an
        // F2* row with vendor date and time (Vender Firm).
        Plan("0000141001", "5514100001", "00010", "PK141a", "2031-01-15");
        Status("0000141001", "5514100002", "00020", "0001", "SK141b", "2031-01-15", "100.000", "F2");
        Status("0000141001", "5514100003", "00030", "0001", "SK141c", "2031-01-15", "100.000", "F2*", vfDate: "2031-01-15", vfTime: "08:00:00");
        var b = Search("0000141001", "MP Forecast", "20-01-2031", "20-01-2031");
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));
        // The label link appears only under MP Firm.
        Assert.DoesNotContain("plan_vender_label.aspx", b.Html);
        b.Get("plan_order.aspx?DC=551410000110");
        Assert.Equal(("MP Forecast", "พบ 1 ข้อมูล", "ACME Co"), (b.Text("lblEvent"), b.Text("lblResultSearch"), b.Text("lblCompany")));

        Search(null, "MP Firm", browser: b);
        Assert.Contains("plan_order.aspx?DC=551410000200020", b.Html);
        Assert.Contains("plan_vender_label.aspx?DC=5514100002", b.Html);
        b.Get("plan_order.aspx?DC=551410000200020");
        Assert.Equal(("MP Firm", "พบ 1 ข้อมูล"), (b.Text("lblEvent"), b.Text("lblResultSearch")));
        Assert.Contains("btnUpExcel", b.Html);

        Search(null, "Vender Firm", browser: b);
        b.Get("plan_order.aspx?DC=551410000300030");
        Assert.Equal(("Vender Firm", "พบ 1 ข้อมูล"), (b.Text("lblEvent"), b.Text("lblResultSearch")));

        // February holds no lines, so the search finds 0.
        Search(null, "MP Firm", "01-02-2031", "28-02-2031", b);
        Assert.Equal("พบ 0 ข้อมูล", b.Text("lblResultSearch"));
        // A start after the end draws the range alert.
        Search(null, "MP Firm", "28-02-2031", "01-02-2031", b);
        Assert.Contains("คุณเลือกวันเดือนปีเริ่มต้นค้นหามากกว่าวันเดือนปีที่สิ้นสุดค้นหา", b.Alerts());
    }

    [Fact]
    public void DownloadTheLinesToExcel()
    {
        Status("0000141002", "5514100004", "00010", "0001", "SK141d", "2031-01-15", "100.000", "F2*", vfDate: "2031-01-16", vfTime: "09:00:00");
        var b = Search("0000141002", "Vender Firm");
        b.Get("plan_order.aspx?DC=551410000410");
        b.Post("btnDL");
        // The file name carries the event and the searched range as yyyy-MM-dd.
        Assert.Contains("SAS_Plan_Vender_Firm_2031-01-01_to_2031-01-31.xlsx", b.Disposition);
        using var wb = new XLWorkbook(new MemoryStream(b.Body));
        var ws = wb.Worksheet(1);
        // In this sheet column 18 is Vender_Firm_Qty_ and column 17 the vendor firm date.
        Assert.Equal("Vender_Firm_Qty_", ws.Cell(1, 18).GetString());
        Assert.Equal(("5514100004", "00010", "100.000", "2031-01-16"), (ws.Cell(2, 2).GetString(), ws.Cell(2, 3).GetString(), ws.Cell(2, 18).GetString(), ws.Cell(2, 17).GetString()));
    }

    [Fact]
    public void UploadTheUnchangedFirmSheetConfirmsEveryRow()
    {
        // A reply holding SA_INFORMATION counts as SAP accepting the line.
        SapAnswer("{\"SA_INFORMATION\": [[\"ok\"]]}");
        var a = Status("0000141003", "5514100005", "00010", "0001", "SK141e", "2031-01-15", "100.000", "F2");
        var c = Status("0000141003", "5514100005", "00010", "0002", "SK141f", "2031-01-16", "1200.500", "F2", time: "09:30:00");
        var d = Status("0000141003", "5514100005", "00010", "0003", "SK141j", "2031-01-17", "1000", "F2", time: "10:00:00");
        // FCMP row: stays cancelled through every upload and is the one line still listed
        // afterwards.
        var x = Status("0000141003", "5514100005", "00010", "0004", "SK141k", "2031-01-18", "100.000", "FCMP");   // cancelled before the vendor confirmed
        // Plan row keyed SK141e, the same key as row a.
        Plan("0000141003", "5514100005", "00010", "SK141e", "2031-01-15");
        var b = Search("0000141003", "MP Firm");
        b.Get("plan_order.aspx?DC=551410000510");
        b.Post("btnDL");
        var sheet = b.Body;

        // refused: changed cells, a row count that differs
        b.Get("plan_order.aspx?DC=551410000510");
        b.Post("btnUpExcel");
        // Three rows changed (sheet rows 2, 3 and 4), so the error counts 3; nothing is confirmed.
        b.Post("btnUpload", file: ("FileUpload1", "f.xlsx", Edit(sheet, ws => { ws.Cell(2, 9).Value = "Gadget"; ws.Cell(3, 14).Value = "1300.500"; ws.Cell(4, 9).Value = "Gadget"; })));
        Assert.Contains("Error มีจำนวน 3 รายการนี้ที่ไม่สามารถทำรายการได้", b.Alerts());
        b.Post("btnUpExcel");
        // Deleting a row makes the count differ from the page's, and the whole file is refused.
        b.Post("btnUpload", file: ("FileUpload1", "f.xlsx", Edit(sheet, ws => ws.Row(3).Delete())));
        Assert.Contains("error ไม่สามารถอัพโหลดไฟล์ได้ เนื่องจากจำนวนแถวของข้อมูลไม่ตรงกัน", b.Alerts());
        Assert.Equal("F2", Firm(a)[0]);
        Assert.Empty(SapCalls("SK141e"));

        b.Post("btnUpExcel");
        b.Post("btnUpload", file: ("FileUpload1", "f.xlsx", sheet));
        Assert.Empty(b.Alerts());
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));   // the cancelled line
        // An unchanged upload confirms each row: F2*, vendor quantity, date and time copied from
        // the MRP values, and Status_Ack_ ends in F2*.
        Assert.Equal(new object[] { "F2*", "100.000", "2031-01-15", "08:00:00", "2401$2402$F2*" }, Firm(a));
        Assert.Equal(new object[] { "F2*", "1200.500", "2031-01-16", "09:30:00", "2401$2402$F2*" }, Firm(c));
        Assert.Equal(new object[] { "F2*", "1000" }, Firm(d)[..2]);
        Assert.Equal("FCMP", Firm(x)[0]);
        // The linked plan row gets the same StatusAck and F2Upload 1.
        Assert.Equal(new object[] { "2401$2402$F2*", 1 }, Db.Rows(Db.Edi, "SELECT StatusAck,F2Upload FROM tb_planing_plan WHERE SAKey = 'SK141e'")[0]);
        // SCHEDULING_LINE is the row's Sequence_ and VERSION is 2.
        Assert.Equal("ZMMI009_7 INSERT_OR_UPDATE=U SA_KEY=SK141e STATUS=F2* VERSION=2 QUANTITY=100.000 UPDATE_DELIVERY_DATE_4_F2_STAR=2031-01-15 " +
                     "UPDATE_TIME_4_F2_STAR=08:00:00 SCHEDULING_LINE=0001", Assert.Single(SapCalls("SK141e")));
        Assert.Single(SapCalls("SK141f"));
    }

    [Fact]
    public void UploadRefusesABadQuantityAndRowsSapRejects()
    {
        // A reply without SA_INFORMATION is SAP refusing the line.
        SapAnswer("{}");
        // "12.5000" has four decimals; this row is refused before any SAP call.
        var bad = Status("0000141004", "5514100006", "00010", "0001", "SK141g", "2031-01-15", "12.5000", "F2");
        var none = Status("0000141004", "5514100006", "00010", "0002", "SK141h", "2031-01-16", "100.000", "F2");
        var b = Search("0000141004", "MP Firm");
        b.Get("plan_order.aspx?DC=551410000610");
        b.Post("btnDL");
        var sheet = b.Body;
        b.Get("plan_order.aspx?DC=551410000610");
        b.Post("btnUpExcel");
        b.Post("btnUpload", file: ("FileUpload1", "f.xlsx", sheet));
        // Both rows are counted in the error: one refused by the quantity check, one by SAP after
        // its call.
        Assert.Contains("Error มีจำนวน 2 รายการนี้ที่ไม่สามารถทำรายการได้", b.Alerts());
        Assert.Empty(SapCalls("SK141g"));
        Assert.Single(SapCalls("SK141h"));
        Assert.Equal("F2", Firm(bad)[0]);
        Assert.Equal("F2", Firm(none)[0]);
    }

    [Fact]
    public void UploadOfAReleasedLockRowSendsItsQuantity()
    {
        SapAnswer("{\"SA_INFORMATION\": [[\"ok\"]]}");
        // QtyLk 1 marks the quantity lock as released.
        var idx = Status("0000141005", "5514100007", "00010", "0001", "SK141i", "2031-01-17", "50.000", "F2", qtyLk: 1, time: "10:00:00");
        var b = Search("0000141005", "MP Firm");
        b.Get("plan_order.aspx?DC=551410000710");
        b.Post("btnDL");
        var sheet = b.Body;
        b.Get("plan_order.aspx?DC=551410000710");
        b.Post("btnUpExcel");
        b.Post("btnUpload", file: ("FileUpload1", "f.xlsx", sheet));
        // The released-lock row still sends its quantity, 50.000, to SAP.
        Assert.Contains(" QUANTITY=50.000 ", Assert.Single(SapCalls("SK141i")));
        Assert.Equal(new object[] { "F2*", "50.000", "2031-01-17", "10:00:00", "2401$2402$F2*" }, Firm(idx));
    }

    /// <summary>
    /// Reads the row's qty, time and date fields and joins them with '?' after the index, as the
    /// confirm button does.
    /// </summary>
    static string ConfirmUrl(Browser b, string idx) =>
        $"Vender_Confirm.aspx?DC={idx}?{Value(b, "qty" + idx)}?{Value(b, "time" + idx)}?{Value(b, "date" + idx)}";

    /// <summary>
    /// Matches a single-quoted id followed by its value; gives "" when the field is missing.
    /// </summary>
    static string Value(Browser b, string id) => Regex.Match(b.Html, "id='" + id + "' value='([^']*)'").Groups[1].Value;

    [Fact]
    public void ConfirmOneRowFromItsButton()
    {
        SapAnswer("{\"SA_INFORMATION\": [[\"ok\"]]}");
        // Locked row (QtyLk 0): its quantity may not change.
        var locked = Status("0000141006", "5514100008", "00010", "0001", "SK141j", "2031-01-15", "100.000", "F2");
        var released = Status("0000141006", "5514100008", "00010", "0002", "SK141k", "2031-01-16", "40.000", "F2", qtyLk: 1, time: "07:00:00");
        Plan("0000141006", "5514100008", "00010", "SK141j", "2031-01-15");
        var b = Search("0000141006", "MP Firm");
        b.Get("plan_order.aspx?DC=551410000810");
        Assert.Contains("Vender_Confirm.aspx?DC=", b.Html);
        var url = ConfirmUrl(b, locked);
        // The date field holds dd-MM-yyyy, as 2031-01-15 becomes 15-01-2031.
        Assert.EndsWith("?100.000?08:00:00?15-01-2031", url);

        // Lowering the locked quantity from 100 to 90 is refused with an alert back on plan_order,
        // and the status stays F2.
        b.Get(url.Replace("?100.000?", "?90.000?"));
        Assert.Contains("plan_order.aspx?DC=551410000810", b.Url);
        Assert.Contains("คุณใส่ยอดยืนยันจำนวนสินค้าต่ำกว่าหรือสูงกว่าจำนวนยอดที่สั่ง ถ้าหากมีความจำเป็นโปรดติดต่อ...", b.Alerts());
        Assert.Equal("F2", Firm(locked)[0]);

        // The unchanged URL confirms silently and sets F2Upload on the plan row sharing its key.
        b.Get(url);
        Assert.Contains("plan_order.aspx?DC=551410000810", b.Url);
        Assert.Empty(b.Alerts());
        Assert.Equal(new object[] { "F2*", "100.000", "2031-01-15", "08:00:00", "2401$2402$F2*" }, Firm(locked));
        Assert.Equal(1, Db.Scalar(Db.Edi, "SELECT F2Upload FROM tb_planing_plan WHERE SAKey = 'SK141j'"));

        // The released row accepts 45 for an ordered 40: confirmed with an alert, and 45.000
        // stored and sent to SAP.
        b.Get(ConfirmUrl(b, released).Replace("?40.000?", "?45.000?"));
        Assert.Contains("ยืนยันสำเร็จ คุณใส่ยอดจำนวนสินค้าที่ส่งต่างจากยอดจำนวนสินค้า และเกินกว่าค่า%ที่กำหนดได้ ทั้งนี้เพราะ MP... ปลดสิทธิ์ Lock Qty", b.Alerts());
        Assert.Equal(new object[] { "F2*", "45.000", "2031-01-16", "07:00:00", "2401$2402$F2*" }, Firm(released));
        Assert.Contains(" QUANTITY=45.000 ", Assert.Single(SapCalls("SK141k")));
    }

    [Fact]
    public void ConfirmOfAReleasedLockRowThatSapRefusesSaysSo()
    {
        // SAP refuses; a released-lock confirm then alerts and leaves the row F2.
        SapAnswer("{}");
        var idx = Status("0000141007", "5514100009", "00010", "0001", "SK141l", "2031-01-16", "40.000", "F2", qtyLk: 1);
        var b = Search("0000141007", "MP Firm");
        b.Get("plan_order.aspx?DC=551410000910");
        b.Get(ConfirmUrl(b, idx));
        Assert.Contains("plan_order.aspx?DC=551410000910", b.Url);
        Assert.Contains("ยืนยันไม่สำเร็จ เพราะเลยกำหนดวันเดือนปีที่ยืนยันการสั่งสินค้าแล้ว", b.Alerts());
        Assert.Equal("F2", Firm(idx)[0]);
    }

    [Fact]
    public void RevisionHistoryOfALine()
    {
        var idx = Status("0000141008", "5514100010", "00010", "0001", "SK141m", "2031-01-15", "100.000", "F2");
        // Two older revisions share the key (WorkOn 0); their WorkDates are in the opposite order
        // to their firm dates.
        Status("0000141008", "5514100010", "00010", "0001", "SK141m", "2031-01-10", "90.000", "F2", workOn: 0, workDate: "2030-12-05 10:00:00");
        Status("0000141008", "5514100010", "00010", "0001", "SK141m", "2031-01-12", "95.000", "F2", workOn: 0, workDate: "2030-12-01 10:00:00");
        var b = Search("0000141008", "MP Firm");
        b.Get("plan_order.aspx?DC=551410001010");
        Assert.Contains("plan_revise_vender.aspx?DC=" + idx, b.Html);
        b.Get("plan_revise_vender.aspx?DC=" + idx);
        // Lists the 2 older revisions, not the current row.
        Assert.Equal(("ACME Co", "5514100010", "00010", "MP Firm", "พบ 2 ข้อมูล"),
                     (b.Text("lblCompany"), b.Text("lblSANo"), b.Text("lblItem"), b.Text("lblEvent"), b.Text("lblResultSearch")));
        // Ordered by WorkDate, so the 12-01 line (worked on 2030-12-01) comes before the 10-01
        // line (worked on 2030-12-05).
        Assert.True(b.Html.IndexOf("12-01-2031") < b.Html.IndexOf("10-01-2031"));
    }

    [Fact]
    public void RevisionHistoryShowsTheMrpName()
    {
        var idx = Status("0000141009", "5514100011", "00010", "0001", "SK141n", "2031-01-15", "100.000", "F2*", vfDate: "2031-01-15", vfTime: "08:00:00");
        Status("0000141009", "5514100011", "00010", "0001", "SK141n", "2031-01-10", "90.000", "F2*", vfDate: "2031-01-10", vfTime: "08:00:00", workOn: 0, workDate: "2030-12-05 10:00:00");
        var b = Search("0000141009", "Vender Firm");
        b.Get("plan_revise_vender.aspx?DC=" + idx);
        // The mrpname cell shows the fixed MRP name under both Vender Firm and MP Firm.
        Assert.Equal("Planner One", Regex.Match(b.Html, "class=\"mrpname\">([^<]*)<").Groups[1].Value);
        Search(null, "MP Firm", browser: b);
        b.Get("plan_revise_vender.aspx?DC=" + idx);
        Assert.Equal("Planner One", Regex.Match(b.Html, "class=\"mrpname\">([^<]*)<").Groups[1].Value);
    }

    [Fact]
    public void VenderFirmRevisionHistoryOfMrpRevisionsTheVendorNeverConfirmed()
    {
        var idx = Status("0000141010", "5514100012", "00010", "0001", "SK141o", "2031-01-15", "100.000", "F2*", vfDate: "2031-01-16", vfTime: "09:00:00");
        // An older F2 revision with no vendor date, time or quantity.
        Status("0000141010", "5514100012", "00010", "0001", "SK141o", "2031-01-10", "90.000", "F2", workOn: 0, workDate: "2030-12-05 10:00:00");
        var b = Search("0000141010", "Vender Firm");
        b.Get("plan_order.aspx?DC=551410001210");
        Assert.Contains("plan_revise_vender.aspx?DC=" + idx, b.Html);
        b.Get("plan_revise_vender.aspx?DC=" + idx);
        // The page must still open and list that revision by its firm date.
        Assert.EndsWith("plan_revise_vender.aspx?DC=" + idx, b.Url);   // slip: the empty vendor date sent the vendor to the login
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Contains("10-01-2031", b.Html);
    }

    [Fact]
    public void ExportOnePlanFileOfEachEvent()
    {
        Plan("0000141010", "5514100012", "00010", "PK141o", "2031-01-15");
        // The plan row's indexes, taken as the highest in tb_planing_plan.
        var f1 = Db.Scalar(Db.Edi, "SELECT MAX(indexes) FROM tb_planing_plan").ToString();
        var f2 = Status("0000141010", "5514100013", "00010", "0001", "SK141p", "2031-01-15", "100.000", "F2*", vfDate: "2031-01-15", vfTime: "08:00:00");
        var b = Search("0000141010", "MP Forecast");
        // MP Forecast exports the plan row and the two firm events export the status row; each
        // sheet ends in its own MRP name column.
        foreach (var (evt, idx, file, last) in new[] { ("MP Forecast", f1, "SAS_Plan_Forecast_", "MRPName"), ("MP Firm", f2, "SAS_Plan_Firm_", "MRP_Name_"),
                                                     ("Vender Firm", f2, "SAS_Plan_Vender_Firm_", "MRP_Name_") })
        {
            Search(null, evt, browser: b);
            b.Get("Vender_ExportExcel.aspx?DC=" + idx);
            // The file name is the event's prefix followed by the index.
            Assert.Contains(file + idx + ".xlsx", b.Disposition);
            using var wb = new XLWorkbook(new MemoryStream(b.Body));
            var ws = wb.Worksheet(1);
            Assert.Equal(last, ws.Row(1).LastCellUsed().GetString());
            // Column 1 of the first data row is the index passed in DC.
            Assert.Equal(idx, ws.Cell(2, 1).GetString());
        }
        // After the loop the body holds the Vender Firm export, whose Vender_Firm_Qty_ is column
        // 16, not the 18 of the plan_order download.
        Assert.Equal("Vender_Firm_Qty_", new XLWorkbook(new MemoryStream(b.Body)).Worksheet(1).Cell(1, 16).GetString());
    }
}
