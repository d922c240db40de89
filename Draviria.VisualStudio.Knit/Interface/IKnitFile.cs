using System;

namespace Draviria.VisualStudio.Knit.Interface
{
  /// <summary> A file that a step writes into the solution. </summary>
  public interface IKnitFile : IDisposable
  {
    bool Valid { get; }
    string Path { get; }
    void Append(string content);
    void Save();
  }
}
