/*
 * Root object of a knit XML file, holding options, languages, load paths and step definitions in
 * lazily created lists. Load deserializes a stream with a cached XmlSerializer and then calls
 * OnDeserialization. That call clears Parent so the setter binds the children to this root, then
 * checks the children's names and wraps any failure with the definition's name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace Draviria.VisualStudio.Knit.Pattern
{
	[Serializable()]
	[XmlRootAttribute("knit", Namespace = "http://midatra.com/namespaces/visualstudio/knit")]
	public class KnitDefinition : DefinitionItemWithProperties, System.Runtime.Serialization.IDeserializationCallback
	{
		private List<StepDefinition> m_stepDefinitions;
		private List<KnitOption> m_options;
		private List<LanguageDefinition> m_languages;
		private List<LoadPath> m_loadPaths;
		/// <summary>
		/// Built on first use and reused for later loads.
		/// </summary>
		private static XmlSerializer s_serializer;

		static XmlSerializer serializer {
			get {
				if (s_serializer == null)
					s_serializer = new XmlSerializer(typeof(KnitDefinition));
				return s_serializer;
			}
		}

		/// <summary>
		/// Passes false so the root element needs no name attribute.
		/// </summary>
		public KnitDefinition()
            : base(false)
		{
		}

		[XmlArray("options"), XmlArrayItem("option", typeof(KnitOption))]
		public List<KnitOption> Options {
			get {
				if (m_options == null) {
					m_options = new List<KnitOption>();
				}
				return m_options;
			}
		}
		[XmlArray("languages"), XmlArrayItem("language", typeof(LanguageDefinition))]
		public List<LanguageDefinition> Languages {
			get {
				if (m_languages == null) {
					m_languages = new List<LanguageDefinition>();
				}
				return m_languages;
			}
		}
		[XmlArray("load-paths"), XmlArrayItem("load-path", typeof(LoadPath))]
		public List<LoadPath> LoadPaths {
			get {
				if (m_loadPaths == null) {
					m_loadPaths = new List<LoadPath>();
				}
				return m_loadPaths;
			}
		}
		[XmlArray("step-definitions"), XmlArrayItem("step-definition", typeof(StepDefinition))]
		public List<StepDefinition> StepDefinitions {
			get {
				if (m_stepDefinitions == null) {
					m_stepDefinitions = new List<StepDefinition>();
				}
				return m_stepDefinitions;
			}
		}

		public static KnitDefinition Load(Stream stream)
		{
			KnitDefinition result = serializer.Deserialize(stream) as KnitDefinition;
			// The explicit call is needed because XmlSerializer does not invoke
			// IDeserializationCallback.
			result.OnDeserialization(serializer);
			return result;
		}

		[XmlIgnore()]
		public override DefinitionItem Parent {
			get {
				return base.Parent;
			}
			// Binds options, languages and step definitions here, and the inherited properties
			// through the base setter.
			protected internal set {
				// This is the root, so it doesn't have a parent...
				base.Parent = value;

				// Play across our children
				if (m_options != null) {
					foreach (KnitOption e in m_options) {
						e.Parent = this;
					}
				}
				if (m_languages != null) {
					foreach (LanguageDefinition e in m_languages) {
						e.Parent = this;
					}
				}
				if (m_stepDefinitions != null) {
					foreach (StepDefinition e in m_stepDefinitions) {
						e.Parent = this;
					}
				}
			}
		}

		public override void OnDeserialization(object sender)
		{
			try {
				// Assigning null runs the Parent setter, which binds the children before the
				// checks below.
				Parent = null; // We are the root
				// Reconfigure any variables that need special loading
				base.OnDeserialization(sender);
				// The base call above skips the name check for this root but checks each property.
				// Options, languages and step definitions follow, in that order.
				if (m_options != null) {
					foreach (KnitOption e in m_options) {
						e.OnDeserialization(sender);
					}
				}
				if (m_languages != null) {
					foreach (LanguageDefinition e in m_languages) {
						e.OnDeserialization(sender);
					}
				}
				if (m_stepDefinitions != null) {
					foreach (StepDefinition e in m_stepDefinitions) {
						e.OnDeserialization(sender);
					}
				}
			} catch (Exception ex) {
				// A failure deep inside a step definition therefore arrives as nested exceptions,
				// and the outermost one names the whole definition.
				throw new Exception("Error in process-definition \"" + this.Name + "\"", ex);
			}
		}
	}
}
