using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The tests keep to a data folder of their own: Mono takes ApplicationData from XDG_CONFIG_HOME.
static class DataFolder
{
    internal static readonly string Root = Path.Combine(Path.GetTempPath(), "zenvinia-tests-" + Guid.NewGuid().ToString("N"));

    static DataFolder()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
    }

    internal static string Folder => Path.Combine(Root, StringResources.LookupString(32651));
    internal static string LicenseFile => Path.Combine(Folder, StringResources.LookupString(31691));

    // Empties the data folder and the licence state before a test.
    internal static void Clear()
    {
        if (Directory.Exists(Folder))
            foreach (string file in Directory.GetFiles(Folder))
                File.Delete(file);
        LicenseManager.CurrentStatus = LicenseManager.LicenseStatus.Unknown;
    }
}
