/*
 * Declares the services the knitting machine gives to a pattern's steps. These cover host and
 * resource access, output panes, macro expansion, file output, recording outputs in the skein,
 * statistics, language providers, XPath queries over the skein and assembly resolution from load
 * paths.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Draviria.VisualStudio.Knit.Interface
{
  /// <summary> The services that the knitting machine offers its steps. </summary>
  public interface IKnittingMachine
  {
    object GetApplicationObject();
    Stream GetResourceStream(string resourceName);
    string GetResourceString(string resourceName);
    ICollection<IPatternDefinition> Patterns { get; }
    void HandleException(string message, Exception exception);
    /// <summary>
    /// When create is true, a missing pane is added; otherwise the result is null.
    /// </summary>
    IOutputPane FindOutputPane(string paneName, bool create);
    IOutputPane DefaultOutputPane { get; }
    string ExpandMacros(string source);
    IKnitFile OpenFile(string template, string fileName, FileMode fileMode);
    /// <summary>
    /// Repeating the same step and output name replaces the earlier value.
    /// </summary>
    void AddOutputToSkein(string stepName, string outputName, string outputValue);
    IStat FindStat(StatScopes scope, string statName);
    IStat CreateStat(StatScopes scope, string statName, string format);
    CodeDomProvider GetLanguageProvider(string language);
    /// <summary>
    /// Evaluates the expression against the current skein.
    /// </summary>
    object XPath(string expression);
    Assembly ResolveAssembly(string assemblyFileName);
  }
}
