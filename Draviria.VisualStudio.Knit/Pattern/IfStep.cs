/*
 * Evaluates an XPath expression against the skein document and reduces its result to true or
 * false. ProcessDisposition then turns that into the on-true or on-false disposition. Each result
 * kind is also written to the default output pane.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;

using Draviria.VisualStudio.Knit.Interface;
using Draviria.VisualStudio.Knit;

namespace Draviria.VisualStudio.Knit.Pattern
{
  /// <summary> Select alternative steps based on an XPath expression </summary>
  [Serializable()]
  public class IfStep : PatternStep
  {
    private string m_expression;

    public IfStep()
    {
      // empty
    }

    [XmlAttribute("expression")]
    public string Expression
    {
      get { return m_expression; }
      set { m_expression = value; }
    }

    /// <summary>
    /// on-true and on-false only rename OnSuccess and OnFailure; DefaultValue just lets
    /// XmlSerializer omit the attribute when it equals that text.
    /// </summary>
    [XmlAttribute("on-true"), DefaultValue("continue")]
    public string OnTrue
    {
      get { return OnSuccess; }
      set { OnSuccess = value; }
    }

    [XmlAttribute("on-false"), DefaultValue("fail")]
    public string OnFalse
    {
      get { return OnFailure; }
      set { OnFailure = value; }
    }

    public override string Execute(IKnittingMachine knittingMachine, XmlDocument skein, IDictionary<string, string> parameters)
    {
      IOutputPane outputPane = knittingMachine.DefaultOutputPane;

      XPathNavigator navigator = skein.CreateNavigator();
      XPathExpression expression = navigator.Compile(m_expression);
      // The namespace manager lets prefixed names in the expression resolve, and it must be set
      // before Evaluate.
      expression.SetContext(KnittingMachine.CreateNamespaceManager(skein));

      if (expression.ReturnType == XPathResultType.Error)
      {
        outputPane.WriteLine("XPath expression \"{0}\" is invalid.", m_expression);
      }
      else
      {
        object result = navigator.Evaluate(expression);

        switch (expression.ReturnType)
        {
          case XPathResultType.Boolean:
            outputPane.WriteLine("XPath expression resulted in Boolean value: {0}", result);
            return ProcessDisposition((bool) result);
          case XPathResultType.String:
            outputPane.WriteLine("XPath expression resulted in String value: \"{0}\"", result);
            return ProcessDisposition(!string.IsNullOrEmpty(result as string));
          case XPathResultType.Number:
            outputPane.WriteLine("XPath expression resulted in Numeric value: {0}", result);
            // Convert.ToInt64 rounds to the nearest whole number, with halves going to even, so
            // 0.4 and 0.5 count as false while 0.6 counts as true.
            return ProcessDisposition(Convert.ToInt64(result) != 0);
          case XPathResultType.NodeSet:
            XPathNodeIterator iterator = result as XPathNodeIterator;
            outputPane.WriteLine("XPath expression resulted in a Node-Set count: {0}", iterator.Count);
            return ProcessDisposition(iterator.Count > 0);
        }
      }

      // Reached for an expression whose type is Error, and for the Any result type, which no case
      // handles; both count as false.
      return ProcessDisposition(false);
    }
  }
}
