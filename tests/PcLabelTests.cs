/*
 * Checks the buyer's per-SA pages for shipping rounds, the grid of rounds and the files a buyer
 * downloads or previews for them. Rounds creates five firm lines of one SA, grouped into three
 * rounds by date and time. It then logs a buyer in, searches the home page and opens plan_pc_label
 * for that SA. Pdf writes shipping-list (SL) and label (BC) PDFs into the FTP folder layout under
 * the run directory, and the site's downloads and previews are checked against those files. Each
 * test passes its own digit and user, so SAs, vendors and files stay apart while the "site"
 * collection runs the tests one at a time.
 */
using System.IO.Compression;
using ClosedXML.Excel;
using Xunit;
using static EdiCenter.Tests.BuyerTests;

namespace EdiCenter.Tests;

/// <summary>The buyer's shipping rounds and labels of a firm SA: plan_pc_label, plan_pc_label_seq, plan_previewpdf_pc.</summary>
[Collection("site")]
public class PcLabelTests
{
    /// <summary>
    /// Alert expected when a round has no shipping-list file on the FTP server, as for the 14:00
    /// round in DownloadShippingListsAndLabelsAsZips.
    /// </summary>
    const string NoFile = "ไม่พบไฟล์ โปรดตรวจสอบว่า MRP ได้มีการเซ็ตให้ออกไฟล์ Shipping ที่ระบบ SAP แล้ว";

    /// <summary>A shipping list (SL) or label (BC) PDF of a round on the FTP server, version 0001.</summary>
    static void Pdf(string kind, string vender, string sa, string mrpLoc, string date, string time, int pages = 1)
    {
        // The folder is ftp/{kind}_Document/Client_900/{vendor without leading zeros}/{yyyy}/{MM},
        // with date given as yyyy-MM-dd; vendor 0000082001 and 2031-03-05 give .../82001/2031/03.
        var dir = Path.Combine(SiteFixture.RunDir, "ftp", kind + "_Document", "Client_900", vender.TrimStart('0'), date[..4], date[5..7]);
        // Several PDFs of one month share this folder, and creating a folder that already exists
        // does nothing.
        Directory.CreateDirectory(dir);
        // The name is {kind}_{sa}_{mrpLoc}_{yyMMdd}_{HHmmss}_0001.PDF, for example
        // SL_5582000001_A81L001_310305_083000_0001.PDF; each page shows "{kind}-{mrpLoc}" so the
        // files can be told apart.
        File.WriteAllBytes(Path.Combine(dir, $"{kind}_{sa}_{mrpLoc}_{date[2..4]}{date[5..7]}{date[8..]}_{time.Replace(":", "")}_0001.PDF"),
                           PdfFile.Make(kind + "-" + mrpLoc, pages));
    }

    /// <summary>Rounds of SA 558x000001 (vendor 0000058x01): 05-03 08:30 (L001, L002), 05-03 14:00, 06-03 08:30 (L001, L002).</summary>
    static Browser Rounds(string x, string user)
    {
        // The digit x fills both numbers: x = "1" gives SA 5581000001 and vendor 0000081001.
        string sa = $"558{x}000001", v = $"000008{x}001";
        SapLogon();
        // The third field of the canned ZMMF011VER answer is 0001, the same version suffix that
        // Pdf puts on every file.
        SapAnswer("ZMMF011VER", "{\"E_MESSAGE\": \"\", \"GT_RESULT\": [[\"x\", \"y\", \"0001\"]]}");
        // The rounds are 05-03 08:30 (L001 10 at 2.5, L002 5 at 2, totalling 15 and 35), 05-03
        // 14:00 (4 at 2.5, totalling 4 and 10) and 06-03 08:30 (two lines of 2 at 2.5, totalling 4
        // and 10).
        Firm(sa, "00010", v, "2031-03-05", "08:30:00", price: 2.5m, qty: "10.000", mrp: "A81");
        Firm(sa, "00020", v, "2031-03-05", "08:30:00", price: 2m, qty: "5.000", location: "L002", mrp: "A81");
        Firm(sa, "00010", v, "2031-03-05", "14:00:00", price: 2.5m, qty: "4.000", mrp: "A81");
        Firm(sa, "00010", v, "2031-03-06", "08:30:00", price: 2.5m, qty: "2.000", mrp: "A81");
        Firm(sa, "00020", v, "2031-03-06", "08:30:00", price: 2.5m, qty: "2.000", location: "L002", mrp: "A81");
        var b = Seed.LoggedIn(user, "2");
        b.Get("plan_buyer_home.aspx");
        // The search covers all of March with the MP Firm filter, so every round above is found;
        // the label page is reached through the link the search renders.
        b.Post("btnSearch", new() { ["txtPlant"] = "1001", ["txtVender"] = v, ["ddlF"] = "MP Firm", ["txtSearchDate"] = "01-03-2031", ["txtSearchDateLast"] = "31-03-2031" });
        Assert.Contains($"plan_pc_label.aspx?DC={sa}", b.Html);
        b.Get($"plan_pc_label.aspx?DC={sa}");
        return b;
    }

    /// <summary>
    /// The response body is read as a zip, and the entry names are sorted so that assertions do not
    /// depend on the order of entries.
    /// </summary>
    static List<string> ZipNames(Browser b) =>
        new ZipArchive(new MemoryStream(b.Body)).Entries.Select(e => e.Name).OrderBy(n => n).ToList();

    [Fact]
    public void RoundsOfAnSaWithQuantityAndAmountAndTheirExcel()
    {
        var b = Rounds("1", "pclabel1");
        Assert.Equal("พบ 3 ข้อมูล", b.Text("lblResultSearch"));
        // Rounds are listed by date, then by time.
        Assert.Equal(["05-03-2031", "05-03-2031", "06-03-2031"], Cells(b.Html, "date"));
        Assert.Equal(["08:30:00", "14:00:00", "08:30:00"], Cells(b.Html, "time"));
        // A round key is yyyyMMddHHmm plus a three-digit round number that starts again each day:
        // 05-03 14:00 is round 002, while 06-03 08:30 is round 001 again.
        Assert.Contains("<a href='plan_pc_label_seq.aspx?DC=203103051400002'>2</a>", b.Html);
        Assert.Contains("plan_previewpdf_pc.aspx?DC=203103060830001", b.Html);
        // Quantities are summed per round: 10 + 5 = 15 for the first round.
        Assert.Equal(["15", "4", "4"], Cells(b.Html, "qty"));
        // the amount is price x quantity, 2.5 x 10 + 2 x 5, the price not rounded first
        Assert.Equal(["35", "10", "10"], Cells(b.Html, "amount"));

        // The export covers the whole searched range, and its file name carries the SA and the
        // home search dates.
        b.Post("btnDLAll");
        Assert.Contains("SAS_Shipping_Firm_5581000001_2031-03-01_to_2031-03-31.xlsx", b.Disposition);
        var sheet = new XLWorkbook(new MemoryStream(b.Body)).Worksheet(1);
        Assert.Equal("PriceOfUnit", sheet.Cell(1, 13).GetString());
        // Six rows are one header row plus one row per firm line (five), not one row per round.
        Assert.Equal(6, sheet.LastRowUsed().RowNumber());
    }

    [Fact]
    public void DownloadShippingListsAndLabelsAsZips()
    {
        // Only the first round has files: shipping lists for both of its locations, and a label
        // for L001 alone.
        Pdf("SL", "0000082001", "5582000001", "A81L001", "2031-03-05", "08:30:00");
        Pdf("SL", "0000082001", "5582000001", "A81L002", "2031-03-05", "08:30:00");
        Pdf("BC", "0000082001", "5582000001", "A81L001", "2031-03-05", "08:30:00");
        var b = Rounds("2", "pclabel2");
        // The shipping-list zip covers the whole range, and its name uses yyMMdd of both ends of
        // the range and the vendor.
        b.Post("btnDLSH");
        Assert.Contains("Shipping_5582000001_310301_to_310331_0000082001.zip", b.Disposition);
        Assert.Equal(["SL_5582000001_A81L001_310305_083000_0001.PDF", "SL_5582000001_A81L002_310305_083000_0001.PDF"], ZipNames(b));
        // The ZMMF011VER call names the file without its kind prefix and version suffix, and asks
        // with I_VERSION=0000.
        Assert.Contains("ZMMF011VER I_FILENAME=5582000001_A81L001_310305_083000 I_VERSION=0000",
                        File.ReadAllText(Path.Combine(SiteFixture.RunDir, "sap", "calls.log")));
        // The page is fetched again so that the next button post starts from the round list, not
        // from the zip response.
        b.Get("plan_pc_label.aspx?DC=5582000001");
        b.Post("btnDLLB");
        Assert.Equal(["BC_5582000001_A81L001_310305_083000_0001.PDF"], ZipNames(b));
        b.Get("plan_pc_label.aspx?DC=5582000001");
        // Here btnDLCommon gives an alert instead of a zip, because only one of the round's two
        // labels exists.
        b.Post("btnDLCommon");
        Assert.Contains("ผิดพลาด จำนวนไฟล์ไม่สมบูรณ์ โปรดทำรายการใหม่อีกครั้ง", b.Alerts());

        // On a single round's page the zip name uses that round's yyMMdd_HHmmss instead of the
        // search range.
        b.Get("plan_pc_label_seq.aspx?DC=203103050830001");
        b.Post("btnDLSH");
        Assert.Contains("Shipping_5582000001_310305_083000_0000082001.zip", b.Disposition);
        Assert.Equal(2, ZipNames(b).Count);
        // Round 002 of 05-03 has no PDF on the FTP server.
        b.Get("plan_pc_label_seq.aspx?DC=203103051400002");
        b.Post("btnDLSH");
        Assert.Contains(NoFile, b.Alerts());
    }

    [Fact]
    public void LinesOfARoundAndTheirExcel()
    {
        var b = Rounds("3", "pclabel3");
        b.Get("plan_pc_label_seq.aspx?DC=203103050830001");
        // The round number shown is the key's last three digits, 001.
        Assert.Equal("Round: 1", b.Text("lblRound"));
        Assert.Equal("พบ 2 ข้อมูล", b.Text("lblResultSearch"));
        Assert.Equal(["L001", "L002"], Cells(b.Html, "location"));
        b.Post("btnDLAll");
        // A single round's export is named by the round date alone.
        Assert.Contains("SAS_Shipping_Firm_5583000001_2031-03-05.xlsx", b.Disposition);
        var sheet = new XLWorkbook(new MemoryStream(b.Body)).Worksheet(1);
        // Rows 2 and 3 hold the round's two items, and row 4 is empty, so the 14:00 line of the
        // same day is left out.
        Assert.Equal(["00010", "00020"], new[] { sheet.Cell(2, 3).GetString(), sheet.Cell(3, 3).GetString() });
        Assert.True(sheet.Cell(4, 1).IsEmpty());
    }

    [Fact]
    public void VendorFirmRoundListsItsLinesAndPreview()
    {
        SapLogon();
        // A vendor firm line (F2*) is grouped by the vendor's date and time, not by the MRP date
        // 2031-03-10 07:00.
        Firm("5585000001", "00010", "0000085001", "2031-03-10", "07:00:00", "F2*", venderDate: "2031-03-11", venderTime: "09:00:00");
        var b = Seed.LoggedIn("pclabel5", "2");
        b.Get("plan_buyer_home.aspx");
        // The vendor is searched by its short form, 85001.
        b.Post("btnSearch", new() { ["txtPlant"] = "1001", ["txtVender"] = "85001", ["ddlF"] = "Vender Firm", ["txtSearchDate"] = "01-03-2031", ["txtSearchDateLast"] = "31-03-2031" });
        b.Get("plan_pc_label.aspx?DC=5585000001");
        // The key 203103110900001 is built from the vendor date 2031-03-11 09:00, round 001.
        Assert.Contains("plan_pc_label_seq.aspx?DC=203103110900001", b.Html);
        b.Get("plan_pc_label_seq.aspx?DC=203103110900001");
        Assert.Equal("พบ 1 ข้อมูล", b.Text("lblResultSearch"));
        // The PDF is written after the pages were first loaded; the preview below still finds it.
        Pdf("SL", "0000085001", "5585000001", "A71L001", "2031-03-11", "09:00:00");
        b.Get("plan_pc_label.aspx?DC=5585000001");
        b.Get("plan_previewpdf_pc.aspx?DC=203103110900001");
        Assert.Contains("Shipping_5585000001_310311_090000_0000085001.PDF", b.Disposition);
    }

    [Fact]
    public void PreviewMergesTheRoundsShippingLists()
    {
        // The 05-03 08:30 round gets a one-page list for L001 and a two-page list for L002; the
        // 06-03 round gets only L002.
        Pdf("SL", "0000084001", "5584000001", "A81L001", "2031-03-05", "08:30:00");
        Pdf("SL", "0000084001", "5584000001", "A81L002", "2031-03-05", "08:30:00", pages: 2);
        Pdf("SL", "0000084001", "5584000001", "A81L002", "2031-03-06", "08:30:00");
        var b = Rounds("4", "pclabel4");
        // The preview merges the round's lists into one inline PDF, 1 + 2 = 3 pages.
        b.Get("plan_previewpdf_pc.aspx?DC=203103050830001");
        Assert.Equal("application/pdf", b.ContentType);
        Assert.Contains("inline", b.Disposition);
        Assert.Contains("Shipping_5584000001_310305_083000_0000084001.PDF", b.Disposition);
        Assert.Equal(3, PdfFile.Pages(b.Body));   // slip: cut to Not_found.pdf's length

        // A round without any list gets back the bytes of src/Not_found.pdf unchanged.
        b.Get("plan_previewpdf_pc.aspx?DC=203103051400002");
        Assert.Equal("application/pdf", b.ContentType);
        Assert.Equal(File.ReadAllBytes(Path.Combine(SiteFixture.Root, "src", "Not_found.pdf")), b.Body);

        // the round's own preview skips a missing list (L001) as plan_previewpdf_pc does
        b.Get("plan_pc_label.aspx?DC=5584000001");
        b.Get("plan_pc_label_seq.aspx?DC=203103060830001");
        b.Post("btnPreview");
        Assert.Contains("Shipping_5584000001_310306_083000_0000084001.PDF", b.Disposition);
        // Only L002's single page exists for 06-03.
        Assert.Equal(1, PdfFile.Pages(b.Body));
    }
}
