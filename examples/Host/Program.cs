// Does the host's part, as Tabs Studio inside Visual Studio would: shows two tab groups, creates the
// Navigator add-in, connects it and sends it the commands given on the command line.
namespace Host {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using TabsStudioExt;
  using VisualStudioStub;

  /// <summary>
  /// Every tab's TabItem is a DocumentTab, so it carries IsPreviewTab. The host never sets it, so
  /// it keeps the bool default, false.
  /// </summary>
  public class DocumentTab : TabItem {
    public static readonly DependencyProperty IsPreviewTabProperty = DependencyProperty.Register("IsPreviewTab", typeof(bool), typeof(DocumentTab));
  }

  /// <summary>
  /// The engine handed to the navigator. Groups is filled by AddGroup in creation order, and
  /// ReturnTabs gives back that same list, so selection flags set by Activate are visible through
  /// it.
  /// </summary>
  public class Engine : ITabsStudioEngine {
    public List<Tabs> Groups { get; } = new List<Tabs>();

    public string GetAddinSettingsDirectory() {
      string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      // CreateDirectory makes LocalAppData\TabsStudio\Addins if it is missing and returns its full
      // path either way.
      return Directory.CreateDirectory(Path.Combine(localAppData, "TabsStudio", "Addins")).FullName;
    }

    public EnvDTE.AddIn GetAddIn() {
      return null;
    }

    public List<Tabs> ReturnTabs() {
      return Groups;
    }
  }

  public static class Program {
    /// <summary>
    /// Named "Microsoft Visual Studio" at version 10.0, which the tests show counts as a WPF shell
    /// and registers the named commands.
    /// </summary>
    private static readonly VisualStudio vs = new VisualStudio("Microsoft Visual Studio", "10.0");
    private static readonly Engine engine = new Engine();

    [STAThread]
    public static void Main(string[] args) {
      var groups = new StackPanel { Orientation = Orientation.Horizontal };
      // The left group gets three tabs; its second tab holds two files, Form1.cs and
      // Form1.Designer.cs.
      Tabs left = AddGroup(groups, new[] { "Program.cs" }, new[] { "Form1.cs", "Form1.Designer.cs" }, new[] { "README.md" });
      Tabs right = AddGroup(groups, new[] { "App.config" }, new[] { "Settings.cs" });
      var window = new Window { Title = "Tabs Studio", Content = groups, SizeToContent = SizeToContent.WidthAndHeight };
      window.Show();
      window.UpdateLayout();
      // Activating right before left ends with the left group, its first tab and that tab's first
      // file selected. Without these calls no group is selected, and the First lookups below would
      // throw.
      right.TabList[0].TabExtensions[0].Window.Activate();
      left.TabList[0].TabExtensions[0].Window.Activate();

      var navigator = new TabsStudioNavigator.Navigator();
      navigator.OnConnection(engine, vs.Dte);
      foreach (string command in args) {
        // Configure opens the options dialog over the window instead of going through Exec, and
        // prints no report line.
        if (command == "Configure") {
          navigator.Configure(window);
          continue;
        }
        object variantIn = null, variantOut = null;
        bool handled = false;
        // Each other argument becomes a full command name, e.g. NavigateToNextTab becomes
        // TabsStudio.Connect.NavigateToNextTab.
        navigator.Exec("TabsStudio.Connect." + command, EnvDTE.vsCommandExecOption.vsCommandExecOptionDoDefault, ref variantIn, ref variantOut, ref handled);
        // Reads the selection flags that Activate maintains; First throws
        // InvalidOperationException if no group or tab is selected.
        Tabs group = engine.Groups.First(g => g.IsGroupSelected);
        Tab tab = group.TabList.First(t => t.IsTabSelected);
        // Tab order comes from the panel's children, the order shown on screen, and each TabItem
        // is mapped back to its Tab to name it.
        var order = group.TabPanel2.Children.Cast<TabItem>().Select(item => Name(group.TabList.First(t => t.TabItem == item)));
        // Group numbers start at 1, and a tab with two files prints as Form1.cs|Form1.Designer.cs.
        Console.WriteLine("{0}: group {1}, tabs [{2}], active {3}", command, engine.Groups.IndexOf(group) + 1,
          string.Join(", ", order), tab.TabExtensions.First(e => e.IsExtensionActive).Label.Content);
      }
      navigator.OnDisconnection();
    }

    private static Tabs AddGroup(Panel groups, params string[][] tabs) {
      // Each group's tabs live in their own horizontal StackPanel, and that panel, not the Tabs
      // object, is what goes into the window.
      var group = new Tabs { TabPanel2 = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10) } };
      foreach (string[] files in tabs) {
        AddTab(group, files);
      }
      groups.Children.Add(group.TabPanel2);
      // The position in Groups is the group number printed for each command.
      engine.Groups.Add(group);
      return group;
    }

    // The header that Tabs Studio gives a tab: the icon, then a StackPanel holding each file's Label.
    private static void AddTab(Tabs group, string[] files) {
      var header = new DockPanel();
      header.Children.Add(new Image());
      var tab = new Tab { TabItem = new DocumentTab { Header = header } };
      foreach (string file in files) {
        var label = new Label { Content = file };
        var stackPanel = new StackPanel();
        stackPanel.Children.Add(label);
        header.Children.Add(stackPanel);
        // Only a tab's first file starts out active.
        var ext = new TabExtension { Label = label, IsExtensionActive = tab.TabExtensions.Count == 0 };
        // The closure captures this group, tab and extension, so calling Activate() on the window
        // selects exactly them.
        ext.Window = vs.CreateWindow(() => Activate(group, tab, ext));
        tab.TabExtensions.Add(ext);
      }
      // The TabItem goes into the panel and the Tab into TabList in the same order, so both orders
      // match at the start.
      group.TabPanel2.Children.Add(tab.TabItem);
      group.TabList.Add(tab);
    }

    // What Visual Studio and Tabs Studio do when a document window is activated.
    private static void Activate(Tabs group, Tab tab, TabExtension ext) {
      // Exactly one group ends up selected and all others are cleared.
      foreach (Tabs g in engine.Groups) {
        g.IsGroupSelected = g == group;
      }
      // Only tabs in the activated group are touched; other groups keep their own selected tab.
      foreach (Tab t in group.TabList) {
        t.IsTabSelected = t == tab;
      }
      foreach (TabExtension e in tab.TabExtensions) {
        e.IsExtensionActive = e == ext;
      }
    }

    private static string Name(Tab tab) {
      // Joins the tab's file labels with "|", in the order they appear in the header.
      return string.Join("|", tab.TabExtensions.Select(e => e.Label.Content));
    }
  }
}
