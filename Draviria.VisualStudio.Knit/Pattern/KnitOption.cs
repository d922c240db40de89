/*
 * Describes one user-settable option of a knit or pattern definition: its editor type, group,
 * default value, whether it is required or persisted, and a list of choice items. CreateControl
 * turns the type into an editor control. Equality and hashing go by Name alone, so an option can
 * be matched against another option or against a plain name string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Pattern
{
	[Serializable()]
	public class KnitOption : DefinitionItem
	{
		#region OptionTypes enum
		/// <summary>
		/// XmlEnum maps each member to hyphenated attribute text, so type="check-box" loads as
		/// CheckBox.
		/// </summary>
		public enum OptionTypes
		{
			[XmlEnum("text-box")]
			TextBox,
			[XmlEnum("check-box")]
			CheckBox,
			[XmlEnum("radio-button")]
			RadioButton,
			[XmlEnum("drop-down-combo")]
			DropDownCombo,
			[XmlEnum("drop-down-list")]
			DropDownList,
			[XmlEnum("guid")]
			Guid,
		}
		#endregion

		private bool m_persist;
		private bool m_required;
		private OptionTypes m_type;
		private string m_group;
		private string m_defaultValue;
		private List<KnitOptionItem> m_items;

		public KnitOption()
		{
			m_type = OptionTypes.TextBox;
			m_persist = false;
			m_required = false;
			m_group = null;
		}

		[XmlAttribute("type"), DefaultValue(OptionTypes.TextBox)]
		public OptionTypes Type {
			get { return m_type; }
			set { m_type = value; }
		}

		[XmlAttribute("group")]
		public string Group {
			get { return m_group; }
			set { m_group = value; }
		}

		[XmlAttribute("persist"), DefaultValue(false)]
		public bool Persist {
			get { return m_persist; }
			set { m_persist = value; }
		}

		[XmlAttribute("required"), DefaultValue(false)]
		public bool Required {
			get { return m_required; }
			set { m_required = value; }
		}

		[XmlAttribute("default-value"), DefaultValue(null)]
		public string DefaultValue {
			get { return m_defaultValue; }
			set { m_defaultValue = value; }
		}

		[XmlArray("items"), XmlArrayItem("item", typeof(KnitOptionItem))]
		public List<KnitOptionItem> Items {
			get {
				if (m_items == null) {
					m_items = new List<KnitOptionItem>();
				}
				return m_items;
			}
		}

		public virtual IOptionControl CreateControl(IKnittingMachine knittingMachine)
		{
			// Only text-box, guid and check-box have controls here. Radio-button and the two
			// drop-down types fall through, and callers receive null for them.
			switch (m_type) {
				case OptionTypes.TextBox:
					return new Knit.Components.OptionControls.TextOptionControl();
				case OptionTypes.Guid:
					return new Knit.Components.OptionControls.GuidOptionControl();
				case OptionTypes.CheckBox:
					return new Knit.Components.OptionControls.CheckBoxOptionControl();
			}

			return null;
		}

		public override bool Equals(object obj)
		{
			if (this == obj) {
				return true;
			}
			if (obj is KnitOption) {
				KnitOption knitOption = obj as KnitOption;
				return Name == knitOption.Name;
			}
			// A string is compared with Name, so an option named "target" equals "target".
			if (obj is string) {
				return Name == obj as string;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Hashes the same Name that Equals compares, so options that are equal by name share a
			// hash code.
			return Name.GetHashCode();
		}
	}
}
