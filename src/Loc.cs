using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace AgAccountManager;

// Arayuz metinleri: exe yanindaki lang/<dil>.json; yoksa Turkce fallback
public static class Loc
{
    static Dictionary<string, string>? _t;

    public static string T(string key, string fallback)
    {
        if (_t == null)
        {
            var f = Path.Combine(Paths.AppDir, "lang", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + ".json");
            _t = File.Exists(f) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(f)) ?? new() : new();
        }
        return _t.TryGetValue(key, out var s) ? s : fallback;
    }
}
