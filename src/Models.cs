using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Serialization;

namespace AgAccountManager;

public class LimitRow
{
    public string Name { get; set; } = "";
    // kota'nin KALAN yuzdesi (0-100); -1 = bilinmiyor
    public double RemainPct { get; set; } = -1;
    public string Refresh { get; set; } = "";
    public bool Forced { get; set; } // limit-hit -> kesin DOLU
    [JsonIgnore]
    public bool Known => RemainPct >= 0 || Forced;
    [JsonIgnore]
    public double Percent => Forced ? 100 : (RemainPct >= 0 ? Math.Clamp(100 - RemainPct, 0, 100) : 0);
    [JsonIgnore]
    public string State => (Forced || RemainPct <= 3) && Known ? "FULL"
        : RemainPct <= 20 && RemainPct >= 0 ? "WARN" : Known ? "OK" : "NONE";
    [JsonIgnore]
    public string Caption => Forced && RemainPct < 0 ? Loc.T("quota.full", "DOLDU")
        : RemainPct >= 0 ? string.Format(Loc.T("quota.remain", "%{0} kaldi"), RemainPct.ToString("0"))
        : Loc.T("quota.unknown", "bilinmiyor");
    [JsonIgnore]
    public string ResetText => !string.IsNullOrWhiteSpace(Refresh) ? Refresh + " " + Loc.T("quota.resetSuffix", "sonra yenilenir") : "";
}

public class AccountInfo
{
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    public string Tier { get; set; } = "";
    public string Proxy { get; set; } = "";
    // Model kotalari - "kalan %" (0-100); -1 = bilinmiyor
    public double GemProPct { get; set; } = -1; public string GemProRef { get; set; } = "";
    public double GemFlashPct { get; set; } = -1; public string GemFlashRef { get; set; } = "";
    public double GemImgPct { get; set; } = -1; public string GemImgRef { get; set; } = "";
    public double ClaudePct { get; set; } = -1; public string ClaudeRef { get; set; } = "";
    public string QuotaText { get; set; } = "";
    public string LimitHitUtc { get; set; } = ""; // son "limit doldu"
    public string LastSaved { get; set; } = "";
    public string SnapshotDir { get; set; } = "";

    [JsonIgnore] public bool IsActive => !string.IsNullOrWhiteSpace(Email) && Email.Equals(Reg.ActiveEmail, StringComparison.OrdinalIgnoreCase);
    [JsonIgnore] public string StatusText => IsActive ? "Aktif" : "Pasif";
    [JsonIgnore] public bool IsPassive => !IsActive;
    [JsonIgnore] public bool HasTier => !string.IsNullOrWhiteSpace(Tier);
    // Antigravity'nin userTier/planName degeriyle AYNI metin (ayarlardaki PLAN) - ayri alan, Tier karistirilmaz
    [JsonIgnore] public string PlanName => Tier switch
    {
        "Ultra" => "Google AI Ultra",
        "Pro" => "Google AI Pro",
        "Free" => "Google AI Free",
        _ => ""
    };
    [JsonIgnore] public bool HasPlan => PlanName.Length > 0;

    [JsonIgnore] public bool LimitReached
    {
        get
        {
            if (string.IsNullOrWhiteSpace(LimitHitUtc)) return false;
            // The timestamp is read as UTC when it carries no zone. The limit counts as reached
            // for 20 hours after it was recorded, and an unparseable value counts as not reached.
            return DateTime.TryParse(LimitHitUtc, null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime d) && DateTime.UtcNow - d < TimeSpan.FromHours(20);
        }
    }

    [JsonIgnore] public string LimitText
    {
        get
        {
            if (!LimitReached) return "";
            // This parse uses local-time rules, unlike LimitReached. If parsing fails, the clock
            // suffix is left out.
            return Loc.T("limit.hit", "LIMIT DOLDU") + (DateTime.TryParse(LimitHitUtc, out DateTime u) ? " " + u.ToLocalTime().ToString("HH:mm") : "");
        }
    }

    /// <summary>
    /// A new list is built on every read, and every row shares the same Forced flag taken from
    /// LimitReached.
    /// </summary>
    [JsonIgnore] public List<LimitRow> Limits
    {
        get
        {
            return new()
            {
                new LimitRow { Name = "Gemini Pro", RemainPct = GemProPct, Refresh = GemProRef, Forced = LimitReached },
                new LimitRow { Name = "Gemini Flash", RemainPct = GemFlashPct, Refresh = GemFlashRef, Forced = LimitReached },
                new LimitRow { Name = "Gemini Image", RemainPct = GemImgPct, Refresh = GemImgRef, Forced = LimitReached },
                new LimitRow { Name = "Claude", RemainPct = ClaudePct, Refresh = ClaudeRef, Forced = LimitReached },
            };
        }
    }
    // Bu hesapla girip Kaydet yapilmis mi?
    [JsonIgnore] public bool HasSession => !string.IsNullOrEmpty(SnapshotDir) && Directory.Exists(SnapshotDir) && File.Exists(Path.Combine(SnapshotDir, "_cred.json")) && new FileInfo(Path.Combine(SnapshotDir, "_cred.json")).Length > 5;
    [JsonIgnore] public string SessionText => HasSession ? "oturum kayitli" : "oturum yok - bu hesapla girip Kaydet";
    [JsonIgnore] public bool NeedsCapture => !HasSession;
    [JsonIgnore] public string Display => string.IsNullOrWhiteSpace(Name) ? Email : Name;
    // Google tarzi: en az iki parca varsa BAS HARFLER (Ad Soyad -> AS), yoksa ilk harf
    [JsonIgnore]
    public string Initials
    {
        get
        {
            var d = Display.Trim();
            if (d.Length == 0) return "?";
            var parts = d.Split(new[] { ' ', '.', '_', '@' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2) return (char.ToUpper(parts[0][0]) + "" + char.ToUpper(parts[1][0]));
            return char.ToUpper(d[0]) + "";
        }
    }
}
