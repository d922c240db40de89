// A stand-in for Visual Studio: the automation object, its commands and its output window.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EnvDTE;

namespace EnvDTE80
{
  /// <summary> The host's automation object. </summary>
  public class DTE2
  {
    public DTE2()
    {
      Solution = new Solution(this);
      ItemOperations = new ItemOperations(this);
      Commands = new Commands2();
      ToolWindows = new ToolWindows();
    }

    public Solution Solution { get; private set; }
    public ItemOperations ItemOperations { get; private set; }
    public Document ActiveDocument { get; internal set; }
    public Commands2 Commands { get; private set; }
    public ToolWindows ToolWindows { get; private set; }

    /// <summary>
    /// "Alias name command" defines an alias. An alias or a registered command is run through its
    /// add-in when the add-in says that it is enabled.
    /// </summary>
    public void ExecuteCommand(string commandName, string commandArgs = "")
    {
      if (string.Equals(commandName, "Alias", StringComparison.OrdinalIgnoreCase))
      {
        string[] parts = commandArgs.Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        Commands.m_aliases[parts[0]] = parts[1].Trim();
        return;
      }
      string name;
      if (!Commands.m_aliases.TryGetValue(commandName, out name))
        name = commandName;
      AddIn addIn;
      if (!Commands.m_commands.TryGetValue(name, out addIn))
        throw new ArgumentException(string.Format("Command \"{0}\" is not valid.", commandName));

      IDTCommandTarget target = (IDTCommandTarget)addIn.Object;
      vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
      object commandText = null;
      target.QueryStatus(name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
      if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
        throw new InvalidOperationException(string.Format("Command \"{0}\" is not available.", commandName));

      object varIn = commandArgs, varOut = null;
      bool handled = false;
      target.Exec(name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
    }
  }

  /// <summary> The named commands of the add-ins and the aliases. </summary>
  public class Commands2
  {
    internal Dictionary<string, AddIn> m_commands = new Dictionary<string, AddIn>(StringComparer.OrdinalIgnoreCase);
    internal Dictionary<string, string> m_aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary> Registers the command "ProgID.name" of the add-in. </summary>
    public void AddNamedCommand2(AddIn addInInstance, string name, string buttonText, string tooltip, bool msoButton, object bitmap, ref object[] contextUIGUIDs, int vsCommandStatusValue)
    {
      string fullName = addInInstance.ProgID + "." + name;
      if (m_commands.ContainsKey(fullName))
        throw new ArgumentException(string.Format("Command \"{0}\" already exists.", fullName));
      m_commands.Add(fullName, addInInstance);
    }
  }

  public class ToolWindows
  {
    public ToolWindows()
    {
      OutputWindow = new OutputWindow();
    }

    public OutputWindow OutputWindow { get; private set; }
  }
}

namespace EnvDTE
{
  public class OutputWindow
  {
    public OutputWindow()
    {
      OutputWindowPanes = new OutputWindowPanes();
    }

    public OutputWindowPanes OutputWindowPanes { get; private set; }
  }

  public class OutputWindowPanes : List<OutputWindowPane>
  {
    public OutputWindowPane Add(string name)
    {
      OutputWindowPane pane = new OutputWindowPane(name);
      Add(pane);
      return pane;
    }
  }

  /// <summary> Prints its text to standard output, each line behind the pane's name. </summary>
  public class OutputWindowPane
  {
    private bool m_lineStart = true;

    internal OutputWindowPane(string name)
    {
      Name = name;
    }

    public string Name { get; private set; }

    public void OutputString(string text)
    {
      foreach (string line in Regex.Split(text, "(?<=\n)"))
      {
        if (line.Length == 0)
          continue;
        if (m_lineStart)
          Console.Write(Name + "> ");
        Console.Write(line);
        m_lineStart = line.EndsWith("\n");
      }
    }
  }
}
