/*
 * Runs an external program as a pattern step. Execute expands macros in the command, arguments and
 * directory through the knitting machine and echoes the command line to the default output pane.
 * It then starts the process and, when the shell is not used, copies the captured error and output
 * text to that pane. The step's result is the on-success or on-failure disposition from
 * PatternStep, chosen by whether the process started.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Pattern
{
	[Serializable]
	public class ExecuteStep : PatternStep
	{
		private string m_command;
		private string m_arguments;
		private string m_directory;
		/// <summary>
		/// Set on each Execute call so the data-received handlers can reach the output pane.
		/// </summary>
		private IKnittingMachine m_knittingMachine;
		private ProcessWindowStyle m_window;
		private bool m_useShell;
		private string m_verb;
		public ExecuteStep()
			: base()
		{
			m_window = ProcessWindowStyle.Hidden;
			m_useShell = false;
		}
		[XmlAttribute("command")]
		public string Command {
			get { return m_command; }
			set { m_command = value; }
		}
		[XmlAttribute("directory")]
		public string Directory {
			get { return m_directory; }
			set { m_directory = value; }
		}
		[XmlAttribute("arguments")]
		public string Arguments {
			get { return m_arguments; }
			set { m_arguments = value; }
		}
		[XmlAttribute("window"), DefaultValue(ProcessWindowStyle.Hidden)]
		public ProcessWindowStyle Window {
			get { return m_window; }
			set { m_window = value; }
		}
		[XmlAttribute("use-shell"), DefaultValue(false)]
		public bool UseShell {
			get { return m_useShell; }
			set { m_useShell = value; }
		}
		[XmlAttribute("verb"), DefaultValue(null)]
		public string Verb {
			get { return m_verb; }
			set { m_verb = value; }
		}
		public override string Execute(IKnittingMachine knittingMachine, XmlDocument skein, System.Collections.Generic.IDictionary<string, string> parameters)
		{
			string stdOut;
			string stdErr;

			m_knittingMachine = knittingMachine;

			// Check command
			if (string.IsNullOrEmpty(m_command)) {
				throw new ArgumentException("command name is empty");
			}

			// Expand any embedded macros
			Process process = new Process();
			process.EnableRaisingEvents = true;
			// These handlers only fire if BeginOutputReadLine or BeginErrorReadLine is called.
			// Output is instead read from the streams below.
			process.ErrorDataReceived += process_ErrorDataReceived;
			process.OutputDataReceived += process_OutputDataReceived;
			string command = knittingMachine.ExpandMacros(m_command);
			string arguments = knittingMachine.ExpandMacros(m_arguments);
			string directory = knittingMachine.ExpandMacros(m_directory);

			process.StartInfo.FileName = command;
			process.StartInfo.WorkingDirectory = directory;
			process.StartInfo.Arguments = arguments;
			process.StartInfo.UseShellExecute = m_useShell;
			// Redirection is turned on only without the shell, since Process cannot redirect
			// streams when UseShellExecute is true.
			process.StartInfo.RedirectStandardOutput = !m_useShell;
			process.StartInfo.RedirectStandardError = !m_useShell;
			process.StartInfo.WindowStyle = m_window;
			// Takes effect with shell execution, where a file that cannot be started shows an
			// error dialog.
			process.StartInfo.ErrorDialog = true;
			process.StartInfo.CreateNoWindow = true;
			process.StartInfo.Verb = m_verb;
			// Indicate what we're doing 
			knittingMachine.DefaultOutputPane.WriteLine(">{0} {1}", command, arguments);
			// Start returns false when no new process was started, which yields the on-failure
			// disposition.
			if (process.Start()) {
                if (!m_useShell)
				{
					// Read stdOut and stdErr, stdErr on the side, so that the child never waits on a
					// full pipe
					System.Threading.Tasks.Task<string> stdErrReader = process.StandardError.ReadToEndAsync();
					stdOut = process.StandardOutput.ReadToEnd();
					stdErr = stdErrReader.Result;

					// Dump standard error and standard out
					if (!string.IsNullOrEmpty(stdErr)) {
						knittingMachine.DefaultOutputPane.Write(stdErr);
					}
					if (!string.IsNullOrEmpty(stdOut)) {
						knittingMachine.DefaultOutputPane.Write(stdOut);
					}
				}
                // Waits in both modes. The exit code is not read, so a process that started yields
                // the on-success disposition.
                process.WaitForExit();
                process.Dispose();

				return this.ProcessDisposition(true);
			}
			process.Dispose();
			return this.ProcessDisposition(false);
		}

		void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			m_knittingMachine.DefaultOutputPane.Write(e.Data);
		}

		void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
		{
			m_knittingMachine.DefaultOutputPane.Write(e.Data);
		}
	}
}
