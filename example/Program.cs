/*
 * Runs one licence job chosen by the first command-line word and prints what the job returns. The
 * exit code is 0 when a job finishes and 1 when it throws, after its message is printed. It is 2,
 * with the usage line, when the word is missing or unknown, or when register has no email.
 */
using System;

// The caller's part: the plug-in's commands call the licence jobs; a word on the command line chooses one.
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // With no arguments the job is the empty string, which matches no case and falls through
        // to the usage line.
        string job = args.Length > 0 ? args[0] : "";
        try
        {
            switch (job)
            {
                case "check":
                    Console.WriteLine(LicenseManager.ValidateLicense());
                    return 0;
                case "request":
                    LicenseManager.ShowLicenseRequest();
                    return 0;
                case "import":
                    Console.WriteLine(LicenseManager.ImportLicenseFile());
                    return 0;
                case "folder":
                    LicenseManager.OpenDataFolder();
                    return 0;
                case "reset":
                    Console.WriteLine(LicenseManager.ResetLicense());
                    return 0;
                case "delete":
                    Console.WriteLine(LicenseManager.DeleteLicenseFile());
                    return 0;
                case "register":
                    // Without an email, break leaves the switch, so the program prints the usage
                    // line and returns 2.
                    if (args.Length < 2)
                        break;
                    LicenseManager.StartProgram(args[1]);
                    return 0;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return 1;
        }
        Console.WriteLine("usage: Example check|request|import|folder|reset|delete|register EMAIL");
        return 2;
    }
}
