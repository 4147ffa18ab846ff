/*
 * Checks the planner's vendor e-mail list end to end. Mail seeds tb_user_vender directly, Planner
 * logs in and opens email.aspx, and each test posts the page's buttons. The tests then read the
 * rendered rows, the result label, the alerts and the change log in tb_user_vender_setting. Edit
 * and delete go through row links to action pages whose script opens email.aspx again; Follow
 * takes both steps. Vendor IDs are unique per test, except where a test counts every row in the
 * table.
 */
using System.Text.RegularExpressions;
using System.Web;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>The MRP planner's vendor e-mail list: email.aspx, email_update.aspx, email_delete.aspx.</summary>
[Collection("site")]
public class EmailTests
{
    static Browser Planner(string name)
    {
        // Logs in with "3", the role these tests give users allowed on the page; the "2" user
        // below is sent back to Default.aspx.
        var b = Seed.LoggedIn(name, "3");
        b.Get("email.aspx");
        return b;
    }

    static void Mail(string vendor, string mail) =>
        Db.Exec(Db.Edi, "INSERT INTO tb_user_vender (field_name, vendor_qad, mail, vendor_sap, vendor_oldcode, vendor_value) " +
                        "VALUES ('ii_supplier_email', '0', @p0, @p1, '0', '0')", mail, vendor);

    /// <summary>The list's rows as (id, vendor, mail).</summary>
    static List<string[]> Rows(Browser b) =>
        Regex.Matches(b.Html, @"<tr>\s*<td>(\d+)</td>\s*<td>([^<]*)</td>\s*<td>([^<]*)</td>")
             .Select(m => new[] { m.Groups[1].Value, m.Groups[2].Value, HttpUtility.HtmlDecode(m.Groups[3].Value) }).ToList();

    static string Value(Browser b, string id)
    {
        // Finds the input whose id ends with the ID; returns "" when it has no value attribute.
        var input = Regex.Match(b.Html, "<input[^>]*id=\"[^\"]*" + id + "\"[^>]*>").Value;
        var value = Regex.Match(input, "value=\"([^\"]*)\"");
        return value.Success ? HttpUtility.HtmlDecode(value.Groups[1].Value) : "";
    }

    static List<object[]> Log(string vendor) =>
        Db.Rows(Db.Edi, "SELECT mail, eventF, mrp_user, mail_new FROM tb_user_vender_setting WHERE vendor_sap = @p0 ORDER BY id_index", vendor);

    /// <summary>Follows a row link, then the window.open('email.aspx') the action page writes.</summary>
    static void Follow(Browser b, string href)
    {
        // The href comes from the HTML attribute, so entities such as &amp; are decoded before the
        // request.
        b.Get(HttpUtility.HtmlDecode(href));
        b.Get(Regex.Match(b.Html, @"window\.open\('([^']+)'").Groups[1].Value);
    }

    [Fact]
    public void SearchByVendorMailOrBoth()
    {
        Mail("0000062001", "s1@v62.example");
        Mail("0000062001", "s2@v62.example");
        Mail("0000062002", "s3@v62.example");
        var b = Planner("emplanner1");
        b.Post("btnSearch");
        // A search with both boxes empty is refused with an alert.
        Assert.Equal(["กรุณาใส่รหัส vender ที่ต้องการค้นหา"], b.Alerts());

        b.Post("btnSearch", new() { ["txtVender"] = "62001" });
        Assert.Equal(["s1@v62.example", "s2@v62.example"], Rows(b).Select(r => r[2]));
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));
        // The short ID typed is shown back padded to ten digits.
        Assert.Equal("0000062001", Value(b, "txtVender"));

        // The vendor box must be cleared, because the last search left it filled and the form
        // posts it back.
        b.Post("btnSearch", new() { ["txtVender"] = "", ["txtMail"] = "s3@v62.example" });
        Assert.Equal([["0000062002", "s3@v62.example"]], Rows(b).Select(r => r[1..]));
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));

        // With both boxes filled, only rows matching vendor and mail are listed.
        b.Post("btnSearch", new() { ["txtVender"] = "62001", ["txtMail"] = "s2@v62.example" });
        Assert.Equal([["0000062001", "s2@v62.example"]], Rows(b).Select(r => r[1..]));
    }

    [Fact]
    public void ListAllLeavesOutNaRowsAndOnlyPlannersGetIn()
    {
        Mail("0000062003", "all@v62.example");
        // Rows whose vendor is "#N/A" must not appear in the full list.
        Mail("#N/A", "na@v62.example");
        var b = Planner("emplanner2");
        b.Post("btnSearchAll");
        var mails = Rows(b).Select(r => r[2]).ToList();
        Assert.Contains("all@v62.example", mails);
        Assert.DoesNotContain("na@v62.example", mails);
        // The count covers the whole table, rows of other tests included, so the list must show
        // every non-"#N/A" row.
        var count = Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_user_vender WHERE vendor_sap <> '#N/A'"));
        Assert.Equal(count, mails.Count);
        Assert.Equal($"พบ {count} ข้อมูล", b.Text("lblResultSearch"));

        var buyer = Seed.LoggedIn("embuyer", "2");
        buyer.Get("email.aspx");
        Assert.EndsWith("Default.aspx", buyer.Url);
    }

    [Fact]
    public void AddMailToVendorAndRefuseTheSameTwice()
    {
        var b = Planner("emplanner3");
        // Adding stores the padded vendor and logs ADD with no new mail.
        b.Post("btnAdd", new() { ["txtVender"] = "62004", ["txtAddmail"] = "add@v62.example" });
        Assert.Equal(["ทำรายการเรียบร้อย"], b.Alerts());
        Assert.Equal([["0000062004", "add@v62.example"]], Rows(b).Select(r => r[1..]));
        Assert.Equal("ii_supplier_email", Db.Scalar(Db.Edi, "SELECT field_name FROM tb_user_vender WHERE vendor_sap = '0000062004'"));
        Assert.Equal([["add@v62.example", "ADD", "emplanner3", DBNull.Value]], Log("0000062004"));

        // A second add of the same mail for the same vendor is refused, and neither the table nor
        // the log grows.
        b.Post("btnAdd", new() { ["txtVender"] = "62004", ["txtAddmail"] = "add@v62.example" });
        Assert.Equal(["ทำรายการไม่สำเร็จ เนื่องจากอีเมลล์นี้มีอยู่ในฐานข้อมูลของ vender:0000062004 แล้ว"], b.Alerts());
        Assert.Equal(1, Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_user_vender WHERE vendor_sap = '0000062004'")));
        Assert.Single(Log("0000062004"));
    }

    [Fact]
    public void EditMailFromItsRowThenALaterVisitIsFresh()
    {
        Mail("0000062005", "old@v62.example");
        var b = Planner("emplanner4");
        b.Post("btnSearch", new() { ["txtVender"] = "62005" });
        var id = Rows(b).Single()[0];
        // The row's Edit link appends the mail typed in the row's box, URL-encoded.
        Assert.Contains($"encodeURIComponent(document.getElementById('mail_{id}').value)", b.Html);
        Assert.Equal("old@v62.example", Value(b, "mail_" + id));
        // The captured href stops at "?DC=<id>?"; the test appends the mail as the row's script
        // would.
        var href = Regex.Match(b.Html, $"href=\"(email_update\\.aspx\\?DC={id}\\?)\"").Groups[1].Value;
        // EscapeDataString turns "+" into "%2B", so the page must decode the mail with the plus
        // kept.
        Follow(b, href + Uri.EscapeDataString("new+1@v62.example"));
        Assert.EndsWith("email.aspx", b.Url);
        Assert.Equal(["อัพเดทอีเมลล์แอดเดรสเรียบร้อย"], b.Alerts());
        Assert.Equal([[id, "0000062005", "new+1@v62.example"]], Rows(b));
        // The log keeps the old mail in mail and the new one in mail_new.
        Assert.Equal([["old@v62.example", "UPDATE", "emplanner4", "new+1@v62.example"]], Log("0000062005"));

        // Opening the page again (menu) shows it fresh: no "updated" message, no list.
        b.Get("email.aspx");
        // A plain GET must not show the update message or the last list again.
        Assert.Empty(b.Alerts());
        Assert.Empty(Rows(b));
    }

    [Fact]
    public void DeleteMailFromItsRowKeepsTheVendorFilterShown()
    {
        Mail("0000062006", "del1@v62.example");
        Mail("0000062006", "del2@v62.example");
        var b = Planner("emplanner5");
        b.Post("btnSearch", new() { ["txtVender"] = "62006" });
        var id = Rows(b)[0][0];
        // The delete link carries the vendor after the second '?', which lets the page list that
        // vendor again afterwards.
        Follow(b, Regex.Match(b.Html, $"href=\"(email_delete\\.aspx\\?DC={id}\\?0000062006)\"").Groups[1].Value);
        Assert.Equal(["ลบอีเมลล์แอดเดรสเรียบร้อย"], b.Alerts());
        Assert.Equal([["0000062006", "del2@v62.example"]], Rows(b).Select(r => r[1..]));
        Assert.Equal("0000062006", Value(b, "txtVender"));
        // Scalar gives null when the row no longer exists.
        Assert.Null(Db.Scalar(Db.Edi, "SELECT mail FROM tb_user_vender WHERE id_index = @p0", int.Parse(id)));
        Assert.Equal([["del1@v62.example", "DELETE", "emplanner5", DBNull.Value]], Log("0000062006"));
    }

    [Fact]
    public void ExportExcelOfTheVendorSearchedOrAllVendors()
    {
        Mail("0000062007", "x1@v62.example");
        Mail("0000062007", "x2@v62.example");
        var b = Planner("emplanner6");
        b.Post("btnSearch", new() { ["txtVender"] = "62007" });
        // The export follows the last search, so the file is named after the vendor searched.
        b.Post("btnExcel");
        Assert.Contains("VenderID-Email_0000062007.xlsx", b.Disposition);
        var sheet = new XLWorkbook(new MemoryStream(b.Body)).Worksheet(1);
        // Row 1 is the header; No counts from 1.
        Assert.Equal(["No", "VenderID", "Email"], sheet.Row(1).Cells(1, 3).Select(c => c.GetString()));
        Assert.Equal(["1", "0000062007", "x1@v62.example"], sheet.Row(2).Cells(1, 3).Select(c => c.GetString()));
        Assert.Equal(["2", "0000062007", "x2@v62.example"], sheet.Row(3).Cells(1, 3).Select(c => c.GetString()));
        Assert.Equal(3, sheet.LastRowUsed().RowNumber());

        b.Get("email.aspx");
        b.Post("btnSearchAll");
        b.Post("btnExcel");
        Assert.Contains("All_VenderID-Email.xlsx", b.Disposition);
        sheet = new XLWorkbook(new MemoryStream(b.Body)).Worksheet(1);
        var count = Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_user_vender WHERE vendor_sap <> '#N/A'"));
        // One sheet row per listed mail plus the header row.
        Assert.Equal(count + 1, sheet.LastRowUsed().RowNumber());
    }
}
