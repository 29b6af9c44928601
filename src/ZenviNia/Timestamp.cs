using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ZenviNia
{
    /// <summary>
    /// When this assembly was built: the build writes the time into its BuildAt metadata
    /// </summary>
    internal static class Timestamp
    {
        internal static DateTime BuildAt { get; } = DateTime.Parse(
            typeof(Timestamp).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "BuildAt").Value,
            CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }
}
