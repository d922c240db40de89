namespace Draviria.VisualStudio.Knit.Components {
	using System;
	using System.Xml;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	
	using Draviria.VisualStudio.Knit.Interface;
	using System.CodeDom.Compiler;

	/// <summary>
	/// Base class for compiled script steps; forwards machine services to the running knitting machine.
	/// </summary>
	public abstract class CompiledScriptBase : IKnittingMachine, IExecutableStep {
		#region Member Vars

		/// <summary>
		/// Knitting machine;
		/// </summary>
		private IKnittingMachine m_knittingMachine;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public CompiledScriptBase() {}

		#endregion

		#region IKnittingMachine Implementation


		/// <summary>
		/// Implements the Initialize method of IExecutableStep.
		/// </summary>
		/// <param name="knittingMachine">The knitting machine.</param>
		public void Initialize(IKnittingMachine knittingMachine) {
			// Initialize must run before any other member here. Every forwarding call uses this
			// field without a null check, so calling them on an uninitialized step throws
			// NullReferenceException. Calling it again replaces the machine used by later calls.
			m_knittingMachine = knittingMachine;
		}
		/// <summary>
		/// Implements the Execute method of IExecutableStep.  This method must be
		/// overridden in implementing classes.
		/// </summary>
		/// <param name="knittingMachine"></param>
		/// <param name="skein"></param>
		/// <param name="parameters"></param>
		public abstract string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string,string> parameters);

		/// <summary>
		/// Returns the COM object for the VisualStudio Application that is running the machine (without
		/// the need for an Import DLL of any type
		/// </summary>
		/// <returns></returns>
		public object GetApplicationObject() {
			// Returned as plain object so script code can reach the host's automation model
			// without referencing an interop assembly.
			return m_knittingMachine.GetApplicationObject();
		}

		/// <summary>
		/// Gets the resource stream.
		/// </summary>
		/// <param name="resourceName">Name of the resource.</param>
		/// <returns>The stream.</returns>
		public Stream GetResourceStream(string resourceName) {
			return m_knittingMachine.GetResourceStream(resourceName);
		}

		/// <summary>
		/// Gets the resource string.
		/// </summary>
		/// <param name="resourceName">Name of the resource.</param>
		/// <returns></returns>
		public string GetResourceString(string resourceName) {
			return m_knittingMachine.GetResourceString(resourceName);
		}

		/// <summary>
		/// Gets the patterns.
		/// </summary>
		/// <value>The patterns.</value>
		public ICollection<IPatternDefinition> Patterns {
			get { return m_knittingMachine.Patterns; }
		}
		
		/// <summary>
		/// Handles the exception.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="exception">The exception.</param>
		public void HandleException(string message, Exception exception) {
			// Errors are passed to the machine, so how they are shown or logged is decided there,
			// not in the script.
			m_knittingMachine.HandleException(message, exception);
		}

		/// <summary>
		/// Finds the output pane.
		/// </summary>
		/// <param name="paneName">Name of the pane.</param>
		/// <param name="create">if set to <c>true</c> [create].</param>
		/// <returns></returns>
		public IOutputPane FindOutputPane(string paneName, bool create) {
			// The create flag is passed unchanged, and whether a missing pane gives null or a new
			// pane depends on the machine.
			return m_knittingMachine.FindOutputPane(paneName, create);
		}

		/// <summary>
		/// Gets the default output pane.
		/// </summary>
		/// <value>The default output pane.</value>
		public IOutputPane DefaultOutputPane {
			get { return m_knittingMachine.DefaultOutputPane; }
		}

		/// <summary>
		/// Expands the macros.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <returns></returns>
		public string ExpandMacros(string source) {
			return m_knittingMachine.ExpandMacros(source);
		}

		/// <summary>
		/// Opens the file.
		/// </summary>
		/// <param name="template">The template.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="fileMode">The file mode.</param>
		/// <returns></returns>
		public IKnitFile OpenFile(string template, string fileName, FileMode fileMode) {
			// Template, target name and FileMode go to the machine as given, and this class does
			// no path or mode checks.
			return m_knittingMachine.OpenFile(template, fileName, fileMode);
		}

		/// <summary>
		/// Adds the output to skein.
		/// </summary>
		/// <param name="stepName">Name of the step.</param>
		/// <param name="outputName">Name of the output.</param>
		/// <param name="outputValue">The output value.</param>
		public void AddOutputToSkein(string stepName, string outputName, string outputValue) {
			// Output is handed to the machine keyed by step and output name, and nothing is stored
			// in this step.
			m_knittingMachine.AddOutputToSkein(stepName, outputName, outputValue);
		}

		/// <summary>
		/// Finds the stat.
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="statName">Name of the stat.</param>
		/// <returns></returns>
		public IStat FindStat(StatScopes scope, string statName) {
			return m_knittingMachine.FindStat(scope, statName);
		}

		/// <summary>
		/// Creates the stat.
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="statName">Name of the stat.</param>
		/// <param name="format">The format.</param>
		/// <returns></returns>
		public IStat CreateStat(StatScopes scope, string statName, string format) {
			// Both FindStat and CreateStat work on the machine's stats, and this class keeps no
			// stat state of its own.
			return m_knittingMachine.CreateStat(scope, statName, format);
		}

		/// <summary>
		/// Gets the language provider.
		/// </summary>
		/// <param name="language">The language.</param>
		/// <returns></returns>
		public CodeDomProvider GetLanguageProvider(string language) {
			return m_knittingMachine.GetLanguageProvider(language);
		}

		/// <summary>
		/// Xpaths the specified expression.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <returns></returns>
		public object XPath(string expression) {
			return m_knittingMachine.XPath(expression);
		}

		/// <summary>
		/// Resolves assembly references.
		/// </summary>
		/// <param name="assemblyFileName">Assembly file name.</param>
		/// <returns></returns>
		public Assembly ResolveAssembly(string assemblyFileName) {
			// Assembly lookup is left to the machine, so scripts resolve references the same way
			// the engine does.
			return m_knittingMachine.ResolveAssembly(assemblyFileName);
		}
		#endregion
	}
}
