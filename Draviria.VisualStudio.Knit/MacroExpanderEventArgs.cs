/*
 * Carries one macro and its expansion to event handlers. The macro is fixed at construction, while
 * a handler can replace the expansion.
 */
using System;

namespace Draviria.VisualStudio.Knit
{
	public class MacroExpanderEventArgs : EventArgs
	{
		private string m_macro;
		private string m_expansion;

		public string Macro {
			get { return m_macro; }
		}
		public string Expansion {
			get { return m_expansion; }
			set { m_expansion = value; }
		}
		public MacroExpanderEventArgs(string macro, string expansion)
		{
			m_macro = macro;
			m_expansion = expansion;
		}
	}
}
