using System;

namespace Draviria.VisualStudio.Knit.Interface
{
  /// <summary> A pane of the output window. </summary>
  public interface IOutputPane
  {
    void Write(string text);
    void WriteLine(string text);
    void WriteLine(string format, params object[] args);
  }
}
