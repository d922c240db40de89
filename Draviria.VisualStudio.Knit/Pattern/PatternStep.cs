/*
 * Base class of the pattern steps. A step reports its outcome as a disposition string, either the
 * on-success or the on-failure attribute. Subclasses override Execute and call ProcessDisposition
 * with their result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Pattern
{
	[Serializable]
	public class PatternStep : DefinitionItemWithProperties, IPatternStep, IExecutableStep
	{
		private string m_onSuccess;
		private string m_onFailure;

		[XmlIgnore]
		public PatternDefinition Pattern {
			// Null when the parent is not a PatternDefinition or has not been bound yet.
			get { return Parent as PatternDefinition; }
		}

		[XmlAttribute("on-success"),DefaultValue("continue")]
		public virtual string OnSuccess {
			get { return m_onSuccess; }
			set { m_onSuccess = value; }
		}
		[XmlAttribute("on-failure"), DefaultValue("fail")]
		public virtual string OnFailure {
			get { return m_onFailure; }
			set { m_onFailure = value; }
		}

		public PatternStep()
		{
			m_onSuccess = "continue";
			m_onFailure = "fail";
		}

		protected virtual string ProcessDisposition(bool success)
		{
			if (success) {
				if (string.IsNullOrEmpty(m_onSuccess)) {
					return "continue";
				} else {
					return m_onSuccess;
				}
			} else {
				// An empty attribute falls back to the default, so on-failure="" yields "fail".
				if (string.IsNullOrEmpty(m_onFailure)) {
					return "fail";
				} else {
					return m_onFailure;
				}
			}
		}

		public virtual string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string, string> parameters)
		{
			// A subclass that does not override Execute throws when run.
			throw new NotImplementedException(this.GetType().FullName + ".Execute method not implemented");
		}
	}
}
