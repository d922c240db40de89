// A stand-in for Visual Studio: the solution, read from its .sln file, and its projects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using EnvDTE80;

namespace EnvDTE
{
  /// <summary> The open solution: each project of the .sln and one Miscellaneous Files project. </summary>
  public class Solution
  {
    /// <summary>
    /// Reads the .sln lines and each project file as plain text and XML, without MSBuild
    /// evaluation, to build the projects, their items and their properties.
    /// </summary>
    private static readonly Regex s_project = new Regex("^Project\\(\"(\\{[^}]+\\})\"\\)\\s*=\\s*\"([^\"]*)\",\\s*\"([^\"]*)\"");
    private DTE2 m_dte;

    internal Solution(DTE2 dte)
    {
      m_dte = dte;
      Globals = new Globals();
      Projects = new Projects();
    }

    public bool IsOpen { get; private set; }
    public string FullName { get; private set; }
    public Globals Globals { get; private set; }
    public Projects Projects { get; private set; }
    internal Project Miscellaneous { get; private set; }

    /// <summary> Opens the solution; a solution folder's items are those of its SolutionItems section. </summary>
    public void Open(string fileName)
    {
      FullName = Path.GetFullPath(fileName);
      string folder = Path.GetDirectoryName(FullName);
      Project project = null;
      bool solutionItems = false;
      foreach (string line in File.ReadAllLines(FullName))
      {
        Match match = s_project.Match(line);
        if (match.Success)
        {
          project = new Project(m_dte, folder, match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value);
          Projects.Add(project);
        }
        else if (line.Trim().StartsWith("ProjectSection(SolutionItems)"))
          solutionItems = true;
        else if (line.Trim() == "EndProjectSection")
          solutionItems = false;
        else if (solutionItems && line.Contains("="))
          project.ProjectItems.Add(new ProjectItem(m_dte, Path.Combine(folder, Project.LocalPath(line.Split('=')[0].Trim())), Constants.vsProjectItemKindPhysicalFile, new ProjectItems()));
      }
      Miscellaneous = new Project(m_dte, folder, Constants.vsProjectKindMisc, "Miscellaneous Files", "<MiscFiles>");
      Projects.Add(Miscellaneous);
      IsOpen = true;
    }
  }

  public class Projects : List<Project>
  {
  }

  /// <summary> A project of the solution; its items are the folders and files under its folder. </summary>
  public class Project
  {
    internal Project(DTE2 dte, string solutionFolder, string kind, string name, string uniqueName)
    {
      Kind = kind;
      Name = name;
      UniqueName = uniqueName;
      FullName = string.Empty;
      ProjectItems = new ProjectItems();
      if (kind == Constants.vsProjectKindSolutionItems || kind == Constants.vsProjectKindMisc)
        return;

      FullName = Path.Combine(solutionFolder, LocalPath(uniqueName));
      XmlDocument projectFile = new XmlDocument();
      projectFile.Load(FullName);
      string folder = Path.GetDirectoryName(FullName) + Path.DirectorySeparatorChar;
      string assemblyName = read(projectFile, "AssemblyName") ?? Path.GetFileNameWithoutExtension(FullName);
      string outputType = read(projectFile, "OutputType") ?? "Library";
      Properties = new Properties();
      Properties.Add("AssemblyName", assemblyName);
      Properties.Add("OutputFileName", assemblyName + (outputType.EndsWith("Exe") ? ".exe" : ".dll"));
      Properties.Add("LocalPath", folder);
      // The first OutputPath element is taken whatever its Condition, unlike Visual Studio, which
      // gives the output path of the active configuration.
      string outputPath = read(projectFile, "OutputPath") ?? Path.Combine("bin", "Debug", read(projectFile, "TargetFramework") ?? string.Empty) + Path.DirectorySeparatorChar;
      ConfigurationManager = new ConfigurationManager();
      ConfigurationManager.ActiveConfiguration.Properties.Add("OutputPath", outputPath);
      ProjectItems = ProjectItem.Scan(dte, folder, FullName);
    }

    public string Name { get; private set; }
    public string Kind { get; private set; }
    public string UniqueName { get; private set; }
    public string FullName { get; private set; }
    public Properties Properties { get; private set; }
    public ConfigurationManager ConfigurationManager { get; private set; }
    public ProjectItems ProjectItems { get; private set; }

    internal static string LocalPath(string path)
    {
      return path.Replace('\\', Path.DirectorySeparatorChar);
    }

    private static string read(XmlDocument projectFile, string name)
    {
      XmlNodeList nodes = projectFile.GetElementsByTagName(name);
      return nodes.Count > 0 ? nodes[0].InnerText.Trim() : null;
    }
  }

  public class ConfigurationManager
  {
    public ConfigurationManager()
    {
      ActiveConfiguration = new Configuration();
    }

    public Configuration ActiveConfiguration { get; private set; }
  }

  public class Configuration
  {
    public Configuration()
    {
      Properties = new Properties();
    }

    public Properties Properties { get; private set; }
  }

  /// <summary> Named values; an unknown name throws ArgumentException. </summary>
  public class Properties
  {
    private Dictionary<string, Property> m_properties = new Dictionary<string, Property>();

    internal void Add(string name, object value)
    {
      m_properties[name] = new Property(value);
    }

    public Property Item(object index)
    {
      Property property;
      if (!m_properties.TryGetValue((string)index, out property))
        throw new ArgumentException(string.Format("Property \"{0}\" is not defined.", index));
      return property;
    }
  }

  public class Property
  {
    internal Property(object value)
    {
      Value = value;
    }

    public object Value { get; private set; }
  }

  /// <summary> The solution's variables, kept while the solution is open. </summary>
  public class Globals
  {
    /// <summary>
    /// Values and persist flags live only in memory, and the .sln's ExtensibilityGlobals section is
    /// never read or written, unlike Visual Studio, which saves persisting variables with the
    /// solution.
    /// </summary>
    private Dictionary<string, object> m_values = new Dictionary<string, object>();
    private Dictionary<string, bool> m_persists = new Dictionary<string, bool>();

    public object get_VariableValue(string name)
    {
      return m_values[name];
    }

    public void set_VariableValue(string name, object value)
    {
      m_values[name] = value;
    }

    public bool get_VariableExists(string name)
    {
      return m_values.ContainsKey(name);
    }

    public bool get_VariablePersists(string name)
    {
      bool persists;
      return m_persists.TryGetValue(name, out persists) && persists;
    }

    public void set_VariablePersists(string name, bool persists)
    {
      m_persists[name] = persists;
    }
  }
}
