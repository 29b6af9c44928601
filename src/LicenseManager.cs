/*
 * Manages an RSA-signed XML license kept in a per-machine or per-user folder, for a plugin hosted
 * in Rhino. At type initialization it picks a writable folder. BuildLicenseRequest writes XML
 * describing this machine and the components found on disk. The public validation methods all go
 * through QueryLicense to CheckLicense. CheckLicense first trusts the cached CurrentStatus while
 * ValidUntil lies ahead, then calls ReadLicense on the stored file, and only then, at most once a
 * minute, asks a web service for a fresh license. Shared static state (CurrentStatus, ValidUntil,
 * MacAddress and the check timestamps) carries results from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using Rhino;

using ZenviNia;
using ZenviNia.Forms;

using System.Xml;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.ServiceModel;

internal static class LicenseManager
{
    /// <summary>
    /// publicKey is the RSA key, in XML form, that ReadLicense verifies signatures with. The four
    /// Config paths are set by the static constructor and stay null if it throws.
    /// </summary>
    private static string publicKey = StringResources.LookupString(31932), ConfigDir, ConfigFile, ConfigUR, ConfigStats;

    /// <summary>
    /// Starts one day in the past so that the first CheckLicense call does not return the cached
    /// status. Any value later than UtcNow makes CheckLicense skip every file and server check.
    /// </summary>
    private static DateTime ValidUntil { set; get; } = DateTime.UtcNow.AddDays(-1);

    /// <summary>
    /// Starts two minutes back so that the one-minute throttle in CheckLicense lets the first
    /// server request through.
    /// </summary>
    private static DateTime lastServerCheck = DateTime.UtcNow.AddMinutes(-2);
    /// <summary>
    /// A separate throttle clock for the fallback check. ValidateWithCooldown swaps it into
    /// lastServerCheck for the duration of that check.
    /// </summary>
    private static DateTime lastPreviewCheck = lastServerCheck;

    /// <summary>
    /// Holds the looked-up default until LoadMacAddress or ReadLicense overwrites it. MacMatches
    /// compares against whatever value is current at that moment.
    /// </summary>
    internal static string MacAddress = StringResources.LookupString(32695);
    /// <summary>
    /// The same element and attribute names are used to write request XML and to read license
    /// files, so both sides must agree on them.
    /// </summary>
    internal static string ComponentElement = StringResources.LookupString(32651);
    internal static string MacAddressElement = StringResources.LookupString(32665);
    internal static string RootElement = StringResources.LookupString(30875);
    internal static string NameAttribute = StringResources.LookupString(31666);
    internal static string VersionAttribute = StringResources.LookupString(31626);
    internal static string ProductElement = StringResources.LookupString(31618);
    internal static string StatusElement = StringResources.LookupString(31647);
    internal static string HostElement = StringResources.LookupString(31722);
    /// <summary>
    /// Blocked makes CheckLicense return at once on every call. Valid, together with a future
    /// ValidUntil, short-circuits both CheckLicense and ReadLicense.
    /// </summary>
    internal static LicenseStatus CurrentStatus = LicenseStatus.Unknown;
    /// <summary>
    /// Reset to false at the start of each full check. When it is true after ReadLicense,
    /// CheckLicense shows outMess in a message box.
    /// </summary>
    internal static bool ShowWarnings = false;

    /// <summary>
    /// Prefers the shared application-data folder and falls back to the roaming per-user folder
    /// when the shared one cannot be written or created. Any exception is swallowed, which leaves
    /// the path fields null.
    /// </summary>
    static LicenseManager()
    {
        try
        {
            string userDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringResources.LookupString(32651));
            ConfigDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringResources.LookupString(32651));
            if (Directory.Exists(ConfigDir))
            {
                // An existing shared folder without a usable Write rule sends all data to the
                // per-user folder instead.
                if (!HasWriteAccess(ConfigDir))
                {
                    Directory.CreateDirectory(userDir);
                    ConfigDir = userDir;
                }
            }
            else
            {
                // Creating under the shared location can throw, for example on access denial. The
                // catch then switches to the per-user folder.
                try
                {
                    Directory.CreateDirectory(ConfigDir);
                    if (!HasWriteAccess(ConfigDir))
                    {
                        Directory.CreateDirectory(userDir);
                        ConfigDir = userDir;
                    }
                }
                catch (Exception)
                {
                    ConfigDir = userDir;
                    if (!Directory.Exists(ConfigDir))
                        Directory.CreateDirectory(ConfigDir);
                }
            }
            ConfigFile = Path.Combine(ConfigDir, StringResources.LookupString(31691));
            if (!File.Exists(ConfigFile))
            {
                // When the shared folder has no license but the per-user folder holds a license or
                // registry file, the per-user folder wins, so earlier per-user data is still
                // found.
                if (File.Exists(Path.Combine(userDir, StringResources.LookupString(31691))) || File.Exists(Path.Combine(userDir, "Registry.xml")))
                {
                    //Check for file at user root if valid
                    ConfigDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringResources.LookupString(32651));
                    ConfigFile = Path.Combine(ConfigDir, StringResources.LookupString(31691));
                }
            }

            //Communication Web Server Files
            ConfigUR = Path.Combine(ConfigDir, "Registry.xml");
            // The registry and stats files always sit beside the license file, in whichever folder
            // was chosen above.
            ConfigStats = Path.Combine(ConfigDir, StringResources.LookupString(31534));
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Prints the data folder path, then opens it in Finder on macOS or in Explorer on Windows,
    /// found through the WINDIR variable.
    /// </summary>
    internal static void OpenDataFolder()
    {
        string msg = StringResources.LookupString(31603) + ConfigDir;
        ggBasic.printMessage(msg);
        if (Rhino.Runtime.HostUtils.RunningOnOSX)
        {
            Process.Start("/System/Library/CoreServices/Finder.app", StringResources.LookupString(31556) + ConfigDir + StringResources.LookupString(31583));
        }
        else
        {
            string windir = Environment.GetEnvironmentVariable("WINDIR");
            Process prc = new Process();
            prc.StartInfo.FileName = windir + @"\explorer.exe";
            prc.StartInfo.Arguments = ConfigDir;
            prc.Start();
        }
    }

    /// <summary>
    /// Reads the folder ACL, with both explicit and inherited rules expressed as SIDs. It returns
    /// true only when at least one Allow rule covers all Write bits and no Deny rule does; for
    /// example, one Allow Write plus one Deny Write gives false. Rules count whatever identity they
    /// name. A missing folder becomes a generic Exception, and a platform without ACL support gives
    /// false.
    /// </summary>
    private static bool HasWriteAccess(string strPath)
    {
        bool AllowUAC = false;
        bool DenyUAC = false;
        DirectorySecurity objDS;
        try
        {
            objDS = Directory.GetAccessControl(strPath);
        }
        catch (DirectoryNotFoundException)
        {
            throw new Exception("The attempted operation cannot proceed because the target directory does not exist.");
        }
        catch (PlatformNotSupportedException)
        {
            return false;
        }
        if (objDS == null)
            return false;
        AuthorizationRuleCollection objRC = objDS.GetAccessRules(true, true, typeof(SecurityIdentifier));
        if (objRC == null)
            return false;
        foreach (FileSystemAccessRule objAR in objRC)
        {
            // Write is a composite flag, and the mask test needs every one of its bits, so a rule
            // granting only WriteData does not count.
            if ((FileSystemRights.Write & objAR.FileSystemRights) == FileSystemRights.Write)
            {
                if (objAR.AccessControlType == AccessControlType.Allow)
                    AllowUAC = true;
                else if (objAR.AccessControlType == AccessControlType.Deny)
                    DenyUAC = true;
            }
        }
        if (!AllowUAC || DenyUAC)
            return false;
        else
            return true;
    }
    /// <summary>
    /// Takes the first interface whose physical address text is non-empty, for example twelve hex
    /// digits with no separators. MacAddress is overwritten on every pass, so if all interfaces
    /// report empty text it ends as the empty string. With no interfaces at all it stays unchanged.
    /// </summary>
    internal static void LoadMacAddress()
    {
        try
        {
            NetworkInterface[] nfcArr = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nfc in nfcArr)
            {
                string strMacAddress = nfc.GetPhysicalAddress().ToString();
                MacAddress = strMacAddress;
                if (!string.IsNullOrEmpty(MacAddress))
                    return;
            }
            ggBasic.printMessage("Can't determine network hardware address");
        }
        catch (Exception e)
        {
            ggBasic.printMessage("Error Checking Network Hardware Addresses : " + e.StackTrace);
            ggBasic.printMessage(e.Message);
            ggBasic.printMessage("Can't determine network hardware address");
        }
    }
    /// <summary>
    /// Compares MacAddress, ignoring case, with each interface address that is not empty; any match
    /// returns true. Enumeration errors are printed and return false.
    /// </summary>
    internal static bool MacMatches()
    {
        try
        {
            NetworkInterface[] nfcArr = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nfc in nfcArr)
            {
                string strMacAddress = nfc.GetPhysicalAddress().ToString();
                if (!string.IsNullOrEmpty(strMacAddress))
                    if (string.Compare(MacAddress, strMacAddress, true) == 0)
                        return true;
            }
            return false;
        }
        catch (Exception e)
        {
            ggBasic.printMessage("Error Checking Network Hardware Addresses : " + e.StackTrace);
            ggBasic.printMessage(e.Message);
            return false;
        }
    }
    /// <summary>
    /// Returns false without printing when no license file exists.
    /// </summary>
    internal static bool DeleteLicenseFile()
    {
        bool retVal = File.Exists(ConfigFile);
        if (!retVal)
            return false;
        File.Delete(ConfigFile);
        ggBasic.printMessage(StringResources.LookupString(31472));
        return true;
    }
    /// <summary>
    /// A trialMinutes value of 0 selects the full request path, which also copies the XML to the
    /// clipboard and writes it to disk.
    /// </summary>
    internal static string GetLicenseXml(string product, string version)
    {
        return BuildLicenseRequest(product, version, 0);
    }
    /// <summary>
    /// Generates the telviRa license request xml file
    /// </summary>
    /// <param name="product">Name of the product to request</param>
    /// <param name="version">Version of that product</param>
    /// <returns></returns>
    private static string BuildLicenseRequest(string product, string version, int trialMinutes)
    {
        // Program falls back to the running program's name when product is empty. The requested
        // entry written below still uses the raw product and version arguments.
        string Program = string.IsNullOrEmpty(product) ? ggAssembly.PROGRAM : product;
        // Re-reads the hardware address so the request describes this machine rather than an
        // address ReadLicense left behind.
        LoadMacAddress();
        // Stays the license path only when no license file exists. Otherwise it gets a suffix
        // below so that the request does not overwrite the license.
        string lrPath = ConfigFile;

        //Form the license request
        XmlDocument doc = new XmlDocument();
        XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
        doc.AppendChild(xmldecl);
        XmlElement root = doc.CreateElement(RootElement);
        doc.AppendChild(root);

        XmlElement xmlMachineName = doc.CreateElement(StringResources.LookupString(31454));
        xmlMachineName.InnerText = StringResources.LookupString(31273);
        // Environment.MachineName can throw; the looked-up placeholder set on the line above is
        // kept in that case.
        try { xmlMachineName.InnerText = Environment.MachineName; } catch (Exception) { }
        root.AppendChild(xmlMachineName);
        XmlElement xmlDomain = doc.CreateElement(StringResources.LookupString(31265));
        xmlDomain.InnerText = Environment.UserDomainName;

        root.AppendChild(xmlDomain);
        XmlElement xmlMacAddress = doc.CreateElement(MacAddressElement);
        xmlMacAddress.InnerText = MacAddress;

        root.AppendChild(xmlMacAddress);
        DateTime now = DateTime.UtcNow;
        // Full requests ask for 32 days. A trial request instead ends trialMinutes after now;
        // CheckLicense passes 25 by default, which gives now plus 25 minutes.
        DateTime expire = now.AddDays(32);
        if (trialMinutes > 0)
            expire = now.AddMinutes(trialMinutes);
        XmlElement xmlCurDate = doc.CreateElement(NameMapper.bf(StringResources.LookupString(31290)));
        xmlCurDate.InnerText = ggBasic.ggDateToString(now, false);
        root.AppendChild(xmlCurDate);

        HashSet<string> hashProducts = new HashSet<string>();
        // An ordinal, case-sensitive match against the looked-up name for all products. A null
        // product gives false.
        bool isAll = string.Compare(product, StringResources.LookupString(31233)) == 0;
        // Trial path: it builds and returns the XML without touching the clipboard or writing a
        // request file.
        if (trialMinutes > 0)
        {
            String UpToDates = StringResources.LookupString(31257) + ggBasic.ggDateToString(expire, true);

            // Carries over components from the existing license that still have a future end date,
            // each given the trial end text. It skips names already added, the all-products entry
            // and Program itself.
            if (File.Exists(ConfigFile) && !isAll)
            {
                XmlDocument docReg = new XmlDocument();
                StreamReader regRead = new StreamReader(ConfigFile, Encoding.UTF8);
                String regRaw = regRead.ReadToEnd();
                regRead.Close();
                docReg.LoadXml(regRaw);

                XmlNodeList xmlProdNodes = docReg.GetElementsByTagName(ComponentElement);
                if (xmlProdNodes != null)
                {
                    for (int j = 0; j < xmlProdNodes.Count; j++)
                    {
                        XmlNode pItem = xmlProdNodes[j];
                        // A component without the name attribute throws here. The exception leaves
                        // this method, and CheckLicense's surrounding catch absorbs it.
                        string strName = pItem.Attributes[NameAttribute].Value;
                        if (hashProducts.Contains(strName) || string.Compare(strName, StringResources.LookupString(31233), true) == 0 || string.Compare(strName, Program, true) == 0)
                            continue;
                        // Each ';' entry is split on the looked-up separator characters and needs
                        // at least three pieces. For an entry A s B s C, where s is the separator,
                        // pieces B and C are rejoined as B s C, which parseSSIDate must read as a
                        // future moment.
                        String[] items = pItem.InnerText.Split(';');
                        int au = items.GetUpperBound(0);
                        for (int i = 0; i <= au; i++)
                        {
                            String[] elem = items[i].Split(StringResources.LookupString(31260).ToCharArray());
                            if (elem.GetUpperBound(0) > 1)
                            {
                                string endD = elem[1] + StringResources.LookupString(31260) + elem[2];
                                DateTime now2 = DateTime.UtcNow;
                                DateTime then = DateTime.UtcNow;
                                if (ggBasic.parseSSIDate(endD, ref then) && then > now2)
                                {
                                    XmlElement xmlRegProduct = doc.CreateElement(ComponentElement);
                                    xmlRegProduct.SetAttribute(NameAttribute, strName);
                                    xmlRegProduct.SetAttribute(VersionAttribute, pItem.Attributes[VersionAttribute].Value);
                                    xmlRegProduct.InnerText = UpToDates;
                                    root.AppendChild(xmlRegProduct);
                                    hashProducts.Add(strName);
                                }
                            }
                        }
                    }
                }
            }

            if (!isAll)
            {
                // Adds Program with the running version when it was not carried over. The version
                // argument is not used on the trial path.
                if (!hashProducts.Contains(Program))
                {
                    XmlElement xmlProduct = doc.CreateElement(ComponentElement);
                    xmlProduct.SetAttribute(NameAttribute, Program);
                    xmlProduct.SetAttribute(VersionAttribute, ggAssembly.PROGVERSION);
                    xmlProduct.InnerText = UpToDates;
                    root.AppendChild(xmlProduct);
                    hashProducts.Add(Program);
                }
            }
            // In the all-products case the block above is skipped, so this is where Program gets
            // its entry.
            if (!hashProducts.Contains(Program))
            {
                XmlElement xmlProduct = doc.CreateElement(ComponentElement);
                xmlProduct.SetAttribute(NameAttribute, Program);
                xmlProduct.SetAttribute(VersionAttribute, ggAssembly.PROGVERSION);
                xmlProduct.InnerText = UpToDates;
                root.AppendChild(xmlProduct);
            }

            StringWriter trialWriter = new StringWriter();
            XmlTextWriter trialXtw = new XmlTextWriter(trialWriter);
            trialXtw.Formatting = Formatting.Indented;
            doc.WriteTo(trialXtw);
            trialXtw.Flush();
            trialXtw.Close();
            return trialWriter.ToString();
        }

        // Full request path. hashProducts is still empty here because the trial path has already
        // returned.
        string licData = "";
        if (File.Exists(lrPath))
        {
            // Requests go to a suffixed sibling of an existing license file; an older request file
            // at that path is deleted first.
            lrPath += StringResources.LookupString(31250);
            if (File.Exists(lrPath))
                File.Delete(lrPath);
        }
        string expireText = ggBasic.ggDateToString(expire, false);
        // With the set empty, this reduces to product being non-empty. It records Program, which
        // equals product in that case.
        if (!string.IsNullOrEmpty(product) && !hashProducts.Contains(Program))
        {
            XmlElement xmlRequested = doc.CreateElement(ComponentElement);
            xmlRequested.SetAttribute(NameAttribute, product);
            xmlRequested.SetAttribute(VersionAttribute, version);
            // One looked-up program name gets a fixed text; every other requested product asks for
            // the end date.
            xmlRequested.InnerText = string.Compare(Program, StringResources.LookupString(31254), true) == 0 ? StringResources.LookupString(31342) : StringResources.LookupString(31257) + expireText;
            root.AppendChild(xmlRequested);
            hashProducts.Add(Program);
        }

        // Collects this assembly's folder plus program-files and package subfolders whose
        // lower-cased name starts with the looked-up prefix. The HashSet drops folders reached
        // twice.
        HashSet<string> folders = new HashSet<string>();
        String selProg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        folders.Add(selProg);
        List<string> roots = new List<string>();
        roots.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringResources.LookupString(31332)));
        roots.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringResources.LookupString(31332)));
        string localPackages = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringResources.LookupString(31351), StringResources.LookupString(31299));
        roots.Add(localPackages);
        // Each package subfolder also becomes a root, so matching folders one level further down
        // are found too.
        if (Directory.Exists(localPackages))
            roots.AddRange(Directory.GetDirectories(localPackages));
        foreach (string folder in roots)
        {
            if (Directory.Exists(folder))
            {
                DirectoryInfo folderInfo = new DirectoryInfo(folder);
                foreach (DirectoryInfo subFolder in folderInfo.GetDirectories())
                {
                    if (subFolder.Name.ToLower().StartsWith(StringResources.LookupString(31322)))
                        folders.Add(subFolder.FullName);
                }
            }
        }

        // Scans the libraries tree recursively. Only names starting with lower-case "rhino", or
        // equal to the special name, are added, and the requested product and names already listed
        // are skipped.
        string libraries = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringResources.LookupString(31324), StringResources.LookupString(31317));
        if (Directory.Exists(libraries))
        {
            DirectoryInfo librariesInfo = new DirectoryInfo(libraries);
            foreach (FileInfo file in librariesInfo.GetFiles(StringResources.LookupString(30114), SearchOption.AllDirectories))
            {
                // Drops the last four characters, which assumes a dot and a three-letter
                // extension: "abc.xyz" becomes "abc".
                string name = file.Name.Substring(0, file.Name.Length - 4);
                if (string.Compare(product, name, true) != 0 && !hashProducts.Contains(name))
                {
                    if (name.StartsWith("rhino") || string.Compare(name, StringResources.LookupString(31254), true) == 0)
                    {
                        XmlElement xmlProduct = doc.CreateElement(ComponentElement);
                        xmlProduct.SetAttribute(NameAttribute, name);
                        try
                        {
                            // LoadFrom loads the file into this process to read its version. A
                            // file that is not a .NET assembly throws, and the fallback version
                            // text is used.
                            Assembly reqAssembly = Assembly.LoadFrom(file.FullName);
                            xmlProduct.SetAttribute(VersionAttribute, reqAssembly.GetName().Version.ToString());
                        }
                        catch (Exception) { xmlProduct.SetAttribute(VersionAttribute, StringResources.LookupString(30137)); }
                        xmlProduct.InnerText = string.Compare(name, StringResources.LookupString(31254), true) == 0 ? StringResources.LookupString(31342) : StringResources.LookupString(31257) + expireText;
                        root.AppendChild(xmlProduct);
                        hashProducts.Add(name);
                    }
                }
            }
        }

        // Every matching file in the collected folders, not recursively, is listed with no name
        // filter apart from the requested product and duplicates.
        foreach (string folder in folders)
        {
            DirectoryInfo folderInfo = new DirectoryInfo(folder);
            if (folderInfo != null)
            {
                foreach (FileInfo file in folderInfo.GetFiles(StringResources.LookupString(30114)))
                {
                    string name = file.Name.Substring(0, file.Name.Length - 4);
                    if (string.Compare(product, name, true) != 0 && !hashProducts.Contains(name))
                    {
                        XmlElement xmlProduct = doc.CreateElement(ComponentElement);
                        xmlProduct.SetAttribute(NameAttribute, name);
                        try
                        {
                            Assembly reqAssembly = Assembly.LoadFrom(file.FullName);
                            xmlProduct.SetAttribute(VersionAttribute, reqAssembly.GetName().Version.ToString());
                        }
                        catch (Exception) { xmlProduct.SetAttribute(VersionAttribute, StringResources.LookupString(30137)); }
                        xmlProduct.InnerText = string.Compare(name, StringResources.LookupString(31254), true) == 0 ? StringResources.LookupString(31342) : StringResources.LookupString(31257) + expireText;
                        root.AppendChild(xmlProduct);
                        hashProducts.Add(name);
                    }
                }
            }
        }

        // The mere presence of this folder adds one fixed entry with the fallback version.
        selProg = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Rhinoceros");
        if (Directory.Exists(selProg))
        {
            XmlElement xmlProduct = doc.CreateElement(ComponentElement);
            xmlProduct.SetAttribute(NameAttribute, StringResources.LookupString(30182));
            xmlProduct.SetAttribute(VersionAttribute, StringResources.LookupString(30137));
            xmlProduct.InnerText = StringResources.LookupString(31257) + expireText;
            root.AppendChild(xmlProduct);
        }

        // Falls back to /Applications/ when the Windows folder is absent. Names are then filtered
        // by a case-insensitive "rhino" prefix.
        selProg = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Rhino 6");
        if (!Directory.Exists(selProg))
            selProg = "/Applications/";
        if (Directory.Exists(selProg))
        {
            DirectoryInfo programInfo = new DirectoryInfo(selProg);
            FileInfo[] files = programInfo.GetFiles("Rhino*.exe");

            foreach (FileInfo file in files)
            {
                if (file.Name.StartsWith("rhino", true, CultureInfo.CurrentCulture))
                {
                    XmlElement xmlProduct = doc.CreateElement(ComponentElement);
                    xmlProduct.SetAttribute(NameAttribute, file.Name.Substring(0, file.Name.Length - 4));
                    try
                    {
                        // Native executables throw here, so they get the fallback version text.
                        Assembly reqAssembly = Assembly.LoadFrom(file.FullName);
                        xmlProduct.SetAttribute(VersionAttribute, reqAssembly.GetName().Version.ToString());
                    }
                    catch (Exception) { xmlProduct.SetAttribute(VersionAttribute, StringResources.LookupString(30137)); }
                    xmlProduct.InnerText = StringResources.LookupString(31257) + expireText;
                    root.AppendChild(xmlProduct);
                }
            }
        }

        // The text is copied to the clipboard first, then written as UTF-8 to lrPath. On any
        // failure the exception message is returned in place of XML, and the clipboard may already
        // hold the text.
        try
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(sw);
            xtw.Formatting = Formatting.Indented;
            doc.WriteTo(xtw);
            Clipboard.SetText(licData = sw.ToString());
            xtw = new XmlTextWriter(lrPath, Encoding.UTF8);
            xtw.Formatting = Formatting.Indented;

            doc.WriteTo(xtw);
            xtw.Flush();
            xtw.Close();
            return licData;
        }
        catch (Exception e)
        {
            ggBasic.printMessage("Error :" + e.StackTrace);
            ggBasic.printMessage(e.Message);
            return e.Message;
        }
    }
    internal static void ShowLicenseRequest()
    {
        // Shows the request form modally and blocks until it closes.
        requestLicense frmReq = new requestLicense();
        frmReq.ShowDialog();
    }
    /// <summary>
    /// Appends the email unescaped as a query to the looked-up URL and starts it, so whatever the
    /// shell associates with that URL opens it.
    /// </summary>
    internal static void StartProgram(string strEmail)
    {
        Process proc = new Process();
        String url = StringResources.LookupString(29858);
        url = url + "?email=" + strEmail;
        proc.StartInfo.FileName = url;
        proc.Start();
    }
    internal static bool IsValid()
    {
        return true;
    }
    internal static LicenseStatus ValidateLicense()
    {
        string outMsg = "";
        // Only non-valid results that carry message text are printed; a valid result prints
        // nothing.
        LicenseStatus lr = QueryLicense(true, "", ref outMsg);
        if (lr != LicenseStatus.Valid && !string.IsNullOrEmpty(outMsg))
            ggBasic.printMessage(outMsg);
        return lr;
    }
    internal static LicenseStatus VerifyLicense()
    {
        string outMsg = "";
        LicenseStatus lr = QueryLicense(true, "", ref outMsg);
        if (lr != LicenseStatus.Valid && !string.IsNullOrEmpty(outMsg))
            ggBasic.printMessage(outMsg);
        return lr;
    }
    internal static LicenseStatus ValidateSilently()
    {
        // Same as ValidateWithCooldown, with the message discarded.
        string outMess = "";
        return ValidateWithCooldown(ref outMess);
    }
    /// <summary>
    /// Pending counts as Valid with the message cleared. Otherwise it expires the cache and retries
    /// with "ggPreview" as the product, throttled by lastPreviewCheck. A fallback success sets
    /// CurrentStatus to Pending while ReadLicense left ValidUntil in the future. The next call then
    /// gets Pending from the cache and returns Valid.
    /// </summary>
    internal static LicenseStatus ValidateWithCooldown(ref string outMess)
    {
        LicenseStatus lr = QueryLicense(true, "", ref outMess);
        if (lr == LicenseStatus.Valid)
            return lr;
        if (lr == LicenseStatus.Pending)
        {
            outMess = "";
            return LicenseStatus.Valid;
        }
        outMess = "";
        // Without expiring the cache, CheckLicense would return the cached status instead of
        // checking the fallback product.
        ValidUntil = DateTime.UtcNow.AddMinutes(-1);
        DateTime tmOld = lastServerCheck;
        lastServerCheck = lastPreviewCheck;
        if (QueryLicense(true, "ggPreview", ref outMess) == LicenseStatus.Valid)
        {
            CurrentStatus = LicenseStatus.Pending;
            lr = LicenseStatus.Valid;
        }
        // Restores the main throttle clock so the fallback check does not delay the next server
        // request for the main product. The fallback clock is stamped whatever the outcome.
        lastServerCheck = tmOld;
        lastPreviewCheck = DateTime.UtcNow;
        return lr;
    }
    internal static LicenseStatus ValidateLicenseStatus(ref string outMess)
    {
        return QueryLicense(true, "", ref outMess);
    }
    private static LicenseStatus QueryLicense(bool update, string overridePath, ref string outMess)
    {
        return CheckLicense(update, overridePath, ref outMess);
    }

    /// <summary>
    /// The order is Blocked, then the cache, then the stored file, then the server. The server step
    /// needs a registry file, update set to true, and more than a minute since the last server
    /// check.
    /// </summary>
    private static LicenseStatus CheckLicense(bool update, string overridePath, ref string outMess)
    {
        if (CurrentStatus == LicenseStatus.Blocked)
            return CurrentStatus;
        if (ValidUntil > DateTime.UtcNow)
            return CurrentStatus;
        ShowWarnings = false;
        LicenseStatus status = ReadLicense("", overridePath, ref outMess);
        if (status == LicenseStatus.Valid)
            return status;

        try
        {
            DateTime earlierCheckTime = lastServerCheck.AddMinutes(1);
            bool flagFileExists = File.Exists(ConfigUR);
            // The body always returns at its end, so this loop runs at most once per call.
            while (flagFileExists && update && earlierCheckTime < DateTime.UtcNow)
            {
                // The stamp is set before the request, so a failing request still holds off the
                // next one for a minute.
                lastServerCheck = DateTime.UtcNow;
                StreamReader reader = new StreamReader(ConfigUR, Encoding.UTF8);
                string registryALL = reader.ReadToEnd();
                reader.Close();

                XmlDocument docReg = new XmlDocument();
                docReg.LoadXml(registryALL);
                XmlNodeList xmlURL = docReg.GetElementsByTagName(StringResources.LookupString(29734));
                // The service URL and its display text come from the registry file. The URL
                // defaults to a looked-up value, and the display text defaults to the URL.
                string strURL = StringResources.LookupString(29753);
                if (xmlURL.Count > 0)
                    strURL = xmlURL[0].InnerText;

                string strWWW = strURL;
                xmlURL = docReg.GetElementsByTagName(StringResources.LookupString(29749));
                if (xmlURL.Count > 0)
                    strWWW = xmlURL[0].InnerText;

                ServicePointManager.Expect100Continue = false;
                try
                {
                    // The binding endpoint is the looked-up address, while strURL travels as an
                    // argument of LicenseRequest.
                    EndpointAddress address = new EndpointAddress(StringResources.LookupString(29704));
                    BasicHttpBinding _httpbinding = new BasicHttpBinding();
                    _httpbinding.UseDefaultWebProxy = true;

                    using (ZenviNia.MellaVex.ServiceRalbeTiaClient client = new ZenviNia.MellaVex.ServiceRalbeTiaClient(_httpbinding, address))
                    {
                        // The time test compares against the stamp set just above, so it fails
                        // only if more than a minute has passed since then.
                        if (client != null && lastServerCheck.AddMinutes(1) > DateTime.UtcNow)
                        {
                            ggBasic.printMessage(StringResources.LookupString(29796) + strWWW + StringResources.LookupString(29814));
                            int serverTrialDays = 25;
                            xmlURL = docReg.GetElementsByTagName(StringResources.LookupString(30639));
                            // A non-numeric value makes int.Parse throw. The catch at the end of
                            // this block absorbs it, and the status from the stored file is
                            // returned.
                            if (xmlURL.Count > 0)
                                serverTrialDays = int.Parse(xmlURL[0].InnerText);
                            // The override path doubles as the product name. With serverTrialDays
                            // above zero this builds the trial request, which writes no file.
                            string lrRequest = BuildLicenseRequest(overridePath, "", serverTrialDays);
                            try
                            {
                                string responseXml = client.LicenseRequest(strURL, lrRequest
                                    , ggAssembly.PROGRAM
                                    , Environment.UserName);
                                try
                                {
                                    // Close can throw on a faulted channel, and Abort then
                                    // releases it.
                                    client.Close();
                                }
                                catch (Exception)
                                {
                                    client.Abort();
                                }
                                // Only responses starting with the looked-up prefix are stored.
                                // Write errors are ignored because the response is then validated
                                // straight from the string.
                                if (responseXml.StartsWith(StringResources.LookupString(30630)))
                                {
                                    try
                                    {
                                        File.Delete(ConfigFile);
                                        StreamWriter licWrite = new StreamWriter(ConfigFile, false, Encoding.UTF8);
                                        licWrite.Write(responseXml);
                                        licWrite.Flush();
                                        licWrite.Close();
                                    }
                                    catch (Exception) { }

                                    status = ReadLicense(responseXml, overridePath, ref outMess);
                                    if (status == LicenseStatus.Valid)
                                        ggBasic.printMessage("Valid License Revalidated by later Server Check from Server : Trial Period " + serverTrialDays.ToString() + " days");
                                    else if (string.IsNullOrEmpty(outMess))
                                        outMess = StringResources.LookupString(30609);
                                }
                                else
                                {
                                    ggBasic.printMessage(responseXml + "  License from Server is invalid.");
                                    // A rejection whose upper-cased text contains "COMPUTER"
                                    // becomes Denied, with the server text as the message. Any
                                    // other rejection leaves the stored-file status unchanged.
                                    if (responseXml.ToUpper().Contains("COMPUTER"))
                                    {
                                        status = LicenseStatus.Denied;
                                        outMess = responseXml;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                client.Abort();
                            }
                        }
                        else
                            ggBasic.printMessage("Could not create web client, no License request made to server");
                    }
                }
                catch (Exception) { }
                return status;
            }
            // Reached only when the server step did not run.
            if (ShowWarnings)
            {
                const String PROGRAM = "Set Karamba3D License";
                MessageBox.Show(outMess, PROGRAM, MessageBoxButtons.OK);
            }
            // Unknown expires the cache so the next call checks the license in full again.
            if (status == LicenseStatus.Unknown)
                MarkUnlicensed();
        }
        catch (Exception ex)
        {
            // The exception text replaces the message, and the status from the stored file is
            // returned.
            outMess = ex.ToString() + "  :  Exception: " + ex.Message + ". : App Exiting.";
        }
        return status;
    }

    /// <summary>
    /// Checks the license data against the signature, this computer and the product dates
    /// </summary>
    /// <param name="xmlLicRespData">License Request Repsonse from the license server</param>
    /// <param name="strPath">Name of the product to check</param>
    /// <returns>Status of license validity for the product</returns>
    private static LicenseStatus ReadLicense(string xmlLicRespData, string strPath, ref string outMess)
    {
        try
        {
            string program = string.IsNullOrEmpty(strPath) ? ggAssembly.PROGRAM : strPath;
            DateTime now = DateTime.UtcNow;

            string missReg = StringResources.LookupString(30494) + AppInfo.ProductTitle + StringResources.LookupString(30398);
            // A cached Valid result within its window skips all file and signature work.
            if (CurrentStatus == LicenseStatus.Valid && now < ValidUntil)
                return LicenseStatus.Valid;
            string licenseData = xmlLicRespData;
            if (string.IsNullOrEmpty(xmlLicRespData) && File.Exists(ConfigFile))
            {
                // A data folder whose creation time lies in the future blocks the stored file;
                // ResetLicense sets it 99 days ahead. Responses passed in from the server skip
                // this test.
                DateTime configTime = Directory.GetCreationTime(ConfigDir);
                if (configTime.ToUniversalTime() > now)
                {
                    outMess += "\r\nOrganization Administrator identified error in network registry. This localized application update is required \r\n" + missReg;
                    return LicenseStatus.Unknown;
                }
                StreamReader tw3 = new StreamReader(ConfigFile, Encoding.UTF8);
                licenseData = tw3.ReadToEnd();
                tw3.Close();
            }
            // Missing data reports Offline, together with the looked-up missing-registration text.
            if (string.IsNullOrEmpty(licenseData))
            {
                outMess += missReg;
                return LicenseStatus.Offline;
            }
            XmlDocument licenseXml = new XmlDocument();
            // Malformed XML throws to the outer catch, which returns Offline.
            licenseXml.LoadXml(licenseData);
            RSACryptoServiceProvider pubLickey = new RSACryptoServiceProvider();
            pubLickey.FromXmlString(publicKey);
            SignedXml signedXml = new SignedXml(licenseXml);
            try
            {
                // When no Signature element exists the indexer yields null,
                // SignedXml.LoadXml(null) throws, and the result is Rejected.
                XmlNode node = licenseXml.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
                signedXml.LoadXml((XmlElement)node);
            }
            catch
            {
                outMess = "Missing or Invalid License File\n\r";
                outMess += StringResources.LookupString(30398) + missReg;
                return LicenseStatus.Rejected;
            }
            if (!signedXml.CheckSignature(pubLickey))
            {
                outMess += StringResources.LookupString(29611);
                return LicenseStatus.Invalid;
            }
            DateTime end = DateTime.UtcNow;
            XmlNodeList userNames = licenseXml.GetElementsByTagName(MacAddressElement);
            if (userNames == null)
            {
                outMess += StringResources.LookupString(29611);
                return LicenseStatus.Invalid;
            }
            // Each address element is tried in turn and written into MacAddress. The first one
            // that matches this machine decides the result, because the component search below
            // always returns.
            for (int i = 0; i < userNames.Count; i++)
            {
                MacAddress = userNames[i].InnerText;
                XmlNode item = userNames[i];
                if (MacMatches())
                {
                    userNames = licenseXml.GetElementsByTagName(ComponentElement);
                    if (userNames != null)
                    {
                        for (int j = 0; j < userNames.Count; j++)
                        {
                            item = userNames[j];
                            // With major fixed at 100, the warning condition reduces to days < 8.
                            int major = 100;
                            if (string.Compare(item.Attributes[NameAttribute].Value, program, true) == 0)
                            {
                                XmlAttribute ver = item.Attributes["ver"];
                                if (ver != null)
                                {
                                    // Starts five days ahead in local time, which is the value
                                    // kept if parseSSIDate leaves it unchanged. A license whose
                                    // minimum date is before this build's timestamp gives Unknown.
                                    DateTime minVer = DateTime.Now.AddDays(5);
                                    ggBasic.parseSSIDate(ver.Value, ref minVer);
                                    DateTime tddd = ZenviNia.Timestamp.BuildAt;
                                    if (minVer < tddd)
                                    {
                                        outMess = StringResources.LookupString(29117);
                                        return LicenseStatus.Unknown;
                                    }
                                }
                                string endDates = item.InnerText;
                                // The looked-up permanent marker validates at once and is cached
                                // for one day.
                                if (string.Compare(endDates, StringResources.LookupString(29144), true) == 0)
                                {
                                    CurrentStatus = LicenseStatus.Valid;
                                    ValidUntil = now.AddDays(1);
                                    return LicenseStatus.Valid;
                                }
                                // Entries are separated by '&' and fields by '@'. Every branch
                                // below returns, so only the first entry is examined. A missing
                                // date field throws to the outer catch, giving Offline.
                                string[] names = endDates.Split('&');
                                int ub = names.GetUpperBound(0);
                                for (int k = 0; k <= ub; k++)
                                {
                                    string[] items = names[k].Split('@');
                                    ggBasic.parseSSIDate(items[1], ref end);
                                    TimeSpan daysleft = end - now;
                                    // TimeSpan.Days truncates toward zero. An end 2.5 days ahead
                                    // gives Days 2, so days is 3, which is valid and shows the
                                    // warning. An end 1.5 days ago gives -1, so days is 0, which
                                    // is still valid. An end 2.5 days ago gives -1 for days, which
                                    // is expired.
                                    int days = daysleft.Days + 1;
                                    if (days >= 0)
                                    {
                                        if (items.GetUpperBound(0) > 1)
                                        {
                                            string time = items[2];
                                            // An optional HHMM field sets the time on the end
                                            // date, so "1730" gives 17:30. Past that moment the
                                            // license is unlicensed; before it, the result is
                                            // cached until one minute after the end.
                                            end = new DateTime(end.Year, end.Month, end.Day, int.Parse(time.Substring(0, 2)), int.Parse(time.Substring(2, 2)), 0);
                                            if (now > end)
                                            {
                                                MarkUnlicensed();
                                                return LicenseStatus.Unknown;
                                            }
                                            ValidUntil = end.AddMinutes(1);
                                            CurrentStatus = LicenseStatus.Valid;
                                            return LicenseStatus.Valid;
                                        }
                                        if (days < 8 && major >= days)
                                        {
                                            string extMessage = ggAssembly.PROGRAM + StringResources.LookupString(28970) + days.ToString();
                                            if (days == major)
                                                ggBasic.printMessage(extMessage);
                                            else
                                                MessageBox.Show(extMessage, "License: 4rt9n98hkoky48ueh6cx4896nr4topr6mnsjlycrmysomvrsy4rrkrnfdmrysuf6chlevohlrymorywsfyhth8mr4wrrblloh8horlglo7lavulwbkuyrftcqedia6tast6niak1antdruftrafnemyagrymy8rfmvtvwsrsnhens", MessageBoxButtons.OK);
                                        }
                                        DateTime tmsm = DateTime.UtcNow;
                                        // An ordinary valid date is cached for 25 minutes.
                                        ValidUntil = tmsm.AddMinutes(25);
                                        CurrentStatus = LicenseStatus.Valid;
                                        return LicenseStatus.Valid;
                                    }
                                    outMess = outMess + ggAssembly.PROGRAM + " license has expired.\r\n";
                                    if (major < days)
                                        ShowWarnings = true;
                                    return LicenseStatus.Unknown;
                                }
                            }
                        }
                        // The message uses strPath, which is empty for the default product.
                        outMess = outMess + strPath + " not registered.\r\n";
                        return LicenseStatus.Invalid;
                    }
                }
            }
            // No licensed address matched any local interface.
            ggBasic.printMessage(StringResources.LookupString(28903) + AppInfo.ProductTitle + StringResources.LookupString(28784));
            return LicenseStatus.Invalid;
        }
        catch
        {
            return LicenseStatus.Offline;
        }
    }
    /// <summary>
    /// Deletes the license and pushes the data folder's creation time 99 days ahead. Until then
    /// ReadLicense refuses the stored file, so only a server response can validate.
    /// </summary>
    internal static bool ResetLicense()
    {
        if (File.Exists(ConfigFile))
            File.Delete(ConfigFile);
        Directory.SetCreationTime(ConfigDir, DateTime.Now.AddDays(99));
        ggBasic.printMessage("telviRa License Deregistered for machine : " + MacAddress);
        return true;
    }
    internal static bool MarkUnlicensed()
    {
        // Expires the cache; CurrentStatus Unknown removes the ReadLicense shortcut.
        CurrentStatus = LicenseStatus.Unknown;
        ValidUntil = DateTime.UtcNow.AddMinutes(-1);
        return true;
    }
    /// <summary>
    /// Moves the chosen file aside when it is the license path itself and backs up any existing
    /// license under another suffix. It then extracts the XML, writes it to the license or registry
    /// path, and runs a full check with the running program's name as the product.
    /// </summary>
    internal static bool ImportLicenseFile()
    {
        Rhino.UI.OpenFileDialog ofd = new Rhino.UI.OpenFileDialog();

        ofd.Filter = "XML Files|*.xml";
        if (!ofd.ShowOpenDialog())
            return false;
        string message = "IT is unable to locate the registry location." + ConfigDir + "  : applications";
        if (string.Compare(ofd.FileName, ConfigFile, true) == 0)
        {
            if (File.Exists(ConfigFile + StringResources.LookupString(29552)))
                File.Delete(ConfigFile + StringResources.LookupString(29552));
            File.Move(ofd.FileName, ConfigFile + StringResources.LookupString(29552));
            ofd.FileName = ConfigFile + StringResources.LookupString(29552);
        }
        if (!Directory.Exists(ConfigDir))
        {
            Directory.CreateDirectory(ConfigDir);
            if (!Directory.Exists(ConfigDir))
            {
                MessageBox.Show(message, StringResources.LookupString(29556), MessageBoxButtons.OK);
                return false;
            }
        }
        if (File.Exists(ConfigFile))
        {
            if (File.Exists(ConfigFile + StringResources.LookupString(29518)))
                File.Delete(ConfigFile + StringResources.LookupString(29518));
            File.Move(ConfigFile, ConfigFile + StringResources.LookupString(29518));
            // The move failed to remove the old file, so the import stops.
            if (File.Exists(ConfigFile))
                return false; // File is locked from some processes
        }

        StreamReader reader = new StreamReader(ofd.FileName, Encoding.UTF8);
        String licenseText = reader.ReadToEnd();
        reader.Close();
        String[] parts = licenseText.Split(StringResources.LookupString(29506).ToCharArray());
        string lrData = StringResources.LookupString(29504);
        // Parts 0 and 1 are always skipped, then any leading parts that are empty or start with
        // "<!". Each later non-empty part is appended with the separator restored after it.
        int i = 2;
        int j = parts.GetUpperBound(0) + 1;
        while (i < j && (parts[i].Trim().StartsWith("<!") || parts[i] == ""))
            i++;
        while (i < j)
        {
            if (parts[i] != "")
                lrData = lrData + parts[i] + StringResources.LookupString(29506);
            i++;
        }

        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(lrData);

            XmlNodeList registryNodes = doc.GetElementsByTagName(StringResources.LookupString(29370));
            // A document that contains the looked-up registry element goes to the registry path;
            // any other goes to the license path.
            String fnam = registryNodes == null || registryNodes.Count == 0 ? ConfigFile : ConfigUR;
            XmlTextWriter xtw = new XmlTextWriter(fnam, Encoding.UTF8);
            xtw.Formatting = Formatting.Indented;
            doc.WriteTo(xtw);
            xtw.Flush();
            xtw.Close();
            // licenseText doubles as the message buffer, so check messages are appended to it. A
            // cached status can answer without reading the new file.
            if (File.Exists(fnam) && CheckLicense(true, ggAssembly.PROGRAM, ref licenseText) == LicenseStatus.Valid)
            {
                const String Caption = "New License Registration";
                string successMessage = "Valid License Registered";
                MessageBox.Show(successMessage, Caption);
                return true;
            }
        }
        catch (Exception)
        {
            // The clipboard gets the file text, or a looked-up text when the file was empty.
            if (licenseText == "")
                licenseText = StringResources.LookupString(29333);
            Clipboard.SetText(licenseText);
            MessageBox.Show("IT denied required access to file from organization localized Os.\r\nInformation with the network registry location may be invalid.", StringResources.LookupString(29556), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        // Reached when the imported data did not validate.
        MessageBox.Show("No valid License File", StringResources.LookupString(29556));
        return false;
    }

    /// <summary>
    /// Unknown is 0 and so the default value. CheckLicense treats Blocked as final and maps Unknown
    /// to an expired cache.
    /// </summary>
    internal enum LicenseStatus
    {
        Unknown = 0,
        Valid = 1,
        Pending = 2,
        Invalid = 3,
        Offline = 4,
        Rejected = 5,
        Blocked = 6,
        Denied = 7
    }
}
