/*
 * Runs the Knit dialog against a KnittingMachine. Initialize fills the pattern list and the check
 * boxes from the machine's Options. Each change of selection rebuilds the option rows through
 * showOptions, and that includes the preselection Initialize makes. Each row's ValueChanged
 * re-runs validateInput, which enables or disables OK. On OK, btnOK_Click writes the rows' values
 * and the settings back into the same Options object and closes with DialogResult.OK. Initialize
 * has to be called before the dialog is shown, since building the rows reads m_knittingMachine.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Draviria.VisualStudio.Knit.Interface;
using Draviria.VisualStudio.Knit.Pattern;
using Draviria.VisualStudio.Knit.Components;

namespace Draviria.VisualStudio.Knit
{
  /// <summary>
  /// The Knit dialog: the pattern to knit with, its options and the solution's settings.
  /// </summary>
  public class FormOptions : Form
  {
    /// <summary>
    /// Set by Initialize. It supplies the options, the definition's options and each option's
    /// current value.
    /// </summary>
    private KnittingMachine m_knittingMachine;
    /// <summary> Each option shown with its control, the definition's first. </summary>
    private List<KeyValuePair<KnitOption, IOptionControl>> m_optionControls = new List<KeyValuePair<KnitOption, IOptionControl>>();

    public FormOptions()
    {
      InitializeComponent();
    }

    /// <summary> The pattern chosen in the list. </summary>
    public IPatternDefinition SelectedPattern
    {
      // Null when nothing is selected, for example when the machine has no patterns.
      get { return cbxPattern.SelectedItem as IPatternDefinition; }
    }

    /// <summary>
    /// Lists the machine's patterns, preselecting the last one knitted, and shows the settings.
    /// </summary>
    public void Initialize(KnittingMachine knittingMachine)
    {
      // Assigned before any item is added, because selecting an item below raises
      // SelectedIndexChanged, and showOptions reads this field.
      m_knittingMachine = knittingMachine;
      chkAutoSaveFiles.Checked = knittingMachine.Options.AutoSaveFiles;
      chkCreateSkeinFile.Checked = knittingMachine.Options.CreateSkeinFile;

      // This is the label that btnOK_Click saved on the last OK.
      string lastPattern = knittingMachine.Options.Pattern;
      foreach (IPatternDefinition pattern in knittingMachine.Patterns)
      {
        cbxPattern.Items.Add(pattern);
        // Each match reassigns SelectedItem, so if two patterns share the saved label, the later
        // one stays selected.
        if (pattern.Label == lastPattern)
          cbxPattern.SelectedItem = pattern;
      }
      // If no label matched (for example on first use), the first pattern is selected. With an
      // empty list nothing is selected and OK stays disabled.
      if (cbxPattern.SelectedIndex < 0 && cbxPattern.Items.Count > 0)
        cbxPattern.SelectedIndex = 0;
    }

    /// <summary> A row for each option of the definition and of the selected pattern. </summary>
    private void showOptions()
    {
      // The rows are rebuilt from scratch. The list is cleared with the controls so that
      // validation and btnOK_Click only see the new rows.
      tlpOptions.SuspendLayout();
      tlpOptions.Controls.Clear();
      m_optionControls.Clear();
      // Description, Valid and Options come from the concrete class, so an IPatternDefinition of
      // another type gets no option rows.
      PatternDefinition pattern = SelectedPattern as PatternDefinition;
      lblDescription.Text = pattern == null ? string.Empty : pattern.Description;
      if (pattern != null && pattern.Valid)
      {
        // The definition's options come first, then the pattern's. This is the same order
        // KnittingMachine uses when it lists all options.
        addOptions(m_knittingMachine.Definition.Options);
        addOptions(pattern.Options);
      }
      tlpOptions.ResumeLayout();
      // OK is re-evaluated once the rows have changed.
      validateInput();
    }

    private void addOptions(List<KnitOption> options)
    {
      foreach (KnitOption option in options)
      {
        // An option with no control is skipped. It is left out of m_optionControls, so OK stores
        // no value for it.
        IOptionControl optionControl = option.CreateControl(m_knittingMachine);
        if (optionControl == null)
          continue;

        // The control is initialized before Required and Value are set on it.
        optionControl.Initialize(m_knittingMachine);
        optionControl.Required = option.Required;
        // This is the stored value, or the option's default when none is stored.
        optionControl.Value = m_knittingMachine.OptionValue(option);
        // The row equals the number of rows already added, so skipped options leave no gaps. For
        // options A, B (no control) and C, the rows are 0 and 1.
        int row = m_optionControls.Count;
        // A control that shows its own label takes only column 1. Any other control gets a
        // separate Label in column 0 of the same row.
        if (optionControl.SupportsLabeling)
          optionControl.Label = option.Label;
        else
        {
          Label label = new Label();
          label.Text = option.Label;
          label.AutoSize = true;
          label.Anchor = AnchorStyles.Left;
          tlpOptions.Controls.Add(label, 0, row);
        }
        Control control = (Control)optionControl;
        control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        tlpOptions.Controls.Add(control, 1, row);
        // The tooltip goes on whichever inner control the option control names, not necessarily on
        // the control itself.
        toolTip.SetToolTip((Control)optionControl.GetToolTipEnabledControl(), option.Description);
        // Every edit re-runs validation, so OK follows the input as it is typed.
        optionControl.ValueChanged += new EventHandler(optionControl_ValueChanged);
        m_optionControls.Add(new KeyValuePair<KnitOption, IOptionControl>(option, optionControl));
      }
    }

    /// <summary> OK is enabled for a valid pattern whose option controls all hold valid input. </summary>
    private void validateInput()
    {
      PatternDefinition pattern = SelectedPattern as PatternDefinition;
      // Starts out false when no valid pattern is selected.
      bool valid = pattern != null && pattern.Valid;
      foreach (KeyValuePair<KnitOption, IOptionControl> kvp in m_optionControls)
        valid = valid && kvp.Value.ValidateInput();
      btnOK.Enabled = valid;
    }

    #region Event Handlers

    private void cbxPattern_SelectedIndexChanged(object sender, EventArgs e)
    {
      showOptions();
    }

    private void optionControl_ValueChanged(object sender, EventArgs e)
    {
      validateInput();
    }

    /// <summary> Stores the option values, the pattern and the settings in the solution's options. </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
      // Values go into the machine's own Options object, which Knit and OptionValue read
      // afterwards.
      Options options = m_knittingMachine.Options;
      foreach (KeyValuePair<KnitOption, IOptionControl> kvp in m_optionControls)
      {
        // Stored under the option's Name. OptionValue looks the value up by that same name.
        options[kvp.Key.Name] = kvp.Value.Value;
        // Whether the value persists follows the option's Persist flag.
        options.SetPersistent(kvp.Key.Name, kvp.Key.Persist);
      }
      // Saving the label lets Initialize preselect this pattern the next time.
      options.Pattern = SelectedPattern.Label;
      options.AutoSaveFiles = chkAutoSaveFiles.Checked;
      options.CreateSkeinFile = chkCreateSkeinFile.Checked;
      // The caller checks DialogResult.OK. Cancel gets DialogResult.Cancel from btnCancel's
      // designer setting.
      DialogResult = DialogResult.OK;
      Close();
    }

    #endregion

    #region Windows Form Designer generated code

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label lblPattern;
    private System.Windows.Forms.ComboBox cbxPattern;
    private System.Windows.Forms.Label lblDescription;
    private System.Windows.Forms.TableLayoutPanel tlpOptions;
    private System.Windows.Forms.CheckBox chkAutoSaveFiles;
    private System.Windows.Forms.CheckBox chkCreateSkeinFile;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.ToolTip toolTip;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // components owns the ToolTip, so disposing it releases the tooltip as well.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.lblPattern = new System.Windows.Forms.Label();
      this.cbxPattern = new System.Windows.Forms.ComboBox();
      this.lblDescription = new System.Windows.Forms.Label();
      this.tlpOptions = new System.Windows.Forms.TableLayoutPanel();
      this.chkAutoSaveFiles = new System.Windows.Forms.CheckBox();
      this.chkCreateSkeinFile = new System.Windows.Forms.CheckBox();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.SuspendLayout();
      // 
      // lblPattern
      // 
      this.lblPattern.AutoSize = true;
      this.lblPattern.Location = new System.Drawing.Point(12, 15);
      this.lblPattern.Name = "lblPattern";
      this.lblPattern.Size = new System.Drawing.Size(56, 17);
      this.lblPattern.TabIndex = 0;
      this.lblPattern.Text = "Pattern:";
      // 
      // cbxPattern
      // 
      this.cbxPattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
      this.cbxPattern.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbxPattern.Location = new System.Drawing.Point(90, 12);
      this.cbxPattern.Name = "cbxPattern";
      this.cbxPattern.Size = new System.Drawing.Size(380, 24);
      this.cbxPattern.TabIndex = 1;
      this.cbxPattern.SelectedIndexChanged += new System.EventHandler(this.cbxPattern_SelectedIndexChanged);
      // 
      // lblDescription
      // 
      this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lblDescription.Location = new System.Drawing.Point(12, 45);
      this.lblDescription.Name = "lblDescription";
      this.lblDescription.Size = new System.Drawing.Size(458, 40);
      this.lblDescription.TabIndex = 2;
      // 
      // tlpOptions
      // 
      this.tlpOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
        | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right)));
      this.tlpOptions.AutoScroll = true;
      this.tlpOptions.ColumnCount = 2;
      this.tlpOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
      this.tlpOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tlpOptions.Location = new System.Drawing.Point(12, 90);
      this.tlpOptions.Name = "tlpOptions";
      this.tlpOptions.Size = new System.Drawing.Size(458, 180);
      this.tlpOptions.TabIndex = 3;
      // 
      // chkAutoSaveFiles
      // 
      this.chkAutoSaveFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.chkAutoSaveFiles.AutoSize = true;
      this.chkAutoSaveFiles.Location = new System.Drawing.Point(12, 280);
      this.chkAutoSaveFiles.Name = "chkAutoSaveFiles";
      this.chkAutoSaveFiles.Size = new System.Drawing.Size(180, 21);
      this.chkAutoSaveFiles.TabIndex = 4;
      this.chkAutoSaveFiles.Text = "Save generated files";
      this.chkAutoSaveFiles.UseVisualStyleBackColor = true;
      // 
      // chkCreateSkeinFile
      // 
      this.chkCreateSkeinFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.chkCreateSkeinFile.AutoSize = true;
      this.chkCreateSkeinFile.Location = new System.Drawing.Point(12, 305);
      this.chkCreateSkeinFile.Name = "chkCreateSkeinFile";
      this.chkCreateSkeinFile.Size = new System.Drawing.Size(180, 21);
      this.chkCreateSkeinFile.TabIndex = 5;
      this.chkCreateSkeinFile.Text = "Create skein file";
      this.chkCreateSkeinFile.UseVisualStyleBackColor = true;
      // 
      // btnOK
      // 
      this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnOK.Enabled = false;
      this.btnOK.Location = new System.Drawing.Point(314, 335);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 25);
      this.btnOK.TabIndex = 6;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(395, 335);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 25);
      this.btnCancel.TabIndex = 7;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // FormOptions
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(482, 372);
      this.Controls.Add(this.lblPattern);
      this.Controls.Add(this.cbxPattern);
      this.Controls.Add(this.lblDescription);
      this.Controls.Add(this.tlpOptions);
      this.Controls.Add(this.chkAutoSaveFiles);
      this.Controls.Add(this.chkCreateSkeinFile);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.btnCancel);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(400, 300);
      this.Name = "FormOptions";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Knit";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
