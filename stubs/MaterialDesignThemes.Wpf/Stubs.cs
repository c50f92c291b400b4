// Stand-in for the MaterialDesignThemes.Wpf library (not served by any registry here):
// only the attached properties, controls and style keys that SelviViaApp uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Texto de ayuda de un campo; el stand-in lo muestra como ToolTip.</summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, (d, e) =>
            {
                // The hint becomes a ToolTip, and only when none is already set, unlike
                // MaterialDesignThemes, which shows it as text inside the field.
                if (d is FrameworkElement element && element.ToolTip == null) element.ToolTip = e.NewValue;
            }));

        public static readonly DependencyProperty HintOpacityProperty = DependencyProperty.RegisterAttached(
            "HintOpacity", typeof(double), typeof(HintAssist), new PropertyMetadata(0.56));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
        public static double GetHintOpacity(DependencyObject element) => (double)element.GetValue(HintOpacityProperty);
        public static void SetHintOpacity(DependencyObject element, double value) => element.SetValue(HintOpacityProperty, value);
    }

    public enum PackIconKind { WindowMinimize, WindowRestore, WindowClose }

    /// <summary>Icono: el stand-in muestra un símbolo de texto por cada Kind.</summary>
    public class PackIcon : TextBlock
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            "Kind", typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(PackIconKind.WindowMinimize, (d, e) =>
                ((PackIcon)d).Text = (PackIconKind)e.NewValue == PackIconKind.WindowClose ? "✕"
                    : (PackIconKind)e.NewValue == PackIconKind.WindowRestore ? "❐" : "—"));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    public enum ColorZoneMode { Standard, PrimaryLight, PrimaryMid, PrimaryDark, Accent, Light, Dark }

    /// <summary>Franja de color: un ContentControl con fondo según su Mode.</summary>
    public class ColorZone : ContentControl
    {
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            "Mode", typeof(ColorZoneMode), typeof(ColorZone), new PropertyMetadata(ColorZoneMode.Standard, (d, e) =>
                ((ColorZone)d).Background = (ColorZoneMode)e.NewValue == ColorZoneMode.Standard
                    ? null
                    : System.Windows.Media.Brushes.LightSteelBlue));

        public ColorZoneMode Mode
        {
            get => (ColorZoneMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
    }
}
