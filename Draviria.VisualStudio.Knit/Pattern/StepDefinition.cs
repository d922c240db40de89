using System;
using System.Xml.Serialization;
using Draviria.VisualStudio.Knit.Components;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	/// Step definition definition as defined in the pattern.
	/// <example>
	/// <code>
	///	<step-definition name="message" type="Draviria.VisualStudio.Knit.Pattern.MessageStep">
	///		<property name="popup" display-name="Popup" default-value="false"/>
	///		<property name="on-ok" display-name="On OK" default-value="finish"/>
	///	</step-definition>
	///	</code>
	///	</example>
	/// </summary>
	[Serializable]
    public class StepDefinition : DefinitionItemWithProperties
    {
		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		[XmlAttribute("type")]
		public string Type
		{
			get { return m_type; }
			set { m_type = value; }
		}
		private string m_type;

		/// <summary>
		/// Type uses ActivationHelper syntax and must implement IExecutableStep; any failure throws
		/// ArgumentException.
		/// </summary>
		internal IExecutableStep CreateInstance()
		{
			return ActivationHelper.CreateInstance<IExecutableStep>(m_type);
		}
    }
}
