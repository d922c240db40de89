using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Draviria.VisualStudio.Knit.Components;
using Draviria.VisualStudio.Knit.Interface;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	/// Show a message to the user.
	/// <para/>
	/// A knit step that shows the knitter a message when activated, if the popup flag is 
	/// false, the message is displayed in the patterns output window. If the popup flag is
	/// true, a message box is displayed. The message box can have the standard Ok,
	/// Cancel buttons or optionally Yes/No, Yes/No/Cancel buttons
	/// <example>
	/// <![CDATA[
	///		<message text="Now why don't you get Knitting. [$date-time$]." popup="true" on-ok="finish" />
	///	]]>
	///	</example>
	/// </summary>
	[Serializable]
    public class MessageStep : PatternStep
    {
		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		[XmlAttribute("text")]
		public string Text 
		{
			get { return m_text; }
			set { m_text = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [popup].
		/// </summary>
		/// <value><c>true</c> if [popup]; otherwise, <c>false</c>.</value>
		[XmlAttribute("popup")]
		public bool Popup 
		{ 
			get { return m_popup; } 
			set { m_popup = value; } 
		}

		/// <summary>
		/// Gets or sets the ok step label id.
		/// </summary>
		/// <value>The ok step label id.</value>
		[XmlAttribute("on-ok")]
		[DefaultValue("continue")]
		public string OnOK 
		{ 
			get { return base.OnSuccess; } 
			set 
			{
				// Setting any button target, even the OK one, switches popup on, so an attribute
				// alone makes a message box appear.
				if (value != null)			
					m_popup = true;
				base.OnSuccess = value; 
			} 
		}

		/// <summary>
		/// Gets or sets the yes step label id.
		/// </summary>
		/// <value>The yes step label id.</value>
		[XmlAttribute("on-yes")]
		[DefaultValue(null)]
		public string OnYes 
		{ 
			get { return m_onYes; } 
			set
			{
				if (value != null)
					m_popup = true;
				m_onYes = value; 
			} 
		}

		/// <summary>
		/// Gets or sets the no step label id.
		/// </summary>
		/// <value>The no step label id.</value>
		[XmlAttribute("on-no")]
		[DefaultValue(null)] 
		public string OnNo 
		{
			get { return m_onNo; } 
			set 
			{
				if (value != null)
					m_popup = true;
				m_onNo = value; 
			} 
		}

		/// <summary>
		/// Gets or sets the cancel step label id.
		/// </summary>
		/// <value>The cancel step label id.</value>
		[XmlAttribute("on-cancel")]
		[DefaultValue(null)] 
		public string OnCancel 
		{
			get { return m_onCancel; } 
			set 
			{
				if (value != null)
					m_popup = true;
				m_onCancel = value; 
			} 
		}
		private bool m_popup;
		private string m_text, m_onYes, m_onNo, m_onCancel;

        /// <summary>
        /// Executes the step.
        /// </summary>
        /// <param name="skein">The skein.</param>
        /// <param name="parameters">The step parameters.</param>
        /// <returns></returns>
        public override string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string, string> parameters)
        {
			if (String.IsNullOrEmpty(m_text))
				throw new ArgumentException("no message to display");
            string text = knittingMachine.ExpandMacros(m_text);
            knittingMachine.DefaultOutputPane.WriteLine(text);
            // The text always goes to the output pane; the popup is shown in addition to it.
            if (m_popup)
			{
				MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK;
				// Buttons follow which targets are set: on-yes selects Yes/No, on-cancel adds
				// Cancel, and on-no alone does not change the buttons.
				if (String.IsNullOrEmpty(m_onYes))
				{
					if (String.IsNullOrEmpty(m_onCancel))
						messageBoxButtons = MessageBoxButtons.OK;
					else
						messageBoxButtons = MessageBoxButtons.OKCancel;
				}
				else
				{
					if (String.IsNullOrEmpty(m_onCancel))
						messageBoxButtons = MessageBoxButtons.YesNo;
					else
						messageBoxButtons = MessageBoxButtons.YesNoCancel;
				}
				switch (MessageBox.Show(text, this.Pattern.Label, messageBoxButtons))
				{
					case DialogResult.None:
					case DialogResult.Abort:
					case DialogResult.Retry:
					case DialogResult.Ignore:
						return this.ProcessDisposition(false);
					case DialogResult.Cancel:
						// Yes, No and Cancel return their labels directly, skipping
						// ProcessDisposition; an unset label returns null.
						return this.m_onCancel;
					case DialogResult.No:
						return this.m_onNo;
					case DialogResult.OK:
						return this.ProcessDisposition(true);
					case DialogResult.Yes:
						return this.m_onYes;
					default:
						return this.ProcessDisposition(false);
				}
			}
			return this.ProcessDisposition(true);
        }
    }
}
