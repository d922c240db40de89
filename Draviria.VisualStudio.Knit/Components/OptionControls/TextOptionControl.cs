/*
 * Edits an option as free text: Value reads and writes the single text box. Any text change,
 * including one made through the Value setter, raises ValueChanged through the base class.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Draviria.VisualStudio.Knit.Components.OptionControls
{
	public class TextOptionControl : OptionControlBase
	{
		private System.Windows.Forms.TextBox txtValue;
		private System.ComponentModel.IContainer components = null;

		public TextOptionControl()
			: base()
		{
			InitializeComponent();
		}

		public override string Value {
			get {
				return this.txtValue.Text;
			}
			set {
				this.txtValue.Text = value;
			}
		}

		private void txtValue_TextChanged(object sender, EventArgs e)
		{
			FireValueChanged();
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.txtValue = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// txtValue
			// 
			this.txtValue.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtValue.Location = new System.Drawing.Point(3, 3);
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size(325, 22);
			this.txtValue.TabIndex = 0;
			this.txtValue.TextChanged += new System.EventHandler(this.txtValue_TextChanged);
			// 
			// TextOptionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.txtValue);
			this.Name = "TextOptionControl";
			this.Size = new System.Drawing.Size(331, 30);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
    }
}
