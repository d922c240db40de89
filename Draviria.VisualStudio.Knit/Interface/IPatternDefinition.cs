using System;
using System.Collections.Generic;

namespace Draviria.VisualStudio.Knit.Interface
{
  /// <summary> A pattern: its label, its steps and its properties. </summary>
  public interface IPatternDefinition
  {
    string Label { get; }
    ICollection<IPatternStep> Steps { get; }
    ICollection<IKnitProperty> Properties { get; }
  }

  /// <summary> One step of a pattern. </summary>
  public interface IPatternStep
  {
  }

  /// <summary> A named value of a definition, pattern or step. </summary>
  public interface IKnitProperty
  {
    string Name { get; }
    string Value { get; }
  }
}
