/*
 * Checks the skein, the XML description of the solution that a knit writes to skein.xml.
 * solution() writes the project lines of a .sln file. One test points it at the repository's
 * sample web part project and reads its files, properties and reflected assembly types from the
 * skein. Another shows that a project with no built output is left out of the assembly part while
 * the knit goes on. A custom step is compiled at test time into a folder named as a load path, and
 * the sample web part's rendering is checked directly.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Web.UI;
using System.Xml;
using Draviria.VisualStudio.Knit.SampleProject;
using Microsoft.CSharp;
using Xunit;

namespace Draviria.VisualStudio.Knit.Tests
{
  public class SkeinTests
  {
    private static string solution(params string[] projects)
    {
      string text = "";
      // Each project gets the C# project type guid, its file name without extension as its name,
      // and a fresh guid; with no projects the solution text is empty.
      foreach (string project in projects)
        text += "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"" + Path.GetFileNameWithoutExtension(project) + "\", \"" + project + "\", \"{" + Guid.NewGuid() + "}\"\nEndProject\n";
      return text;
    }

    [Fact]
    public void TheSkeinDescribesTheSampleWebPartProjectAndItsBuiltAssembly()
    {
      // Host.Repository walks up to the folder holding Knit.sln; the sample project must already
      // be built for its assembly to appear in the skein.
      string sample = Path.Combine(Host.Repository, "Draviria.VisualStudio.Knit.SampleProject", "Draviria.VisualStudio.Knit.SampleProject.csproj");
      using (Host host = new Host(solution(sample)).Pattern("Skein", "<message text=\"done\"/>"))
      {
        host.Run("knit Skein");
        XmlNode project = host.Skein().SelectSingleNode("/skein/solution/project[@name='Draviria.VisualStudio.Knit.SampleProject']");
        Assert.Equal("Draviria.VisualStudio.Knit.SampleProject.dll", project.SelectSingleNode("properties/property[@name='OutputFileName']").InnerText);
        Assert.NotNull(project.SelectSingleNode("file[@name='TestWebPart.cs']"));
        // Types sit in an assembly node named after the assembly, nested under the project node.
        XmlNode type = project.SelectSingleNode("assembly[@name='Draviria.VisualStudio.Knit.SampleProject']/type[@name='TestWebPart']");
        Assert.Equal("System.Web.UI.WebControls.WebParts.WebPart", type.Attributes["base-type"].Value);
        Assert.Equal("Pre Processing", type.SelectSingleNode("member-property[@name='PreProcessing']"
          + "/attribute[@type='System.Web.UI.WebControls.WebParts.WebDisplayNameAttribute']/property[@name='DisplayName']").InnerText);
        XmlNodeList parameters = type.SelectNodes("member-method[@name='DoSomeStuff']/parameters/parameter");
        Assert.Equal(3, parameters.Count);
        Assert.Equal("a System.Int32 b System.String c System.Boolean", string.Join(" ", new[] {
          parameters[0].Attributes["name"].Value, parameters[0].Attributes["type"].Value, parameters[1].Attributes["name"].Value,
          parameters[1].Attributes["type"].Value, parameters[2].Attributes["name"].Value, parameters[2].Attributes["type"].Value }));
        // Accessors such as get_PreProcessing are not listed as methods; the property appears as
        // member-property instead.
        Assert.Null(type.SelectSingleNode("member-method[@name='get_PreProcessing']"));
      }
    }

    [Fact]
    public void AProjectWhoseOutputIsNotBuiltIsLeftOutAndTheKnitGoesOn()
    {
      // The SDK-style project has a source file but no built dll, so the skein keeps the file and
      // holds no assembly node at all.
      using (Host host = new Host(solution("Lib/Lib.csproj"))
        .Write("Lib/Lib.csproj", "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net48</TargetFramework></PropertyGroup></Project>")
        .Write("Lib/Code.cs", "")
        .Pattern("Skein", "<message text=\"done\"/>"))
      {
        string output = host.Run("knit Skein");
        Assert.Contains("Knit> The output of project \"Lib\" is left out of the skein:", output);
        Assert.Contains("Knit> done", output);
        Assert.NotNull(host.Skein().SelectSingleNode("//project[@name='Lib']/file[@name='Code.cs']"));
        Assert.Null(host.Skein().SelectSingleNode("//assembly"));
      }
    }

    [Fact]
    public void ACustomStepRunsATypeOfAnExtensionAssemblyOnALoadPathWithTheDefinitionsAndTheStepsProperties()
    {
      using (Host host = new Host()
        .Write("Knit/knit.xml", "<knit xmlns=\"http://midatra.com/namespaces/visualstudio/knit\"><load-paths><load-path path=\"Extensions\"/></load-paths>"
          + "<step-definitions><step-definition name=\"show\" type=\"Extension.ShowStep, Extension\">"
          + "<Properties><KnitProperty name=\"first\">definition</KnitProperty><KnitProperty name=\"second\">definition</KnitProperty></Properties></step-definition></step-definitions></knit>")
        .Pattern("Custom", "<step definition=\"show\"><Properties><KnitProperty name=\"second\">step</KnitProperty></Properties></step>"))
      {
        // References the Knit assembly for IExecutableStep and System.Xml for XmlDocument.
        // Extension.dll is written into the Extensions folder that knit.xml lists as a load path,
        // where "Extension.ShowStep, Extension" is resolved.
        CompilerParameters parameters = new CompilerParameters(new[] { typeof(KnittingMachine).Assembly.Location, "System.Xml.dll" },
          Path.Combine(Directory.CreateDirectory(Path.Combine(host.Folder, "Extensions")).FullName, "Extension.dll"));
        CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
          "namespace Extension { public class ShowStep : Draviria.VisualStudio.Knit.Interface.IExecutableStep {"
          + " public string Execute(Draviria.VisualStudio.Knit.Interface.IKnittingMachine m, System.Xml.XmlDocument s, System.Collections.Generic.IDictionary<string, string> p) {"
          + " m.DefaultOutputPane.WriteLine(\"custom {0} {1}\", p[\"first\"], p[\"second\"]); return \"finish\"; } } }");
        Assert.Empty(results.Errors);

        string output = host.Run("knit Custom");
        // first comes only from the definition, while the step's own second overrides the
        // definition's, so step properties win. The returned finish disposition ends the knit as
        // succeeded.
        Assert.Contains("Knit> custom definition step", output);
        Assert.Contains("Knit> Knit succeeded.", output);
      }
    }

    [Fact]
    public void TheSampleWebPartRendersItsProcessingTextEncoded()
    {
      TestWebPart webPart = new TestWebPart();
      // The less-than sign, quotes and ampersand must come out HTML-encoded between the fixed pre-
      // and post-processing labels.
      webPart.PreProcessing = "if (a < b) x = \"&\";";
      StringWriter text = new StringWriter();
      webPart.RenderControl(new HtmlTextWriter(text));
      Assert.Contains("Pre-Processing:", text.ToString());
      Assert.Contains("if (a &lt; b) x = &quot;&amp;&quot;;", text.ToString());
      Assert.Contains("Post-Processing:", text.ToString());
    }
  }
}
