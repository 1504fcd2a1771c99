using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Xunit;

namespace AgAccountManager;

// Tek sinif: testler ayni gecici klasoru paylasir, sirayla calisir
public class AgTests
{
    const string Auth = "antigravityAuthStatus", Token = "antigravityUnifiedStateSync.oauthToken",
        Status = "antigravityUnifiedStateSync.userStatus", Init = "jetskiStateSync.agentManagerInitState",
        Credits = "antigravityUnifiedStateSync.modelCredits";
    static readonly string Home = Path.Combine(AppContext.BaseDirectory, "home");
    static string Db => Path.Combine(Paths.Web, "User", "globalStorage", "state.vscdb");

    // Paths ilk okunmadan once; .NET var olmayan klasoru "" verir
    static AgTests()
    {
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Home, "config")).FullName);
    }

    public AgTests()
    {
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        foreach (var d in new[] { Paths.Web, Paths.Store }) if (Directory.Exists(d)) Directory.Delete(d, true);
        Reg.ActiveEmail = "";
    }

    static string AuthRow(string email, string name) => JsonSerializer.Serialize(new { email, name });

    static void Store(params (string k, string v)[] rows)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Db)!);
        File.Delete(Db);
        using var c = new SqliteConnection($"Data Source={Db};Pooling=False");
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "CREATE TABLE ItemTable (key TEXT UNIQUE ON CONFLICT REPLACE, value BLOB)";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "INSERT INTO ItemTable VALUES ($k, $v)";
        foreach (var (k, v) in rows)
        {
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("$k", k);
            cmd.Parameters.AddWithValue("$v", v);
            cmd.ExecuteNonQuery();
        }
    }

    static Dictionary<string, string> Rows()
    {
        using var c = new SqliteConnection($"Data Source={Db};Pooling=False");
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT key, value FROM ItemTable";
        using var r = cmd.ExecuteReader();
        var d = new Dictionary<string, string>();
        while (r.Read()) d[r.GetString(0)] = r.GetString(1);
        return d;
    }

    [Fact]
    public void List_MarksTheSignedInAccount()
    {
        Assert.Empty(Reg.Load());
        Assert.Equal("", Ag.ActiveEmail());
        Assert.False(File.Exists(Db));
        Reg.Save(new() { new AccountInfo { Email = "ali@x.com" }, new AccountInfo { Email = "ayse@x.com" } });
        Store((Auth, AuthRow("Ayse@x.com", "Ayse Kaya")));
        Reg.ActiveEmail = Ag.ActiveEmail();
        Assert.Equal(new[] { false, true }, Reg.Load().Select(a => a.IsActive));
    }

    [Fact]
    public void Capture_SavesSessionRowsAndRegistryEntry()
    {
        Store((Token, "tok"));
        Assert.Equal("", Ag.ActiveEmail()); // kimse girili degil
        Store((Auth, AuthRow("ali@x.com", "Ali Veli")), (Token, "tok"), (Status, "st"), (Credits, "c"), ("other", "o"));
        Ag.SaveCurrent(Ag.ActiveEmail(), _ => { });
        var acc = Assert.Single(Reg.Load());
        Assert.Equal(("ali@x.com", "Ali Veli", true), (acc.Email, acc.Name, acc.HasSession));
        var cred = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(acc.SnapshotDir, "_cred.json")))!;
        Assert.Equal(new[] { Auth, Token, Status }, cred.Keys.Order());

        // ikinci kayit ayni girdiyi gunceller, verilen adi korur
        acc.Name = "Is";
        Reg.Save(new() { acc });
        Ag.SaveCurrent("ali@x.com", _ => { });
        Assert.Equal("Is", Assert.Single(Reg.Load()).Name);
    }

    [Fact]
    public void Switch_ClosesAntigravityWritesSnapshotAndResetsLimit()
    {
        Store((Auth, AuthRow("ali@x.com", "Ali")), (Token, "tok-ali"), (Init, "init-ali"));
        Ag.SaveCurrent("ali@x.com", _ => { });
        Store((Auth, AuthRow("ayse@x.com", "Ayse")), (Token, "tok-ayse"), (Status, "st-ayse"), (Credits, "0"), ("other", "o"));
        Reg.Save(Reg.Load().Append(new AccountInfo { Email = "ayse@x.com" }).ToList());
        var accs = Reg.Load();
        var log = new List<string>();

        Ag.SwitchTo(accs[1], false, log.Add); // kayitli oturumu yok: dokunulmaz
        Assert.Equal("tok-ayse", Rows()[Token]);

        // "Antigravity" adli bir surec: gecis onu kapatmali
        var exe = Path.Combine(Paths.Web, "Antigravity");
        File.Copy("/bin/sleep", exe);
        using var ag = Process.Start(exe, "30");
        Ag.SwitchTo(accs[0], true, log.Add);
        Assert.True(ag.HasExited);
        Assert.Equal(new Dictionary<string, string> { [Auth] = AuthRow("ali@x.com", "Ali"), [Token] = "tok-ali", [Init] = "init-ali", ["other"] = "o" }, Rows());
        Assert.Contains(log, l => l.StartsWith("Antigravity.exe bulunamadi"));
    }

    [Fact]
    public void Logout_RemovesSessionAndWithFullTheWebData()
    {
        Ag.CleanLogout(false, _ => { });
        Assert.False(File.Exists(Db));
        Store((Auth, AuthRow("ali@x.com", "Ali")), (Token, "tok"), (Credits, "0"), ("other", "o"));
        var cookies = Path.Combine(Paths.Web, "Network", "Cookies");
        var local = Path.Combine(Paths.Web, "Local Storage", "leveldb");
        Directory.CreateDirectory(local);
        Directory.CreateDirectory(Path.GetDirectoryName(cookies)!);
        File.WriteAllText(cookies, "c");

        Ag.CleanLogout(false, _ => { });
        Assert.Equal(new[] { "other" }, Rows().Keys);
        Assert.True(File.Exists(cookies));

        Ag.CleanLogout(true, _ => { });
        Assert.False(File.Exists(cookies));
        Assert.False(Directory.Exists(Path.GetDirectoryName(local)));
    }

    [Theory]
    [InlineData(-1, true, "FULL", "FULL", 100)]
    [InlineData(3, false, "FULL", "3% left", 97)]
    [InlineData(20, false, "WARN", "20% left", 80)]
    [InlineData(60, true, "FULL", "60% left", 100)]
    [InlineData(21, false, "OK", "21% left", 79)]
    [InlineData(-1, false, "NONE", "unknown", 0)]
    public void LimitRow_StateCaptionPercent(double remain, bool forced, string state, string caption, double percent)
    {
        var r = new LimitRow { RemainPct = remain, Forced = forced };
        Assert.Equal((state, caption, percent), (r.State, r.Caption, r.Percent));
    }

    [Fact]
    public void AccountInfo_LimitReachedForTwentyHours()
    {
        Assert.False(new AccountInfo().LimitReached);
        Assert.False(new AccountInfo { LimitHitUtc = "bozuk" }.LimitReached);
        Assert.False(new AccountInfo { LimitHitUtc = DateTime.UtcNow.AddHours(-21).ToString("o") }.LimitReached);
        var hit = new AccountInfo { LimitHitUtc = DateTime.UtcNow.AddHours(-19).ToString("yyyy-MM-dd HH:mm:ss"), GemProPct = 80 };
        Assert.True(hit.LimitReached);
        Assert.StartsWith("LIMIT REACHED ", hit.LimitText);
        Assert.All(hit.Limits, r => Assert.Equal("FULL", r.State));
    }

    [Theory]
    [InlineData("Ali Veli", "x@y.com", "AV")]
    [InlineData("", "ali.veli@x.com", "AV")]
    [InlineData("ali", "", "A")]
    [InlineData(" ", "", "?")]
    public void AccountInfo_Initials(string name, string email, string initials) =>
        Assert.Equal(initials, new AccountInfo { Name = name, Email = email }.Initials);

    [Fact]
    public void Loc_TakesTheLanguageFileElseTheFallback()
    {
        Assert.Equal("until reset", Loc.T("quota.resetSuffix", "sonra yenilenir"));
        Assert.Equal("yok", Loc.T("no.such.key", "yok"));
    }
}
