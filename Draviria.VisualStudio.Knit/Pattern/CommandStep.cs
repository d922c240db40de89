/*
 * Runs a host command named by the step's command attribute, passing its arguments after macro
 * expansion, and turns success or any exception into the step's disposition string.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;

using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	///   <para>
	///     A step that executes a command.
	///   </para>
	/// </summary>
  [Serializable()]
  public class CommandStep : PatternStep
  {
    private string m_arguments;
    private string m_command;

    [XmlAttribute("command")]
    public string Command
    {
      get { return m_command; }
      set { m_command = value; }
    }

    [XmlAttribute("arguments")]
    public string Arguments
    {
      get { return m_arguments; }
      set { m_arguments = value; }
    }

    public override string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string, string> parameters)
    {
      try
      {
        if (string.IsNullOrEmpty(m_command))
          throw new ArgumentException("command is undefined");

        // Expansion happens on each Execute, so the arguments reflect the machine's macros at that
        // moment.
        string expandedArguments = knittingMachine.ExpandMacros(m_arguments);

        EnvDTE80.DTE2 applicationObject = knittingMachine.GetApplicationObject() as EnvDTE80.DTE2;

        applicationObject.ExecuteCommand(m_command, expandedArguments);
        return ProcessDisposition(true);
      }
      catch(Exception ex)
      {
        // Any exception, including the empty-command check, is reported here. The step then falls
        // through to a failure disposition instead of letting the exception propagate.
        knittingMachine.HandleException(string.Format("Error executing command \"{0}\"", m_command), ex);
      }

      return ProcessDisposition(false);
    }
  }
}
