using System;

namespace Draviria.VisualStudio.Knit.Interface
{
  /// <summary> The scopes of the statistics; the names match KConstants.Stats.Scope. </summary>
  public enum StatScopes
  {
    Solution,
    Project,
    Assembly
  }

  /// <summary> A counter kept during a knit. </summary>
  public interface IStat
  {
    StatScopes Scope { get; }
    string Name { get; }
    void Increment();
    void Decrement();
    void Reset();
  }
}
