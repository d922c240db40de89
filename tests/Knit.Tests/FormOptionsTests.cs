/*
 * Drives the options dialog of the knit command through Windows Forms in two ways: directly on a
 * shown form, and through a timer that finds the dialog opened by a running knit. classHost builds
 * a solution folder with one unparsable pattern file and one valid pattern that has three options.
 * The tests pick the valid pattern at index 1 of the pattern combo box and check the OK button as
 * fields change. They then look for the chosen values in the output, the solution globals and the
 * skein file.
 */
using System;
using System.Windows.Forms;
using EnvDTE;
using Xunit;

namespace Draviria.VisualStudio.Knit.Tests
{
  public class FormOptionsTests
  {
    /// <summary>
    /// Header placed before the pattern's steps. ClassName is required and persisted, Partial is a
    /// check box that defaults to false, and Id is a guid option; the tests reach these through
    /// txtValue, cbxValue and txtGuid.
    /// </summary>
    private const string Options = "<description>Makes a class.</description><options>"
      + "<option name=\"ClassName\" required=\"true\" persist=\"true\"/><option name=\"Partial\" type=\"check-box\" default-value=\"false\"/>"
      + "<option name=\"Id\" type=\"guid\"/></options>";

    private static Host classHost()
    {
      // Broken.xml holds only an unclosed tag, so it cannot load as a pattern and is listed as not
      // valid.
      return new Host().Write("Knit/Patterns/Broken.xml", "<pattern")
        .Pattern("Class", "<message text=\"Class [$ClassName$] [$Partial$]\"/>", Options);
    }

    private static Control find(Form form, string name)
    {
      // Searches nested controls as well and takes the first match; an absent name throws from
      // indexing the empty array.
      return form.Controls.Find(name, true)[0];
    }

    /// <summary> Types "knit" while a timer works the dialog that it opens. </summary>
    private static string knitWithDialog(Host host, Action<FormOptions> work)
    {
      // host.Run blocks while the dialog is modal, so the work goes on a Windows Forms timer whose
      // ticks are pumped by the dialog's own message loop. It polls every 200 ms until a visible
      // FormOptions appears.
      Timer timer = new Timer();
      timer.Interval = 200;
      timer.Tick += delegate
      {
        foreach (Form form in Application.OpenForms)
        {
          if (form is FormOptions && form.Visible)
          {
            // Stopped before work runs, so the handler cannot fire again while work clicks OK or
            // Cancel and the dialog closes.
            timer.Stop();
            work((FormOptions)form);
            break;
          }
        }
      };
      timer.Start();
      try
      {
        return host.Run("knit");
      }
      finally
      {
        // Disposed even when no dialog ever showed, so a leftover timer cannot act on a later
        // dialog.
        timer.Dispose();
      }
    }

    [Fact]
    public void OkIsEnabledOnlyForAValidPatternWhileEveryOptionIsValid()
    {
      using (Host host = classHost())
      using (FormOptions form = new FormOptions())
      {
        form.Initialize(host.Machine());
        form.Show();
        ComboBox patterns = (ComboBox)find(form, "cbxPattern");
        // The broken file comes first in the list and is selected at start, and OK stays off for
        // an invalid pattern.
        Assert.Equal("Broken.xml - not valid", patterns.Text);
        Assert.False(find(form, "btnOK").Enabled);

        patterns.SelectedIndex = 1;
        Assert.Equal("Makes a class.", find(form, "lblDescription").Text);
        Assert.False(find(form, "btnOK").Enabled);
        // Filling the required ClassName supplies the last missing value, so OK turns on.
        find(form, "txtValue").Text = "Widget";
        Assert.True(find(form, "btnOK").Enabled);
        find(form, "txtGuid").Text = "not a guid";
        Assert.False(find(form, "btnOK").Enabled);
        ((Button)find(form, "btnNewGuid")).PerformClick();
        // The generated text must parse as a guid, or this constructor throws and the test fails.
        Guid id = new Guid(find(form, "txtGuid").Text);
        Assert.True(find(form, "btnOK").Enabled);
      }
    }

    [Fact]
    public void OkStoresTheValuesAndSettingsAndKnitsWithThem()
    {
      using (Host host = classHost())
      {
        // Checking cbxValue sets Partial to true, which the message step prints as "Class Widget
        // true".
        string output = knitWithDialog(host, form =>
        {
          ((ComboBox)find(form, "cbxPattern")).SelectedIndex = 1;
          find(form, "txtValue").Text = "Widget";
          ((CheckBox)find(form, "cbxValue")).Checked = true;
          ((CheckBox)find(form, "chkAutoSaveFiles")).Checked = false;
          ((Button)find(form, "btnOK")).PerformClick();
        });
        Assert.Contains("Knit> Class Widget true", output);
        Globals globals = host.Dte.Solution.Globals;
        // Option values are stored as solution globals prefixed Knit_; only ClassName persists, as
        // its option asks.
        Assert.Equal("Widget", globals.get_VariableValue("Knit_ClassName"));
        Assert.True(globals.get_VariablePersists("Knit_ClassName"));
        Assert.False(globals.get_VariablePersists("Knit_Partial"));
        Assert.Equal("Class", globals.get_VariableValue("Knit_Pattern"));
        // Unchecking auto-save stores the setting as the string False.
        Assert.Equal("False", globals.get_VariableValue("Knit_AutoSaveFiles"));
        Assert.Equal("Widget", host.Skein().SelectSingleNode("/skein/options/option[@name='ClassName']").InnerText);

        // A second knit reopens the dialog with the stored ClassName, and Cancel stops it before
        // knitting starts.
        string again = knitWithDialog(host, form =>
        {
          Assert.Equal("Widget", find(form, "txtValue").Text);
          ((Button)find(form, "btnCancel")).PerformClick();
        });
        Assert.DoesNotContain("Knitting with", again);
      }
    }
  }
}
