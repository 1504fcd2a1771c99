using System;
using System.IO;

namespace AgAccountManager;

public static class Paths
{
    public static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    public static readonly string Gem = Path.Combine(Home, ".gemini");
    public static readonly string Agy = Path.Combine(Gem, "antigravity");
    public static readonly string Web = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Antigravity");
    /// <summary>
    /// AppContext.BaseDirectory gives the exe folder even in a single-file publish, unlike
    /// Assembly.Location. Accounts are stored beside the exe, so that folder must be writable.
    /// </summary>
    public static readonly string AppDir = AppContext.BaseDirectory; // tek dosyada da dogru yol
    public static readonly string Store = Path.Combine(AppDir, "Accounts");
    public static readonly string Registry = Path.Combine(Store, "accounts.json");
}
