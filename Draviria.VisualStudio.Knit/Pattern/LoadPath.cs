using System;
using System.Xml.Serialization;

namespace Draviria.VisualStudio.Knit.Pattern
{
	/// <summary>
	///   <para>
	///     An assembly load path entry that identifies a directory that should be
	///     searched when attempting to load an assembly for type library support.
	///   </para>
	/// </summary>
  [Serializable()]
  public class LoadPath
  {
    /// <summary>
    /// Directory to search. It is taken exactly as written in the pattern XML.
    /// </summary>
    private string m_path;

    [XmlAttribute("path")]
    public string Path
    {
      get { return m_path; }
      set { m_path = value; }
    }
  }
}
