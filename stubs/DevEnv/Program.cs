// A stand-in for Visual Studio: a console program that opens a solution, loads the Knit add-in
// and runs the Command Window lines read from standard input.
using System;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Draviria.VisualStudio.Knit;

namespace DevEnv
{
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      DTE2 dte = new DTE2();
      if (args.Length > 0)
        dte.Solution.Open(args[0]);

      Connect connect = new Connect();
      AddIn addIn = new AddIn("Draviria.VisualStudio.Knit.Connect", connect);
      Array custom = new object[0];
      connect.OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
      connect.OnStartupComplete(ref custom);

      string line;
      while ((line = Console.ReadLine()) != null)
      {
        line = line.Trim();
        if (line.Length == 0)
          continue;
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string arguments = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        try
        {
          dte.ExecuteCommand(command, arguments);
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex.Message);
        }
      }

      connect.OnBeginShutdown(ref custom);
      connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
      return 0;
    }
  }
}
