using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using Draviria.VisualStudio.Knit.Components;
using Draviria.VisualStudio.Knit.Interface;
using System.Reflection;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	/// Execute a custom step defined in a step definition in assembly.
	/// <example>
    /// <![CDATA[
    ///		<step-definition name="message" type="Draviria.VisualStudio.Knit.Pattern.MessageStep">
    ///			<property name="popup" display-name="Popup" default-value="false"/>
    ///			<property name="on-ok" display-name="On OK" default-value="finish"/>
    ///		</step-definition>
    ///		<step name="end" type="custom" definition="message">
	///			<property name="popup" value="true"/>
	///		</step>
    ///	]]>
	///	</example>
	/// </summary>
	[Serializable]
    public class CustomStep : PatternStep
    {
		/// <summary>
		/// Gets or sets the element for the step definition.
		/// </summary>
		/// <value>The element for the step definition.</value>
		[XmlAttribute("definition")]
		public string DefinitionName
		{
			get { return m_definitionName; }
			set { m_definitionName = value; }
		}

		private KnittingMachine m_knittingMachine;
		private string m_definitionName;
		private StepDefinition m_stepDefinition = null;
		private IExecutableStep m_customStep = null;

		/// <summary>
		/// Matches on the m_definitionName field, not the parameter, and assigns into
		/// m_stepDefinition as it goes, keeping the last match. A definition left from an earlier
		/// search survives a miss.
		/// </summary>
		private StepDefinition findStepDefinition(List<StepDefinition> stepDefinitions, string definitionName, bool throwIfNotFound)
		{
			foreach (StepDefinition stepDefinition in stepDefinitions)
			{
				if (stepDefinition.Name == m_definitionName)
					m_stepDefinition = stepDefinition;
			}
			if (m_stepDefinition == null && throwIfNotFound)
				throw new InvalidOperationException("step definition \"" + m_definitionName + "\" was not found.");
			return m_stepDefinition;
		}

		/// <summary>
		/// Executes the step.
		/// </summary>
		/// <param name="skein">The xml skein.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>Return the label id of the next step to execute.</returns>
        public override string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string, string> parameters)
        {
			m_knittingMachine = knittingMachine as KnittingMachine;

			// The step instance is created once and reused across executions.
			if (m_customStep == null)
			{
				// Try to find pattern step definition on owning pattern.
				if (m_stepDefinition == null)
				{
					m_stepDefinition = findStepDefinition(this.Pattern.StepDefinitions, m_definitionName, false);
					if (m_stepDefinition == null)
					{
						// Not on owning pattern; try pattern at knitting machine.
						// Falls back to the knitting machine definitions and throws here when the
						// name is found in neither.
						m_stepDefinition = findStepDefinition(m_knittingMachine.Definition.StepDefinitions, m_definitionName, true);
					}
				}

				AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
				try
				{
					m_customStep = m_stepDefinition.CreateInstance();
				}
				finally
				{
					AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
				}
			}

			// Definition properties are added before the step properties, so the step's values
			// take effect over the defaults when the same name appears in both.
			KnittingMachine.AddProperties(parameters, m_stepDefinition.Properties);
			KnittingMachine.AddProperties(parameters, this.Properties);
			
			return m_customStep.Execute(knittingMachine, skein, parameters);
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
	}
}
