/*
 * Windows Forms window that prepares a license request and hands it to external programs. The
 * constructor fills the text box with the XML from LicenseManager.GetLicenseXml and keeps the same
 * string in licenseRequest. okButton_Click appends that string to a mail link built from
 * ggAssembly values and launches it. Other handlers open a data folder, import a license file,
 * open a web page or start a short trial mail.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace ZenviNia.Forms
{
    public partial class requestLicense : Form
    {
        /// <summary>
        /// Holds the generated request. okButton_Click regenerates it when it is empty.
        /// </summary>
        internal string licenseRequest = "";
        public requestLicense()
        {
            InitializeComponent();
            // The chained assignment sets the text box and the field to the same string.
            licenseRequest = this.LicenseTextBox.Text = LicenseManager.GetLicenseXml(ggAssembly.friendlyName, ggAssembly.requiredSN);
        }

        private void txtBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Any failure building or launching the link is swallowed, so the user sees no error.
            try
            {
                Process cmd = new Process();
                string mailLink = ggAssembly.mailTo;
                if(String.IsNullOrEmpty(licenseRequest))
                    licenseRequest = this.LicenseTextBox.Text = LicenseManager.GetLicenseXml(ggAssembly.friendlyName, ggAssembly.requiredSN);
                mailLink += ggAssembly.mailLicText + licenseRequest;
                cmd.StartInfo.FileName = mailLink;
                cmd.Start();
            }
            catch (Exception)
            {
            }

        }

        private void copyButton_Click(object sender, EventArgs e)
        {
            LicenseManager.OpenDataFolder();
        }

        private void activateButton_Click(object sender, EventArgs e)
        {
            LicenseManager.ImportLicenseFile();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void visitWebsiteButton_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://plugins.example/telvira/basics/policies.html");
        }

        private void downloadButton_Click(object sender, EventArgs e)
        {
            Process cmd = new Process();
            string file = "mailto:";
            string licInfo = "";
            // %0d%0a is a URL-encoded CR LF, so the body begins with a line break, then the name
            // and serial separated by a comma.
            licInfo += "%0d%0a";
            licInfo = licInfo + ggAssembly.friendlyName + ", " + ggAssembly.requiredSN;
            file = file + "?subject=trial&body=" + licInfo + "%0d%0a";
            cmd.StartInfo.FileName = file;
            cmd.Start();
        }
    }
}
