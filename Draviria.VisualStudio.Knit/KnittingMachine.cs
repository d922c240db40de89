/*
 * Drives a knit over the solution open in the host. The constructor loads the knit definition and
 * the pattern files. Knit resets the statistics and builds the skein, an XmlDocument describing
 * the solution's projects, items, built assemblies with their public types, the definition's
 * properties and the options' values. It then runs the pattern's steps, which call back through
 * IKnittingMachine to write files, record outputs in the skein and query it by XPath. The skein
 * and the current pattern exist only once Knit has begun, so AddOutputToSkein and XPath rely on
 * Knit having built the skein first.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using EnvDTE;
using EnvDTE80;

using Draviria.VisualStudio.Knit.Interface;
using Draviria.VisualStudio.Knit.Pattern;
using Draviria.VisualStudio.Knit.Components;
using Elements = Draviria.VisualStudio.Knit.Interface.KConstants.SkeinDocument.Elements;
using Attributes = Draviria.VisualStudio.Knit.Interface.KConstants.SkeinDocument.Attributes;
using Stats = Draviria.VisualStudio.Knit.Interface.KConstants.Stats;

namespace Draviria.VisualStudio.Knit
{
  /// <summary>
  /// Loads the knit definition and the patterns of the open solution, describes the solution as
  /// the skein and runs a pattern's steps over it.
  /// </summary>
  public class KnittingMachine : IKnittingMachine
  {
    #region Constants

    /// <summary>
    /// DefaultOutputPane finds or creates the output pane of this name.
    /// </summary>
    private const string DEFAULT_OUTPUT_PANE = "Knit";
    /// <summary>
    /// GetResourceStream puts this in front of every resource name.
    /// </summary>
    private const string RESOURCE_PREFIX = "Draviria.VisualStudio.Knit.Knit.";
    /// <summary>
    /// Macros are written as "[$name$]". For example, "[$SolutionDir$]out" expands to the solution
    /// folder, a separator and "out".
    /// </summary>
    private const string MACRO_PREFIX = "[$";
    private const string MACRO_SUFFIX = "$]";
    /// <summary>
    /// This macro is not in the dictionary. expander_UnknownMacro answers it with the current time
    /// each time an expansion asks for it.
    /// </summary>
    private const string MACRO_DATE_TIME = "date-time";
    /// <summary>
    /// The dispositions are compared case-sensitively in runSteps; any other string is taken as a
    /// step name.
    /// </summary>
    private const string DISPOSITION_CONTINUE = "continue";
    private const string DISPOSITION_FINISH = "finish";
    private const string DISPOSITION_FAIL = "fail";

    /// <summary> The project properties that the skein reports, where the project has them. </summary>
    private static readonly string[] s_projectProperties = {
      KConstants.Project.OutputFileName, KConstants.Project.AssemblyGuid, KConstants.Project.AssemblyVersion,
      KConstants.Project.AssemblyFileVersion, KConstants.Project.AssemblyName, KConstants.Project.SignAssembly,
      KConstants.Project.LocalPath
    };

    #endregion

    #region Fields

    /// <summary>
    /// The host object, source of the solution, its projects and the output window.
    /// </summary>
    private DTE2 m_applicationObject;
    /// <summary>
    /// Loaded from the solution's folder or from the built-in resource. It supplies the global
    /// options, properties, languages and load paths.
    /// </summary>
    private KnitDefinition m_definition;
    /// <summary>
    /// Kept in file name order, including the invalid placeholders for files that failed to load.
    /// </summary>
    private List<IPatternDefinition> m_patterns = new List<IPatternDefinition>();
    /// <summary>
    /// Backed by the solution's Globals.
    /// </summary>
    private Options m_options;
    /// <summary>
    /// Cleared and redefined by every Knit, then counted up while the skein is built.
    /// </summary>
    private StatManager m_stats = new StatManager();
    /// <summary> The pattern being knitted, null before Knit. </summary>
    private PatternDefinition m_pattern;
    /// <summary>
    /// Rebuilt by every Knit and null before the first one.
    /// </summary>
    private XmlDocument m_skein;

    #endregion

    #region Constructors

    /// <summary>
    /// Loads "Knit\knit.xml" of the solution's folder, else the built-in definition, and every
    /// pattern file of "Knit\Patterns" in file name order. A pattern file that fails to load is
    /// listed as not valid.
    /// </summary>
    public KnittingMachine(DTE2 applicationObject)
    {
      m_applicationObject = applicationObject;
      // Option values are read from and written to the solution's Globals.
      m_options = new Options(applicationObject.Solution.Globals);

      // solutionPath joins the folder and the constant by plain concatenation, not Path.Combine.
      string definitionPath = solutionPath(KConstants.Knit.KnitDefinitionPath);
      using (Stream stream = File.Exists(definitionPath)
        ? File.OpenRead(definitionPath)
        : Assembly.GetExecutingAssembly().GetManifestResourceStream(KConstants.Knit.DefaultKnitDefinitionResourceName))
      {
        // An exception from loading the definition is not caught, so it leaves the constructor,
        // unlike a failure in a pattern file.
        m_definition = KnitDefinition.Load(stream);
      }

      string patternPath = solutionPath(KConstants.Knit.PatternPath);
      if (Directory.Exists(patternPath))
      {
        // Only *.xml files directly in the folder are read; subfolders are not searched.
        string[] files = Directory.GetFiles(patternPath, "*.xml");
        // Sorting makes the list order independent of the order GetFiles returns. For example,
        // "b.xml" and "A.xml" become A.xml, b.xml.
        Array.Sort(files, StringComparer.OrdinalIgnoreCase);
        foreach (string file in files)
        {
          try
          {
            using (Stream stream = File.OpenRead(file))
            {
              m_patterns.Add(PatternDefinition.Load(stream));
            }
          }
          catch (Exception ex)
          {
            // The placeholder keeps the file in the list under its file name. Because it is not
            // valid, the dialog shows no options for it and Knit refuses it.
            m_patterns.Add(new PatternDefinition(Path.GetFileName(file), false));
            HandleException(string.Format("Error loading pattern \"{0}\".", file), ex);
          }
        }
      }
    }

    #endregion

    #region Properties

    public KnitDefinition Definition
    {
      get { return m_definition; }
    }

    public Options Options
    {
      get { return m_options; }
    }

    private string solutionFolder
    {
      get { return Path.GetDirectoryName(m_applicationObject.Solution.FullName); }
    }

    #endregion

    #region Knitting

    /// <summary>
    /// Builds the skein and runs the pattern's steps; true when they finish with success.
    /// </summary>
    public bool Knit(IPatternDefinition pattern)
    {
      // Only the concrete PatternDefinition carries the steps and the Valid flag.
      PatternDefinition definition = pattern as PatternDefinition;
      // Refused before any state changes: the skein, the stats and m_pattern stay as they were.
      if (definition == null || !definition.Valid)
      {
        DefaultOutputPane.WriteLine("No valid pattern to knit: \"{0}\".", pattern);
        return false;
      }

      // Must be set before createSkein, because allOptions and ExpandMacros include this pattern's
      // options.
      m_pattern = definition;
      DefaultOutputPane.WriteLine("Knitting with pattern \"{0}\".", definition.Label);
      // Reset before the skein is built, since building it counts projects, items, assemblies and
      // members.
      defineStats();
      // Assigned once and then kept in the options, so [$SolutionID$] stays the same across knits.
      if (m_options.SolutionID == Guid.Empty)
        m_options.SolutionID = Guid.NewGuid();

      // A new skein each time, so outputs from an earlier knit are gone.
      m_skein = createSkein();
      if (m_options.CreateSkeinFile)
        m_skein.Save(Path.Combine(solutionFolder, KConstants.Knit.SkeinFilename));

      bool result = runSteps(definition.Steps);
      // The statistics summary is printed whether the knit succeeded or failed.
      DefaultOutputPane.WriteLine(m_stats.ToString());
      DefaultOutputPane.WriteLine("Knit {0}.", result ? "succeeded" : "failed");
      return result;
    }

    /// <summary>
    /// Runs the steps in order. "continue" (or null) goes on, "finish" ends with success, "fail"
    /// ends with failure and any other disposition jumps to the step of that name.
    /// </summary>
    private bool runSteps(List<PatternStep> steps)
    {
      int index = 0;
      while (index < steps.Count)
      {
        PatternStep step = steps[index];
        // Each step gets a fresh dictionary, so changes a step makes to its parameters do not
        // reach the next step.
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        // Layered from general to specific. If the definition sets X to 1 and the step sets X to
        // 2, the step sees 2.
        AddProperties(parameters, m_definition.Properties);
        AddProperties(parameters, m_pattern.Properties);
        AddProperties(parameters, step.Properties);

        string disposition;
        try
        {
          // An exception thrown by a step becomes "fail", so one broken step ends the knit with
          // failure instead of leaving Knit.
          disposition = step.Execute(this, m_skein, parameters);
        }
        catch (Exception ex)
        {
          HandleException(string.Format("Error in step \"{0}\".", step.Name), ex);
          disposition = DISPOSITION_FAIL;
        }
        // Recorded before the disposition is acted on, so a finish, fail or jump also shows in the
        // skein. A null disposition is stored as empty text.
        AddOutputToSkein(step.Name, KConstants.Outputs.Disposition, disposition);

        if (disposition == null || disposition == DISPOSITION_CONTINUE)
          index++;
        else if (disposition == DISPOSITION_FINISH)
          return true;
        else if (disposition == DISPOSITION_FAIL)
          return false;
        else
        {
          // Goes to the first step with that name, which may be an earlier one. The loop then
          // repeats steps until one of them returns something else.
          index = steps.FindIndex(delegate(PatternStep s) { return s.Name == disposition; });
          // A name that matches no step ends the knit with failure.
          if (index < 0)
          {
            DefaultOutputPane.WriteLine("Step \"{0}\" goes to \"{1}\", but no step has that name.", step.Name, disposition);
            return false;
          }
        }
      }
      // Running past the last step counts as success.
      return true;
    }

    /// <summary>
    /// Sets each property's value under its name; a later property of the same name wins.
    /// </summary>
    public static void AddProperties(IDictionary<string, string> parameters, List<KnitProperty> properties)
    {
      // A later property of the same name overwrites the earlier one; a null Value is stored as
      // null.
      foreach (KnitProperty property in properties)
        parameters[property.Name] = property.Value;
    }

    private void defineStats()
    {
      // Every stat starts at zero with no format in the scope named by Stats.Scope.
      m_stats.ClearAll();
      foreach (string name in new string[] { Stats.TotalOfProjects, Stats.TotalFilesProcessed, Stats.TotalFoldersProcessed,
        Stats.TotalFilesCreated, Stats.TotalFilesUpdated, Stats.TotalAssembliesProcessed })
        m_stats.Define(Stats.Scope.Solution, name, null, 0);
      foreach (string name in new string[] { Stats.NumberOfFiles, Stats.NumberOfFolders })
        m_stats.Define(Stats.Scope.Project, name, null, 0);
      foreach (string name in new string[] { Stats.NumberOfTypesProcessed, Stats.NumberOfPropertiesProcessed, Stats.NumberOfMethodsProcessed })
        m_stats.Define(Stats.Scope.Assembly, name, null, 0);
    }

    /// <summary> The definition's options, then the pattern's. </summary>
    private List<KnitOption> allOptions()
    {
      // Copied so that AddRange does not grow the definition's own list.
      List<KnitOption> options = new List<KnitOption>(m_definition.Options);
      // Before the first Knit, only the definition's options are listed.
      if (m_pattern != null)
        options.AddRange(m_pattern.Options);
      return options;
    }

    /// <summary> The option's stored value, else its default value. </summary>
    public string OptionValue(KnitOption option)
    {
      // Only null falls back to the default. A stored empty string is kept as the value.
      return m_options[option.Name] ?? option.DefaultValue;
    }

    /// <summary>
    /// Turns a path of KConstants, written with backslashes, into a path of this file system.
    /// </summary>
    private static string localPath(string path)
    {
      // For example, "Knit\Patterns" becomes "Knit/Patterns" where the separator is '/'. Paths are
      // unchanged on Windows.
      return path.Replace('\\', Path.DirectorySeparatorChar);
    }

    private string solutionPath(string knitPath)
    {
      return solutionFolder + localPath(knitPath);
    }

    #endregion

    #region Skein

    private XmlDocument createSkein()
    {
      XmlDocument skein = new XmlDocument();
      // The root's children are appended in a fixed order: solution, global, options, then
      // outputs.
      XmlElement root = (XmlElement)skein.AppendChild(skein.CreateElement(Elements.Skein));
      Solution solution = m_applicationObject.Solution;
      // The solution element's name is the file name without its extension; the full path goes in
      // the path attribute.
      XmlElement solutionElement = appendElement(root, Elements.Solution,
        Attributes.Name, Path.GetFileNameWithoutExtension(solution.FullName), Attributes.Path, solution.FullName);
      // Each project of the solution. addProject recurses into its items and its built assembly.
      foreach (Project project in solution.Projects)
        addProject(solutionElement, project);

      XmlElement global = appendElement(root, Elements.Global);
      foreach (KnitProperty property in m_definition.Properties)
        appendElement(global, Elements.Property, Attributes.Name, property.Name).InnerText = property.Value ?? string.Empty;

      XmlElement options = appendElement(root, Elements.Options);
      foreach (KnitOption option in allOptions())
        appendElement(options, Elements.Option, Attributes.Name, option.Name).InnerText = OptionValue(option) ?? string.Empty;

      // Left empty for AddOutputToSkein to fill.
      appendElement(root, Elements.Outputs);
      return skein;
    }

    /// <summary> Appends an element with the given attribute name and value pairs. </summary>
    private static XmlElement appendElement(XmlElement parent, string name, params string[] attributes)
    {
      XmlElement element = parent.OwnerDocument.CreateElement(name);
      // The attributes come as name, value pairs at even and odd positions; every call here passes
      // an even count. A null value becomes an empty attribute.
      for (int i = 0; i < attributes.Length; i += 2)
        element.SetAttribute(attributes[i], attributes[i + 1] ?? string.Empty);
      parent.AppendChild(element);
      return element;
    }

    /// <summary> The child element with the attribute of that value, appended when there is none. </summary>
    private static XmlElement findOrAppendElement(XmlElement parent, string name, string attribute, string value)
    {
      // Only the direct children are scanned, and the first match wins.
      foreach (XmlNode node in parent.ChildNodes)
      {
        XmlElement element = node as XmlElement;
        if (element != null && element.Name == name && element.GetAttribute(attribute) == value)
          return element;
      }
      // If there is no match, a new element is appended carrying just that one attribute.
      return appendElement(parent, name, attribute, value);
    }

    /// <summary> Adds the property's value under its name, where the project has it. </summary>
    private static void addPropertyValue(Dictionary<string, string> values, Properties properties, string name)
    {
      try
      {
        // A property the project lacks surfaces as the ArgumentException caught below; any other
        // exception propagates. A null value becomes an empty string through Convert.ToString.
        values[name] = Convert.ToString(properties.Item(name).Value);
      }
      catch (ArgumentException)
      {
        // the project has no such property
      }
    }

    private void addProject(XmlElement parent, Project project)
    {
      m_stats.Increment(Stats.Scope.Solution, Stats.TotalOfProjects);
      // A project with no FullName gets an empty path attribute.
      XmlElement projectElement = appendElement(parent, Elements.Project,
        Attributes.Name, project.Name, Attributes.Kind, project.Kind, Attributes.UniqueName, project.UniqueName,
        Attributes.FullName, project.FullName,
        Attributes.Path, string.IsNullOrEmpty(project.FullName) ? null : Path.GetDirectoryName(project.FullName));

      Dictionary<string, string> values = new Dictionary<string, string>();
      // Some projects have no Properties or no ConfigurationManager, so each is checked before it
      // is read.
      if (project.Properties != null)
      {
        foreach (string name in s_projectProperties)
          addPropertyValue(values, project.Properties, name);
      }
      if (project.ConfigurationManager != null)
        addPropertyValue(values, project.ConfigurationManager.ActiveConfiguration.Properties, KConstants.Configuration.OutputPath);
      XmlElement properties = appendElement(projectElement, Elements.Properties);
      foreach (KeyValuePair<string, string> kvp in values)
        appendElement(properties, Elements.Property, Attributes.Name, kvp.Key).InnerText = kvp.Value;

      addItems(projectElement, project.ProjectItems);

      string outputPath, folder, fileName;
      // The assembly is added only when all three values were found.
      if (values.TryGetValue(KConstants.Configuration.OutputPath, out outputPath)
        && values.TryGetValue(KConstants.Project.LocalPath, out folder)
        && values.TryGetValue(KConstants.Project.OutputFileName, out fileName))
      {
        // For example, LocalPath "C:\Src\App\", OutputPath "bin\Debug\" and OutputFileName
        // "App.dll" give "C:\Src\App\bin\Debug\App.dll".
        string assemblyPath = Path.Combine(Path.Combine(localPath(folder), localPath(outputPath)), fileName);
        // An output that has not been built is reported and skipped; the knit goes on.
        if (File.Exists(assemblyPath))
          addAssembly(projectElement, assemblyPath);
        else
          DefaultOutputPane.WriteLine("The output of project \"{0}\" is left out of the skein: \"{1}\" is not built.", project.Name, assemblyPath);
      }
    }

    private void addItems(XmlElement parent, ProjectItems items)
    {
      // Null ProjectItems ends the recursion.
      if (items == null)
        return;
      foreach (ProjectItem item in items)
      {
        // Only physical folders become folder elements; every other kind of item is written as a
        // file.
        bool folder = item.Kind == Constants.vsProjectItemKindPhysicalFolder;
        XmlElement element = appendElement(parent, folder ? Elements.Folder : Elements.File,
          Attributes.Name, item.Name, Attributes.Path, item.FileCount > 0 ? item.get_FileNames(1) : null);
        if (folder)
        {
          m_stats.Increment(Stats.Scope.Project, Stats.NumberOfFolders);
          m_stats.Increment(Stats.Scope.Solution, Stats.TotalFoldersProcessed);
        }
        else
        {
          m_stats.Increment(Stats.Scope.Project, Stats.NumberOfFiles);
          m_stats.Increment(Stats.Scope.Solution, Stats.TotalFilesProcessed);
        }
        // Children are nested under their parent's element. This covers items nested under a file
        // as well as under a folder.
        addItems(element, item.ProjectItems);
      }
    }

    /// <summary> The assembly and its public types; its references resolve through the load paths. </summary>
    private void addAssembly(XmlElement parent, string path)
    {
      // The handler is attached only while this assembly is loaded and scanned, so its references
      // resolve through the definition's load paths. The finally block detaches it even on
      // failure.
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
      try
      {
        Assembly assembly = Assembly.LoadFrom(path);
        AssemblyName name = assembly.GetName();
        byte[] token = name.GetPublicKeyToken();
        XmlElement assemblyElement = appendElement(parent, Elements.Assembly,
          Attributes.Name, name.Name, Attributes.FullName, name.FullName, Attributes.Version, name.Version.ToString(),
          Attributes.Culture, name.CultureInfo.Name,
          Attributes.PublicKeyToken, token == null ? null : BitConverter.ToString(token).Replace("-", string.Empty).ToLowerInvariant(),
          Attributes.Location, assembly.Location);
        m_stats.Increment(Stats.Scope.Solution, Stats.TotalAssembliesProcessed);
        // Only the types visible outside the assembly are described.
        foreach (Type type in assembly.GetExportedTypes())
          addType(assemblyElement, type);
      }
      finally
      {
        // A new delegate to the same method on the same instance compares equal, so this removes
        // the handler added above.
        AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
      }
    }

    private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
      return ResolveAssembly(new AssemblyName(args.Name).Name + ".dll");
    }

    /// <summary> The type with its attributes, its declared public properties and its declared public methods but accessors. </summary>
    private void addType(XmlElement parent, Type type)
    {
      // DeclaredOnly leaves out inherited members; both instance and static members are included.
      const BindingFlags declared = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
      m_stats.Increment(Stats.Scope.Assembly, Stats.NumberOfTypesProcessed);
      XmlElement typeElement = appendElement(parent, Elements.Type,
        Attributes.Name, type.Name, Attributes.FullName, type.FullName, Attributes.Namespace, type.Namespace,
        Attributes.BaseType, Convert.ToString(type.BaseType));
      addAttributes(typeElement, type);

      foreach (PropertyInfo property in type.GetProperties(declared))
      {
        m_stats.Increment(Stats.Scope.Assembly, Stats.NumberOfPropertiesProcessed);
        addAttributes(appendElement(typeElement, Elements.MemberProperty,
          Attributes.Name, property.Name, Attributes.PropertyType, property.PropertyType.ToString()), property);
      }

      foreach (MethodInfo method in type.GetMethods(declared))
      {
        // Special names cover property and event accessors as well as operator methods, and all of
        // them are skipped.
        if (method.IsSpecialName)
          continue;
        m_stats.Increment(Stats.Scope.Assembly, Stats.NumberOfMethodsProcessed);
        XmlElement methodElement = appendElement(typeElement, Elements.MemberMethod,
          Attributes.Name, method.Name, Attributes.ReturnType, method.ReturnType.ToString());
        addAttributes(methodElement, method);
        XmlElement parameters = appendElement(methodElement, Elements.Parameters);
        foreach (ParameterInfo parameter in method.GetParameters())
        {
          // The flags are written as XmlConvert's "true" or "false". A parameter with no default
          // has DBNull as its DefaultValue, which Convert.ToString turns into empty text.
          appendElement(parameters, Elements.Parameter,
            Attributes.Name, parameter.Name, Attributes.Type, parameter.ParameterType.ToString(),
            Attributes.In, XmlConvert.ToString(parameter.IsIn), Attributes.Out, XmlConvert.ToString(parameter.IsOut),
            Attributes.Lcid, XmlConvert.ToString(parameter.IsLcid), Attributes.Optional, XmlConvert.ToString(parameter.IsOptional),
            Attributes.DefaultValue, Convert.ToString(parameter.DefaultValue));
        }
      }
    }

    /// <summary> Each custom attribute of the member with the values of its public properties. </summary>
    private static void addAttributes(XmlElement parent, MemberInfo member)
    {
      // false restricts this to attributes applied to the member itself. Each attribute is
      // instantiated so that its public properties can be read.
      foreach (object attribute in member.GetCustomAttributes(false))
      {
        XmlElement attributeElement = appendElement(parent, Elements.Attribute, Attributes.Type, attribute.GetType().FullName);
        foreach (PropertyInfo property in attribute.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
          appendElement(attributeElement, Elements.Property, Attributes.Name, property.Name).InnerText = Convert.ToString(property.GetValue(attribute, null));
      }
    }

    #endregion

    #region IKnittingMachine Implementation

    public object GetApplicationObject()
    {
      return m_applicationObject;
    }

    /// <summary> The add-in's manifest resource "Draviria.VisualStudio.Knit.Knit." + name, or null. </summary>
    public Stream GetResourceStream(string resourceName)
    {
      // Null when the assembly has no resource of that name.
      return Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE_PREFIX + resourceName);
    }

    public string GetResourceString(string resourceName)
    {
      Stream stream = GetResourceStream(resourceName);
      if (stream == null)
        return null;
      // Disposing the reader also closes the resource stream.
      using (StreamReader reader = new StreamReader(stream))
      {
        return reader.ReadToEnd();
      }
    }

    public ICollection<IPatternDefinition> Patterns
    {
      get { return m_patterns; }
    }

    /// <summary> Writes the message and the messages of the exception and its inner exceptions. </summary>
    public void HandleException(string message, Exception exception)
    {
      // DefaultOutputPane creates the "Knit" pane if it is missing, so this can always write.
      IOutputPane pane = DefaultOutputPane;
      pane.WriteLine(message);
      // The messages are written from the outermost exception inward.
      for (Exception ex = exception; ex != null; ex = ex.InnerException)
        pane.WriteLine(ex.Message);
    }

    public IOutputPane FindOutputPane(string paneName, bool create)
    {
      // The panes are searched by exact name. Each call wraps the pane in a new OutputPane.
      OutputWindowPanes panes = m_applicationObject.ToolWindows.OutputWindow.OutputWindowPanes;
      foreach (OutputWindowPane pane in panes)
      {
        if (pane.Name == paneName)
          return new OutputPane(pane);
      }
      return create ? new OutputPane(panes.Add(paneName)) : null;
    }

    public IOutputPane DefaultOutputPane
    {
      // Never null, since it passes create as true.
      get { return FindOutputPane(DEFAULT_OUTPUT_PANE, true); }
    }

    /// <summary>
    /// Expands [$name$] macros: SolutionFileName, SolutionDir, SolutionID, the options and
    /// date-time. An unknown macro stays as written.
    /// </summary>
    public string ExpandMacros(string source)
    {
      Dictionary<string, string> macros = new Dictionary<string, string>();
      macros["SolutionFileName"] = Path.GetFileName(m_applicationObject.Solution.FullName);
      // A trailing separator is added, so "[$SolutionDir$]file" needs no separator of its own.
      macros["SolutionDir"] = solutionFolder + Path.DirectorySeparatorChar;
      macros["SolutionID"] = m_options.SolutionID.ToString();
      // Option values are added after the fixed macros, so an option named like one of them
      // replaces it.
      foreach (KnitOption option in allOptions())
        macros[option.Name] = OptionValue(option);

      MacroExpander expander = new MacroExpander(macros);
      expander.MacroPrefix = MACRO_PREFIX;
      expander.MacroSuffix = MACRO_SUFFIX;
      expander.UnknownMacro += new EventHandler<MacroExpanderEventArgs>(expander_UnknownMacro);
      return expander.Expand(source);
    }

    private void expander_UnknownMacro(object sender, MacroExpanderEventArgs e)
    {
      if (e.Macro == MACRO_DATE_TIME)
        e.Expansion = DateTime.Now.ToString();
    }

    public IKnitFile OpenFile(string template, string fileName, FileMode fileMode)
    {
      // The file gets the shared stats and the AutoSaveFiles setting in force when it is opened.
      return new KnitFile(m_applicationObject, m_stats, template, fileName, fileMode, m_options.AutoSaveFiles);
    }

    /// <summary> Sets the output under /skein/outputs/step-outputs[@from-step]/output[@name]. </summary>
    public void AddOutputToSkein(string stepName, string outputName, string outputValue)
    {
      // Reads the outputs element that createSkein appended, so Knit must have built the skein
      // first.
      XmlElement outputs = (XmlElement)m_skein.DocumentElement.SelectSingleNode(Elements.Outputs);
      // One step-output element per step name and one output element per output name. Writing the
      // same pair again replaces the text instead of adding an element.
      XmlElement stepOutputs = findOrAppendElement(outputs, Elements.StepOutput, Attributes.FromStep, stepName);
      findOrAppendElement(stepOutputs, Elements.Output, Attributes.Name, outputName).InnerText = outputValue ?? string.Empty;
    }

    /// <summary> The stat of that scope and name, or null when it is not defined. </summary>
    public IStat FindStat(StatScopes scope, string statName)
    {
      try
      {
        // Each call wraps the stored stat in a new StepStat.
        return new StepStat(m_stats[scope.ToString(), statName]);
      }
      catch (ArgumentException)
      {
        return null;
      }
    }

    public IStat CreateStat(StatScopes scope, string statName, string format)
    {
      // The new stat starts at zero in the scope named by the enum value.
      return new StepStat(m_stats.Define(scope.ToString(), statName, format, 0));
    }

    /// <summary> The provider of the definition's language of that name, or null. </summary>
    public CodeDomProvider GetLanguageProvider(string language)
    {
      // The first language with that exact name is used, and each call creates a new provider
      // instance.
      foreach (LanguageDefinition languageDefinition in m_definition.Languages)
      {
        if (languageDefinition.Name == language)
          return languageDefinition.CreateProviderInstance(this);
      }
      return null;
    }

    public object XPath(string expression)
    {
      // Evaluate returns a number, string, boolean or node iterator, depending on the expression.
      return m_skein.CreateNavigator().Evaluate(expression, CreateNamespaceManager(m_skein));
    }

    /// <summary> A namespace manager with the namespaces declared on the skein's document element. </summary>
    public static XmlNamespaceManager CreateNamespaceManager(XmlDocument skein)
    {
      XmlNamespaceManager manager = new XmlNamespaceManager(skein.NameTable);
      foreach (XmlAttribute attribute in skein.DocumentElement.Attributes)
      {
        // Only prefixed declarations are added. A default "xmlns" attribute has an empty prefix,
        // so it is not registered.
        if (attribute.Prefix == "xmlns")
          manager.AddNamespace(attribute.LocalName, attribute.Value);
      }
      return manager;
    }

    /// <summary> Loads the file from the first load path, relative to the solution's folder, that holds it; else null. </summary>
    public Assembly ResolveAssembly(string assemblyFileName)
    {
      foreach (LoadPath loadPath in m_definition.LoadPaths)
      {
        // Load paths are taken relative to the solution folder. A rooted load path makes
        // Path.Combine ignore the folder.
        string path = Path.Combine(Path.Combine(solutionFolder, localPath(loadPath.Path)), assemblyFileName);
        // The first load path that holds the file wins.
        if (File.Exists(path))
          return Assembly.LoadFrom(path);
      }
      return null;
    }

    #endregion
  }
}
