/*
 * Checks the command side of Navigator without a running Visual Studio. Each test wires a fresh
 * Commands the same way the add-in connects, over a new settings directory and an automation
 * object that records every named command added. The tests then look at three things: which
 * commands were registered, what QueryStatus writes into the status, and whether Exec sets
 * handled. VsVersion is also checked on its own against several name and version pairs.
 */
namespace TabsStudioNavigator {
  using System.Collections.Generic;
  using System.Linq;
  using AddinsCommon;
  using EnvDTE;
  using TabsStudioExt;
  using VisualStudioStub;
  using Xunit;

  public class CommandsTests {
    /// <summary>
    /// QueryStatus starts from this value, so getting it back means Commands left the status alone.
    /// </summary>
    private const vsCommandStatus Unchanged = vsCommandStatus.vsCommandStatusUnsupported;
    private const vsCommandStatus SupportedAndEnabled = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;

    private class Engine : ITabsStudioEngine {
      /// <summary>
      /// Every Engine gets its own new temporary directory, so saved options never leak between
      /// tests.
      /// </summary>
      private string dir = OptionsStorageTests.NewSettingsDirectory();
      public string GetAddinSettingsDirectory() { return dir; }
      public AddIn GetAddIn() { return null; }
      /// <summary>
      /// No tab groups are returned, so commands run here have nothing to act on.
      /// </summary>
      public List<TabsStudioExt.Tabs> ReturnTabs() { return new List<TabsStudioExt.Tabs>(); }
    }

    // Joins the parts as Navigator.OnConnection does.
    private static Commands Connect(VisualStudio vs) {
      var engine = new Engine();
      // Loading from an empty directory yields the default options.
      var options = new OptionsStorage(engine.GetAddinSettingsDirectory()).Load();
      var commandsImpl = new CommandsImpl(engine, options, new VsVersion(vs.Dte).IsWpfShell());
      return new Commands(engine, vs.Dte, commandsImpl);
    }

    private static vsCommandStatus QueryStatus(string name, vsCommandStatusTextWanted textWanted) {
      vsCommandStatus status = Unchanged;
      object text = null;
      // A new version 10.0 automation object is built for each query.
      Connect(new VisualStudio("Microsoft Visual Studio", "10.0")).QueryStatus(name, textWanted, ref status, ref text);
      return status;
    }

    private static bool Exec(string name, vsCommandExecOption option) {
      object variantIn = null, variantOut = null;
      // Handled starts true, so a false result proves Exec cleared it.
      bool handled = true;
      Connect(new VisualStudio("Microsoft Visual Studio", "10.0")).Exec(name, option, ref variantIn, ref variantOut, ref handled);
      return handled;
    }

    [Fact]
    public void ConnectionRegistersTheCommandsOutsideExtensionHosts() {
      var vs2010 = new VisualStudio("Microsoft Visual Studio", "10.0");
      Connect(vs2010);
      var expected = new[] { "NavigateToNextTab", "NavigateToPreviousTab", "NavigateToLastTab", "NavigateToNextWindow",
        "NavigateToPreviousWindow", "NavigateToNextGroup", "NavigateToPreviousGroup", "MoveTabLeft", "MoveTabRight" }
        .Concat(Enumerable.Range(1, 20).Select(i => "NavigateToTab" + i));
      Assert.Equal(expected, vs2010.NamedCommands);

      var vs2015 = new VisualStudio("Microsoft Visual Studio", "14.0");
      Connect(vs2015);
      // Version 14.0 gets no named commands at all.
      Assert.Empty(vs2015.NamedCommands);
      var ssms2016 = new VisualStudio("Microsoft SQL Server Management Studio", "2015.0130.1601.5");
      Connect(ssms2016);
      Assert.Empty(ssms2016.NamedCommands);
    }

    [Fact]
    public void QueryStatusEnablesOnlyTheAddinsCommands() {
      var none = vsCommandStatusTextWanted.vsCommandStatusTextWantedNone;
      Assert.Equal(SupportedAndEnabled, QueryStatus("TabsStudio.Connect.MoveTabRight", none));
      Assert.Equal(SupportedAndEnabled, QueryStatus("TabsStudio.Connect.NavigateToTab20", none));
      Assert.Equal(Unchanged, QueryStatus("Edit.Copy", none));
      // When the caller asks for the command's name text, the status stays Unchanged even for one
      // of the add-in's own commands.
      Assert.Equal(Unchanged, QueryStatus("TabsStudio.Connect.MoveTabRight", vsCommandStatusTextWanted.vsCommandStatusTextWantedName));
    }

    [Fact]
    public void ExecHandlesOnlyTheAddinsCommandsByDefault() {
      var doDefault = vsCommandExecOption.vsCommandExecOptionDoDefault;
      Assert.False(Exec("Edit.Copy", doDefault));
      // ShowHelp on one of the add-in's commands is not handled; only the default option is.
      Assert.False(Exec("TabsStudio.Connect.NavigateToNextTab", vsCommandExecOption.vsCommandExecOptionShowHelp));
      // Tab numbers outside the registered range of 1 to 20, or not numbers at all, still report
      // handled.
      Assert.True(Exec("TabsStudio.Connect.NavigateToTab0", doDefault));
      Assert.True(Exec("TabsStudio.Connect.NavigateToTabX", doDefault));
    }

    [Fact]
    public void OnlyVisualStudio2010AndLaterShellsAreWpf() {
      // Visual Studio 9.0 and the 2007.0100 build of Management Studio do not count as WPF shells,
      // while 10.0 and the 2011.0110 build do.
      Assert.False(new VsVersion(new VisualStudio("Microsoft Visual Studio", "9.0").Dte).IsWpfShell());
      Assert.False(new VsVersion(new VisualStudio("Microsoft SQL Server Management Studio", "2007.0100.1600.22").Dte).IsWpfShell());
      Assert.True(new VsVersion(new VisualStudio("Microsoft Visual Studio", "10.0").Dte).IsWpfShell());
      Assert.True(new VsVersion(new VisualStudio("Microsoft SQL Server Management Studio", "2011.0110.2100.60").Dte).IsWpfShell());
    }
  }
}
