using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace AgAccountManager;

// Kayitli hesaplar: Accounts/accounts.json
public static class Reg
{
    public static string ActiveEmail { get; set; } = "";

    public static List<AccountInfo> Load() =>
        File.Exists(Paths.Registry) ? JsonSerializer.Deserialize<List<AccountInfo>>(File.ReadAllText(Paths.Registry)) ?? new() : new();

    public static void Save(List<AccountInfo> accs)
    {
        Directory.CreateDirectory(Paths.Store);
        File.WriteAllText(Paths.Registry, JsonSerializer.Serialize(accs, new JsonSerializerOptions { WriteIndented = true }));
    }
}
