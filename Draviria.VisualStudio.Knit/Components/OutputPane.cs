/*
 * Adapts an EnvDTE output window pane to IOutputPane. Every write goes through the pane's
 * OutputString; WriteLine appends Environment.NewLine, and the format overload runs string.Format
 * before writing.
 */
using System;
using EnvDTE;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Components
{
  /// <summary>
  /// IOutputPane over a pane of the host's output window.
  /// </summary>
  class OutputPane : IOutputPane
  {
    private OutputWindowPane m_pane;

    public OutputPane(OutputWindowPane pane)
    {
      m_pane = pane;
    }

    #region IOutputPane Members

    public void Write(string text)
    {
      m_pane.OutputString(text);
    }

    public void WriteLine(string text)
    {
      m_pane.OutputString(text + Environment.NewLine);
    }

    public void WriteLine(string format, params object[] args)
    {
      WriteLine(string.Format(format, args));
    }

    #endregion
  }
}
