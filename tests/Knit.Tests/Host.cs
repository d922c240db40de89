using System;
using System.IO;
using System.Xml;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Draviria.VisualStudio.Knit.Tests
{
  /// <summary>
  /// A solution in a temporary folder, opened in the stand-in host with the add-in loaded as the
  /// host loads it; Run types a Command Window line.
  /// </summary>
  public sealed class Host : IDisposable
  {
    public const string PatternNamespace = "http://midatra.com/namespaces/visualstudio/knit/pattern";
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "knit-" + Guid.NewGuid().ToString("N"));
    public readonly DTE2 Dte = new DTE2();

    private bool m_open;

    public Host(string solution = "", bool open = true)
    {
      Directory.CreateDirectory(Path.Combine(Folder, "Knit", "Patterns"));
      Write("Test.sln", solution);
      m_open = open;
      Connect connect = new Connect();
      Array custom = new object[0];
      connect.OnConnection(Dte, ext_ConnectMode.ext_cm_Startup, new AddIn("Draviria.VisualStudio.Knit.Connect", connect), ref custom);
      connect.OnStartupComplete(ref custom);
    }

    /// <summary> The repository's folder, found above the test's folder. </summary>
    public static string Repository
    {
      get
      {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "Knit.sln")))
          folder = Path.GetDirectoryName(folder);
        return folder;
      }
    }

    public Host Write(string path, string text)
    {
      string file = Path.Combine(Folder, path);
      Directory.CreateDirectory(Path.GetDirectoryName(file));
      File.WriteAllText(file, text);
      return this;
    }

    public Host Pattern(string name, string steps, string head = "")
    {
      return Write("Knit/Patterns/" + name + ".xml",
        "<pattern name=\"" + name + "\" xmlns=\"" + PatternNamespace + "\">" + head + "<steps>" + steps + "</steps></pattern>");
    }

    public string Read(string path)
    {
      return File.ReadAllText(Path.Combine(Folder, path));
    }

    public XmlDocument Skein()
    {
      XmlDocument skein = new XmlDocument();
      skein.Load(Path.Combine(Folder, "skein.xml"));
      return skein;
    }

    /// <summary> Opens the solution, once, when the host was asked to. </summary>
    private void open()
    {
      if (m_open && !Dte.Solution.IsOpen)
        Dte.Solution.Open(Path.Combine(Folder, "Test.sln"));
    }

    /// <summary> A knitting machine over the opened solution. </summary>
    public KnittingMachine Machine()
    {
      open();
      return new KnittingMachine(Dte);
    }

    /// <summary> Runs a Command Window line and returns what the output window printed. </summary>
    public string Run(string line)
    {
      open();
      TextWriter console = Console.Out;
      StringWriter output = new StringWriter();
      Console.SetOut(output);
      try
      {
        int space = line.IndexOf(' ');
        Dte.ExecuteCommand(space < 0 ? line : line.Substring(0, space), space < 0 ? "" : line.Substring(space + 1));
      }
      finally
      {
        Console.SetOut(console);
      }
      return output.ToString();
    }

    public void Dispose()
    {
      Directory.Delete(Folder, true);
    }
  }
}
