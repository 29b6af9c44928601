/*
 * Runs the licence jobs against the test data folder that DataFolder keeps under a temporary root.
 * The constructor clears the folder's files and the licence status, then makes sure the folder
 * exists. Each test therefore starts with no licence file and Unknown status. The tests run one at
 * a time because they share the console, environment variables and LicenseManager's static state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZenviNia;

// The licence jobs, called as the example program calls them.
public class LicenseJobTests
{
    /// <summary>
    /// A licence laid out like the licence file for this product and version, with a far expiry but
    /// no signature, so it must not validate. Its element names are the ids as LookupString returns
    /// them.
    /// </summary>
    private const string UnsignedLicense = "<?xml version=\"1.0\"?><s30875><s32665>any</s32665><s32651 s31666=\"telviRa\" s31626=\"1.0.0.0\">s31257@2099-01-01</s32651></s30875>";

    public LicenseJobTests()
    {
        DataFolder.Clear();
        Directory.CreateDirectory(DataFolder.Folder);
    }

    /// <summary>
    /// Swaps Console.Out for a StringWriter and restores it in finally, even if the job throws, so
    /// later output is not lost.
    /// </summary>
    private static string Printed(Action job)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { job(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void CheckIsNotValidWithoutALicenseOrWithAnUnsignedOneAndKeepsABlock()
    {
        // Starting from Valid proves that ValidateLicense set the value it returned.
        LicenseManager.LicenseStatus status = LicenseManager.LicenseStatus.Valid;
        string printed = Printed(() => status = LicenseManager.ValidateLicense());
        Assert.NotEqual(LicenseManager.LicenseStatus.Valid, status);
        // The expected notice is string 30494, then the product title, then string 30398.
        Assert.Contains(StringResources.LookupString(30494) + AppInfo.ProductTitle + StringResources.LookupString(30398), printed);

        File.WriteAllText(DataFolder.LicenseFile, UnsignedLicense);
        Assert.NotEqual(LicenseManager.LicenseStatus.Valid, LicenseManager.ValidateLicense());

        // A Blocked status set beforehand is returned as it is.
        LicenseManager.CurrentStatus = LicenseManager.LicenseStatus.Blocked;
        Assert.Equal(LicenseManager.LicenseStatus.Blocked, LicenseManager.ValidateLicense());
    }

    [Fact]
    public void ImportDoesNothingOnCancelAndKeepsTheOldLicenseAsideOnAChosenFile()
    {
        File.WriteAllText(DataFolder.LicenseFile, "old");
        string backup = DataFolder.LicenseFile + StringResources.LookupString(29518);
        TextReader input = Console.In;
        try
        {
            // An empty answer cancels the open dialog: the import returns false, the licence file
            // is untouched and no backup is made.
            Console.SetIn(new StringReader("\n"));
            Assert.False(LicenseManager.ImportLicenseFile());
            Assert.Equal("old", File.ReadAllText(DataFolder.LicenseFile));
            Assert.False(File.Exists(backup));

            string chosen = Path.Combine(DataFolder.Root, "chosen.xml");
            File.WriteAllText(chosen, UnsignedLicense);
            Console.SetIn(new StringReader(chosen + "\n"));
            // Closes every open WinForms form every 200 ms, so that a window the import shows
            // cannot block the call.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
            closer.Tick += (s, e) => { for (int i = Application.OpenForms.Count - 1; i >= 0; i--) Application.OpenForms[i].Close(); };
            closer.Start();
            bool imported = LicenseManager.ImportLicenseFile();
            closer.Dispose();
            // The unsigned file is refused. The old licence is kept under the licence file name
            // plus string 29518, and the chosen file's text is put on the clipboard.
            Assert.False(imported);
            Assert.Equal("old", File.ReadAllText(backup));
            Assert.Equal(UnsignedLicense, Clipboard.GetText());
        }
        finally
        {
            Console.SetIn(input);
        }
    }

    [Fact]
    public void ResetAndDeleteRemoveTheLicenseFile()
    {
        File.WriteAllText(DataFolder.LicenseFile, UnsignedLicense);
        Assert.True(LicenseManager.ResetLicense());
        Assert.False(File.Exists(DataFolder.LicenseFile));

        File.WriteAllText(DataFolder.LicenseFile, UnsignedLicense);
        Assert.True(LicenseManager.DeleteLicenseFile());
        Assert.False(File.Exists(DataFolder.LicenseFile));
        // A second delete finds no file and returns false.
        Assert.False(LicenseManager.DeleteLicenseFile());
    }

    [Fact]
    public void FolderIsHandedToTheFileManager()
    {
        // WINDIR points at a folder holding an executable script named explorer.exe, which writes
        // its first argument to handed.txt.
        string windir = Path.Combine(DataFolder.Root, "windir");
        string handed = Path.Combine(windir, "handed.txt");
        Directory.CreateDirectory(windir);
        File.WriteAllText(Path.Combine(windir, "explorer.exe"), "#!/bin/sh\necho \"$1\" > \"" + handed + "\"\n");
        Process.Start("chmod", "+x " + Path.Combine(windir, "explorer.exe")).WaitForExit();
        Environment.SetEnvironmentVariable("WINDIR", windir);

        LicenseManager.OpenDataFolder();
        // The file manager runs as a separate process, so this polls up to 100 times at 100 ms,
        // about 10 seconds, for its output.
        for (int i = 0; i < 100 && !File.Exists(handed); i++)
            Thread.Sleep(100);
        Assert.Equal(DataFolder.Folder, File.ReadAllText(handed).Trim());
    }
}
