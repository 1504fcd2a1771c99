using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

namespace AgAccountManager;

// Antigravity oturumu: state.vscdb satirlari, sureci, cookie/web storage dosyalari
public static class Ag
{
    static readonly string Db = Path.Combine(Paths.Web, "User", "globalStorage", "state.vscdb");
    const string Auth = "antigravityAuthStatus", Credits = "antigravityUnifiedStateSync.modelCredits";
    static readonly string[] Keys = { Auth, "antigravityUnifiedStateSync.oauthToken", "antigravityUnifiedStateSync.userStatus", "jetskiStateSync.agentManagerInitState" };

    // Pooling kapali: baglanti kapaninca dosya serbest kalir
    static SqliteConnection Open(SqliteOpenMode mode)
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Db, Mode = mode, Pooling = false }.ToString());
        c.Open();
        return c;
    }

    static object? Exec(SqliteConnection c, string sql, string k, string? v = null)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$k", k);
        if (v != null) cmd.Parameters.AddWithValue("$v", v);
        return cmd.ExecuteScalar();
    }

    // oturum satirlari + limit onbellegi
    static void Clear(SqliteConnection c)
    {
        foreach (var k in Keys.Append(Credits)) Exec(c, "DELETE FROM ItemTable WHERE key = $k", k);
    }

    static Dictionary<string, string> Rows()
    {
        var d = new Dictionary<string, string>();
        if (!File.Exists(Db)) return d;
        using var c = Open(SqliteOpenMode.ReadOnly);
        foreach (var k in Keys)
            if (Exec(c, "SELECT value FROM ItemTable WHERE key = $k", k) is string v) d[k] = v;
        return d;
    }

    static string AuthField(Dictionary<string, string> rows, string name) =>
        rows.TryGetValue(Auth, out var j) ? JsonNode.Parse(j)?[name]?.ToString() ?? "" : "";

    public static string ActiveEmail() => AuthField(Rows(), "email");

    public static bool IsRunning() => Process.GetProcessesByName("Antigravity").Length > 0;

    public static void Kill()
    {
        foreach (var p in Process.GetProcessesByName("Antigravity")) { p.Kill(); p.WaitForExit(); }
    }

    public static void SaveCurrent(string email, Action<string> log)
    {
        var rows = Rows();
        var dir = Path.Combine(Paths.Store, email);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "_cred.json"), JsonSerializer.Serialize(rows));
        var accs = Reg.Load();
        var acc = accs.FirstOrDefault(x => x.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
        if (acc == null) accs.Add(acc = new AccountInfo());
        acc.Email = email;
        if (string.IsNullOrWhiteSpace(acc.Name)) acc.Name = AuthField(rows, "name");
        acc.SnapshotDir = dir;
        acc.LastSaved = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        Reg.Save(accs);
        log($"Kaydedildi: {email} ({rows.Count} satir)");
    }

    public static void SwitchTo(AccountInfo acc, bool relaunch, Action<string> log)
    {
        if (!acc.HasSession) { log("Kayitli oturum yok: " + acc.Email + "  (once bu hesapla girip Kaydet)"); return; }
        if (IsRunning()) { Kill(); log("Antigravity kapatildi."); }
        var rows = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(acc.SnapshotDir, "_cred.json"))) ?? new();
        using (var c = Open(SqliteOpenMode.ReadWrite))
        using (var t = c.BeginTransaction())
        {
            Clear(c);
            foreach (var (k, v) in rows) Exec(c, "INSERT INTO ItemTable (key, value) VALUES ($k, $v)", k, v);
            t.Commit();
        }
        log("Oturum yazildi: " + acc.Email);
        log("Limit sifirlandi.");
        if (!relaunch) return;
        var exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Antigravity", "Antigravity.exe");
        if (!File.Exists(exe)) { log("Antigravity.exe bulunamadi: " + exe); return; }
        Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true });
        log("Antigravity baslatildi.");
    }

    public static void CleanLogout(bool full, Action<string> log)
    {
        if (File.Exists(Db))
        {
            using var c = Open(SqliteOpenMode.ReadWrite);
            Clear(c);
            log("Oturum ve limit satirlari silindi.");
        }
        if (!full) return;
        foreach (var f in new[] { "Cookies", "Cookies-journal" }.Select(x => Path.Combine(Paths.Web, "Network", x)))
            if (File.Exists(f)) { File.Delete(f); log("Silindi: " + f); }
        foreach (var d in new[] { "Local Storage", "Session Storage" }.Select(x => Path.Combine(Paths.Web, x)))
            if (Directory.Exists(d)) { Directory.Delete(d, true); log("Silindi: " + d); }
    }
}
