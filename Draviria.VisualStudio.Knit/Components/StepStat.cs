/*
 * Adapts a StatManager.Stat to IStat by forwarding the counter calls, and parses the stat's string
 * scope into StatScopes on each read.
 */
using System;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Components
{
	class StepStat : IStat
	{
		public StepStat(StatManager.Stat stat)
		{
			m_stat = stat;
		}

		#region IStat Members

		public StatScopes Scope
		{
			// Enum.Parse is case-sensitive here and throws if the string names no member.
			get { return (StatScopes)Enum.Parse(typeof(StatScopes), m_stat.Scope); }
		}

		public string Name
		{
			get { return m_stat.Name; }
		}

		public void Increment()
		{
			m_stat.Increment();
		}

		public void Decrement()
		{
			m_stat.Decrement();
		}

		public void Reset()
		{
			m_stat.Reset();
		}

		#endregion

		private StatManager.Stat m_stat;
	}
}
