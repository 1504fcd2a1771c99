using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace AgAccountManager;

public partial class App : Application
{
    // Çift instance engeli + mevcut pencereyi öne getirme (SingleInstanceActivator)
    public const string ActivateMessageName = "AG_ACCOUNT_MANAGER_ACTIVATE_INSTANCE";
    /// <summary>
    /// Broadcast handle for PostMessage: every top-level window receives the activation message,
    /// and the running instance must match it by the registered message id.
    /// </summary>
    public const int HWND_BROADCAST = 0xFFFF;
    private static Mutex? _instanceMutex;
    private static bool _ownsMutex;

    [DllImport("kernel32.dll")]
    private static extern bool AttachConsole(int pid);
    [DllImport("kernel32.dll")]
    private static extern bool AllocConsole();
    [DllImport("kernel32.dll")]
    private static extern bool FreeConsole();

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern uint RegisterWindowMessage(string lpString);

    [DllImport("user32.dll")]
    public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    public App()
    {
        // Hangi mimari/Runtime varyantı olursa olsun (win7/win10/win11, x64/arm64),
        // istisna GÖRÜNÜR olsun: pencere kapanırsa nedeni crash.log'da okunabilsin.
        DispatcherUnhandledException += (s, e) =>
        {
            // Each crash overwrites crash.log, so only the latest exception is kept. Write
            // failures are swallowed so the handler itself cannot throw.
            try { File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "crash.log"), e.Exception.ToString()); } catch { }
        };
        AppDomain.CurrentDomain.UnhandledException += (s, e) =>
        {
            try { File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "crash.log"), e.ExceptionObject.ToString()); } catch { }
        };
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // CLI modu — pencere açmadan, konsola yazarak çalışır (cmd/CI için).
        if (e.Args.Length > 0 && e.Args[0].Equals("--cli", StringComparison.OrdinalIgnoreCase))
        {
            // Attaching to the parent console (-1) keeps output in the invoking shell. A new
            // console is allocated only when there is no parent, such as a shortcut launch.
            if (!AttachConsole(-1)) AllocConsole();
            try { RunCli(e.Args.Skip(1).ToArray()); }
            finally { FreeConsole(); Shutdown(0); }
            return;
        }

        // Çift instance: ikinci çalıştırmada YENİ pencere açma — mevcut olanı ÖNE GETİR.
        bool createdNew = false;
        // Local\ scopes the mutex to the current session, so another signed-in Windows user can
        // run their own copy. If creation fails, this copy proceeds as the first instance.
        try { _instanceMutex = new Mutex(true, @"Local\MultiAntigravity_SingleInstance_Mutex", out createdNew); }
        catch { createdNew = true; }
        _ownsMutex = createdNew;
        // createdNew is false when another copy holds the mutex. That copy is asked to come
        // forward, and this one exits before any window is created.
        if (!createdNew)
        {
            try
            {
                uint msg = RegisterWindowMessage(ActivateMessageName);
                // RegisterWindowMessage returns 0 on failure, and posting message 0 would be
                // meaningless, so nothing is sent then.
                if (msg != 0) PostMessage((IntPtr)HWND_BROADCAST, msg, IntPtr.Zero, IntPtr.Zero);
            }
            catch { }
            _instanceMutex?.Dispose(); _instanceMutex = null;
            // Environment.Exit is used instead of Shutdown so that StartupUri never opens a second
            // window.
            Environment.Exit(0);
            return;
        }

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // ReleaseMutex throws when the calling thread does not own the mutex. Release is attempted
        // only when this process created it.
        if (_ownsMutex && _instanceMutex != null)
        {
            try { _instanceMutex.ReleaseMutex(); } catch { }
        }
        _instanceMutex?.Dispose();
        base.OnExit(e);
    }

    private static void W(string s) => Console.WriteLine(s);

    private static void RunCli(string[] a)
    {
        string cmd = a.Length > 0 ? a[0].ToLowerInvariant() : "help";
        switch (cmd)
        {
            case "list":
            {
                var active = Ag.ActiveEmail(); var accs = Reg.Load();
                if (accs.Count == 0) { W("Kayitli hesap yok."); return; }
                foreach (var ac in accs)
                    W($"{ac.Display,-22} <{ac.Email}>{(ac.Email == active ? "  [AKTIF]" : "")}  son:{ac.LastSaved}");
                break;
            }
            case "capture":
            {
                var cur = Ag.ActiveEmail();
                if (string.IsNullOrWhiteSpace(cur)) { W("Aktif oturum yok."); return; }
                // The editor is killed before saving, so its state store is no longer being
                // written while the session rows are copied.
                if (Ag.IsRunning()) Ag.Kill();
                Ag.SaveCurrent(cur, W); return;
            }
            case "logout":
                if (Ag.IsRunning()) Ag.Kill();
                Ag.CleanLogout(a.Contains("--full"), W); return;
            case "switch":
            {
                string target = a.Length > 1 ? a[1] : "";
                if (string.IsNullOrWhiteSpace(target)) { W("Kullanim: --cli switch <email>"); return; }
                // The target matches either the email or the saved name, case-insensitively. The
                // first match in registry order wins.
                var acc = Reg.Load().FirstOrDefault(x => x.Email.Equals(target, StringComparison.OrdinalIgnoreCase) || x.Name.Equals(target, StringComparison.OrdinalIgnoreCase));
                if (acc == null) { W("Hesap bulunamadi: " + target + "  (once: --cli capture)"); return; }
                // Relaunch is on by default and is turned off only by the --no-relaunch flag.
                Ag.SwitchTo(acc, !a.Contains("--no-relaunch"), W); return;
            }
            default:
                W("Antigravity Hesap Yoneticisi - CLI");
                W("  --cli list                 kayitli hesaplar");
                W("  --cli capture              aktif oturumu kaydet");
                W("  --cli switch <email>       o hesaba gec (kapat->yaz->limit sifirla->baslat)");
                W("  --cli switch <email> --no-relaunch");
                W("  --cli logout [--full]      cikis + cookie/session temizle");
                break;
        }
    }
}
