// A stand-in for Visual Studio: the add-in interfaces and enumerations that the add-in uses.
using System;
using EnvDTE80;

namespace Extensibility
{
  public enum ext_ConnectMode { ext_cm_Startup }

  public enum ext_DisconnectMode { ext_dm_HostShutdown }

  /// <summary> What the host calls on an add-in while it loads, runs and unloads it. </summary>
  public interface IDTExtensibility2
  {
    void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);
    void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom);
    void OnAddInsUpdate(ref Array custom);
    void OnStartupComplete(ref Array custom);
    void OnBeginShutdown(ref Array custom);
  }
}

namespace EnvDTE
{
  public enum vsCommandStatusTextWanted { vsCommandStatusTextWantedNone, vsCommandStatusTextWantedName, vsCommandStatusTextWantedStatus }

  [Flags]
  public enum vsCommandStatus { vsCommandStatusUnsupported = 0, vsCommandStatusSupported = 1, vsCommandStatusEnabled = 2 }

  public enum vsCommandExecOption { vsCommandExecOptionDoDefault, vsCommandExecOptionPromptUser, vsCommandExecOptionDoPromptUser, vsCommandExecOptionShowHelp }

  public enum vsSaveStatus { vsSaveSucceeded, vsSaveCancelled }

  /// <summary> The commands that an add-in registers are routed to it through this interface. </summary>
  public interface IDTCommandTarget
  {
    void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText);
    void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled);
  }

  /// <summary> A loaded add-in: its ProgID and the object that implements it. </summary>
  public class AddIn
  {
    public AddIn(string progID, object addInObject)
    {
      ProgID = progID;
      Object = addInObject;
    }

    public string ProgID { get; private set; }
    public object Object { get; private set; }
  }

  public static class Constants
  {
    /// <summary> The project type of a solution folder in a .sln file. </summary>
    public const string vsProjectKindSolutionItems = "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";
    public const string vsProjectKindMisc = "{B3D1F6E2-5C3A-4F0B-9C1E-2D7A8E4F6A10}";
    public const string vsProjectItemKindPhysicalFile = "{0F3C9A11-7B2E-4C5D-8E6F-1A2B3C4D5E60}";
    public const string vsProjectItemKindPhysicalFolder = "{0F3C9A12-7B2E-4C5D-8E6F-1A2B3C4D5E60}";
    public const string vsViewKindCode = "{0F3C9A13-7B2E-4C5D-8E6F-1A2B3C4D5E60}";
  }
}
