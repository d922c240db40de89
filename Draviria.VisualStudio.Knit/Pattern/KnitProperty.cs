/*
 * A named property whose value is the text content of its XML element, with the name checks
 * inherited from DefinitionItem.
 */
using System;
using System.Xml.Serialization;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Pattern
{
	[Serializable]
	public class KnitProperty : DefinitionItem, IKnitProperty
	{
		private string m_value;
		[XmlText]
		public string Value {
			get { return m_value; }
			set { m_value = value; }
		}
    }
}
