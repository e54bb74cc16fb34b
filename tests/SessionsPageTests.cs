// Drives the page over HTTP as a browser does (./start.sh serves it); each test seeds its own user and queue.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Messaging;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;

public class SessionsPageTests
{
    const string PageUrl = "http://127.0.0.1:8080/currentactivesessions.aspx";
    const string Db = "Server=localhost;Database=security;User ID=security;Password=security";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own user id ("T" plus 12
    /// hex digits), and its rows and queue don't collide with other tests.
    /// </summary>
    readonly string user = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
    /// <summary>
    /// Seed sets this and Requests reads it, so Seed must run first.
    /// </summary>
    string queuePath;

    void Sql(string sql, params object[] values)
    {
        using (var connection = new MySqlConnection(Db))
        using (var command = new MySqlCommand(sql, connection))
        {
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            connection.Open();
            command.ExecuteNonQuery();
        }
    }

    // sessions: "id,product,channel,ip"; the first is the current one.
    void Seed(int ocType, params string[] sessions)
    {
        int templateId = new Random().Next();
        // A private queue on the local machine, named after the user; storing it as the template's
        // queue path makes the page send its logout requests here.
        queuePath = @".\private$\" + user;
        // Values are positional, so they follow the table's column order. The OC type decides
        // whether logouts are queued: the last test shows that 0 queues nothing.
        Sql("INSERT INTO tblSITemplate VALUES (@p0, @p1, @p2, '', 5)", templateId, ocType, queuePath);
        // The user's own connection string points at this same database, so the page reads the
        // sessions seeded below.
        Sql("INSERT INTO tblUserInfo VALUES (@p0, 'G1', @p1, @p2)", user, templateId, Db);
        for (int i = 0; i < sessions.Length; i++)
        {
            string[] s = sessions[i].Split(',');
            // Session i logs in on day 1 + i at 10:00, so later sessions are newer: S1 gets day 1
            // and S3 gets day 3.
            Sql("INSERT INTO tblUniqueDeviceIdentifier VALUES (@p0, 'G1', @p1, @p2, @p3, @p4, @p5)", user, s[0], s[1], s[2], s[3], new DateTime(2026, 12, 1 + i, 10, 0, 0));
        }
    }

    /// <summary>
    /// Sorted by id so that tests can compare the result with an ordered array.
    /// </summary>
    List<string> DbSessions()
    {
        var ids = new List<string>();
        using (var connection = new MySqlConnection(Db))
        using (var command = new MySqlCommand("SELECT sSessionId FROM tblUniqueDeviceIdentifier WHERE sUserId = @p0 ORDER BY sSessionId", connection))
        {
            command.Parameters.AddWithValue("@p0", user);
            connection.Open();
            using (var reader = command.ExecuteReader()) while (reader.Read()) ids.Add(reader.GetString(0));
        }
        return ids;
    }

    List<JObject> Requests()
    {
        var requests = new List<JObject>();
        using (var queue = new MessageQueue(queuePath) { Formatter = new XmlMessageFormatter(new[] { typeof(string) }) })
        {
            // Receive throws MessageQueueException once no message arrives within 2 seconds, which
            // ends the loop. Each call therefore takes at least 2 seconds and removes what it
            // reads.
            try { while (true) requests.Add(JObject.Parse((string)queue.Receive(TimeSpan.FromSeconds(2)).Body)); }
            catch (MessageQueueException) { }
        }
        return requests;
    }

    // type=2: the query encrypted as the products do (3DES, ECB, key the MD5 of WAVE_API_KEY), base64, URL-encoded.
    static string Url(string query)
    {
        using (var md5 = MD5.Create())
        using (var tdes = new TripleDESCryptoServiceProvider { Key = md5.ComputeHash(Encoding.UTF8.GetBytes("SecurityDevKey")), Mode = CipherMode.ECB })
        {
            byte[] plain = Encoding.UTF8.GetBytes(query);
            // TripleDES defaults to PKCS7 padding, which matches the site's decryptor. Escaping
            // keeps the '+', '/' and '=' of base64 from being changed in the query string.
            return PageUrl + "?type=2&enct=" + Uri.EscapeDataString(Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)));
        }
    }

    static string PostBack(string url, string html, string eventTarget)
    {
        var form = new NameValueCollection();
        // Collects every hidden field, such as view state and the rows' session ids. Values are
        // HTML-decoded because the page renders them encoded. The pattern needs type, name and
        // value in that order.
        foreach (Match m in Regex.Matches(html, "<input type=\"hidden\"[^>]*?name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\""))
            form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
        // Naming a control's UniqueID here makes WebForms raise that link's click, as __doPostBack
        // would.
        form["__EVENTTARGET"] = eventTarget;
        return Encoding.UTF8.GetString(new WebClient().UploadValues(url, form));
    }

    [Fact]
    public void ShowsCurrentAndOtherSessionsForEachQueryStringForm()
    {
        Seed(1, "S1,WAVE2,Web,10.0.0.1", "S2,Mobile,Android,10.0.0.2", "S3,Desktop,Desktop,10.0.0.3");
        string html = new WebClient().DownloadString(Url("Product=WAVE2&UserId=" + user + "&GroupId=G1&SessionId=S1&Theme=D"));
        Assert.Contains("<span id=\"lblCurSessChannel\"><br>Web</span>", html);
        Assert.Contains("IP Address:10.0.0.1</span>", html);
        Assert.Contains("Last Login:01-12-2026 10:00:00", html);
        // Only the other sessions are listed, newest first: S3 (day 3) before S2 (day 2), and the
        // current S1 is left out.
        Assert.Equal(new[] { "S3", "S2" }, Regex.Matches(html, "hfSessionId\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        Assert.Contains("Last Update:02-12-2026 10:00:00", html);
        Assert.Contains("href=\"CSS/styles_pledge_wave_2_0.css\"", html);
        Assert.Contains("href=\"CSS/wave2_styles_pledge_dark.css\"", html);
        Assert.Contains("id=\"dvTitle\"", html);
        Assert.Contains("id=\"lnkBtnLogout\"", html);
        Assert.DoesNotContain("id=\"div_nodata\"", html);

        html = new WebClient().DownloadString(Url("Product=ODINAERO&UserId=" + user + "&GroupId=G1&SessionId=S1"));
        Assert.Contains("IP Address:10.0.0.1</span>", html);
        Assert.Contains("href=\"CSS/styles_pledge.css\"", html);
        Assert.Contains("href=\"CSS/style_light_aero_vars.css\"", html);
        Assert.DoesNotContain("id=\"dvTitle\"", html);

        html = new WebClient().DownloadString(Url("Product=DIET&UserId=" + user + "&GroupId=G1&SessionId=S1&Theme=D"));
        Assert.Contains("IP Address:10.0.0.1</span>", html);
        Assert.Contains("href=\"CSS/style_dark_aero_vars.css\"", html);
        Assert.Contains("id=\"dvTitle\"", html);

        // A base64 or plain query carries no key, so it shows no user's sessions.
        string query = "Product=WAVE2&UserId=" + user + "&GroupId=G1&SessionId=S1";
        // "10.0.0." matches every seeded address, so this checks that no session data at all is
        // shown.
        foreach (string url in new[] { PageUrl + "?type=1&enct=" + Convert.ToBase64String(Encoding.ASCII.GetBytes(query)), PageUrl + "?type=2&" + query })
            Assert.DoesNotContain("10.0.0.", new WebClient().DownloadString(url));
    }

    [Fact]
    public void ShowsNoOtherSessionAndSessionNotAvailableMessages()
    {
        Seed(1, "S1,WAVE2,Web,10.0.0.1");
        string html = new WebClient().DownloadString(Url("Product=WAVE2&UserId=" + user + "&GroupId=G1&SessionId=S1"));
        Assert.Contains("id=\"div_nodata\"", html);
        Assert.DoesNotContain("id=\"lnkBtnLogout\"", html);
        Assert.Contains("id=\"divSession\"", html);
        Assert.DoesNotContain("id=\"divLoginSessionNotAvailable\"", html);

        // "Gone" matches no seeded session, so the not-available panel shows, and S1 appears among
        // the listed sessions.
        html = new WebClient().DownloadString(Url("Product=WAVE2&UserId=" + user + "&GroupId=G1&SessionId=Gone"));
        Assert.Contains("id=\"divLoginSessionNotAvailable\"", html);
        Assert.DoesNotContain("id=\"divSession\"", html);
        Assert.Contains("hfSessionId\" value=\"S1\"", html);
    }

    [Fact]
    public void LogsOutOneOtherSession()
    {
        Seed(1, "S1,WAVE2,Web,10.0.0.1", "S2,Mobile,Android,10.0.0.2", "S3,Mobile,iOS,10.0.0.3");
        string url = Url("Product=WAVE2&UserId=" + user + "&GroupId=G1&SessionId=S1");
        string html = new WebClient().DownloadString(url);
        // Captures the row's naming-container prefix from the hidden field that holds S2; adding
        // $lnkLogout gives that row's logout link.
        string row = Regex.Match(html, "name=\"([^\"]+)\\$hfSessionId\" value=\"S2\"").Groups[1].Value;
        html = PostBack(url, html, row + "$lnkLogout");
        Assert.DoesNotContain("value=\"S2\"", html);
        Assert.Contains("hfSessionId\" value=\"S3\"", html);
        Assert.Equal(new[] { "S1", "S3" }, DbSessions());
        // Single also checks that exactly one message was queued.
        JObject request = Requests().Single();
        Assert.Equal("S2", (string)request["SessionId"]);
        Assert.Equal("Mobile", (string)request["Product"]);
        Assert.Equal(user, (string)request["UserId"]);
    }

    [Fact]
    public void LogsOutAllOtherSessionsWithDesktopAsDiet()
    {
        Seed(1, "S1,WAVE2,Web,10.0.0.1", "S2,Mobile,Android,10.0.0.2", "S3,Desktop,Desktop,10.0.0.3");
        string url = Url("Product=WAVE2&UserId=" + user + "&GroupId=G1&SessionId=S1");
        string html = PostBack(url, new WebClient().DownloadString(url), "lnkBtnLogout");
        Assert.Contains("id=\"div_nodata\"", html);
        Assert.DoesNotContain("id=\"lnkBtnLogout\"", html);
        Assert.Equal(new[] { "S1" }, DbSessions());
        var requests = Requests().Select(r => r["Product"] + "/" + r["SessionId"] + "/" + r["CurrentSessionId"]).OrderBy(r => r);
        // Sorted because the queue order isn't asserted. The Desktop session is sent as DIET with
        // an empty SessionId, the Mobile one with its own id, and both carry the current S1.
        Assert.Equal(new[] { "DIET//S1", "Mobile/S2/S1" }, requests);
    }

    [Fact]
    public void DeletesWithoutRequestsWhenTemplateIsNotOCType1()
    {
        // OC type 0: the other sessions are still deleted, but no request is queued; Requests
        // waits its 2 seconds and finds nothing.
        Seed(0, "S1,WAVE2,Web,10.0.0.1", "S2,Mobile,Android,10.0.0.2");
        string url = Url("Product=WAVE2&UserId=" + user + "&GroupId=G1&SessionId=S1");
        PostBack(url, new WebClient().DownloadString(url), "lnkBtnLogout");
        Assert.Equal(new[] { "S1" }, DbSessions());
        Assert.Empty(Requests());
    }
}
