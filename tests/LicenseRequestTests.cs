/*
 * Checks the licence request XML and the licence date helpers. The request must name this machine
 * and its MAC address. It must have a component element for the product whose version attribute
 * matches and whose text ends with the date 32 days ahead. The same text must be written to the
 * licence file and shown in the requestLicense form's text box.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using ZenviNia;
using ZenviNia.Forms;

public class LicenseRequestTests
{
    public LicenseRequestTests()
    {
        DataFolder.Clear();
    }

    [Fact]
    public void RequestNamesThisMachineAndProductAndIsShownInTheForm()
    {
        string request = LicenseManager.GetLicenseXml(ggAssembly.friendlyName, ggAssembly.requiredSN);

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(request);
        Assert.Equal(Environment.MachineName, doc.DocumentElement[StringResources.LookupString(31454)].InnerText);
        Assert.Equal(LicenseManager.MacAddress, doc.DocumentElement[LicenseManager.MacAddressElement].InnerText);
        XmlElement product = doc.GetElementsByTagName(LicenseManager.ComponentElement).Cast<XmlElement>()
            .Single(e => e.GetAttribute(LicenseManager.NameAttribute) == ggAssembly.friendlyName);
        Assert.Equal(ggAssembly.requiredSN, product.GetAttribute(LicenseManager.VersionAttribute));
        // For example, a run on 2027-03-04 UTC expects the text to end with "2027-04-05".
        Assert.EndsWith(ggBasic.ggDateToString(DateTime.UtcNow.AddDays(32), false), product.InnerText);
        Assert.Equal(request, File.ReadAllText(DataFolder.LicenseFile));

        using (requestLicense form = new requestLicense())
        {
            form.Show();
            Assert.Equal(request, form.LicenseTextBox.Text);
            form.Close();
        }
    }

    [Fact]
    public void LicenceDatesReadBackAndUnreadableTextLeavesTheValue()
    {
        // Written with its time, this becomes "2027-03-04@0506" and parses back as UTC, since the
        // parse assumes and adjusts to universal time.
        DateTime when = new DateTime(2027, 3, 4, 5, 6, 0, DateTimeKind.Utc);
        DateTime read = DateTime.MinValue;
        Assert.True(ggBasic.parseSSIDate(ggBasic.ggDateToString(when, true), ref read));
        Assert.Equal(when, read.ToUniversalTime());
        // Splitting the id, '@' and the timed date on '@' gives three items: the id, "2027-03-04"
        // and "0506". The date item alone reads back as midnight of that day.
        string[] items = (StringResources.LookupString(31257) + "@" + ggBasic.ggDateToString(when, true)).Split('@');
        Assert.True(ggBasic.parseSSIDate(items[1], ref read));
        Assert.Equal(when.Date, read.ToUniversalTime());
        Assert.Equal("0506", items[2]);

        // Text in neither format returns false and leaves read at the date from the previous
        // parse.
        Assert.False(ggBasic.parseSSIDate("s29144", ref read));
        Assert.Equal(when.Date, read.ToUniversalTime());
    }
}
