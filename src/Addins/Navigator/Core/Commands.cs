/*
 * Routes the host's command status queries and executions, by full command name, to the navigation
 * actions in CommandsImpl. On hosts that are not extension-based it first registers the commands
 * with the add-in. Registration covers nine fixed commands and numbered commands for tabs 1 to 20.
 * QueryStatus reports each known name as supported and enabled, and Exec runs the matching action
 * and sets Handled.
 */
namespace TabsStudioNavigator {
  using AddinsCommon;
  using EnvDTE;
  using EnvDTE80;
  using TabsStudioExt;

  internal class Commands {
    /// <summary>
    /// Numbered tab commands share this prefix, and the rest of the name is the 1-based tab number.
    /// </summary>
    private readonly string tabCommandPrefix = "TabsStudio.Connect.NavigateToTab";

    private ITabsStudioEngine engine;
    private DTE2 dte;
    private CommandsImpl commandsImpl;

    public Commands(ITabsStudioEngine engine_, DTE2 dte_, CommandsImpl commandsImpl_) {
      engine = engine_;
      dte = dte_;
      commandsImpl = commandsImpl_;

      // Registration is skipped for VS14 and SSMS2016, where IsExtension is true, but QueryStatus
      // and Exec behave the same either way.
      if (!new VsVersion(dte).IsExtension()) {
        RegisterCommands();
      }
    }

    public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText) {
      // Only plain status requests are answered, so any request for name or status text leaves
      // StatusOption unchanged.
      if (NeededText != vsCommandStatusTextWanted.vsCommandStatusTextWantedNone || CmdName == null) {
        return;
      }
      // The prefix test matches any name that starts with NavigateToTab, so numbers above 20 and
      // non-numeric suffixes are also reported as enabled here.
      if (CmdName == "TabsStudio.Connect.NavigateToNextTab"
        || CmdName == "TabsStudio.Connect.NavigateToPreviousTab"
        || CmdName == "TabsStudio.Connect.NavigateToLastTab"
        || CmdName == "TabsStudio.Connect.NavigateToNextWindow"
        || CmdName == "TabsStudio.Connect.NavigateToPreviousWindow"
        || CmdName == "TabsStudio.Connect.NavigateToNextGroup"
        || CmdName == "TabsStudio.Connect.NavigateToPreviousGroup"
        || CmdName == "TabsStudio.Connect.MoveTabLeft"
        || CmdName == "TabsStudio.Connect.MoveTabRight"
        || CmdName.StartsWith(tabCommandPrefix)) {
        StatusOption = (vsCommandStatus)SupportedAndEnabled();
      }
    }

    public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled) {
      // Cleared first so that unmatched names and non-default execute options leave the command
      // unhandled for the host.
      Handled = false;
      if (ExecuteOption != vsCommandExecOption.vsCommandExecOptionDoDefault || CmdName == null) {
        return;
      }
      if (CmdName == "TabsStudio.Connect.NavigateToNextTab") {
        commandsImpl.NavigateToNextTab();
        Handled = true;
      }
      if (CmdName == "TabsStudio.Connect.NavigateToPreviousTab") {
        commandsImpl.NavigateToPreviousTab();
        Handled = true;
      }
      if (CmdName == "TabsStudio.Connect.NavigateToLastTab") {
        commandsImpl.NavigateToLastTab();
        Handled = true;
      }
      if (CmdName == "TabsStudio.Connect.NavigateToNextWindow") {
        commandsImpl.NavigateToNextWindow();
        Handled = true;
      }
      if (CmdName == "TabsStudio.Connect.NavigateToPreviousWindow") {
        commandsImpl.NavigateToPreviousWindow();
        Handled = true;
      }
      if (CmdName == "TabsStudio.Connect.NavigateToNextGroup") {
        commandsImpl.NavigateToNextGroup();
        Handled = true;
      }
      if (CmdName == "TabsStudio.Connect.NavigateToPreviousGroup") {
        commandsImpl.NavigateToPreviousGroup();
        Handled = true;
      }
      if (CmdName == "TabsStudio.Connect.MoveTabLeft") {
        commandsImpl.MoveTabLeft();
        Handled = true;
      }
      if (CmdName == "TabsStudio.Connect.MoveTabRight") {
        commandsImpl.MoveTabRight();
        Handled = true;
      }
      // For example, NavigateToTab7 parses the suffix "7" and activates the seventh visible tab. A
      // suffix of 0, a negative or non-numeric suffix, or one above 65535 does nothing but is
      // still marked handled.
      if (CmdName.StartsWith(tabCommandPrefix)) {
        ushort i;
        if (ushort.TryParse(CmdName.Substring(tabCommandPrefix.Length), out i)) {
          if (i >= 1) {
            commandsImpl.NavigateToTab(i);
          }
        }
        Handled = true;
      }
    }

    private void RegisterCommands() {
      // Without the Commands2 interface AddNamedCommand2 is unavailable, so nothing is registered.
      if (!(dte.Commands is Commands2)) {
        return;
      }
      Commands2 commands = (Commands2)dte.Commands;
      RegisterCommand(commands, engine.GetAddIn(), "NavigateToNextTab", "Navigate to Next Tab", "Activate Next Tab");
      RegisterCommand(commands, engine.GetAddIn(), "NavigateToPreviousTab", "Navigate to Previous Tab", "Activate Previous Tab");
      RegisterCommand(commands, engine.GetAddIn(), "NavigateToLastTab", "Navigate to Last Tab", "Activate Last Tab");
      RegisterCommand(commands, engine.GetAddIn(), "NavigateToNextWindow", "Navigate to Next Window", "Activate Next Window");
      RegisterCommand(commands, engine.GetAddIn(), "NavigateToPreviousWindow", "Navigate to Previous Window", "Activate Previous Window");
      RegisterCommand(commands, engine.GetAddIn(), "NavigateToNextGroup", "Navigate to Next Tab Group", "Activate Next Tab Group");
      RegisterCommand(commands, engine.GetAddIn(), "NavigateToPreviousGroup", "Navigate to Previous Tab Group", "Activate Previous Tab Group");
      RegisterCommand(commands, engine.GetAddIn(), "MoveTabLeft", "Move Tab Left", "Move Tab Left");
      RegisterCommand(commands, engine.GetAddIn(), "MoveTabRight", "Move Tab Right", "Move Tab Right");
      // Numbered commands are registered for tabs 1 through 20 only.
      for (int i = 1; i <= 20; ++i) {
        RegisterCommand(commands, engine.GetAddIn(), "NavigateToTab" + i, "Navigate to Tab #" + i, "Activate Tab #" + i);
      }
    }

    private void RegisterCommand(Commands2 commands, AddIn addin, string name, string buttonText, string tooltip) {
      try {
        object[] contextGUIDS = new object[] { };
        // Each command is added as a picture-and-text button that starts supported and enabled. An
        // ArgumentException here is swallowed so that one failing name does not stop the remaining
        // registrations.
        commands.AddNamedCommand2(addin, name, buttonText, tooltip, true, 36, ref contextGUIDS, SupportedAndEnabled(), (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
      }
      catch (System.ArgumentException) { }
    }

    /// <summary>
    /// This combined flag value is used both at registration and for every status answer in
    /// QueryStatus.
    /// </summary>
    private int SupportedAndEnabled() {
      return (int)vsCommandStatus.vsCommandStatusSupported | (int)vsCommandStatus.vsCommandStatusEnabled;
    }
  }
}
