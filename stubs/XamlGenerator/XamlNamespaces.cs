// Shared by the phone stand-in's markup compiler and its XAML reader: the CLR namespaces that a XAML namespace
// stands for. A clr-namespace stands for that namespace; the default one for Silverlight's own.
static class XamlNamespaces
{
    public static string[] Of(string xmlns)
    {
        return xmlns.StartsWith("clr-namespace:") ? new[] { xmlns.Substring("clr-namespace:".Length).Split(';')[0] }
            : new[] { "System.Windows.Controls", "System.Windows", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging" };
    }
}
