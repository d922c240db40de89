namespace Draviria.VisualStudio.Knit.Components.OptionControls {
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// OptionControl for editing GUIDs.
	/// </summary>
	public class GuidOptionControl : OptionControlBase {
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GuidOptionControl"/> class.
		/// </summary>
		public GuidOptionControl() {
			InitializeComponent();
		}

		#endregion

		#region Base Class Overrides

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public override string Value {
			get { return txtGuid.Text; }
			set { txtGuid.Text = value; }
		}

		/// <summary>
		/// Validates the input.
		/// </summary>
		/// <returns>A true value indicates that the input data is valid.</returns>
		public override bool ValidateInput() {
			try {
				// Empty text is checked first because the Guid constructor rejects it, so a blank
				// field passes only when the option is not Required.
				if (String.IsNullOrEmpty(Value)) {
					return !Required;
				}
				// The constructor throws on any text that is not a GUID in one of its accepted
				// layouts, and the catch turns that into false. The parsed value itself is not
				// kept.
				new Guid(Value);
				return true;
			}
			catch {
				return false;
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Handles the Click event of the btnNewGuid control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void btnNewGuid_Click(object sender, EventArgs e) {
			// ToString gives the hyphenated 36-character form, which ValidateInput accepts.
			txtGuid.Text = Guid.NewGuid().ToString();
			FireValueChanged();
		}
		/// <summary>
		/// Handles the TextChanged event of the txtGuid control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void txtGuid_TextChanged(object sender, EventArgs e) {
			// Listeners are notified on every edit, including partial text that would still fail
			// ValidateInput.
			FireValueChanged();
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.txtGuid = new System.Windows.Forms.TextBox();
			this.btnNewGuid = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtGuid
			// 
			this.txtGuid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtGuid.Location = new System.Drawing.Point(3, 10);
			this.txtGuid.Name = "txtGuid";
			this.txtGuid.Size = new System.Drawing.Size(245, 22);
			this.txtGuid.TabIndex = 1;
			this.txtGuid.TextChanged += new System.EventHandler(this.txtGuid_TextChanged);
			// 
			// btnNewGuid
			// 
			this.btnNewGuid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNewGuid.Location = new System.Drawing.Point(254, 10);
			this.btnNewGuid.Name = "btnNewGuid";
			this.btnNewGuid.Size = new System.Drawing.Size(88, 23);
			this.btnNewGuid.TabIndex = 8;
			this.btnNewGuid.Text = "New GUID";
			this.btnNewGuid.UseVisualStyleBackColor = true;
			this.btnNewGuid.Click += new System.EventHandler(this.btnNewGuid_Click);
			// 
			// GuidOptionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.txtGuid);
			this.Controls.Add(this.btnNewGuid);
			this.MinimumSize = new System.Drawing.Size(300, 40);
			this.Name = "GuidOptionControl";
			this.Size = new System.Drawing.Size(345, 40);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// The components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// The txt guid.
		/// </summary>
		private System.Windows.Forms.TextBox txtGuid;
		/// <summary>
		/// The btn new guid.
		/// </summary>
		private System.Windows.Forms.Button btnNewGuid;

		#endregion

		/// <summary>
		/// Gets the tool tip enabled control.
		/// </summary>
		/// <returns>The Control.</returns>
		public override object GetToolTipEnabledControl() {
			return txtGuid;
		}
	}
}
