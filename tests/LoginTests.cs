/*
 * Logs users of each kind into the shared site run and checks where they land. It reads the menu
 * links in the returned HTML and counts rows in tb_login_user_edi: one per successful login and
 * none for a refused one. Seed provides users and logged-in browsers, while checks that need a
 * clean session use a new Browser. Further tests cover the mail-link login pages, password
 * changes, logout and the contact page. The mail-link pages take a DC naming vendor, plant and a
 * date range, and the next page opens already searched with it.
 */
using Xunit;

namespace EdiCenter.Tests;

[Collection("site")]
public class LoginTests
{
    /// <summary>
    /// Counts this user's login log rows; the table is shared, so each test uses its own user
    /// names.
    /// </summary>
    static int LogRows(string user) =>
        Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_login_user_edi WHERE login_user = @p0", user));

    [Fact]
    public void HeadOfficeLoginsLandOnTheirRoleMenu()
    {
        // Head office users log in without a site: level 3 gets the upload menu and level 2 the
        // buyer menu.
        var planner = Seed.LoggedIn("hoplanner", "3");
        Assert.EndsWith("MainPage.aspx", planner.Url);
        Assert.Contains("plan_upload_home.aspx", planner.Html);
        var buyer = Seed.LoggedIn("hobuyer", "2");
        Assert.Contains("plan_buyer_home.aspx", buyer.Html);
        Assert.Equal(1, LogRows("hoplanner"));
        Assert.Equal(1, LogRows("hobuyer"));
    }

    [Fact]
    public void PlantLoginsOfEachLevel()
    {
        // With a plant, level 3 gets the upload menu, level 1 the approval menu and level 2 the
        // buyer menu.
        Assert.Contains("plan_upload_home.aspx", Seed.LoggedIn("M01_1001", "3", "1001").Html);
        Assert.Contains("plan_approve_home.aspx", Seed.LoggedIn("MGR1002", "1", "1002").Html);
        Assert.Contains("plan_buyer_home.aspx", Seed.LoggedIn("PCB_1003", "2", "1003").Html);
        Assert.Equal(1, LogRows("MGR1002"));
    }

    [Fact]
    public void SuperPasswordLogsInAsThePlantUser()
    {
        Seed.User("M02_1004", "ownpass123", "3", "1004");
        // A password stored in tb_admin_password opens the plant account instead of the user's own
        // password, and it is logged like a normal login.
        Db.Exec(Db.Edi, "INSERT INTO tb_admin_password (pass_name) VALUES ('master9999')");
        var browser = new Browser();
        browser.Login("M02_1004", "master9999", "1004");
        Assert.Contains("plan_upload_home.aspx", browser.Html);
        Assert.Equal(1, LogRows("M02_1004"));
    }

    [Fact]
    public void VendorLoginWithAndWithoutProfile()
    {
        // A vendor with a profile lands on the order page, one seeded without a profile on the
        // invoice page; vendors log in without a plant.
        Assert.Contains("plan_order_home_new.aspx", Seed.VendorLoggedIn("0000070001").Html);
        Seed.Vendor("0000070002", "vpass12345", profile: false);
        var browser = new Browser();
        browser.Login("0000070002", "vpass12345");
        Assert.Contains("plan_invoice_home.aspx", browser.Html);
        Assert.Equal(1, LogRows("0000070001"));
        Assert.Equal(1, LogRows("0000070002"));
    }

    [Fact]
    public void WrongPasswordOrEmptyFieldIsRefused()
    {
        Seed.User("wrongpw", "secret1234", "3");
        var browser = new Browser();
        // A wrong password and an empty one give different alerts, and neither writes a log row.
        browser.Login("wrongpw", "nottheone1");
        Assert.Contains("User หรือ Password ไม่ถูกต้อง", browser.Alerts());
        browser.Login("wrongpw", "");
        Assert.Contains("กรุณากรอก User และ Password ให้ครบถ้วน", browser.Alerts());
        Assert.Equal(0, LogRows("wrongpw"));
    }

    /// <summary>Opens the approval mail's link for the buyer and logs in on it: plan_buyer_home opens searched.</summary>
    static void BuyerLinkLogin(Browser browser, string user, string vender, string sa)
    {
        // Adds a waiting line for the vendor so that the search the link triggers finds an SA.
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SANo, Item, Vender, Company, Plant, Date, Qty, StatusAck, CKD, CKDUpload, F1Upload, WorkOn) " +
                        "VALUES (@p0, '00010', @p1, 'Acme', '1001', '2031-03-15', 7, '3103$3104$F1', 1, 1, 1, 1)", sa, vender);
        // DC joins vendor, plant, start and end date with underscores, the dates in ddMMyyyy.
        browser.Get($"page_login_pc.aspx?DC={vender}_1001_01032031_31032031");
        // The login answers with a window.open of the buyer home rather than a redirect, so the
        // helper opens that page itself.
        browser.Post("btnSubmit", new() { ["txtUser"] = user, ["txtPass"] = "secret1234", ["ddlPlant"] = "0000" });
        Assert.Contains("window.open('plan_buyer_home.aspx'", browser.Html);
        browser.Get("plan_buyer_home.aspx");
        // Each search box must hold the value taken from DC, with the dates now in dd-MM-yyyy. The
        // id pattern allows any prefix before the box name.
        foreach (var (box, value) in new[] { ("txtPlant", "1001"), ("txtVender", vender), ("txtSearchDate", "01-03-2031"), ("txtSearchDateLast", "31-03-2031") })
            Assert.Contains("value=\"" + value + "\"", System.Text.RegularExpressions.Regex.Match(browser.Html, "<input[^>]*id=\"[^\"]*" + box + "\"[^>]*>").Value);
        Assert.Contains("plan_buyer_item.aspx?DC=" + sa, browser.Html);
        Assert.StartsWith("พบ ", browser.Text("lblResultSearch"));
    }

    [Fact]
    public void DeepLinkLoginOpensTheBuyersSearch()
    {
        Seed.User("pcdeep", "secret1234", "2");
        BuyerLinkLogin(new Browser(), "pcdeep", "0000012345", "5577000001");
        Assert.Equal(1, LogRows("pcdeep"));
    }

    [Fact]
    public void DeepLinksWhileLoggedInLogTheOldSessionOutAndOpenTheLink()
    {
        // slip: the still-logged-in branch never read DC, the planner's home then failed on the missing dates
        var buyer = Seed.LoggedIn("pcdeep2", "2");
        BuyerLinkLogin(buyer, "pcdeep2", "0000012346", "5577000002");
        Assert.Equal(3, LogRows("pcdeep2"));   // login, logout by the link, login on the link's page

        // The MRPControl Q63 matches the Q63_1001 account, so the planner's home reached through
        // the link lists this SA.
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SANo, Item, Vender, Company, Plant, MRPControl, Date, Qty, StatusAck, WorkOn) " +
                        "VALUES ('5563000001', '00010', '0000063001', 'Acme', '1001', 'Q63', '2031-03-05', 10, '2403$2405$F1', 1)");
        var planner = Seed.LoggedIn("Q63_1001", "3", "1001");
        planner.Get("page_login_mp.aspx?DC=0000063001_1001_01032031_31032031");
        planner.Post("btnSubmit", new() { ["txtUser"] = "Q63_1001", ["txtPass"] = "secret1234", ["ddlPlant"] = "1001" });
        // Follows the window.open target in the response, which must be the upload home with the
        // vendor box filled from DC.
        planner.Get(System.Text.RegularExpressions.Regex.Match(planner.Html, @"window\.open\('([^']+)'").Groups[1].Value);
        Assert.EndsWith("plan_upload_home.aspx", planner.Url);
        Assert.Matches("value=\"0000063001\"[^>]*txtVender", planner.Html);
        Assert.Contains("plan_upload_item.aspx?DC=5563000001", planner.Html);
        Assert.Equal(3, LogRows("Q63_1001"));
    }

    [Fact]
    public void MailLinkLoginPagesOpenedWithoutALinkStillLogIn()
    {
        // slip: without the link's DC both pages answered HTTP 500 instead of the login form
        Seed.User("Q64_1001", "secret1234", "3", "1001");
        Seed.User("pcnolink", "secret1234", "2");
        // Each mail-link login page is opened bare, with no DC, and must still log in and lead to
        // its home with HTTP 200.
        foreach (var (page, user, plant, home) in new[] { ("page_login_mp.aspx", "Q64_1001", "1001", "plan_upload_home.aspx"),
                                                          ("page_login_pc.aspx", "pcnolink", "0000", "plan_buyer_home.aspx") })
        {
            var browser = new Browser();
            browser.Get(page);
            browser.Post("btnSubmit", new() { ["txtUser"] = user, ["txtPass"] = "secret1234", ["ddlPlant"] = plant });
            browser.Get(System.Text.RegularExpressions.Regex.Match(browser.Html, @"window\.open\('([^']+)'").Groups[1].Value);
            Assert.Equal((System.Net.HttpStatusCode.OK, true), (browser.Status, browser.Url.EndsWith(home)));
        }
    }

    [Fact]
    public void ChangePasswordOfInternalUserAndVendor()
    {
        var user = Seed.LoggedIn("chpwuser", "2");
        user.Get("editor_changepassword.aspx");
        // Three posts in order: a wrong old password, a mismatched confirmation, then a valid
        // change; only the last one changes the password.
        user.Post("btnUpdate", new() { ["txtOldPass"] = "wrongpass1", ["txtNewPass"] = "newpass123", ["txtConNewPass"] = "newpass123" });
        Assert.Contains("Password ไม่ถูกต้อง", user.Alerts());
        user.Post("btnUpdate", new() { ["txtOldPass"] = "secret1234", ["txtNewPass"] = "newpass123", ["txtConNewPass"] = "newpass124" });
        Assert.Contains("Password ที่เปลี่ยนใหม่ข้อมูลไม่ตรงกันกับที่ยืนยัน", user.Alerts());
        user.Post("btnUpdate", new() { ["txtOldPass"] = "secret1234", ["txtNewPass"] = "newpass123", ["txtConNewPass"] = "newpass123" });
        Assert.Contains("อัพเดทรหัส Password เสร็จเรียบร้อย", user.Alerts());
        // Fresh browsers confirm that the old password is now refused and the new one lands on
        // MainPage.
        Assert.Contains("User หรือ Password ไม่ถูกต้อง", LastAlerts("chpwuser", "secret1234"));
        Assert.EndsWith("MainPage.aspx", LoginUrl("chpwuser", "newpass123"));

        var vendor = Seed.VendorLoggedIn("0000070003");
        vendor.Get("vender_changepassword.aspx");
        // The vendor page takes the password the vendor was seeded with as the old one.
        vendor.Post("btnUpdate", new() { ["txtOldPass"] = "vpass12345", ["txtNewPass"] = "vnew123456", ["txtConNewPass"] = "vnew123456" });
        Assert.Contains("อัพเดทรหัส Password เสร็จเรียบร้อย", vendor.Alerts());
        Assert.EndsWith("MainPage.aspx", LoginUrl("0000070003", "vnew123456"));
        Assert.Contains("User หรือ Password ไม่ถูกต้อง", LastAlerts("0000070003", "vpass12345"));
    }

    /// <summary>
    /// Logs in on a new Browser so that no session of the calling test carries over, and returns
    /// the alerts of the answer.
    /// </summary>
    static List<string> LastAlerts(string user, string password)
    {
        var browser = new Browser();
        browser.Login(user, password);
        return browser.Alerts();
    }

    /// <summary>
    /// Logs in on a new Browser like LastAlerts, but returns the URL the login ended on.
    /// </summary>
    static string LoginUrl(string user, string password)
    {
        var browser = new Browser();
        browser.Login(user, password);
        return browser.Url;
    }

    [Fact]
    public void LogoutEndsTheSession()
    {
        var browser = Seed.LoggedIn("logoutuser", "3");
        browser.Get("Logout.aspx");
        Assert.EndsWith("Default.aspx", browser.Url);
        // slip: these seven answered HTTP 500 without a session, plan_mrp_label its page with an alert
        foreach (var page in new[] { "MainPage.aspx", "editor_changepassword.aspx", "vender_changepassword.aspx", "plan_buyer_home.aspx",
                                     "plan_approve_home.aspx", "plan_invoice_home.aspx", "download_sa.aspx", "download_sa_vender.aspx",
                                     "plan_mrp_label.aspx" })
        {
            // Without a session each listed page must answer 200 and end on Default.aspx.
            browser.Get(page);
            Assert.Equal((System.Net.HttpStatusCode.OK, true), (browser.Status, browser.Url.EndsWith("Default.aspx")));
        }
    }

    [Fact]
    public void ContactOpensForVisitorAndUser()
    {
        // The contact page opens without a login; for a logged-in level 2 user it also shows the
        // buyer menu.
        var visitor = new Browser();
        visitor.Get(Browser.Site + "Contact.aspx");
        Assert.Contains("edi.support@company.example", visitor.Html);
        var user = Seed.LoggedIn("contactuser", "2");
        user.Get("Contact.aspx");
        Assert.Contains("edi.support@company.example", user.Html);
        Assert.Contains("plan_buyer_home.aspx", user.Html);
    }
}
