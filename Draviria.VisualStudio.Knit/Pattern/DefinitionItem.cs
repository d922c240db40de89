/*
 * Base types for items read from the knit XML files. DefinitionItem holds name, label and
 * description, and checks the name after loading. DefinitionItemWithProperties adds a property
 * list and passes parent binding and the post-load checks down to those properties. Loaders call
 * OnDeserialization themselves after XmlSerializer runs, and failures are wrapped with the item's
 * name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Draviria.VisualStudio.Knit.Pattern
{
	[Serializable]
	public class DefinitionItem : System.Runtime.Serialization.IDeserializationCallback
	{
		private DefinitionItem m_parent;
		private string m_label;
		private string m_name;
		private string m_description;
		/// <summary>
		/// When true, OnDeserialization rejects a name that is empty or contains a space. The
		/// parameterless constructor keeps it true.
		/// </summary>
		private bool m_nameRequired = true;
		public DefinitionItem(bool nameRequired)
		{
			m_nameRequired = nameRequired;
		}

		public DefinitionItem()
			: this(true)
		{
		}

		[XmlIgnore()]
		public virtual DefinitionItem Parent {
			get { return m_parent; }
			protected internal set { m_parent = value; }
		}

		[XmlAttribute("name")]
		public string Name {
			get { return m_name; }
			set { m_name = value; }
		}
		[XmlAttribute("label")]
		public string Label {
			// Falls back to Name when no label is set, so an item named "build" with no label
			// displays as "build".
			get {
				if (string.IsNullOrEmpty(m_label)) {
					return m_name;
				} else {
					return m_label;
				}
			}
			set { m_label = value; }
		}
		[XmlElement("description")]
		public string Description {
			get { return m_description; }
			set { m_description = value; }
		}
		public virtual void OnDeserialization(object sender)
		{
			// Reconfigure any variables that need special loading
			if (m_nameRequired) {
				if (string.IsNullOrEmpty(m_name)) {
					throw new ArgumentException("name attribute is missing or empty");
				}
				// For example, the name "run tests" throws here, while "run_tests" passes.
				if (m_name.IndexOf(" ") >= 0) {
					throw new ArgumentException(string.Format("The name attribute cannot contain spaces for definition element \"{0}\".", this.Label));
				}
			}
		}

		public override string ToString()
		{
			return Label;
		}
	}

	[Serializable]
	public class DefinitionItemWithProperties : DefinitionItem
	{
		private List<KnitProperty> m_properties;
		public DefinitionItemWithProperties()
		{
		}
		public DefinitionItemWithProperties(bool nameRequired)
			: base(nameRequired)
		{
		}
		public List<KnitProperty> Properties {
			get {
				if (m_properties == null) {
					m_properties = new List<KnitProperty>();
				}
				return m_properties;
			}
		}
		[XmlIgnore()]
		public override DefinitionItem Parent {
			get { return base.Parent; }
			// Each property gets this item as its parent, not the value passed in.
			protected internal set {
				// Play across our children
				base.Parent = value;
				if (m_properties != null) {
					foreach (DefinitionItem item in m_properties) {
						item.Parent = this;
					}
				}
			}
		}
		public override void OnDeserialization(object sender)
		{
			try {
				// Reconfigure any variables that need special loading
				base.OnDeserialization(sender);
				if (m_properties != null) {
					foreach (DefinitionItem item in m_properties) {
						item.OnDeserialization(sender);
					}
				}
			} catch (Exception ex) {
				throw new Exception("Error in definition item \"" + this.Name + "\"", ex);
			}
		}
	}
}
