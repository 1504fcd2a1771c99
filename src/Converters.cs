using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AgAccountManager;

public class BoolToVisibility : IValueConverter
{
    public object Convert(object v, Type t, object p, CultureInfo c) =>
        v is bool b && b ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Only Visible maps back to true, so both Hidden and Collapsed map back to false.
    /// </summary>
    public object ConvertBack(object v, Type t, object p, CultureInfo c) =>
        v is Visibility vis && vis == Visibility.Visible;
}

public class InverseBoolToVisibility : IValueConverter
{
    public object Convert(object v, Type t, object p, CultureInfo c) =>
        v is bool b && b ? Visibility.Collapsed : Visibility.Visible;
    public object ConvertBack(object v, Type t, object p, CultureInfo c) =>
        !(v is Visibility vis && vis == Visibility.Visible);
}

// PLAN BADGE: hesabin tier'ini (Ultra/Pro/Free) kart-ici rozete cevirir.
public class TierToBrush : IValueConverter
{
    public object Convert(object v, Type t, object p, CultureInfo c)
    {
        // Null or non-string input becomes "", which takes the default grey branch. Matching is
        // case-insensitive and ignores surrounding spaces.
        string tier = (v as string)?.Trim().ToLowerInvariant() ?? "";
        return new SolidColorBrush((Color)ColorConverter.ConvertFromString(tier switch
        {
            "ultra" => "#7E22CE", // Morumsu (Mor/Indigo) metin - Tailwind purple-700
            "pro"   => "#4338CA", // Koyu Indigo metin - Tailwind indigo-700
            "free"  => "#475569", // Koyu Gri metin - Tailwind slate-600
            _       => "#475569"
        }));
    }
    /// <summary>
    /// One-way converter. Binding it TwoWay will throw.
    /// </summary>
    public object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();
}

public class TierToBgBrush : IValueConverter
{
    public object Convert(object v, Type t, object p, CultureInfo c)
    {
        string tier = (v as string)?.Trim().ToLowerInvariant() ?? "";
        return new SolidColorBrush((Color)ColorConverter.ConvertFromString(tier switch
        {
            "ultra" => "#FAF5FF", // purple-50 arkaplanı
            "pro"   => "#EEF2FF", // indigo-50
            "free"  => "#F1F5F9", // slate-100
            _       => "#F1F5F9"
        }));
    }
    public object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();
}

// Avatar: isme gore degrade (Google hesap kartlari gibi) - LinearGradientBrush.
public class InitialsToGradientBrush : IValueConverter
{
    /// <summary>
    /// The same seed always gets the same palette within one process run. string.GetHashCode is
    /// randomized per process on .NET, so colours can change between launches.
    /// </summary>
    static readonly (string c1, string c2)[] Palettes =
    {
        ("#4F46E5","#7C3AED"),("#2563EB","#06B6D4"),("#059669","#10B981"),
        ("#7C3AED","#C026D3"),("#D97706","#F59E0B"),("#E11D48","#FB7185")
    };
    public object Convert(object v, Type t, object p, CultureInfo c)
    {
        string seed = (v as string) ?? "AG";
        // Math.Abs(int.MinValue) throws OverflowException. This would only happen if GetHashCode
        // returned exactly int.MinValue.
        int idx = Math.Abs(seed.GetHashCode()) % Palettes.Length;
        var (h1, h2) = Palettes[idx];
        var a = (Color)ColorConverter.ConvertFromString(h1);
        var b = (Color)ColorConverter.ConvertFromString(h2);
        var br = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 1) };
        br.GradientStops.Add(new GradientStop(a, 0));
        br.GradientStops.Add(new GradientStop(b, 1));
        // Freezing makes the brush immutable, so it can be shared across threads and the UI.
        br.Freeze();
        return br;
    }
    public object ConvertBack(object v, Type t, object p, CultureInfo c) => throw new NotSupportedException();
}
