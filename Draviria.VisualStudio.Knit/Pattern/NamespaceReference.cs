using System;
using System.Xml.Serialization;
using Draviria.VisualStudio.Knit.Components;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	/// Bridge a namespace to an assembly.
	/// </summary>
	[Serializable]
	public class NamespaceReference
	{
		/// <summary>
		/// Gets or sets the default namespace.
		/// </summary>
		/// <value>The default namespace.</value>
		public string Namespace
		{
			get { return m_namespace; }
			set { m_namespace = value; }
		}

		/// <summary>
		/// Gets or sets the name of the default assembly.
		/// </summary>
		/// <value>The name of the default assembly.</value>
		public string AssemblyName
		{
			get { return m_assembly; }
			set { m_assembly = value; }
		}
		private string m_namespace, m_assembly;
	}
}
