using Xunit;

namespace EdiCenter.Tests;

[Collection("site")]
public class LoginTests
{
    static int LogRows(string user) =>
        Convert.ToInt32(Db.Scalar(Db.Edi, "SELECT COUNT(*) FROM tb_login_user_edi WHERE login_user = @p0", user));

    [Fact]
    public void HeadOfficeLoginsLandOnTheirRoleMenu()
    {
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
        Assert.Contains("plan_upload_home.aspx", Seed.LoggedIn("M01_1001", "3", "1001").Html);
        Assert.Contains("plan_approve_home.aspx", Seed.LoggedIn("MGR1002", "1", "1002").Html);
        Assert.Contains("plan_buyer_home.aspx", Seed.LoggedIn("PCB_1003", "2", "1003").Html);
        Assert.Equal(1, LogRows("MGR1002"));
    }

    [Fact]
    public void SuperPasswordLogsInAsThePlantUser()
    {
        Seed.User("M02_1004", "ownpass123", "3", "1004");
        Db.Exec(Db.Edi, "INSERT INTO tb_admin_password (pass_name) VALUES ('master9999')");
        var browser = new Browser();
        browser.Login("M02_1004", "master9999", "1004");
        Assert.Contains("plan_upload_home.aspx", browser.Html);
        Assert.Equal(1, LogRows("M02_1004"));
    }

    [Fact]
    public void VendorLoginWithAndWithoutProfile()
    {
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
        browser.Login("wrongpw", "nottheone1");
        Assert.Contains("User หรือ Password ไม่ถูกต้อง", browser.Alerts());
        browser.Login("wrongpw", "");
        Assert.Contains("กรุณากรอก User และ Password ให้ครบถ้วน", browser.Alerts());
        Assert.Equal(0, LogRows("wrongpw"));
    }

    [Fact]
    public void DeepLinkLoginOpensTheBuyersSearch()
    {
        Seed.User("pcdeep", "secret1234", "2");
        var browser = new Browser();
        browser.Get("page_login_pc.aspx?DC=0000012345_1001_01032031_31032031");
        browser.Post("btnSubmit", new() { ["txtUser"] = "pcdeep", ["txtPass"] = "secret1234", ["ddlPlant"] = "0000" });
        Assert.Contains("window.open('plan_buyer_home.aspx'", browser.Html);
        Assert.Equal(1, LogRows("pcdeep"));
        Db.Exec(Db.Edi, "INSERT INTO tb_planing_plan (SANo, Item, Vender, Company, Plant, Date, Qty, StatusAck, CKD, CKDUpload, F1Upload, WorkOn) " +
                        "VALUES ('5577000001', '00010', '0000012345', 'Acme', '1001', '2031-03-15', 7, '3103$3104$F1', 1, 1, 1, 1)");
        browser.Get("plan_buyer_home.aspx");
        foreach (var (box, value) in new[] { ("txtPlant", "1001"), ("txtVender", "0000012345"), ("txtSearchDate", "01-03-2031"), ("txtSearchDateLast", "31-03-2031") })
            Assert.Contains("value=\"" + value + "\"", System.Text.RegularExpressions.Regex.Match(browser.Html, "<input[^>]*id=\"[^\"]*" + box + "\"[^>]*>").Value);
        Assert.Contains("plan_buyer_item.aspx?DC=5577000001", browser.Html);
        Assert.StartsWith("พบ ", browser.Text("lblResultSearch"));
    }

    [Fact]
    public void DeepLinkWhileLoggedInLogsTheOldSessionOut()
    {
        var browser = Seed.LoggedIn("mpdeep", "3");
        browser.Get("page_login_mp.aspx?DC=0000012345_1001_01032031_31032031");
        Assert.Equal(2, LogRows("mpdeep"));
        browser.Get("MainPage.aspx");
        Assert.EndsWith("Default.aspx", browser.Url);
    }

    [Fact]
    public void ChangePasswordOfInternalUserAndVendor()
    {
        var user = Seed.LoggedIn("chpwuser", "2");
        user.Get("editor_changepassword.aspx");
        user.Post("btnUpdate", new() { ["txtOldPass"] = "wrongpass1", ["txtNewPass"] = "newpass123", ["txtConNewPass"] = "newpass123" });
        Assert.Contains("Password ไม่ถูกต้อง", user.Alerts());
        user.Post("btnUpdate", new() { ["txtOldPass"] = "secret1234", ["txtNewPass"] = "newpass123", ["txtConNewPass"] = "newpass124" });
        Assert.Contains("Password ที่เปลี่ยนใหม่ข้อมูลไม่ตรงกันกับที่ยืนยัน", user.Alerts());
        user.Post("btnUpdate", new() { ["txtOldPass"] = "secret1234", ["txtNewPass"] = "newpass123", ["txtConNewPass"] = "newpass123" });
        Assert.Contains("อัพเดทรหัส Password เสร็จเรียบร้อย", user.Alerts());
        Assert.Contains("User หรือ Password ไม่ถูกต้อง", LastAlerts("chpwuser", "secret1234"));
        Assert.EndsWith("MainPage.aspx", LoginUrl("chpwuser", "newpass123"));

        var vendor = Seed.VendorLoggedIn("0000070003");
        vendor.Get("vender_changepassword.aspx");
        vendor.Post("btnUpdate", new() { ["txtOldPass"] = "vpass12345", ["txtNewPass"] = "vnew123456", ["txtConNewPass"] = "vnew123456" });
        Assert.Contains("อัพเดทรหัส Password เสร็จเรียบร้อย", vendor.Alerts());
        Assert.EndsWith("MainPage.aspx", LoginUrl("0000070003", "vnew123456"));
        Assert.Contains("User หรือ Password ไม่ถูกต้อง", LastAlerts("0000070003", "vpass12345"));
    }

    static List<string> LastAlerts(string user, string password)
    {
        var browser = new Browser();
        browser.Login(user, password);
        return browser.Alerts();
    }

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
        browser.Get("MainPage.aspx");
        Assert.EndsWith("Default.aspx", browser.Url);
    }

    [Fact]
    public void ContactOpensForVisitorAndUser()
    {
        var visitor = new Browser();
        visitor.Get(Browser.Site + "Contact.aspx");
        Assert.Contains("edi.support@company.example", visitor.Html);
        var user = Seed.LoggedIn("contactuser", "2");
        user.Get("Contact.aspx");
        Assert.Contains("edi.support@company.example", user.Html);
        Assert.Contains("plan_buyer_home.aspx", user.Html);
    }
}
