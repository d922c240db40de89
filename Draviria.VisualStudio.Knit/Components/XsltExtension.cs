using System.IO;
using System.Xml.XPath;

using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Components
{
  /// <summary>
  /// Helper object exposing the knitting machine's file output and skein output calls to XSLT
  /// processing.
  /// </summary>
  public class XsltExtension
  {
    private IKnittingMachine m_knittingMachine;

    // XsltExtension -- constructor
    public XsltExtension(IKnittingMachine knittingMachine)
    {
      m_knittingMachine = knittingMachine;
    }

    // outputFile -- output a file having a known extension
    /// <summary> Output a given XPathNavigator as a file. </summary>
    /// <param name="path">The path to the output file</param>
    /// <param name="navigator">An XML subtree to output as a file</param>
    /// <remarks>
    /// <para>This simplifies the passing of subtrees when outputting to multiple files.</para>
    /// </remarks>
    public void OutputFile(string path, XPathNavigator navigator)
    {
      // The subtree's OuterXml, which includes the node itself and its markup, is written out as
      // the file's text. The FileMode passed here is handed to OpenFile.
      using (IKnitFile file = m_knittingMachine.OpenFile("General\\Text File", path, FileMode.Truncate))
      {
        file.Append(navigator.OuterXml);
      }
    }

    public void AddOutputToSkein(string stepName, string outputName, string outputValue)
    {
      m_knittingMachine.AddOutputToSkein(stepName, outputName, outputValue);
    }
  }
}
