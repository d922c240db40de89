/*
 * Root of a pattern XML file, holding options, step definitions and an ordered list of steps whose
 * element names select the step subclass. Load deserializes with a cached XmlSerializer and then
 * calls OnDeserialization. That call binds the children's Parent to this pattern, gives unnamed
 * steps a positional name and checks names throughout, and only then marks the pattern valid. The
 * IPatternDefinition members expose the steps and properties as interface-typed collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	/// Top level node on a pattern
	/// </summary>
	[XmlRoot("pattern", Namespace = "http://midatra.com/namespaces/visualstudio/knit/pattern")]
	public class PatternDefinition
		: DefinitionItemWithProperties, IPatternDefinition
	{
		private static XmlSerializer s_serializer;
		/// <summary>
		/// Combined with the step's zero-based position in the list.
		/// </summary>
		private string STEP_NAME_PREFIX = "Step_";
		private List<StepDefinition> m_stepDefinitions;
		private List<PatternStep> m_steps;
		private List<KnitOption> m_options;
		/// <summary>
		/// Stays false until OnDeserialization finishes without error, unless the internal
		/// constructor sets it.
		/// </summary>
		private bool m_valid = false;
		public PatternDefinition()
			: base()
		{
		}
		static XmlSerializer serializer {
			get {
				if (s_serializer == null) {
					s_serializer = new XmlSerializer(typeof(PatternDefinition));
				}
				return s_serializer;
			}
		}

		/// <summary>
		/// Builds an entry from a label and a validity flag without reading any XML. Its name stays
		/// null, so Label shows the given label.
		/// </summary>
		internal PatternDefinition(string label, bool valid)
			: base()
		{
			this.Label = label;
			m_valid = valid;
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

		[XmlArray("step-definitions"), XmlArrayItem("step-definition", typeof(StepDefinition))]
		public List<StepDefinition> StepDefinitions {
			get {
				if (m_stepDefinitions == null) {
					m_stepDefinitions = new List<StepDefinition>();
				}
				return m_stepDefinitions;
			}
		}

		/// <summary>
		/// Each element name maps to one subclass, so an execute element becomes an ExecuteStep.
		/// The list keeps document order.
		/// </summary>
		[XmlArray("steps"),
		 XmlArrayItem("if", typeof(IfStep)),
		 XmlArrayItem("command", typeof(CommandStep)),
		 XmlArrayItem("step", typeof(CustomStep)),
		 XmlArrayItem("stitch", typeof(StitchStep)),
		 XmlArrayItem("message", typeof(MessageStep)),
		 XmlArrayItem("script", typeof(ScriptStep)),
		 XmlArrayItem("execute", typeof(ExecuteStep))]
		public List<PatternStep> Steps {
			get {
				if (m_steps == null) {
					m_steps = new List<PatternStep>();
				}
				return m_steps;
			}
		}

		[XmlIgnore()]
		public bool Valid {
			get { return m_valid; }
		}

		public static PatternDefinition Load(Stream stream)
		{
			PatternDefinition definition = serializer.Deserialize(stream) as PatternDefinition;
			definition.OnDeserialization(serializer);
			return definition;
		}

		/// <summary>
		/// Run through definition and rebind all the parents
		/// </summary>
		[XmlIgnore()]
		public override DefinitionItem Parent {
			get {
				return base.Parent;
			}
			// Binds step definitions, steps and options to this pattern. Properties are bound by
			// the base setter.
			protected internal set {
				// The base has nothing, but we allow for it since it might after we rebind
				base.Parent = value;

				// Play across our children
				if (m_stepDefinitions != null) {
					foreach (StepDefinition e in m_stepDefinitions) {
						e.Parent = this;
					}
				}
				if (m_steps != null) {
					foreach (PatternStep e in m_steps) {
						e.Parent = this;
					}
				}
                //set the parents of options which are children of the pattern defintion
                if (m_options != null) {
					foreach (KnitOption e in m_options) {
						e.Parent = this;
					}
				}
            }
		}

		public override void OnDeserialization(object sender)
		{
			try {
				// Runs the setter above, so each step's Pattern property resolves to this
				// definition during the checks below.
				Parent = null;	// We are the root
				// Run the base
				base.OnDeserialization(sender);
				if (m_stepDefinitions != null) {
					foreach (StepDefinition e in m_stepDefinitions) {
						e.OnDeserialization(sender);
					}
				}
				if (m_options != null) {
					foreach (KnitOption e in m_options) {
						e.OnDeserialization(sender);
					}
				}
				if (m_steps != null) {
					int index = 0;
					foreach (PatternStep e in m_steps) {
						// Steps require a name, so an unnamed step gets one before its check. The
						// index counts all steps, so steps [unnamed, "build", unnamed] become
						// Step_0, build and Step_2.
						if (string.IsNullOrEmpty(e.Name)) {
							// Provide a default name
							e.Name = STEP_NAME_PREFIX + index;
						}
						e.OnDeserialization(sender);
						index++;
					}
				}

				// Reached only when no check threw. On failure, the flag keeps its earlier value.
				m_valid = true;
			} catch (Exception ex) {
				throw new Exception("Error in process-definition \"" + this.Name + "\"", ex);
			}
		}

		public override string ToString()
		{
			// For example, an invalid entry labelled "Deploy" shows as "Deploy - not valid".
			if (m_valid) {
				return base.ToString();
			} else {
				return base.ToString() + " - not valid";
			}
		}

		private IPatternStep stepConverter(PatternStep step)
		{
			return step;
		}

		ICollection<IPatternStep> IPatternDefinition.Steps {
			get {
				if (m_steps == null) {
					return new IPatternStep[0];
				} else {
					// ConvertAll builds a new list on each call, so changes to the returned
					// collection do not reach m_steps.
					return m_steps.ConvertAll(new Converter<PatternStep, IPatternStep>(stepConverter));
				}
			}
		}

        private IKnitProperty converter(KnitProperty property)
        {
            return property;
        }

        ICollection<IKnitProperty> IPatternDefinition.Properties {
			get {
                // Goes through the Properties getter, which creates the list when needed, so the
                // conversion never sees a null list.
                return base.Properties.ConvertAll(converter);
			}
		}
	}
}
