/*
 * Checks that the SA download pages zip the PDFs found on the FTP folder tree for a vendor and
 * month. Put writes small PDF-headed files under the run's ftp folder before the form is posted.
 * Entries then checks that the response is a zip and reads its entry names. Each test uses its own
 * users, vendor IDs and months, so files left by other tests in the shared site collection do not
 * change the expected zips.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>SA order downloads: download_sa.aspx (internal users), download_sa_vender.aspx (vendors).</summary>
[Collection("site")]
public class DownloadTests
{
    /// <summary>
    /// The only alert expected when no file exists for the vendor and month.
    /// </summary>
    const string NotFound = "ไม่พบข้อมูล";

    /// <summary>The month items of the page's list, "25-MM-yyyy To DD-MM-yyyy", current month first.</summary>
    static List<string> Months(Browser b) =>
        Regex.Matches(b.Html, "<option[^>]*value=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();

    /// <summary>Puts PDFs in SA_Document/Client_900/&lt;folder&gt;/&lt;yyyy&gt;/&lt;MM&gt;/ of the month item on the FTP server.</summary>
    static void Put(string folder, string month, params string[] names)
    {
        // For "25-MM-yyyy To DD-MM-yyyy", Substring(6, 4) is yyyy and Substring(3, 2) is MM, so
        // the folder is that of the item's start month.
        var dir = Path.Combine(SiteFixture.RunDir, "ftp", "SA_Document", "Client_900", folder, month.Substring(6, 4), month.Substring(3, 2));
        Directory.CreateDirectory(dir);
        foreach (var name in names)
            File.WriteAllText(Path.Combine(dir, name), "%PDF-1.4 " + name);
    }

    static List<string> Entries(Browser b)
    {
        // Checked first, so a page that answered with an alert fails here instead of inside the
        // zip reader.
        Assert.Equal("application/zip", b.ContentType);
        using var zip = new ZipArchive(new MemoryStream(b.Body));
        return zip.Entries.Select(e => e.Name).OrderBy(n => n).ToList();
    }

    /// <summary>
    /// Turns "DD-MM-yyyy" into yyMMDD: characters 8–9 are the year's last two digits, 3–4 the
    /// month, 0–1 the day; month[14..] skips "25-MM-yyyy To " to the end date.
    /// </summary>
    static string Stamp(string month) => month.Substring(8, 2) + month.Substring(3, 2) + month.Substring(0, 2);

    [Fact]
    public void PlannerDownloadsOneVendorsMonthAsZip()
    {
        var b = Seed.LoggedIn("dlplanner1", "3");
        b.Get("download_sa.aspx");
        var month = Months(b)[0];
        // The folder is named without the leading zeros of the ten-digit ID typed below.
        Put("51001", month, "a.pdf", "b.pdf");
        b.Post("Button1", new() { ["txtVender"] = "0000051001" });
        Assert.Equal(["a.pdf", "b.pdf"], Entries(b));
        Assert.Contains($"SAForm_0000051001_{Stamp(month)}_to_{Stamp(month[14..])}.zip", b.Disposition);

        b.Get("download_sa.aspx");
        b.Post("Button1", new() { ["txtVender"] = "0000051999" });
        Assert.Equal([NotFound], b.Alerts());
    }

    [Fact]
    public void AllVendorsMonthGivesOneZip()
    {
        var b = Seed.LoggedIn("dlplanner2", "3");
        b.Get("download_sa.aspx");
        var months = Months(b);
        Put("51002", months[5], "c.pdf");
        // One unpadded and one padded folder name; both must end up in the all-vendors zip.
        Put("0000051003", months[5], "d.pdf");
        b.Post("Button2", new() { ["ddl1"] = months[5] });
        var entries = Entries(b);
        Assert.Contains("c.pdf", entries);
        Assert.Contains("d.pdf", entries);
        Assert.Contains($"SAForm_{Stamp(months[5])}_to_{Stamp(months[5][14..])}.zip", b.Disposition);

        b.Get("download_sa.aspx");
        // No test puts files in the fifth month, so the page must report nothing found.
        b.Post("Button2", new() { ["ddl1"] = months[4] });
        Assert.Equal([NotFound], b.Alerts());
    }

    [Fact]
    public void VendorDownloadsItsOwnSaOrders()
    {
        var b = Seed.VendorLoggedIn("0000051004");
        b.Get("download_sa_vender.aspx");
        var month = Months(b)[0];
        Put("51004", month, "e.pdf");
        b.Post("Button1", new() { ["txtVender"] = "0000051004" });
        Assert.Equal(["e.pdf"], Entries(b));
        Assert.Contains("SAForm_0000051004_", b.Disposition);

        b.Get("download_sa_vender.aspx");
        b.Post("Button1", new() { ["txtVender"] = "0000051998" });
        Assert.Equal([NotFound], b.Alerts());
    }

    [Fact]
    public void ChosenMonthOtherThanTheFirstIsHonoured()
    {
        var planner = Seed.LoggedIn("dlplanner3", "3");
        var vendor = Seed.VendorLoggedIn("0000051005");
        // The same check runs on the planner page and on the vendor page, each with its own vendor
        // folder.
        foreach (var (b, page, id) in new[] { (planner, "download_sa.aspx", "51006"), (vendor, "download_sa_vender.aspx", "51005") })
        {
            b.Get(page);
            var month = Months(b)[1];
            Put(id, month, "prev.pdf");
            b.Post("Button1", new() { ["txtVender"] = id, ["ddl1"] = month });
            Assert.Equal(["prev.pdf"], Entries(b));
            Assert.Contains($"_{Stamp(month)}_to_", b.Disposition);
        }
    }

    [Fact]
    public void ShortVendorIdIsFoundAfterPaddingToTenDigits()
    {
        var planner = Seed.LoggedIn("dlplanner4", "3");
        var vendor = Seed.VendorLoggedIn("0000510007");
        foreach (var (b, page, id) in new[] { (planner, "download_sa.aspx", "510008"), (vendor, "download_sa_vender.aspx", "510007") })
        {
            b.Get(page);
            // The folder carries the ten-digit form, "0000" + "510008" = "0000510008", while the
            // short ID is typed.
            Put("0000" + id, Months(b)[0], "padded.pdf");
            b.Post("Button1", new() { ["txtVender"] = id });
            Assert.Equal(["padded.pdf"], Entries(b));
        }
    }
}
