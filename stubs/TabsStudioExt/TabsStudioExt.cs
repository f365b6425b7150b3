// Stand-in for Tabs Studio's add-in API (TabsStudioExt), which the host hands to its add-ins:
// only the members that Navigator calls, written from its callers. The host fills the tab types.
namespace TabsStudioExt {
  using System.Collections.Generic;
  using System.Windows.Controls;
  using EnvDTE;
  using EnvDTE80;

  public interface ITabsStudioAddin {
    void OnConnection(ITabsStudioEngine engine, DTE2 dte);
    void OnDisconnection();
  }

  public interface IConfigurable {
    void Configure(System.Windows.Window parent);
  }

  public interface ITabsStudioEngine {
    string GetAddinSettingsDirectory();
    AddIn GetAddIn();
    List<Tabs> ReturnTabs();
  }

  public class Tabs {
    public bool IsGroupSelected { get; set; }
    public Panel TabPanel2 { get; set; }
    public List<Tab> TabList { get; set; } = new List<Tab>();
  }

  public class Tab {
    public bool IsTabSelected { get; set; }
    public TabItem TabItem { get; set; }
    public List<TabExtension> TabExtensions { get; set; } = new List<TabExtension>();
  }

  public class TabExtension {
    public bool IsExtensionActive { get; set; }
    public Window Window { get; set; }
    public Label Label { get; set; }
  }
}
