namespace EdiCenter.Tests;

/// <summary>Rows the jobs start from.</summary>
public static class Seed
{
    /// <summary>An internal user: level 3 planner, 1 manager, 2 buyer; site "0000" or a plant.</summary>
    public static void User(string name, string password, string level, string site = "0000", string vender = "", string email = null) =>
        Db.Exec(Db.Edi, "INSERT INTO tb_useracess (user_name, pass_name, name_us, active_flag, vender_id, user_type, level_type, site_new, email_new) " +
                        "VALUES (@p0, @p1, @p2, 1, @p3, 'P', @p4, @p5, @p6)",
                name, password, name + " name", vender, level, site, email ?? name + "@company.example");

    /// <summary>A vendor: its login in EDI_Center and, unless left out, its profile in VenderProfile.</summary>
    public static void Vendor(string id, string password, bool profile = true, string name = null, string email = null)
    {
        Db.Exec(Db.Edi, "INSERT INTO tb_user_vender_login (user_vender, password_vender) VALUES (@p0, @p1)", id, password);
        if (profile)
            Db.Exec(Db.Vender, "INSERT INTO tb_vender (VID2, VPassword, VName, VEmail) VALUES (@p0, @p1, @p2, @p3)",
                    id, password, name ?? "Vendor " + id, email ?? id + "@vendor.example");
    }

    /// <summary>Logs in a new user of that level and returns the browser, on MainPage.</summary>
    public static Browser LoggedIn(string name, string level, string site = "0000", string vender = "")
    {
        User(name, "secret1234", level, site, vender);
        var browser = new Browser();
        browser.Login(name, "secret1234", site);
        return browser;
    }

    public static Browser VendorLoggedIn(string id)
    {
        Vendor(id, "vpass12345");
        var browser = new Browser();
        browser.Login(id, "vpass12345");
        return browser;
    }
}
