/*
 * Checks where AgreementDialog gets its text and how its buttons and checkbox work, with no window
 * drawn. The static constructor installs the EtoPlatform from stubs, whose handlers only keep the
 * values set on them. Events are raised through each control's callback.
 */
using System;
using System.IO;
using System.Linq;
using Eto;
using Eto.Forms;
using Xunit;

public class AgreementDialogTests
{
    /// <summary>
    /// The dialog's text is expected in Request.txt, in the folder of the assembly that holds
    /// AgreementDialog.
    /// </summary>
    private static readonly string RequestFile = Path.Combine(Path.GetDirectoryName(typeof(AgreementDialog).Assembly.Location), "Request.txt");

    static AgreementDialogTests()
    {
        // Eto needs a platform before any control is created, and the static constructor runs
        // before the first test.
        Platform.Initialize(new Stubs.EtoPlatform());
    }

    /// <summary>
    /// A click is simulated by calling the button's callback, the way a platform reports one.
    /// </summary>
    private static void Raise(Button button)
    {
        ((Button.ICallback)((ICallbackSource)button).Callback).OnClick(button, EventArgs.Empty);
    }

    [Fact]
    public void ShowsRequestTextBesideTheAssemblyOrThePlaceholder()
    {
        File.WriteAllText(RequestFile, "terms of use");
        try
        {
            Assert.Equal("terms of use", new AgreementDialog().Children.OfType<TextArea>().Single().Text);
        }
        finally
        {
            File.Delete(RequestFile);
        }
        // With Request.txt deleted, the dialog shows its fixed placeholder text instead.
        Assert.Equal("No License Required", new AgreementDialog().Children.OfType<TextArea>().Single().Text);
    }

    [Fact]
    public void TickingEnablesAgreeWhichClosesWithTrueAndCloseWithFalse()
    {
        AgreementDialog dialog = new AgreementDialog();
        // The Agree button starts disabled until the box is ticked.
        Assert.False(dialog.DefaultButton.Enabled);
        CheckBox box = dialog.Children.OfType<CheckBox>().Single();
        // Setting Checked on these handlers raises no event, so the test calls OnCheckedChanged
        // itself.
        box.Checked = true;
        ((CheckBox.ICallback)((ICallbackSource)box).Callback).OnCheckedChanged(box, EventArgs.Empty);
        Assert.True(dialog.DefaultButton.Enabled);

        Raise(dialog.DefaultButton);
        Assert.True(dialog.Result);
        // Abort after Agree sets Result back to false, so the last button clicked decides the
        // result.
        Raise(dialog.AbortButton);
        Assert.False(dialog.Result);
    }
}
