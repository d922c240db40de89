using System;

namespace Draviria.VisualStudio.Knit.Interface
{
  /// <summary> The input control of an option in the Knit dialog. </summary>
  public interface IOptionControl
  {
    void Initialize(IKnittingMachine knittingMachine);
    bool Required { get; set; }
    string Value { get; set; }
    bool SupportsLabeling { get; }
    string Label { get; set; }
    bool ValidateInput();
    object GetToolTipEnabledControl();
    event EventHandler ValueChanged;
  }
}
