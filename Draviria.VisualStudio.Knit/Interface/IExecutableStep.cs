using System;
using System.Collections.Generic;
using System.Xml;

namespace Draviria.VisualStudio.Knit.Interface
{
  /// <summary> A step that the knitting machine runs over the skein. </summary>
  public interface IExecutableStep
  {
    /// <summary> Runs the step and returns its disposition: "continue", "finish", "fail" or the name of the next step. </summary>
    string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string, string> parameters);
  }
}
