/*
 * Runs an XSLT stylesheet over the skein document. When an output path is given, it writes the
 * result into a file opened through the knitting machine and records that file in the skein.
 * Macros are expanded in the stylesheet location and output path first; a "resource:" prefix loads
 * the stylesheet from the machine's resources, otherwise it is read from disk. Step parameters
 * become stylesheet parameters, an extension object gives the stylesheet access to the machine,
 * and xsl:message text goes to the output pane. Any failure ends in a failed disposition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Draviria.VisualStudio.Knit.Components;
using Draviria.VisualStudio.Knit.Interface;
using System.Xml.Serialization;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	/// Stitch with a xslt template.
	/// </summary>
	[Serializable]
	public class StitchStep : PatternStep
	{
		/// <summary>
		/// Holds the machine so the message event, which carries no reference to it, can write to
		/// the machine's output pane.
		/// </summary>
		private class XsltMessageHandler
		{
			private IKnittingMachine m_knittingMachine;

			public XsltMessageHandler(IKnittingMachine knittingMachine)
			{
				m_knittingMachine = knittingMachine;
			}

			public void Handler(object sender, XsltMessageEncounteredEventArgs e)
			{
                m_knittingMachine.DefaultOutputPane.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Gets or sets the XSLT template path.
		/// </summary>
		/// <value>The XSLT template path.</value>
		[XmlAttribute("uri")]
		public string Uri 
		{
			get { return m_uri; } 
			set { m_uri = value; }
		}

		/// <summary>
		/// Gets or sets the output path.
		/// </summary>
		/// <value>The output path.</value>
		[XmlAttribute("output-path")]
		public string OutputPath
		{
			get { return m_outputPath; }
			set { m_outputPath = value; }
		}
		private const string ResourceSchemaName = "resource:";
		private string m_uri;
		private string m_outputPath;

        /// <summary>
        /// Executes the step.
        /// </summary>
        /// <param name="skein">The xml skein.</param>
        /// <param name="parameters">The parameters.</param>
        public override string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string, string> parameters)
        {
			if (skein == null)
				throw new ArgumentNullException("skein");

			if (m_uri == null)
				throw new ArgumentNullException("uri");

			string uri = knittingMachine.ExpandMacros(m_uri);
			string outputPath = knittingMachine.ExpandMacros(m_outputPath);
			string outputFileName = Path.GetFileName(outputPath);

			Stream stylesheetStream;
			// For example, "resource:Templates.Class.xslt" asks the machine for the resource named
			// "Templates.Class.xslt"; the prefix match is case-sensitive.
			if (uri.StartsWith(ResourceSchemaName))
				stylesheetStream = knittingMachine.GetResourceStream(uri.Substring(ResourceSchemaName.Length));
			else
				stylesheetStream = File.Open(uri, FileMode.Open, FileAccess.Read, FileShare.Read);

			if (stylesheetStream == null)
				throw new ArgumentException("template");
			try
			{
				try
				{
					XmlReaderSettings readerSettings = new XmlReaderSettings();
					readerSettings.DtdProcessing = DtdProcessing.Parse;
					// DTDs are parsed, but with no resolver, external entities and DTDs are not
					// fetched.
					readerSettings.XmlResolver = null;
					XPathDocument stylesheet;
					using (XmlReader stylesheetReader = XmlReader.Create(stylesheetStream, readerSettings))
						stylesheet = new XPathDocument(stylesheetReader, XmlSpace.Preserve);

					// The true argument enables debug mode for the compiled transform.
					XslCompiledTransform transform = new XslCompiledTransform(true);
					transform.Load(stylesheet);

					XsltArgumentList arguments = new XsltArgumentList();
					if (parameters != null)
						foreach (KeyValuePair<string, string> kvp in parameters)
							arguments.AddParam(kvp.Key, "", kvp.Value);

					arguments.AddExtensionObject("http://draviriaconsulting.com/namespaces/visualstudio/knit/xslt-extension", new XsltExtension(knittingMachine));
					XsltMessageHandler messageHandler = new XsltMessageHandler(knittingMachine);
					arguments.XsltMessageEncountered += new XsltMessageEncounteredEventHandler(messageHandler.Handler);

					StringWriter writer = new StringWriter();
					transform.Transform(skein, arguments, writer);
					// Without an output path the transform still runs, and its text is discarded.
					if (!String.IsNullOrEmpty(m_outputPath))
					{
						// Only the file name part of the expanded output path is passed, and the
						// file is opened with Truncate. The file's resulting path is added to the
						// skein under the step's name as "file-name".
						using (IKnitFile outputFile = knittingMachine.OpenFile("General\\Text File", outputFileName, System.IO.FileMode.Truncate))
						{
							outputFile.Append(writer.ToString());
                            knittingMachine.AddOutputToSkein(Name, "file-name", outputFile.Path);
                        }
						knittingMachine.DefaultOutputPane.WriteLine("Generated file \"{0}\" from template \"{1}\"", outputFileName, uri);
					}
					return this.ProcessDisposition(true);
				}
				catch (XsltCompileException ex)
				{
					string sourceUri = ex.SourceUri;
					if (String.IsNullOrEmpty(sourceUri))
						sourceUri = uri;
					// Compile and run errors are printed here rather than rethrown, and execution
					// falls through to the failed disposition at the end.
					knittingMachine.DefaultOutputPane.WriteLine("Xslt compile error in \"{0}\" at line {1}, position {2}. {3}", sourceUri, ex.LineNumber, ex.LinePosition, ex.Message);
				}
				catch (XsltException ex)
				{
					string sourceUri = ex.SourceUri;
					if (String.IsNullOrEmpty(sourceUri))
						sourceUri = uri;
					knittingMachine.DefaultOutputPane.WriteLine("Xslt run time error in \"{0}\" at line {1}, position {2}. {3}", sourceUri, ex.LineNumber, ex.LinePosition, ex.Message);
				}
				catch (Exception ex)
				{
					knittingMachine.HandleException(String.Format("Error stitching with xslt template \"{0}\". {1}", uri, ex.Message), ex);
				}
			}
			finally
			{
				// The stream is closed here in every outcome, including the early success return.
				stylesheetStream.Close();
			}

            return this.ProcessDisposition(false);
        }
    }
}
