using System.Reflection;

namespace ZenviNia
{
    internal static class ggAssembly
    {
        internal static readonly string PROGRAM = "telviRa";
        internal static readonly string PROGVERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        // The product and version that a licence is requested for
        internal static readonly string friendlyName = PROGRAM;
        internal static readonly string requiredSN = PROGVERSION;

        // The licence desk; the request text follows mailLicText
        internal static readonly string mailTo = "mailto:license@plugins.example";
        internal static readonly string mailLicText = "?subject=license&body=";
    }

    internal static class AppInfo
    {
        internal static readonly string ProductTitle = ggAssembly.PROGRAM;
    }
}
