/*
 * Compiles a step's script body into an in-memory assembly with the CodeDOM and runs it as a
 * pattern step. The body becomes the Execute method of a generated class that derives from
 * CompiledScriptBase and is named after the step; extra imports and assembly references come from
 * the using elements. Compilation happens on the first Execute, and the instance is cached, with
 * Initialize called once before its first run. An AssemblyResolve handler sends unresolved
 * assembly loads to the knitting machine while the instance is created and while it runs, which is
 * why the machine is stored during compilation.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using EnvDTE;
using Draviria.VisualStudio.Knit.Components;
using Draviria.VisualStudio.Knit.Interface;
using Microsoft.CSharp;
using System.Xml.Serialization;
using System.Xml;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	/// Run a script
	/// <example>
	/// <![CDATA[
	///		<script>
	///			knittingMachine.DefaultOutputPane.WriteLine(knittingMachine.ExpandMacros("[$SolutionFileName$]"));
	///			return "continue";
	///		</script>
	///	]]>
	///	</example>
	/// </summary>
    [Serializable]
    public class ScriptStep : PatternStep
    {
		/// <summary>
		/// Gets or sets the language.
		/// </summary>
		/// <value>The language.</value>
		[XmlAttribute("language")]
		public string Language 
		{
			get { return m_language; }
			set { m_language = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [debug].
		/// </summary>
		/// <value><c>true</c> if [debug]; otherwise, <c>false</c>.</value>
		[XmlAttribute("debug")]
		public bool Debug
		{
			get { return m_debug; }
			set { m_debug = value; }
		}

		/// <summary>
		/// Gets or sets the body.
		/// </summary>
		/// <value>The body.</value>
		[XmlElement("body")]
		public string Body
		{
			get { return m_body; }
			set { m_body = value; }
		}

		/// <summary>
		/// Gets the namespace references.
		/// </summary>
		/// <value>The namespace references.</value>
		[XmlElement("using")]
		public List<NamespaceReference> NamespaceReferences 
		{ 
			get 
			{
				if (m_namespaceReferences == null)
					m_namespaceReferences = new List<NamespaceReference>();
				return m_namespaceReferences; 
			} 
		} 
		/// <summary>
		/// Defaults to C#; the value is passed unchanged to the machine's GetLanguageProvider.
		/// </summary>
		private string m_language = KConstants.Script.CSharp;
		private string m_body;
		private bool m_debug = false;
		private List<NamespaceReference> m_namespaceReferences;
		/// <summary>
		/// Null until a compilation succeeds, and it stays null after a failed one, so the next
		/// Execute compiles again.
		/// </summary>
		private CompiledScriptBase m_compiledScript;
		/// <summary>
		/// Set in compileScript and read by the assembly resolve handler, including during later
		/// Execute calls.
		/// </summary>
		private KnittingMachine m_knittingMachine;

		private CompiledScriptBase compileScript(IKnittingMachine knittingMachine)
		{
			m_knittingMachine = knittingMachine as KnittingMachine;
			// Build a Code graph.
			CodeCompileUnit compileUnit = new CodeCompileUnit();

			// Declare a new namespace.
			CodeNamespace scriptNamespace = new CodeNamespace(this.GetType().Namespace + ".Script");

			// Add namespace imports.
			scriptNamespace.Imports.Add(new CodeNamespaceImport("System"));
			// These imports cover the types in the generated Execute signature, so the script body
			// can name them without qualification.
			scriptNamespace.Imports.Add(new CodeNamespaceImport(typeof(IKnittingMachine).Namespace));
			scriptNamespace.Imports.Add(new CodeNamespaceImport(typeof(CompiledScriptBase).Namespace));
			scriptNamespace.Imports.Add(new CodeNamespaceImport(typeof(System.Xml.XmlDocument).Namespace));
			scriptNamespace.Imports.Add(new CodeNamespaceImport(typeof(IDictionary<string, string>).Namespace));
			if (m_namespaceReferences != null)
			{
				// An import that is already present, whether built in or listed twice, is skipped
				// by exact namespace comparison.
				foreach (NamespaceReference namespaceReference in m_namespaceReferences)
				{
					bool found = false;
					foreach (CodeNamespaceImport codeNamespaceImport in scriptNamespace.Imports)
					{
						if (codeNamespaceImport.Namespace == namespaceReference.Namespace)
						{
							found = true;
							break;
						}
					}
					if (!found)
						scriptNamespace.Imports.Add(new CodeNamespaceImport(namespaceReference.Namespace));
				}
			}

			// Declare a new type.
			CodeTypeDeclaration executeScriptStepClass = new CodeTypeDeclaration(this.Name);
			executeScriptStepClass.BaseTypes.Add(typeof(CompiledScriptBase));

			// Add the method.
			CodeMemberMethod executeMethod = new CodeMemberMethod();
			executeMethod.Name = "Execute";
			executeMethod.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			executeMethod.ReturnType = new CodeTypeReference(typeof(string));
			executeMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IKnittingMachine), "knittingMachine"));
			executeMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Xml.XmlDocument), "skein"));
			executeMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary<string, string>), "parameters"));

			CodeSnippetStatement script = new CodeSnippetStatement(m_body);
			script.LinePragma = new CodeLinePragma("<script>", 1);
			executeMethod.Statements.Add(script);
			// This return is appended after the body, so a script without its own return yields
			// "continue"; a script that returns earlier never reaches it.
			executeMethod.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression("continue")));

			// Add the members to their respective types.
			executeScriptStepClass.Members.Add(executeMethod);

			// Add the new type to the namespace type collection.
			scriptNamespace.Types.Add(executeScriptStepClass);

			// Add the new namespace to the compile unit.
			compileUnit.Namespaces.Add(scriptNamespace);

			// Get a language provider.
			CodeDomProvider codeProvider = knittingMachine.GetLanguageProvider(m_language);
            if (codeProvider != null)
            {
                // Write the source to a file if debug is true.
                if (m_debug)
                {
                    // With debug on, the generated source is written next to this assembly as
                    // <step name>.cs for inspection. The compiler works from the DOM, not from
                    // this file.
                    string csFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + this.Name + ".cs";
                    TextWriter sourceWriter = new StreamWriter(csFileName);
                    try
                    {
                        // Generate source code.
                        CodeGeneratorOptions options = new CodeGeneratorOptions();
                        codeProvider.GenerateCodeFromCompileUnit(compileUnit, sourceWriter, options);
                    }
                    finally
                    {
                        sourceWriter.Close();
                    }
                }

                // Build compiler parameters.
                CompilerParameters parameters = new CompilerParameters();
                parameters.GenerateInMemory = true;
                // References are file locations of loaded assemblies. A using element's
                // AssemblyName is added as given and compared with these strings exactly, so a
                // name that differs only in path or letter case is added again.
                parameters.ReferencedAssemblies.Add(typeof(IKnittingMachine).Assembly.Location);
                parameters.ReferencedAssemblies.Add(typeof(CompiledScriptBase).Assembly.Location);
                parameters.ReferencedAssemblies.Add(typeof(System.Xml.XmlDocument).Assembly.Location);
                if (m_namespaceReferences != null)
                {
                    foreach (NamespaceReference namespaceReference in m_namespaceReferences)
                    {
                        bool found = false;
                        foreach (string referencedAssembly in parameters.ReferencedAssemblies)
                        {
                            if (referencedAssembly == namespaceReference.AssemblyName)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            parameters.ReferencedAssemblies.Add(namespaceReference.AssemblyName);
                    }
                }

                // Execute compilation.
                CompilerResults results = codeProvider.CompileAssemblyFromDom(parameters, compileUnit);

                // Warnings are printed but do not fail the build, while any error does. All
                // messages are written before the outcome is decided.
                bool success = true;
                foreach (CompilerError error in results.Errors)
                {
                    string errorLevel;
                    if (error.IsWarning)
                        errorLevel = "Warning";
                    else
                    {
                        errorLevel = "Error";
                        success = false;
                    }
                    knittingMachine.DefaultOutputPane.WriteLine("{0} {1}: {2} at line {3}, column {4}", errorLevel, error.ErrorNumber, error.ErrorText, error.Line, error.Column);
                }

                if (success)
                {
                    // Create an instance of the script.
                    Assembly scriptAssembly = results.CompiledAssembly;
                    if (scriptAssembly != null)
                    {
                        // Matches the namespace and class built above; for example, a step named
                        // Greet gives <this type's namespace>.Script.Greet.
                        string fullExecuteScriptStepClassName = scriptNamespace.Name + "." + this.Name;
                        // The handler is attached while the instance is created and, in Execute,
                        // while it runs, so dependencies of the script assembly are resolved
                        // through the knitting machine.
                        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                        try
                        {
                            // Assembly.CreateInstance returns null when no type has that name, and
                            // the caller then treats this as a failed compilation.
                            return scriptAssembly.CreateInstance(fullExecuteScriptStepClassName) as CompiledScriptBase;
                        }
                        finally
                        {
                            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                        }
                    }
                }
            }

			// Reached when no provider exists for the language, compilation reports errors, or no
			// assembly is produced; Execute treats null as failure.
			return null;
		}


		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			Trace.TraceInformation("Resolving assembly \"{0}\".", args.Name);
			int ofs = args.Name.IndexOf(',');
			string assemblyName;
			if (ofs < 0)
				assemblyName = args.Name;
			else
				assemblyName = args.Name.Substring(0, ofs);
			if (!assemblyName.EndsWith(".dll"))
				assemblyName += ".dll";
			return m_knittingMachine.ResolveAssembly(assemblyName);
		}


		/// <summary>
		/// Executes the step.
		/// </summary>
		/// <param name="skein">The xml skein.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>Return the label id of the next step to execute.</returns>
		public override string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string, string> parameters)
		{
			// The cache is per step instance, so the body is compiled once and later runs reuse
			// the same object and any state it keeps.
			if (m_compiledScript == null)
			{
				m_compiledScript = this.compileScript(knittingMachine);
				if (m_compiledScript == null)
					return this.ProcessDisposition(false);
				m_compiledScript.Initialize(knittingMachine);
			}

			// Removing the handler in finally detaches it even if the script throws, and each run
			// adds exactly one subscription.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
			try
			{
				return m_compiledScript.Execute(knittingMachine, skein, parameters);
			}
			finally
			{
				AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
			}
		}
    }
}
