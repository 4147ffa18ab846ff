/*
 * Drives the vendor's shipping-round pages end to end through a logged-in browser. Round seeds
 * three status lines for one SA and opens that SA's round list. Two of the lines share the 08:00
 * round and one sits alone at 13:00. FtpFile and Version write PDFs under run/ftp and a version
 * reply under run/sap, and this must happen before a download or preview is requested. The tests
 * check the round pages, the Excel export, the zipped downloads and the merged preview. Each test
 * uses its own vendor and SA numbers so their rows don't collide.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>The vendor's shipping rounds and labels: plan_vender_label, plan_vender_label_seql, plan_previewpdf_vender.</summary>
[Collection("site")]
public class VendorLabelTests
{
    /// <summary>Puts a shipping list (SL) or label (BC) PDF of version 0003 on the FTP stand-in.</summary>
    static void FtpFile(string kind, string vendor, string sa, string pair, int pages = 1)
    {
        // The folder is kind_Document/Client_900/vendor/2031/01, with leading zeros dropped from
        // the vendor, so "0000151003" becomes "151003".
        var dir = Path.Combine(SiteFixture.RunDir, "ftp", kind + "_Document", "Client_900", vendor.TrimStart('0'), "2031", "01");
        Directory.CreateDirectory(dir);
        // The name is kind, SA and pair, then 310115 and 080000 for 15-01-2031 08:00:00, then
        // version 0003. The content carries kind-pair, such as "SL-M01L001", so a test can tell
        // which file ended up where.
        File.WriteAllBytes(Path.Combine(dir, $"{kind}_{sa}_{pair}_310115_080000_0003.PDF"), PdfFile.Make(kind + "-" + pair, pages));
    }

    /// <summary>
    /// The 0003 in GT_RESULT matches the version in the names that FtpFile writes.
    /// </summary>
    static void Version() =>
        File.WriteAllText(Path.Combine(SiteFixture.RunDir, "sap", "ZMMF011VER.json"), "{\"GT_RESULT\": [[\"x\", \"y\", \"0003\"]]}");

    /// <summary>Two pairs (M01,L001) and (M02,L002) in the 08:00 round of 15-01-2031, one line at 13:00.</summary>
    static Browser Round(string vendor, string sa)
    {
        // The first two lines share the 08:00 slot but differ in MRP and location, which gives
        // round 1 the pairs M01L001 and M02L002. The third line, at 13:00, forms round 2.
        VendorPlanTests.Status(vendor, sa, "00010", "0001", sa + "a", "2031-01-15", "100.000", "F2*", vfDate: "2031-01-15", vfTime: "08:00:00");
        VendorPlanTests.Status(vendor, sa, "00020", "0001", sa + "b", "2031-01-15", "20.000", "F2*", vfDate: "2031-01-15", vfTime: "08:00:00", mrp: "M02", location: "L002");
        VendorPlanTests.Status(vendor, sa, "00010", "0002", sa + "c", "2031-01-15", "5.000", "F2*", vfDate: "2031-01-15", vfTime: "13:00:00");
        var b = VendorPlanTests.Search(vendor, "Vender Firm");
        b.Get("plan_vender_label.aspx?DC=" + sa);
        return b;
    }

    [Fact]
    public void RoundsOfAnSaAndTheLinesOfARound()
    {
        var b = Round("0000151001", "5515100001");
        // Two rounds are listed, and each round's link key begins with 20310115, followed by the
        // round's time.
        Assert.Equal(("ACME Co", "5515100001", "Vender Firm", "พบ 2 ข้อมูล"), (b.Text("lblCompany"), b.Text("lblSANo"), b.Text("lblEvent"), b.Text("lblResultSearch")));
        Assert.Contains("plan_vender_label_seql.aspx?DC=203101150800001", b.Html);
        Assert.Contains("plan_vender_label_seql.aspx?DC=203101151300002", b.Html);
        // Round 1 holds the two 08:00 lines, and the shipping-list button appears on its page.
        b.Get("plan_vender_label_seql.aspx?DC=203101150800001");
        Assert.Equal(("Round: 1", "15 - 01 - 2031", "08:00:00", "พบ 2 ข้อมูล"), (b.Text("lblRound"), b.Text("lblDate"), b.Text("lblTime"), b.Text("lblResultSearch")));
        Assert.Contains("btnDLSH", b.Html);
    }

    [Fact]
    public void ExportARoundToExcel()
    {
        var b = Round("0000151002", "5515100002");
        b.Get("plan_vender_label_seql.aspx?DC=203101151300002");
        // Round 2 has a single line, so the sheet holds a header row and exactly one data row,
        // with the line's 0002 in column 4 and its quantity 5.000 in column 12.
        b.Post("btnDLAll");
        Assert.Contains("SAS_Shipping_Vender_Firm_5515100002_2031-01-15.xlsx", b.Disposition);
        using var wb = new XLWorkbook(new MemoryStream(b.Body));
        var ws = wb.Worksheet(1);
        Assert.Equal(("Vender_Firm_Qty_", "0002", "5.000"), (ws.Cell(1, 12).GetString(), ws.Cell(2, 4).GetString(), ws.Cell(2, 12).GetString()));
        Assert.True(ws.Row(3).IsEmpty());
    }

    static List<string> Zip(byte[] body) =>
        new ZipArchive(new MemoryStream(body)).Entries.Select(e => e.Name).OrderBy(n => n).ToList();

    [Fact]
    public void DownloadShippingListsLabelsOrBothAsZips()
    {
        Version();
        foreach (var pair in new[] { "M01L001", "M02L002" })
        {
            FtpFile("SL", "0000151003", "5515100003", pair);
            FtpFile("BC", "0000151003", "5515100003", pair);
        }
        var b = Round("0000151003", "5515100003");
        var round = "plan_vender_label_seql.aspx?DC=203101150800001";
        b.Get(round);
        b.Post("btnDLSH");
        Assert.Contains("Shipping_5515100003_310115_080000_0000151003.zip", b.Disposition);
        Assert.Equal(["SL_5515100003_M01L001_310115_080000_0003.PDF", "SL_5515100003_M02L002_310115_080000_0003.PDF"], Zip(b.Body));
        // The round page is loaded again before each button post.
        b.Get(round);
        b.Post("btnDLLB");
        Assert.Contains("Label_5515100003_310115_080000_0000151003.zip", b.Disposition);
        Assert.Equal(["BC_5515100003_M01L001_310115_080000_0003.PDF", "BC_5515100003_M02L002_310115_080000_0003.PDF"], Zip(b.Body));
        b.Get(round);
        b.Post("btnDLCommon");
        Assert.Contains("ShippingAndLabel_5515100003_310115_080000_0000151003.zip", b.Disposition);
        // The combined archive holds both SL files and both BC files.
        Assert.Equal(4, Zip(b.Body).Count);
        // calls.log must show a ZMMF011VER call for the M02L002 file name.
        Assert.Contains(File.ReadAllLines(Path.Combine(SiteFixture.RunDir, "sap", "calls.log")),
                        l => l == "ZMMF011VER I_FILENAME=5515100003_M02L002_310115_080000 I_VERSION=0000");

        // Round 2 has no files on FTP, so the download raises an alert instead of returning a
        // file.
        b.Get("plan_vender_label_seql.aspx?DC=203101151300002");
        b.Post("btnDLSH");
        Assert.Contains("ไม่พบไฟล์ โปรดติดต่อเจ้าหน้าที่ที่ท่านติดต่อประสานงาน", b.Alerts());
    }

    [Fact]
    public void PreviewMergesTheRoundsShippingLists()
    {
        Version();
        FtpFile("SL", "0000151004", "5515100004", "M01L001");
        // The second file has two pages, so the merged preview should total 1 + 2 = 3.
        FtpFile("SL", "0000151004", "5515100004", "M02L002", pages: 2);
        var b = Round("0000151004", "5515100004");
        Assert.Contains("plan_previewpdf_vender.aspx?DC=203101150800001", b.Html);
        b.Get("plan_previewpdf_vender.aspx?DC=203101150800001");
        Assert.Equal("application/pdf", b.ContentType);
        Assert.StartsWith("inline", b.Disposition);
        Assert.Equal(3, PdfFile.Pages(b.Body));   // slip: now and then cut to Not_found.pdf's length
        var text = Encoding.Latin1.GetString(b.Body);
        // SL-M01L001 must come before SL-M02L002, so the files are merged in pair order.
        Assert.True(text.IndexOf("SL-M01L001") < text.IndexOf("SL-M02L002") && text.Contains("SL-M01L001"));

        b.Get("plan_previewpdf_vender.aspx?DC=203101151300002");
        // With no file for round 2, the preview returns src/Not_found.pdf byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(SiteFixture.Root, "src", "Not_found.pdf")), b.Body);
    }

    [Fact]
    public void PreviewKeepsThePairsAfterAMissingOne()
    {
        // Only the second pair's file exists, so the preview still shows that one page even though
        // the first pair has no file.
        Version();
        FtpFile("SL", "0000151005", "5515100005", "M02L002");
        var b = Round("0000151005", "5515100005");
        b.Get("plan_previewpdf_vender.aspx?DC=203101150800001");
        Assert.Equal(1, PdfFile.Pages(b.Body));
        Assert.Contains("SL-M02L002", Encoding.Latin1.GetString(b.Body));
    }
}
