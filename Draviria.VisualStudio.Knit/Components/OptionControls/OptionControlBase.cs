/*
 * Provides a Windows Forms base control for option editors, with simple defaults for its
 * IOptionControl members, a Required flag and a ValueChanged event that subclasses raise through
 * FireValueChanged. Subclasses override Value so that ValidateInput can check real input.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Components.OptionControls
{
	public class OptionControlBase : UserControl, IOptionControl
	{
		private bool m_required;
		private System.ComponentModel.IContainer components = null;
		public OptionControlBase()
			: base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Copies the delegate to a local before the null test, so a handler removed between the
		/// test and the call cannot cause a null dereference.
		/// </summary>
		protected void FireValueChanged()
		{
			EventHandler handler = ValueChanged;

			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}

		#region IOptionControl Members

		public virtual void Initialize(IKnittingMachine knittingMachine)
		{
		}

		public virtual bool Required {
			get { return m_required; }
			set { m_required = value; }
		}

		public virtual string Value {
			get { return null; }
			set { }
		}

		public virtual bool SupportsLabeling {
			get { return false; }
		}

		public virtual string Label {
			get { return null; }
			set { }
		}

		/// <summary>
		/// Null or empty input passes only when the option is not required. With the base Value,
		/// which returns null, this returns !Required.
		/// </summary>
		public virtual bool ValidateInput()
		{
			if (string.IsNullOrEmpty(Value)) {
				return !m_required;
			}

			return true;
		}

		/// <returns>The control that displays tooltip-able stuff</returns>
		public virtual Object GetToolTipEnabledControl()
		{
			return this;
		}
		#endregion

		public event EventHandler ValueChanged;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
	}
}
