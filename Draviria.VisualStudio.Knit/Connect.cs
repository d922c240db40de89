using Extensibility;
using System;
using EnvDTE;
using EnvDTE80;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Resources;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Security.Policy;

using Draviria.VisualStudio.Knit.Interface;
using Draviria.VisualStudio.Knit.Pattern;
using Draviria.VisualStudio.Knit.Components;

namespace Draviria.VisualStudio.Knit
{
	/// <summary> The object for implementing an Add-in. </summary>
	public partial class Connect : IDTExtensibility2, IDTCommandTarget
	{
    /// <summary>
    /// Full command name; it must match the name the host passes to QueryStatus and Exec.
    /// </summary>
    private const string COMMAND_NAME_KNIT = "Draviria.VisualStudio.Knit.Connect.Knit";
    private DTE2 m_applicationObject;
    private EnvDTE.AddIn m_addInInstance;

    /// <summary> Implenents the constructor for the Add-in object. Do not put any code within this function!!! </summary>
    public Connect()
    {
      // empty
    }

    /// <summary> Implements IDTExtensibility2::OnConnection </summary>
    /// <param name="application">Root object of the host application.</param>
    /// <param name="connectMode">Describes how the Add-in is being loaded.</param>
    /// <param name="addInInst">Object representing this Add-in.</param>
    /// <param name="custom">Host specific data.</param>
    public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
    {
      m_applicationObject = (DTE2)application;
      m_addInInstance = (AddIn)addInInst;

      // Registers COMMAND_NAME_KNIT, the command that the "knit" alias names.
      object[] contextGUIDS = new object[] { };
      Commands2 commands = (Commands2)m_applicationObject.Commands;
      commands.AddNamedCommand2(m_addInInstance, "Knit", "Knit", "Knit the solution with a pattern", true, 59, ref contextGUIDS,
        (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled);
    }

    /// <summary> Implements IDTExtensibility2::OnDisconnection </summary>
    /// <param name="disconnectMode">Describes how the Add-in is being unloaded.</param>
    /// <param name="custom">Host specific data.</param>
    public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
    {
      // empty
    }

    /// <summary> Implements IDTExtensibility2::OnAddInsUpdate </summary>
    /// <param name="custom">Host specific data.</param>
    public void OnAddInsUpdate(ref Array custom)
    {
      // empty
    }

    /// <summary> Implements IDTExtensibility2::OnStartupComplete </summary>
    /// <param name="custom">Host specific data.</param>
    public void OnStartupComplete(ref Array custom)
    {
      // The alias lets "knit" typed in the command window reach this add-in's command.
      m_applicationObject.ExecuteCommand("Alias", "knit " + COMMAND_NAME_KNIT);
    }

    /// <summary> Implements IDTExtensibility2::OnBeginShutdown </summary>
    /// <param name="custom">Host specific data.</param>
    public void OnBeginShutdown(ref Array custom)
    {
      // empty
    }

    /// <summary> Implements IDTCommandTarget::QueryStatus </summary>
    /// <param name="commandName">The command name to query for status.</param>
    /// <param name="neededText">Flags specifying the text to be returned.</param>
    /// <param name="status">The status of the command.</param>
    /// <param name="commandText">Pointer to the command text.</param>
    public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
    {
      if (commandName == COMMAND_NAME_KNIT)
      {
        switch (neededText)
        {
          case vsCommandStatusTextWanted.vsCommandStatusTextWantedName:
            commandText = "Knit";
            break;
          case vsCommandStatusTextWanted.vsCommandStatusTextWantedNone:
          case vsCommandStatusTextWanted.vsCommandStatusTextWantedStatus:
            // With no open solution the command is listed but disabled, which matches the check
            // the handlers repeat before they knit.
            if (m_applicationObject.Solution == null || m_applicationObject.Solution.IsOpen == false)
            {
              status = vsCommandStatus.vsCommandStatusSupported;
            }
            else
            {
              status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
            }
            break;
        }
      }
    }

    // handleExecuteWithPrompt --
		/// <summary>
		///   <para>
		///     The processing dialog is used to prompt the user to select a pattern to be
		///     used to perform the Knit. Control then goes to the standard knit entry point.
		///   </para>
		/// </summary>
    private bool handleExecuteWithPrompt(ref object varIn, ref object varOut)
    {
      // check to see that a project/workspace/ is currently opened
      if (m_applicationObject.Solution != null && m_applicationObject.Solution.IsOpen == true)
      {
        // A new machine is built on every call, so patterns are loaded fresh each time.
        KnittingMachine knittingMachine = new KnittingMachine(m_applicationObject);
        FormOptions optionsForm = new FormOptions();

        optionsForm.Initialize(knittingMachine);
        DialogResult result = optionsForm.ShowDialog();

        // Knitting happens only if the user confirms the dialog. Cancel returns false without
        // running anything.
        if (result == DialogResult.OK)
        {
          if (knittingMachine.Knit(optionsForm.SelectedPattern))
          {
            return true;
          }
        }
      }
      else
      {
        MessageBox.Show("No solution available to knit", "Knit");
      }

      return false;
    }

    // handleExecuteWithNoPrompt
		/// <summary>
		///   <para>
		///     Knit without display of any dialog. A single parameter is passed into
		///     this method and that is (hopefully) used to determine what pattern to use.
		///   </para>
		/// </summary>
    private bool handleExecuteWithNoPrompt(ref object varIn, ref object varOut)
    {
      // check to see that a project/workspace/ is currently opened
      if (m_applicationObject.Solution != null && m_applicationObject.Solution.IsOpen == true)
      {
        // Stays null when no pattern label matches, and Knit is then called with null.
        IPatternDefinition selectedPattern = null;
        string scriptLabel = varIn as string;

        KnittingMachine knittingMachine = new KnittingMachine(m_applicationObject);

        foreach (IPatternDefinition pattern in knittingMachine.Patterns)
        {
          // Labels are compared exactly, case-sensitive and with no trimming.
          if (pattern.Label == scriptLabel)
          {
            selectedPattern = pattern;
            break;
          }
        }

        return knittingMachine.Knit(selectedPattern);
      }
      return false;
    }

    /// <summary> Implements IDTCommandTarget::Exec </summary>
    /// <param name="commandName">The name of the command to execute.</param>
    /// <param name="executeOption">Describes how the command should be run.</param>
    /// <param name="varIn">Parameters sent from the caller to the command handler.</param>
    /// <param name="varOut">Parameters sent from the command handler to the caller.</param>
    /// <param name="handled">Informs the caller if the command was handled or not.</param>
    /// <remarks>
    ///   <para>
    ///     This method is called when an alias is processed. This provides a method for
    ///     the externally defined alias to be mapped to our command configured within
    ///     the add-in. One of the major responsibilities for this method is being able
    ///     to determine which command processor to route to.
    ///   </para>
    /// </remarks>
    public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
    {
      // Any command name other than Knit leaves handled false, so the host keeps routing it.
      handled = false;

      if (commandName == COMMAND_NAME_KNIT)
      {
        switch (executeOption)
        {
          case vsCommandExecOption.vsCommandExecOptionDoDefault:
          case vsCommandExecOption.vsCommandExecOptionDoPromptUser:

            // look at input to see which processing dialog to use
            if (varIn == null)
            {
              // no dialog information. Go to default.
              handleExecuteWithPrompt(ref varIn, ref varOut);
            }
            else if (varIn is string)
            {
              string inputString = varIn as string;

              // A blank or whitespace-only string is treated as "no pattern named" and the dialog
              // is shown.
              if (inputString.Trim().Length == 0)
              {
                // no dialog information. Go to default.
                varOut = handleExecuteWithPrompt(ref varIn, ref varOut);
              }
              else
              {
                // the command value names the pattern to knit with, so no dialog is shown
                varOut = handleExecuteWithNoPrompt(ref varIn, ref varOut);
              }
            }
            // handled becomes true even when varIn is neither null nor a string, although then no
            // handler runs.
            handled = true;
            break;

            // These options skip the dialog and read the pattern label from varIn.
            case vsCommandExecOption.vsCommandExecOptionPromptUser:
            case vsCommandExecOption.vsCommandExecOptionShowHelp:

              // this case indicates to run immediately with no UI
              varOut = handleExecuteWithNoPrompt(ref varIn, ref varOut);
              handled = true;
              break;
            default:
              handled = false;
              break;
        }
      }
    }
	}
}
