/*
 * Shows a modal Eto dialog that displays the text of Request.txt from the executing assembly's
 * folder, or a fallback message if it can't be read, and returns true only when the default button
 * is pressed. That button stays disabled until the agreement check box is ticked. The check box
 * handler enables it, and the two button handlers close the dialog with true or false. Result
 * starts as false, so closing the window any other way yields false.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

class AgreementDialog : Eto.Forms.Dialog<bool>
{
    public AgreementDialog()
    {
        this.Padding = new Eto.Drawing.Padding(5);
        // Preset so that a dialog closed without either button reports no agreement.
        this.Result = false;
        this.Title = "Request License";
        this.Height = 600;
        this.Width= 1000;
        this.WindowStyle = Eto.Forms.WindowStyle.Default;
        var padding = new Eto.Drawing.Padding(5, 10, 5, 5);
        var spacing = new Eto.Drawing.Size(5, 5);

        var okbutton = new Eto.Forms.Button { Text = "Copy Information to Clipboard" };
        this.DefaultButton = okbutton;
        this.DefaultButton.Click += OkButton_Click;
        // Stays disabled until ChkBox_CheckedChanged sees the box ticked.
        this.DefaultButton.Enabled = false;

        var cancelbutton = new Eto.Forms.Button { Text = "Close" };
        this.AbortButton = cancelbutton;
        this.AbortButton.Click += CancelButton_Click;

        // This text remains if reading Request.txt fails.
        Eto.Forms.TextArea txt = new Eto.Forms.TextArea { ReadOnly = true, Text = "No License Required" };
        // Any exception, such as a missing or unreadable file, is swallowed and the fallback text
        // is kept.
        try
        {
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string txtFile = Path.Combine(assemblyFolder, "Request.txt");
            txt.Text = File.ReadAllText(txtFile);
        }
        catch (Exception)
        {
        }

        var checkBox = new Eto.Forms.CheckBox { Text = "I agree with the eula policy and data handling policy", Checked = false };
        checkBox.CheckedChanged += ChkBox_CheckedChanged;

        var layout = new Eto.Forms.TableLayout
        {
            Padding = padding,
            Spacing = spacing,
            Rows =
                              {
            new Eto.Forms.TableRow ( txt )
            }
        };

        var buttonLayout = new Eto.Forms.TableLayout
        {
            Padding = padding,
            Spacing = spacing,
            Rows =
                              {
            new Eto.Forms.TableRow (okbutton, cancelbutton, checkBox )
            }
        };

        // Stacks the button row above the text area.
        var layoutT = new Eto.Forms.TableLayout
        {
            Padding = new Eto.Drawing.Padding(5),
            Spacing = spacing,
            Rows =
            {
                new Eto.Forms.TableRow(buttonLayout),
                new Eto.Forms.TableRow(layout),
            }
        };

        this.Content = layoutT;
    }

    private void ChkBox_CheckedChanged(object sender, EventArgs e)
    {
        var checkBox = sender as Eto.Forms.CheckBox;
        // Checked is a nullable bool, so only a definite true enables the button. Unticking does
        // not disable it again, so once enabled it stays enabled.
        if (checkBox != null && checkBox.Checked != null && (bool)checkBox.Checked)
        {
            this.DefaultButton.Enabled = true;
        }
    }

    void OkButton_Click(object sender, EventArgs e)
    {
        // Close(true) sets Result, which the caller receives from the modal call.
        this.Close(true);
    }

    void CancelButton_Click(object sender, EventArgs e)
    {
        this.Close(false);
    }
}
