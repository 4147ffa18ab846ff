/*
 * Checks the manager's shipping-round pages for plant 1001. FirmLine seeds F2 lines into
 * tb_planing_status. FtpFile writes SL_ and BC_ PDFs under the run directory's ftp folder, and
 * SapVersion writes SAP's ZMMF011VER answer. Rounds logs in, searches MP Firm lines in August 2030
 * and opens the SA's round list. Each test then opens a round, posts its download or preview
 * buttons, and checks file names, zip entries, Excel rows, merged PDF pages and alerts. Rows and
 * ZipNames read the HTML or body of the browser's last response.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>Manager (level 1): plan_mgr_label, plan_mgr_label_seq, plan_previewpdf_mgr.</summary>
[Collection("site")]
public class ManagerLabelTests
{
    /// <summary>A firm (F2) schedule line of plant 1001 shipped on date/time.</summary>
    static void FirmLine(string vender, string sa, string item, string date, string time, string mrp, string location, int qty) =>
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_status (SAKey_,SANo_,Item_,Sequence_,VenderID_,Company_,Plant_,Location_,MRP_Control_,MRP_Name_,MatNo_," +
                        "ArticleMat_,Description_,MRP_Firm_Date_,MRP_Firm_Time_,MRP_Firm_Qty_,MRP_Firm_Unit_,Price_,Status_,Status_Modify_,F0_,CKD_,WorkOn_) VALUES " +
                        "(@p0,@p1,@p2,'1',@p3,'Company ' + @p3,'1001',@p4,@p5,'Planner','MAT' + @p2,'ART','Part',@p6,@p7,@p8,'PC',2,'F2',0,0,0,1)",
                sa + item, sa, item, vender, location, mrp, date, time, qty.ToString());

    /// <summary>Puts SL_ or BC_ file of vendor 12345-style id (no leading zeros) on the FTP stand-in.</summary>
    static void FtpFile(string kind, string vender, string name, int pages = 1)
    {
        // The path is kind_Document/Client_900/vendor/2030/08, with the vendor's leading zeros
        // trimmed. For example, "0000082002" gives .../SL_Document/Client_900/82002/2030/08. Year
        // and month are fixed, so only August 2030 rounds can find these files.
        var dir = Path.Combine(SiteFixture.RunDir, "ftp", kind + "_Document", "Client_900", vender.TrimStart('0'), "2030", "08");
        Directory.CreateDirectory(dir);
        // The PDF text carries kind-name, for example "SL-5582000003_A02L002_...". The preview
        // tests search for these markers in merged output, and pages sets the page count they add
        // up.
        File.WriteAllBytes(Path.Combine(dir, kind + "_" + name + "_0003.PDF"), PdfFile.Make(kind + "-" + name, pages));
    }

    /// <summary>
    /// The third GT_RESULT value, "0003", equals the version suffix FtpFile puts in every file
    /// name.
    /// </summary>
    static void SapVersion() =>
        File.WriteAllText(Path.Combine(SiteFixture.RunDir, "sap", "ZMMF011VER.json"), "{\"GT_RESULT\": [[\"x\", \"y\", \"0003\"]]}");

    /// <summary>Login → MP Firm search on the home page → the SA's shipping rounds.</summary>
    static Browser Rounds(string user, string vender, string sa)
    {
        ManagerApproveTests.SapConnection();
        // The assertion checks that the search result links to the SA before the page is opened. A
        // missing or filtered line therefore fails here rather than on the rounds page.
        var browser = ManagerApproveTests.Search(user, vender, "01-08-2030", "31-08-2030", "MP Firm");
        Assert.Contains("plan_mgr_label.aspx?DC=" + sa, browser.Html);
        browser.Get("plan_mgr_label.aspx?DC=" + sa);
        return browser;
    }

    /// <summary>
    /// Singleline lets a row span several lines, and the lazy match stops at the first closing tr.
    /// Each cell's tags are stripped and its text is trimmed. Cell 0 is the first column, so
    /// callers slice from index 1.
    /// </summary>
    static List<string[]> Rows(Browser browser, string cls) =>
        Regex.Matches(browser.Html, "<tr class=\"" + cls + "\".*?</tr>", RegexOptions.Singleline)
             .Select(r => Regex.Matches(r.Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline)
                               .Select(c => Regex.Replace(c.Groups[1].Value, "<[^>]+>", "").Trim()).ToArray()).ToList();

    /// <summary>
    /// Entry names are sorted so the assertions do not depend on the order in which the zip was
    /// written.
    /// </summary>
    static List<string> ZipNames(Browser browser) =>
        new ZipArchive(new MemoryStream(browser.Body)).Entries.Select(e => e.FullName).OrderBy(n => n).ToList();

    [Fact]
    public void RoundsOfAnSaThenARoundsLinesAndItsExcel()
    {
        // The two 15-08 14:00 lines form one round of 40 + 1500 = 1540, shown as "1,540". The
        // 16-08 09:30 line starts a separate round of 5.
        FirmLine("0000082001", "5582000001", "00010", "2030-08-15", "14:00:00", "A01", "L001", 40);
        FirmLine("0000082001", "5582000001", "00020", "2030-08-15", "14:00:00", "A01", "L001", 1500);
        FirmLine("0000082001", "5582000001", "00010", "2030-08-16", "09:30:00", "A01", "L001", 5);
        var browser = Rounds("MGR1001l", "82001", "5582000001");
        Assert.Equal("5582000001", browser.Text("lblSANo"));
        Assert.Equal("0000082001", browser.Text("lblVender"));
        var rounds = Rows(browser, "round");
        // Cells 1 to 4 hold date, time, round number within that date, and quantity sum. Each
        // date's first round is "1".
        Assert.Equal(["15-08-2030", "14:00:00", "1", "1,540"], rounds[0][1..5]);
        Assert.Equal(["16-08-2030", "09:30:00", "1", "5"], rounds[1][1..5]);
        // The round key is yyyyMMdd, then HHmm, then a three-digit round number: 2030-08-15 14:00
        // round 1 gives 203008151400001.
        Assert.Contains("plan_previewpdf_mgr.aspx?DC=203008151400001", browser.Html);

        browser.Get("plan_mgr_label_seq.aspx?DC=203008151400001");
        Assert.Equal("Round: 1", browser.Text("lblRound"));
        Assert.Equal("15 - 08 - 2030", browser.Text("lblDate"));
        // The round page lists only that round's two items, ordered by item.
        Assert.Equal(["00010", "00020"], Rows(browser, "line").Select(r => r[1]));
        Assert.Contains("btnDLSH", browser.Html);

        // One row per line of the round, plus the header, gives the three used rows checked below.
        browser.Post("btnDLAll");
        Assert.Contains("SAS_Shipping_Firm_5582000001_2030-08-15.xlsx", browser.Disposition);
        using var book = new XLWorkbook(new MemoryStream(browser.Body));
        var sheet = book.Worksheet(1);
        var header = sheet.Row(1).CellsUsed().Select(c => c.GetString()).ToList();
        // Item_ is found by header name; IndexOf is zero-based while cell columns start at 1,
        // hence + 1.
        Assert.Equal(["00010", "00020"], new[] { 2, 3 }.Select(r => sheet.Cell(r, header.IndexOf("Item_") + 1).GetString()));
        Assert.Equal(3, sheet.RowsUsed().Count());
    }

    [Fact]
    public void DownloadShippingListsLabelsOrBothAsZips()
    {
        SapVersion();
        // The 20-08 08:00 round has two MRP/location pairs, A01L001 and A02L002. File names are
        // SA_MRPLocation_yyMMdd_HHmmss, so 2030-08-20 08:00 becomes 300820_080000.
        FirmLine("0000082002", "5582000002", "00010", "2030-08-20", "08:00:00", "A01", "L001", 10);
        FirmLine("0000082002", "5582000002", "00020", "2030-08-20", "08:00:00", "A02", "L002", 10);
        FirmLine("0000082002", "5582000002", "00010", "2030-08-21", "08:00:00", "A01", "L001", 10);
        FtpFile("SL", "0000082002", "5582000002_A01L001_300820_080000");
        FtpFile("SL", "0000082002", "5582000002_A02L002_300820_080000");
        // Only A01L001 gets a label (BC) file, while both pairs get shipping lists.
        FtpFile("BC", "0000082002", "5582000002_A01L001_300820_080000");
        var browser = Rounds("MGR1001d", "82002", "5582000002");
        browser.Get("plan_mgr_label_seq.aspx?DC=203008200800001");

        browser.Post("btnDLSH");
        Assert.Contains("Shipping_5582000002_300820_080000_0000082002.zip", browser.Disposition);
        Assert.Equal(["SL_5582000002_A01L001_300820_080000_0003.PDF", "SL_5582000002_A02L002_300820_080000_0003.PDF"], ZipNames(browser));
        // The SAP call log records ZMMF011VER with the file stem and I_VERSION=0000.
        Assert.Contains("ZMMF011VER I_FILENAME=5582000002_A02L002_300820_080000 I_VERSION=0000",
            File.ReadAllText(Path.Combine(SiteFixture.RunDir, "sap", "calls.log")));
        Assert.Contains("USER 'p1001' logged in", File.ReadAllText(Path.Combine(SiteFixture.RunDir, "ftp.log")));

        // The round page is loaded again before each post, because the previous response was a
        // download rather than the page.
        browser.Get("plan_mgr_label_seq.aspx?DC=203008200800001");
        browser.Post("btnDLLB");
        Assert.Contains("Label_5582000002_300820_080000_0000082002.zip", browser.Disposition);
        // Only one label exists, so the label zip holds one entry.
        Assert.Equal(["BC_5582000002_A01L001_300820_080000_0003.PDF"], ZipNames(browser));

        // The second pair has no label: both together are refused.
        browser.Get("plan_mgr_label_seq.aspx?DC=203008200800001");
        browser.Post("btnDLCommon");
        Assert.Contains("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", browser.Alerts());

        // A round without any file on the FTP server.
        browser.Get("plan_mgr_label_seq.aspx?DC=203008210800001");
        browser.Post("btnDLSH");
        Assert.Contains("ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว", browser.Alerts());
    }

    [Fact]
    public void PreviewMergesTheRoundsShippingListsEvenAfterAMissingOne()
    {
        SapVersion();
        // Round 22-08 10:00 has three pairs. A01L001 gets no shipping list, A02L002 gets a
        // one-page list and A03L003 a two-page list.
        FirmLine("0000082003", "5582000003", "00010", "2030-08-22", "10:00:00", "A01", "L001", 10);
        FirmLine("0000082003", "5582000003", "00020", "2030-08-22", "10:00:00", "A02", "L002", 10);
        FirmLine("0000082003", "5582000003", "00030", "2030-08-22", "10:00:00", "A03", "L003", 10);
        FirmLine("0000082003", "5582000003", "00010", "2030-08-23", "10:00:00", "A01", "L001", 10);
        // The first pair's shipping list is missing; the others have 1 and 2 pages.
        FtpFile("SL", "0000082003", "5582000003_A02L002_300822_100000");
        FtpFile("SL", "0000082003", "5582000003_A03L003_300822_100000", pages: 2);
        var browser = Rounds("MGR1001p", "82003", "5582000003");

        browser.Get("plan_mgr_label_seq.aspx?DC=203008221000001");
        browser.Post("btnPreview");
        Assert.Equal("application/pdf", browser.ContentType);
        Assert.Contains("Shipping_5582000003_300822_100000_0000082003.PDF", browser.Disposition);
        // Latin1 maps each byte to one character, so the text markers can be searched in the
        // binary PDF.
        var merged = Encoding.Latin1.GetString(browser.Body);
        Assert.Contains("SL-5582000003_A02L002_300822_100000", merged);
        Assert.Contains("SL-5582000003_A03L003_300822_100000", merged);

        // The two lists found give 1 + 2 = 3 pages.
        Assert.Equal(3, PdfFile.Pages(browser.Body));

        // slip: the preview page came cut to Not_found.pdf's length
        browser.Get("plan_previewpdf_mgr.aspx?DC=203008221000001");
        Assert.Equal("application/pdf", browser.ContentType);
        Assert.Contains("Shipping_5582000003_300822_100000_0000082003.PDF", browser.Disposition);
        Assert.Equal(3, PdfFile.Pages(browser.Body));
        merged = Encoding.Latin1.GetString(browser.Body);
        Assert.Contains("SL-5582000003_A02L002_300822_100000", merged);
        Assert.Contains("SL-5582000003_A03L003_300822_100000", merged);

        // No shipping list for that round: the page answers with Not_found.pdf.
        browser.Get("plan_previewpdf_mgr.aspx?DC=203008231000001");
        Assert.Equal("application/pdf", browser.ContentType);
        // Not_found.pdf is read from the source folder and compared byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(SiteFixture.Root, "src", "Not_found.pdf")), browser.Body);
    }
}
