/*
 * Runs each kind of pattern step through a full knit command and checks what reaches the output,
 * the solution folder and the solution settings. The steps covered are stitch (an XSLT transform
 * of the skein), script (C# compiled with its usings), if, execute, command and message. The tests
 * also cover dispositions that choose the next step, macro expansion, solution settings and
 * statistics. Each test builds its own Host with knit.xml, pattern and helper files, runs one or
 * two knit lines, and asserts on the Knit> lines printed. Compile, run and jump failures are
 * expected to print an error and end with Knit failed.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using EnvDTE;
using Draviria.VisualStudio.Knit.Components;
using Microsoft.CSharp;
using Xunit;

namespace Draviria.VisualStudio.Knit.Tests
{
  public class StepTests
  {
    /// <summary>
    /// Shared stylesheet opening: text output, with the knit prefix bound to the namespace of the
    /// XSLT extension object that supplies OutputFile.
    /// </summary>
    private const string Xslt = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\""
      + " xmlns:knit=\"http://draviriaconsulting.com/namespaces/visualstudio/knit/xslt-extension\"><xsl:output method=\"text\"/>";

    [Fact]
    public void StitchWritesTheTransformOfTheSkeinIntoTheSolution()
    {
      // greeting is filled from the pattern's KnitProperty as an XSLT parameter, and xsl:message
      // text reaches the output pane.
      using (Host host = new Host()
        .Write("Knit/name.xslt", Xslt + "<xsl:param name=\"greeting\"/><xsl:template match=\"/\"><xsl:message><xsl:value-of select=\"$greeting\"/></xsl:message>"
          + "<xsl:value-of select=\"knit:OutputFile('side.txt', /skein/solution)\"/>Solution<xsl:text> </xsl:text><xsl:value-of select=\"/skein/solution/@name\"/><xsl:text>&#10;</xsl:text></xsl:template></xsl:stylesheet>")
        .Pattern("Stitch", "<stitch uri=\"[$SolutionDir$]Knit/name.xslt\" output-path=\"Out/[$File$].txt\"/>",
          "<Properties><KnitProperty name=\"greeting\">Hi from the pattern</KnitProperty></Properties><options><option name=\"File\" default-value=\"Name\"/></options>"))
      {
        string output = host.Run("knit Stitch");
        Assert.Contains("Knit> Hi from the pattern", output);
        Assert.Contains("Knit> Generated file \"Name.txt\"", output);
        // The exact match shows that knit:OutputFile writes the solution node to side.txt and adds
        // nothing to the main text.
        Assert.Equal("Solution Test\n", host.Read("Name.txt"));
        Assert.StartsWith("<solution name=\"Test\"", host.Read("side.txt"));
      }
    }

    [Fact]
    public void AStitchThatDoesNotCompileIsReportedAndFails()
    {
      using (Host host = new Host()
        .Write("Knit/bad.xslt", Xslt + "<xsl:template match=\"/\"><xsl:bogus/></xsl:template></xsl:stylesheet>")
        .Pattern("Bad", "<stitch uri=\"[$SolutionDir$]Knit/bad.xslt\" output-path=\"x.txt\"/>"))
      {
        // An unknown xsl element must fail the knit before any output file is written.
        string output = host.Run("knit Bad");
        // Mono reports a stylesheet that does not compile as an XsltException.
        Assert.Matches("Knit> Xslt (compile|run time) error in .*'xsl:bogus'", output);
        Assert.Contains("Knit> Knit failed.", output);
        Assert.False(File.Exists(Path.Combine(host.Folder, "x.txt")));
      }
    }

    [Fact]
    public void AScriptIsCompiledWithItsUsingsAndRunsWithTheMachinesServices()
    {
      // knit.xml registers the C# provider by type name and adds Lib as a load path.
      using (Host host = new Host().Write("Knit/knit.xml", "<knit xmlns=\"http://midatra.com/namespaces/visualstudio/knit\">"
        + "<languages><language name=\"C#\" provider=\"Microsoft.CSharp.CSharpCodeProvider, System\"/></languages><load-paths><load-path path=\"Lib\"/></load-paths></knit>"))
      {
        // an assembly that only the load path holds
        string library = Path.Combine(Directory.CreateDirectory(Path.Combine(host.Folder, "Lib")).FullName, "Greeting.dll");
        // Greeting.dll is compiled with no references; the script's using names it by full path,
        // and Words.Hello must then resolve when the script runs.
        Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(new string[0], library),
          "namespace Greeting { public static class Words { public static string Hello() { return \"hello from the load path\"; } } }").Errors);
        // The body sees parameters filled from the pattern's properties, and the machine's
        // DefaultOutputPane, ExpandMacros and XPath. XPath is evaluated against the skein, which
        // is expected to count one project.
        host.Pattern("Script",
          "<script><using><Namespace>System.Text</Namespace><AssemblyName>System.dll</AssemblyName></using>"
          + "<using><Namespace>Greeting</Namespace><AssemblyName>" + library + "</AssemblyName></using>"
          + "<body>StringBuilder text = new StringBuilder(parameters[\"who\"]);"
          + " DefaultOutputPane.WriteLine(text.Append(\" in \").Append(ExpandMacros(\"[$SolutionFileName$]\")).ToString());"
          + " DefaultOutputPane.WriteLine(Words.Hello());"
          + " DefaultOutputPane.WriteLine(\"projects: \" + XPath(\"count(//project)\"));</body></script>",
          "<Properties><KnitProperty name=\"who\">script</KnitProperty></Properties>");

        string output = host.Run("knit Script");
        Assert.Contains("Knit> script in Test.sln", output);
        Assert.Contains("Knit> hello from the load path", output);
        Assert.Contains("Knit> projects: 1", output);
        Assert.Contains("Knit> Knit succeeded.", output);
      }
    }

    [Fact]
    public void AScriptCreatesAFileOnceAndAppendsToItsEnd()
    {
      // Shared start of an OpenFile call with the General\\Text File template and Log.txt; each
      // script completes the FileMode and appends.
      const string open = "using (IKnitFile file = OpenFile(\"General\\\\Text File\", \"Log.txt\", System.IO.FileMode.";
      // create makes the file and append adds to its end. again tries CreateNew on the existing
      // file, which fails the knit without touching the contents, so the file holds exactly first
      // and second.
      using (Host host = new Host().Pattern("Log", "<script name=\"create\"><body>" + open + "CreateNew)) file.Append(\"first\\n\");</body></script>"
        + "<script name=\"append\"><body>" + open + "Append)) file.Append(\"second\\n\");</body></script>"
        + "<script name=\"again\"><body>" + open + "CreateNew)) file.Append(\"lost\");</body></script>"))
      {
        string output = host.Run("knit Log");
        Assert.Equal("first\nsecond\n", host.Read("Log.txt"));
        Assert.Contains("Knit> File already exists", output);
        Assert.Contains("Knit> Knit failed.", output);
      }
    }

    [Fact]
    public void AScriptThatDoesNotCompileListsTheErrorAndFails()
    {
      // CS0103 is the C# compiler's name-not-found error; the failed compile stops the pattern
      // before the message step.
      using (Host host = new Host().Pattern("Broken", "<script><body>return undefinedName;</body></script><message text=\"not reached\"/>"))
      {
        string output = host.Run("knit Broken");
        Assert.Contains("Knit> Error CS0103", output);
        Assert.DoesNotContain("not reached", output);
        Assert.Contains("Knit> Knit failed.", output);
      }
    }

    [Fact]
    public void IfTakesOnTrueOrOnFalseFromTheXPathResult()
    {
      // The first if is false for one project and continues. The second yields the non-empty
      // string "Test", read as true, and finish ends the knit as succeeded before the last
      // message.
      using (Host host = new Host().Pattern("If",
        "<if expression=\"count(//project) &gt; 5\" on-true=\"fail\" on-false=\"continue\"/>"
        + "<if expression=\"string(/skein/solution/@name)\" on-true=\"finish\" on-false=\"fail\"/><message text=\"not reached\"/>"))
      {
        string output = host.Run("knit If");
        Assert.Contains("Knit> XPath expression resulted in Boolean value: False", output);
        Assert.Contains("Knit> XPath expression resulted in String value: \"Test\"", output);
        Assert.DoesNotContain("not reached", output);
        Assert.Contains("Knit> Knit succeeded.", output);
      }
    }

    [Fact]
    public void ExecuteRunsTheProgramWithExpandedArgumentsAndWritesItsOutput()
    {
      // Arguments and directory go through macro expansion, and the run is echoed as ">echo"
      // followed by the expanded arguments.
      using (Host host = new Host().Pattern("Execute", "<execute name=\"echo\" command=\"echo\" arguments=\"made [$SolutionFileName$]\" directory=\"[$SolutionDir$]\"/>"
        + "<execute name=\"many\" command=\"seq\" arguments=\"100000\"/>"))
      {
        // Finding the last line of seq, 100000, requires all of its output to be collected, not
        // just the first buffer's worth.
        string output = host.Run("knit Execute");
        Assert.Contains("Knit> >echo made Test.sln", output);
        Assert.Contains("Knit> made Test.sln\n", output);
        // more output than a pipe holds
        Assert.Contains("Knit> 100000\n", output);
      }
    }

    [Fact]
    public void CommandRunsAnIdeCommandAndAnUnknownOneFails()
    {
      // Outer runs the knit command itself with the Inner option's default as its argument, so one
      // knit starts another.
      using (Host host = new Host()
        .Pattern("Outer", "<command command=\"knit\" arguments=\"[$Inner$]\"/>", "<options><option name=\"Inner\" default-value=\"Inner\"/></options>")
        .Pattern("Inner", "<message text=\"inner ran\"/>")
        .Pattern("Unknown", "<command command=\"Tools.Nothing\"/>"))
      {
        Assert.Contains("Knit> inner ran", host.Run("knit Outer"));
        string output = host.Run("knit Unknown");
        // An unknown IDE command prints both the step's error and the command's own message before
        // the knit fails.
        Assert.Contains("Knit> Error executing command \"Tools.Nothing\"", output);
        Assert.Contains("Knit> Command \"Tools.Nothing\" is not valid.", output);
        Assert.Contains("Knit> Knit failed.", output);
      }
    }

    [Fact]
    public void AMessageWithoutTextFailsTheStep()
    {
      // The message step has a name but no text, so the error names the step.
      using (Host host = new Host().Pattern("Empty", "<message name=\"empty\"/>"))
      {
        string output = host.Run("knit Empty");
        Assert.Contains("Knit> Error in step \"empty\".", output);
        Assert.Contains("Knit> no message to display", output);
        Assert.Contains("Knit> Knit failed.", output);
      }
    }

    [Fact]
    public void StepsFollowTheirDispositionsAndRecordThemInTheSkein()
    {
      // jump returns the disposition check, which names the next step, so the skipped message is
      // passed over. The skein records jump's disposition under outputs, and the if reads it and
      // goes to last through on-true.
      using (Host host = new Host().Pattern("Flow",
        "<script name=\"jump\"><body>return \"check\";</body></script><message text=\"skipped\"/>"
        + "<if name=\"check\" expression=\"/skein/outputs/step-outputs[@from-step='jump']/output[@name='disposition'] = 'check'\" on-true=\"last\"/>"
        + "<message name=\"last\" text=\"last\"/>"))
      {
        string output = host.Run("knit Flow");
        Assert.DoesNotContain("skipped", output);
        Assert.Contains("Knit> XPath expression resulted in Boolean value: True", output);
        Assert.Contains("Knit> last", output);
        Assert.Contains("Knit> Knit succeeded.", output);
      }
    }

    [Fact]
    public void AJumpToAStepThatDoesNotExistIsReportedAndFails()
    {
      // on-success names a step the pattern does not have, and the report gives both names.
      using (Host host = new Host().Pattern("Lost", "<message name=\"one\" text=\"one\" on-success=\"nowhere\"/>"))
      {
        string output = host.Run("knit Lost");
        Assert.Contains("Knit> Step \"one\" goes to \"nowhere\", but no step has that name.", output);
        Assert.Contains("Knit> Knit failed.", output);
      }
    }

    [Fact]
    public void MacrosExpandSolutionValuesOptionsAndTheDateTimeAndLeaveUnknownOnes()
    {
      // Stored has a saved value that beats its default, Default falls back to its default, and an
      // unknown macro stays as written.
      using (Host host = new Host().Pattern("Macros", "<message text=\"[$SolutionFileName$]|[$SolutionDir$]|[$Stored$]|[$Default$]|[$unknown$]|[$date-time$]\"/>",
        "<options><option name=\"Stored\" default-value=\"no\"/><option name=\"Default\" default-value=\"yes\"/></options>"))
      {
        new Options(host.Dte.Solution.Globals)["Stored"] = "stored";
        string output = host.Run("knit Macros");
        // SolutionDir ends with the directory separator; date-time is compared only by its first
        // five characters in the current culture's format.
        Assert.Contains("Knit> Test.sln|" + host.Folder + Path.DirectorySeparatorChar + "|stored|yes|[$unknown$]|" + DateTime.Now.ToString().Substring(0, 5), output);
      }
    }

    [Fact]
    public void TheSolutionsSettingsSteerTheKnit()
    {
      using (Host host = new Host()
        .Write("Knit/t.xslt", Xslt + "<xsl:template match=\"/\">text</xsl:template></xsl:stylesheet>")
        .Pattern("Open", "<stitch uri=\"[$SolutionDir$]Knit/t.xslt\" output-path=\"open.txt\"/>"))
      {
        // With auto-save and the skein file off, the stitch adds open.txt to the last project as
        // an unsaved, dirty item and writes no skein.xml; the knit also assigns a SolutionID.
        Options options = new Options(host.Dte.Solution.Globals);
        options.AutoSaveFiles = false;
        options.CreateSkeinFile = false;
        host.Run("knit Open");
        Guid solutionID = options.SolutionID;
        Assert.NotEqual(Guid.Empty, solutionID);
        Assert.False(File.Exists(Path.Combine(host.Folder, "open.txt")));
        Assert.False(File.Exists(Path.Combine(host.Folder, "skein.xml")));
        ProjectItem item = host.Dte.Solution.Projects[host.Dte.Solution.Projects.Count - 1].ProjectItems[0];
        Assert.Equal("open.txt", item.Name);
        Assert.True(item.IsDirty);

        // With both turned back on, the file and the skein are saved, and a second knit keeps the
        // same SolutionID.
        options.AutoSaveFiles = true;
        options.CreateSkeinFile = true;
        string output = host.Run("knit Open");
        Assert.Equal(solutionID, options.SolutionID);
        Assert.Equal("text", host.Read("open.txt"));
        Assert.True(File.Exists(Path.Combine(host.Folder, "skein.xml")));
        Assert.Contains("Knit> Solution: Total Files Updated = 1", output);
      }
    }

    [Fact]
    public void ScriptsCreateAndFindTheirOwnStatisticsWhichArePrintedWithTheKnitsCounters()
    {
      // CreateStat registers a solution-scope counter with its format, and FindStat returns it by
      // scope and name. A project-scope lookup of the same name gives null. After the knit the
      // counter prints with the built-in ones.
      using (Host host = new Host().Pattern("Stats",
        "<script><body>CreateStat(StatScopes.Solution, \"Widgets\", \"Widgets made: {0}\");"
        + " FindStat(StatScopes.Solution, \"Widgets\").Increment();"
        + " DefaultOutputPane.WriteLine(\"missing: \" + (FindStat(StatScopes.Project, \"Widgets\") == null));</body></script>"))
      {
        string output = host.Run("knit Stats");
        Assert.Contains("Knit> missing: True", output);
        Assert.Contains("Knit> Widgets made: 1", output);
        Assert.Contains("Knit> Solution: Total Projects = 1", output);
      }
    }
  }
}
