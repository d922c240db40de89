/*
 * A three-state check box edits an option and maps its state to the option string "true", "false"
 * or null. It raises the base class value-changed notification whenever the state changes,
 * including changes made through the Value setter.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Components.OptionControls
{
    /// <summary>
    /// Summary description for CheckBoxOptionControl.
    /// </summary>
    public class CheckBoxOptionControl : OptionControlBase
    {
		private const string REQUIRED_SUFFIX = "*";

		private CheckBox cbxValue;
		private System.ComponentModel.IContainer components = null;

        public CheckBoxOptionControl()
        {
            InitializeComponent();
        }

		public override void Initialize(IKnittingMachine knittingMachine)
		{
		}

        public override string Value
        {
			get
            {
                // Indeterminate falls through to null, so null stands for no value set.
                switch( cbxValue.CheckState)
                {
					case CheckState.Checked:
						return "true";
					case CheckState.Unchecked:
						return "false";
					case CheckState.Indeterminate:
						break;
				}
				return null;
            }
			set
			{
                if( value == null)
                    cbxValue.CheckState = CheckState.Indeterminate;
				else
				{
					// bool.Parse accepts "true" or "false" in any letter case with surrounding
					// spaces. Anything else, such as "yes" or "", throws and leaves the box
					// indeterminate.
					try
					{
						if (bool.Parse(value))
							cbxValue.CheckState = CheckState.Checked;
						else
							cbxValue.CheckState = CheckState.Unchecked;
					}
					catch
					{
						cbxValue.CheckState = CheckState.Indeterminate;
					}
				}
			}
		}

		public override bool SupportsLabeling
		{
			get { return true; }
		}

		public override string Label
		{
			get { return cbxValue.Text; }
			// When Required is set, the suffix is added to the shown text, so the getter returns
			// the text with the "*" included.
			set { cbxValue.Text = value + (Required ? REQUIRED_SUFFIX : String.Empty); }
		}

		public override object GetToolTipEnabledControl()
		{
			return cbxValue;
		}

		/// <summary>
		/// This fires for every state change, whether from a user click or from setting Value.
		/// </summary>
		private void cbxValue_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.FireValueChanged();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cbxValue = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cbxValue
            // 
            this.cbxValue.AutoSize = true;
            this.cbxValue.Location = new System.Drawing.Point(3, 3);
            this.cbxValue.Name = "cbxValue";
            this.cbxValue.Size = new System.Drawing.Size(18, 17);
            this.cbxValue.TabIndex = 0;
            this.cbxValue.ThreeState = true;
            this.cbxValue.UseVisualStyleBackColor = true;
            this.cbxValue.CheckStateChanged += new System.EventHandler(this.cbxValue_CheckStateChanged);
            // 
            // CheckBoxOptionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbxValue);
            this.Name = "CheckBoxOptionControl";
            this.Size = new System.Drawing.Size(286, 28);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }

}
