using System;
using System.Windows;
using System.Windows.Interop;

namespace AgAccountManager;

public partial class MainWindow : Window
{
    uint _activateMsg;

    public MainWindow()
    {
        InitializeComponent();
        Reload();
    }

    // Ikinci calistirmanin yayinladigi mesaji yakala (App.OnStartup)
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        _activateMsg = App.RegisterWindowMessage(App.ActivateMessageName);
        HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
    }

    IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (_activateMsg != 0 && (uint)msg == _activateMsg)
        {
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Show(); Activate();
            Topmost = true; Topmost = false; // one getir
            handled = true;
        }
        return IntPtr.Zero;
    }

    void Log(string s) { LogBox.AppendText(s + Environment.NewLine); LogBox.ScrollToEnd(); }

    void Reload()
    {
        Reg.ActiveEmail = Ag.ActiveEmail();
        Cards.ItemsSource = Reg.Load();
    }

    void Reload_Click(object sender, RoutedEventArgs e) => Reload();

    void Capture_Click(object sender, RoutedEventArgs e)
    {
        var cur = Ag.ActiveEmail();
        if (string.IsNullOrWhiteSpace(cur)) Log("Aktif oturum yok.");
        else { if (Ag.IsRunning()) Ag.Kill(); Ag.SaveCurrent(cur, Log); }
        Reload();
    }

    void Logout_Click(object sender, RoutedEventArgs e) => Logout(false);
    void FullLogout_Click(object sender, RoutedEventArgs e) => Logout(true);

    void Logout(bool full)
    {
        if (Ag.IsRunning()) Ag.Kill();
        Ag.CleanLogout(full, Log);
        Reload();
    }

    void Switch_Click(object sender, RoutedEventArgs e)
    {
        Ag.SwitchTo((AccountInfo)((FrameworkElement)sender).DataContext, true, Log);
        Reload();
    }
}
