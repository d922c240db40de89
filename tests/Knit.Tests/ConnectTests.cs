using System;
using System.Collections.Generic;
using Draviria.VisualStudio.Knit.Interface;
using Xunit;

namespace Draviria.VisualStudio.Knit.Tests
{
  public class ConnectTests
  {
    [Fact]
    public void TheKnitAliasReachesTheRegisteredCommandAndKnitsWithTheLabelledPattern()
    {
      using (Host host = new Host().Pattern("Hello", "<message text=\"Hello from the pattern\"/>"))
      {
        // "knit" reaches the add-in only through an alias, since registered command names carry
        // the ProgID prefix.
        string output = host.Run("knit Hello");
        Assert.Contains("Knit> Knitting with pattern \"Hello\".", output);
        Assert.Contains("Knit> Hello from the pattern", output);
        Assert.Contains("Knit> Knit succeeded.", output);
      }
    }

    [Fact]
    public void KnitIsNotAvailableWithoutAnOpenSolution()
    {
      using (Host host = new Host(open: false))
      {
        // QueryStatus leaves the command disabled, so ExecuteCommand throws before Exec. The
        // message quotes the typed name, not the alias target.
        InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => host.Run("knit"));
        Assert.Equal("Command \"knit\" is not available.", error.Message);
      }
    }

    [Fact]
    public void AnUnknownLabelKnitsNothingAndSaysSo()
    {
      using (Host host = new Host().Pattern("Hello", "<message text=\"Hello\"/>"))
      {
        // Labels match case-sensitively, so "hello" does not find "Hello".
        string output = host.Run("knit hello");
        Assert.Contains("Knit> No valid pattern to knit", output);
        Assert.DoesNotContain("Knitting with", output);
      }
    }

    [Fact]
    public void APatternFileThatFailsToLoadIsListedAsNotValidAndIsNotKnitted()
    {
      using (Host host = new Host().Write("Knit/Patterns/Broken.xml", "<pattern").Pattern("Good", "<message text=\"Hi\"/>"))
      {
        KnittingMachine machine = host.Machine();
        // A file that fails to load is still listed, labelled with its file name plus " - not
        // valid", and it sorts ahead of "Good".
        List<string> labels = new List<IPatternDefinition>(machine.Patterns).ConvertAll(p => p.ToString());
        Assert.Equal(new List<string> { "Broken.xml - not valid", "Good" }, labels);
        string output = host.Run("knit Broken.xml");
        Assert.Contains("Knit> Error loading pattern", output);
        Assert.Contains("Knit> No valid pattern to knit: \"Broken.xml - not valid\".", output);
      }
    }

    [Fact]
    public void TheSolutionsKnitXmlReplacesTheBuiltInDefinition()
    {
      using (Host host = new Host()
        .Write("Knit/knit.xml", "<knit xmlns=\"http://midatra.com/namespaces/visualstudio/knit\"><Properties><KnitProperty name=\"owner\">Ann</KnitProperty></Properties></knit>")
        .Pattern("Owner", "<if expression=\"/skein/global/property[@name='owner'] = 'Ann'\" on-false=\"fail\"/><script><body>return \"continue\";</body></script>"))
      {
        string output = host.Run("knit Owner");
        // True shows that the owner property from the solution's knit.xml reached the skein.
        Assert.Contains("Knit> XPath expression resulted in Boolean value: True", output);
        // knit.xml names no language, so the script has no provider and fails.
        Assert.Contains("Knit> Knit failed.", output);
      }
    }
  }
}
