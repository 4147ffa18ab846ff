/*
 * Keeps one HttpClient with a cookie container and the last response, and rebuilds each postback
 * from that response's HTML. Send records the status, the URL reached after redirects, the bytes,
 * the media type and the Content-Disposition. It keeps the text in Html only for HTML or untyped
 * replies. Post starts from FormFields, then resolves each given ID to a full control name with
 * NameOf, using names scraped by Inputs or AllNames, and posts to the form's action. A Post
 * therefore needs an HTML page loaded by an earlier Get or Post; after a file download Html stays
 * empty until the next Get.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace EdiCenter.Tests;

/// <summary>
/// Drives the pages as a browser does: GET, then post the form back with its hidden fields,
/// inputs and selected options, the clicked button or __EVENTTARGET, and the cookies.
/// </summary>
public class Browser
{
    public const string Site = "http://127.0.0.1:8080/";
    readonly HttpClient http;
    public string Url { get; private set; }
    public string Html { get; private set; } = "";
    public byte[] Body { get; private set; } = [];
    public string ContentType { get; private set; } = "";
    public string Disposition { get; private set; } = "";
    public HttpStatusCode Status { get; private set; }

    public Browser()
    {
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
        {
            Timeout = TimeSpan.FromMinutes(3),
        };
    }

    /// <summary>
    /// Relative paths resolve against the current page, so "email.aspx" lands beside it; before any
    /// request Url is null and Site is the base.
    /// </summary>
    public string Get(string url) => Send(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(Url ?? Site), url)));

    /// <summary>Posts the current form; values are keyed by the end of the control's name (its ID).</summary>
    public string Post(string button = null, Dictionary<string, string> values = null, string eventTarget = null,
                       string eventArgument = "", (string id, string name, byte[] content)? file = null)
    {
        var fields = FormFields();
        // Only names already in the scraped form can be set, so an ID whose control is not posted
        // (such as an unchecked checkbox) throws KeyNotFoundException.
        foreach (var (id, value) in values ?? [])
            fields[NameOf(id, fields.Keys)] = value;
        if (button != null)
            fields[NameOf(button, Inputs("submit"))] = "x";
        if (eventTarget != null)
        {
            // A target with '$' is taken as a full UniqueID; otherwise AllNames maps an id such as
            // "MainContent_imgCalendar" to "MainContent$imgCalendar", which ends with
            // "$imgCalendar".
            fields["__EVENTTARGET"] = eventTarget.Contains('$') ? eventTarget : NameOf(eventTarget, AllNames());
            fields["__EVENTARGUMENT"] = eventArgument;
        }
        // The action is HTML-decoded because query strings in the attribute carry &amp;; with no
        // form, the empty action posts back to the current URL.
        var action = HttpUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
        var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(Url), action));
        if (file == null)
            request.Content = new FormUrlEncodedContent(fields);
        else
        {
            var multi = new MultipartFormDataContent();
            foreach (var (k, v) in fields)
                multi.Add(new StringContent(v), k);
            // File inputs are left out by FormFields, so the file part's name is looked up among
            // them here.
            multi.Add(new ByteArrayContent(file.Value.content), NameOf(file.Value.id, Inputs("file")), file.Value.name);
            request.Content = multi;
        }
        return Send(request);
    }

    /// <summary>Logs in at Default.aspx and opens MainPage.aspx as the login's script does.</summary>
    public string Login(string user, string password, string plant = "0000")
    {
        Get(Site + "Default.aspx");
        Post("btnSubmit", new() { ["txtUser"] = user, ["txtPass"] = password, ["ddlPlant"] = plant });
        // The login answers with a script that opens the next page instead of a redirect; without
        // that script the login page itself is returned.
        var next = Regex.Match(Html, @"window\.open\('([^']+)'");
        return next.Success ? Get(next.Groups[1].Value) : Html;
    }

    string Send(HttpRequestMessage request)
    {
        using var response = http.Send(request);
        Status = response.StatusCode;
        // The handler follows redirects, so this is where a redirect ended, for example
        // Default.aspx when a page refuses the user.
        Url = response.RequestMessage.RequestUri.ToString();
        Body = response.Content.ReadAsByteArrayAsync().Result;
        ContentType = response.Content.Headers.ContentType?.MediaType ?? "";
        Disposition = response.Content.Headers.ContentDisposition?.ToString() ?? "";
        // Downloads leave Html empty, so a caller must Get a page again before the next Post.
        Html = ContentType.Contains("html") || ContentType == "" ? System.Text.Encoding.UTF8.GetString(Body) : "";
        return Html;
    }

    /// <summary>The messages the page shows with alert('...').</summary>
    public List<string> Alerts() =>
        Regex.Matches(Html, @"alert\('((?:[^'\\]|\\.)*)'\)").Select(m => Regex.Unescape(m.Groups[1].Value)).ToList();

    /// <summary>The text of the element with this ID (a Label's span), HTML tags removed.</summary>
    public string Text(string id)
    {
        // Matches the first element whose id ends with the given ID. The back-reference closes it
        // at the first end tag of the same name, so an inner element of that tag cuts the text
        // short. Returns null when there is no such element.
        var m = Regex.Match(Html, "<(\\w+)[^>]*id=\"[^\"]*" + id + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
        return m.Success ? HttpUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "<[^>]+>", "")).Trim() : null;
    }

    IEnumerable<string> Inputs(string type) =>
        Regex.Matches(Html, "<input[^>]*type=\"" + type + "\"[^>]*>", RegexOptions.IgnoreCase).Select(m => Attr(m.Value, "name")).Where(n => n != null);

    /// <summary>
    /// Anchors are included because postback links render as &lt;a&gt; with an id but no name.
    /// </summary>
    IEnumerable<string> AllNames() =>
        Regex.Matches(Html, "<(input|select|textarea|a)[^>]*>", RegexOptions.IgnoreCase)
             .Select(m => Attr(m.Value, "name") ?? Attr(m.Value, "id")?.Replace('_', '$')).Where(n => n != null);

    /// <summary>
    /// The first name equal to the ID or ending in "$" + ID wins.
    /// </summary>
    string NameOf(string id, IEnumerable<string> names) =>
        names.FirstOrDefault(n => n == id || n.EndsWith("$" + id)) ?? throw new KeyNotFoundException(id + " not on " + Url);

    static string Attr(string tag, string name)
    {
        // The leading whitespace stops "name" from matching inside attributes such as data-name;
        // only double-quoted values are read.
        var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
        return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    Dictionary<string, string> FormFields()
    {
        var fields = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(Html, "<input[^>]*>", RegexOptions.IgnoreCase))
        {
            var type = (Attr(m.Value, "type") ?? "text").ToLowerInvariant();
            var name = Attr(m.Value, "name");
            if (name == null || type is "submit" or "image" or "button" or "file")
                continue;
            // Unchecked boxes and radios are skipped; a checked checkbox without a value posts
            // "on".
            if (type is "checkbox" or "radio" && !Regex.IsMatch(m.Value, "\\schecked", RegexOptions.IgnoreCase))
                continue;
            fields[name] = Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "");
        }
        foreach (Match m in Regex.Matches(Html, "<select[^>]*>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
        {
            // The name is read from the opening tag only, so option attributes cannot match.
            var name = Attr(m.Value[..m.Value.IndexOf('>')], "name");
            var options = Regex.Matches(m.Groups[1].Value, "<option[^>]*>", RegexOptions.IgnoreCase).Select(o => o.Value).ToList();
            // With no option marked selected, the first option is posted, as a browser does.
            var chosen = options.FirstOrDefault(o => Regex.IsMatch(o, "\\sselected", RegexOptions.IgnoreCase)) ?? options.FirstOrDefault();
            if (name != null && chosen != null)
                fields[name] = Attr(chosen, "value");
        }
        foreach (Match m in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            fields[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
        return fields;
    }
}
