// Stand-in for the ModernWpfUI package, which the NuGet registry reachable here does not serve.
// Only the types that src/ uses; the modern theme itself is not rebuilt.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]

namespace ModernWpf
{
    public class ThemeResources : ResourceDictionary
    {
    }

    public class XamlControlsResources : ResourceDictionary
    {
    }
}

namespace ModernWpf.Controls
{
    public static class WindowHelper
    {
        // Kept so that the window's markup loads; the plain WPF window style stays.
        public static readonly DependencyProperty UseModernWindowStyleProperty =
            DependencyProperty.RegisterAttached("UseModernWindowStyle", typeof(bool), typeof(WindowHelper), new PropertyMetadata(false));

        public static bool GetUseModernWindowStyle(Window window)
        {
            return (bool)window.GetValue(UseModernWindowStyleProperty);
        }

        public static void SetUseModernWindowStyle(Window window, bool value)
        {
            window.SetValue(UseModernWindowStyleProperty, value);
        }
    }

    public class ProgressRing : System.Windows.Controls.ProgressBar
    {
        // The ring spins only while active, so the bar runs indeterminate exactly then.
        public bool IsActive
        {
            get { return IsIndeterminate; }
            set { IsIndeterminate = value; }
        }
    }

    public class ProgressBar : System.Windows.Controls.ProgressBar
    {
    }
}
