/*
 * Describes a language whose CodeDomProvider is created on demand from the provider attribute's
 * text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

using Draviria.VisualStudio.Knit.Components;
using Draviria.VisualStudio.Knit.Interface;

namespace Draviria.VisualStudio.Knit.Pattern
{
  [Serializable()]
  public class LanguageDefinition : DefinitionItemWithProperties
  {
    private string m_provider;

    [XmlAttribute("provider")]
    public string Provider
    {
      get { return m_provider; }
      set { m_provider = value; }
    }

    internal CodeDomProvider CreateProviderInstance(IKnittingMachine knittingMachine)
    {
      try
      {
        // Any failure to create the provider is reported through the knitting machine with the
        // language's label, and null is returned, so callers must check for null rather than catch
        // an exception.
        return ActivationHelper.CreateInstance<CodeDomProvider>(m_provider);
      }
      catch (Exception ex)
      {
        knittingMachine.HandleException(
          string.Format("Error loading CodeDomProvider for language \"{0}\".", Label), ex
        );

        return null;
      }
    }
  }
}
