/*
 * Implements tab navigation: Navigator receives the engine and host on connection, loads the
 * options, and forwards command calls through Commands to CommandsImpl. CommandsImpl works on
 * small wrappers: Tabs for the engine's groups, Group for one group, Tab for one tab and Extension
 * for one window inside a tab. These wrappers are rebuilt from live engine and WPF state on each
 * call rather than cached. Tab order comes from the selected group's panel children, group order
 * from screen position, and window order from header labels. One Options instance is shared by
 * reference between Navigator, CommandsImpl and the options dialog.
 */
namespace TabsStudioNavigator {
  using System;
  using System.Collections.Generic;
  using EnvDTE;
  using TabsStudioExt;
  using AddinsCommon;
  using EnvDTE80;
  using System.Windows;

  /// <summary>
  /// Holds the single setting, whether navigation wraps around at the ends of the tab and group
  /// lists. It is a public field so XmlSerializer can read and write it, and it defaults to false.
  /// </summary>
  public class Options {
    public bool cycleTab;
  }

  /// <summary>
  /// OnConnection must run before QueryStatus, Exec or Configure, since those methods use the
  /// fields it sets.
  /// </summary>
  public class Navigator : TabsStudioExt.ITabsStudioAddin, IDTCommandTarget, IConfigurable {
    private OptionsStorage storage;
    private Options options;
    private CommandsImpl commandsImpl;
    private Commands commands;

    public void OnConnection(ITabsStudioEngine engine, DTE2 dte) {
      storage = new OptionsStorage(engine.GetAddinSettingsDirectory());
      options = storage.Load();
      // The focus workaround is turned on only for WPF-based shells.
      commandsImpl = new CommandsImpl(engine, options, new VsVersion(dte).IsWpfShell());
      commands = new Commands(engine, dte, commandsImpl);
    }

    public void OnDisconnection() {
    }

    public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText) {
      commands.QueryStatus(CmdName, NeededText, ref StatusOption, ref CommandText);
    }

    public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled) {
      commands.Exec(CmdName, ExecuteOption, ref VariantIn, ref VariantOut, ref Handled);
    }

    public void Configure(System.Windows.Window parent) {
      // The dialog edits the same Options instance that CommandsImpl reads, so an accepted change
      // applies at once. Storage is written only when the dialog returns true.
      OptionsDialog dialog = new OptionsDialog(options) { Owner = parent, WindowStartupLocation = WindowStartupLocation.CenterOwner };
      bool? result = dialog.ShowDialog();
      if (result == true) {
        storage.Save(options);
      }
    }
  }

  /// <summary>
  /// Navigation actions on the selected group. Most return early when there are no visible tabs or
  /// fewer than two groups, and wrapping at either end depends on options.cycleTab.
  /// </summary>
  internal class CommandsImpl {
    private Options options;
    private Tabs tabs;

    public CommandsImpl(ITabsStudioEngine engine_, Options options_, bool useActivateTabFocusWorkaround) {
      options = options_;
      tabs = new Tabs(engine_, useActivateTabFocusWorkaround);
    }

    public void NavigateToNextTab() {
      if (tabs.Count() <= 0) {
        return;
      }
      Tab tab = OffsetSelectedTab(1);
      if (tab != null) {
        tab.Activate();
      }
    }

    public void NavigateToPreviousTab() {
      if (tabs.Count() <= 0) {
        return;
      }
      Tab tab = OffsetSelectedTab(-1);
      if (tab != null) {
        tab.Activate();
      }
    }

    public void NavigateToLastTab() {
      if (tabs.Count() <= 0) {
        return;
      }
      // Last means the end of the visible list, which is the preview tab when one is visible.
      Tab lastTab = tabs.GetTab(tabs.Count() - 1);
      lastTab.Activate();
    }

    /// <summary>
    /// Steps through the windows of the current tab before moving on. For a tab with three windows
    /// and the third active, index 2 plus 1 is not below 3, so the first window of the next tab is
    /// activated. Past the last tab nothing happens unless cycling is on.
    /// </summary>
    public void NavigateToNextWindow() {
      if (tabs.Count() <= 0) {
        return;
      }
      Tab selTab = tabs.GetSelectedTab();
      Extension selExt = selTab.GetActiveExtension();
      uint extensionIndex = selTab.GetExtensionIndex(selExt);
      if (extensionIndex + 1 < selTab.Count()) {
        selTab.ActivateExtension(selTab.GetExtension(extensionIndex + 1));
      } else {
        Tab tab = OffsetSelectedTab(1);
        if (tab != null) {
          tab.ActivateExtension(tab.GetExtension(0));
        }
      }
    }

    /// <summary>
    /// At the first window of the current tab, the move goes to the last window of the previous
    /// tab.
    /// </summary>
    public void NavigateToPreviousWindow() {
      if (tabs.Count() <= 0) {
        return;
      }
      Tab selTab = tabs.GetSelectedTab();
      Extension selExt = selTab.GetActiveExtension();
      uint extensionIndex = selTab.GetExtensionIndex(selExt);
      if (extensionIndex >= 1) {
        selTab.ActivateExtension(selTab.GetExtension(extensionIndex - 1));
      } else {
        Tab tab = OffsetSelectedTab(-1);
        if (tab != null) {
          tab.ActivateExtension(tab.GetExtension(tab.Count() - 1));
        }
      }
    }

    public void NavigateToNextGroup() {
      // With a single group there is nowhere to move.
      if (tabs.GroupCount() < 2) {
        return;
      }
      Group selGroup = tabs.GetSelectedGroup();
      if (selGroup == null) {
        return;
      }
      // This is an index into the position-sorted group list. With three groups and index 2,
      // newIndex 3 equals the count, so group 0 is activated only when cycling is on.
      uint index = tabs.GetGroupIndex(selGroup);
      uint newIndex = index + 1;
      if (newIndex == tabs.GroupCount()) {
        if (options.cycleTab) {
          tabs.GetGroup(0).Activate();
        }
      } else {
        tabs.GetGroup(newIndex).Activate();
      }
    }

    public void NavigateToPreviousGroup() {
      if (tabs.GroupCount() < 2) {
        return;
      }
      Group selGroup = tabs.GetSelectedGroup();
      if (selGroup == null) {
        return;
      }
      uint index = tabs.GetGroupIndex(selGroup);
      // index is unsigned, so zero is tested before subtracting to avoid wrapping to a huge value.
      if (index == 0) {
        if (options.cycleTab) {
          tabs.GetGroup(tabs.GroupCount() - 1).Activate();
        }
      } else {
        uint newIndex = index - 1;
        tabs.GetGroup(newIndex).Activate();
      }
    }

    /// <summary>
    /// Moves the selected tab one place left in the panel. With cycling on, the first tab is moved
    /// past the last one to the end.
    /// </summary>
    public void MoveTabLeft() {
      Tab srcTab = tabs.GetSelectedTab();
      if (tabs.Count() > 1) {
        Tab dstTab = OffsetSelectedTab(-1);
        if (dstTab != null) {
          tabs.MoveTab(srcTab, dstTab);
        }
      }
    }

    /// <summary>
    /// With cycling on, the last tab is moved in front of the first one and becomes first.
    /// </summary>
    public void MoveTabRight() {
      Tab srcTab = tabs.GetSelectedTab();
      if (tabs.Count() > 1) {
        Tab dstTab = OffsetSelectedTab(1);
        if (dstTab != null) {
          tabs.MoveTab(srcTab, dstTab);
        }
      }
    }

    public void NavigateToTab(int i) {
      // Commands are 1-based, so i of 1 gives index 0. An i of 0 would cast to the largest uint
      // and fail the count test.
      uint index = (uint)(i - 1);
      if (tabs.Count() > index) {
        Tab tab = tabs.GetTab(index);
        tab.Activate();
      }
    }

    /// <summary>
    /// Returns the tab that is offset positions away from the selected one in the visible list, or
    /// null when that falls outside the list without cycling. With five tabs, selected index 4 and
    /// offset 1, newIndex 5 becomes 0 when cycling and gives null otherwise. At index 0 with offset
    /// -1, cycling gives 4. Only one step past either end is wrapped, which covers the offsets of 1
    /// and -1 used here.
    /// </summary>
    private Tab OffsetSelectedTab(int offset) {
      uint selIndex = tabs.GetTabIndex(tabs.GetSelectedTab());
      int newIndex = (int)selIndex + offset;
      if (options.cycleTab) {
        if (newIndex >= tabs.Count()) {
          newIndex = 0;
        }
        if (newIndex < 0) {
          newIndex = (int)tabs.Count() - 1;
        }
      }
      if (newIndex >= 0 && newIndex < tabs.Count()) {
        return tabs.GetTab((uint)newIndex);
      } else {
        return null;
      }
    }
  }

  /// <summary>
  /// Queries the engine's groups afresh on each call. The selected group is the first one the
  /// engine reports with IsGroupSelected set, and every tab query works on that group only.
  /// </summary>
  internal class Tabs {
    private ITabsStudioEngine engine;
    private bool useActivateTabFocusWorkaround;
    private IsPreviewTabProperty isPreviewTabProperty;

    public Tabs(ITabsStudioEngine engine_, bool useActivateTabFocusWorkaround_) {
      engine = engine_;
      useActivateTabFocusWorkaround = useActivateTabFocusWorkaround_;
      isPreviewTabProperty = new IsPreviewTabProperty();
    }

    /// <summary>
    /// Checked first because GetVisibleTabs reads the selected group's panel directly. Returning 0
    /// here makes the callers' empty checks return early when no group is selected.
    /// </summary>
    public uint Count() {
      TabsStudioExt.Tabs selTabs = FindSelectedTabs();
      if (selTabs == null) {
        return 0;
      }
      List<System.Windows.Controls.TabItem> tabItems = GetVisibleTabs();
      return (uint)tabItems.Count;
    }

    public uint GroupCount() {
      List<Group> tabGroups = GetVisibleGroups();
      return (uint)tabGroups.Count;
    }

    /// <summary>
    /// Maps a visible position back to the engine's tab by matching its TabItem, and returns null
    /// if no engine tab owns that item.
    /// </summary>
    public Tab GetTab(uint i) {
      List<System.Windows.Controls.TabItem> tabItems = GetVisibleTabs();
      System.Windows.Controls.TabItem item = tabItems[(int)i];
      return FindTab(item);
    }

    public Group GetGroup(uint i) {
      List<Group> tabGroups = GetVisibleGroups();
      return tabGroups[(int)i];
    }

    public Tab GetSelectedTab() {
      Group selGroup = GetSelectedGroup();
      return selGroup == null ? null : selGroup.GetSelectedTab();
    }

    public Group GetSelectedGroup() {
      TabsStudioExt.Tabs selTabs = FindSelectedTabs();
      // A new wrapper is made on each call, so groups are compared with IsEqual rather than by
      // reference.
      return selTabs == null ? null : new Group(selTabs, useActivateTabFocusWorkaround);
    }

    /// <summary>
    /// Linear search by TabItem; when nothing matches, the result equals the list count.
    /// </summary>
    public uint GetTabIndex(Tab tab) {
      List<System.Windows.Controls.TabItem> tabs = GetVisibleTabs();
      uint i = 0;
      foreach (System.Windows.Controls.TabItem item in tabs) {
        if (tab.IsEqual(item)) {
          break;
        }
        ++i;
      }
      return i;
    }

    /// <summary>
    /// Follows the same rule over the sorted group list: no match returns the group count.
    /// </summary>
    public uint GetGroupIndex(Group group) {
      List<Group> groups = GetVisibleGroups();
      uint i = 0;
      foreach (Group item in groups) {
        if (group.IsEqual(item)) {
          break;
        }
        ++i;
      }
      return i;
    }

    /// <summary>
    /// Works on all panel children, hidden ones included. The target index is read before the
    /// source is removed. Moving left, with the source at 3 and the target at 2, the index is 2 and
    /// the source ends up before the target. Moving right, with the target at 4, removal shifts the
    /// target to 3 and the source lands after it.
    /// </summary>
    public void MoveTab(Tab source, Tab target) {
      TabsStudioExt.Tabs selTabs = FindSelectedTabs();
      System.Windows.Controls.Panel panel = selTabs.TabPanel2;
      var index = panel.Children.IndexOf(target.GetTabItem());
      panel.Children.Remove(source.GetTabItem());
      panel.Children.Insert(index, source.GetTabItem());
    }

    private TabsStudioExt.Tabs FindSelectedTabs() {
      foreach (TabsStudioExt.Tabs tabs in engine.ReturnTabs()) {
        if (tabs.IsGroupSelected) {
          return tabs;
        }
      }
      return null;
    }

    /// <summary>
    /// Collects the selected group's visible TabItems in panel order, holding back the preview tab
    /// and appending it last. If several preview tabs were visible, only the last one seen would be
    /// kept.
    /// </summary>
    private List<System.Windows.Controls.TabItem> GetVisibleTabs() {
      List<System.Windows.Controls.TabItem> tabs = new List<System.Windows.Controls.TabItem>();
      System.Windows.Controls.TabItem previewTab = null;
      foreach (System.Windows.UIElement element in FindSelectedTabs().TabPanel2.Children) {
        var tab = element as System.Windows.Controls.TabItem;
        if (tab.Visibility == System.Windows.Visibility.Visible) {
          if (!isPreviewTabProperty.IsPreviewTab(tab)) {
            tabs.Add(tab);
          } else {
            previewTab = tab;
          }
        }
      }
      if (previewTab != null) {
        tabs.Add(previewTab);
      }
      return tabs;
    }

    /// <summary>
    /// Includes every group the engine returns, ordered by the screen position of each panel's
    /// top-left corner, X first and then Y. Panels at (0,0), (500,0) and (0,300) sort as (0,0),
    /// (0,300), (500,0), so groups in one column come top to bottom before the next column.
    /// </summary>
    private List<Group> GetVisibleGroups() {
      List<Group> groups = new List<Group>();
      foreach (TabsStudioExt.Tabs tabs in engine.ReturnTabs()) {
        groups.Add(new Group(tabs, useActivateTabFocusWorkaround));
      }
      groups.Sort((lhsg, rhsg) => {
        var lhs = lhsg.GetPosition();
        var rhs = rhsg.GetPosition();
        int c = lhs.X.CompareTo(rhs.X);
        if (c != 0) {
          return c;
        }
        return lhs.Y.CompareTo(rhs.Y);
      });
      return groups;
    }

    /// <summary>
    /// Wraps each engine tab in turn until one owns the given TabItem.
    /// </summary>
    private Tab FindTab(System.Windows.Controls.TabItem item) {
      foreach (TabsStudioExt.Tab tab in FindSelectedTabs().TabList) {
        Tab tabPtr = new Tab(tab, useActivateTabFocusWorkaround);
        if (tabPtr.IsEqual(item)) {
          return tabPtr;
        }
      }
      return null;
    }
  }

  /// <summary>
  /// A group's identity is the engine group's tab panel, not the wrapper instance.
  /// </summary>
  internal class Group {
    private TabsStudioExt.Tabs tabs;
    private bool useActivateTabFocusWorkaround;

    public Group(TabsStudioExt.Tabs tabs_, bool useActivateTabFocusWorkaround_) {
      tabs = tabs_;
      useActivateTabFocusWorkaround = useActivateTabFocusWorkaround_;
    }

    /// <summary>
    /// Activating a group means activating its selected tab, and a group with no selected tab is
    /// left alone.
    /// </summary>
    public void Activate() {
      Tab selTab = GetSelectedTab();
      if (selTab != null) {
        selTab.Activate();
      }
    }

    public Tab GetSelectedTab() {
      foreach (TabsStudioExt.Tab tab in tabs.TabList) {
        if (tab.IsTabSelected) {
          return new Tab(tab, useActivateTabFocusWorkaround);
        }
      }
      return null;
    }

    /// <summary>
    /// Returns screen coordinates, which serve only as the sort key for group order.
    /// </summary>
    public System.Windows.Point GetPosition() {
      return tabs.TabPanel2.PointToScreen(new System.Windows.Point(0, 0));
    }

    public bool IsEqual(Group item) {
      return tabs.TabPanel2 == item.tabs.TabPanel2;
    }
  }

  /// <summary>
  /// A tab can hold several extensions, each tied to a window. Count, GetExtension and
  /// GetExtensionIndex work in header display order.
  /// </summary>
  internal class Tab {
    private TabsStudioExt.Tab tab;
    private bool useActivateTabFocusWorkaround;

    public Tab(TabsStudioExt.Tab tab_, bool useActivateTabFocusWorkaround_) {
      tab = tab_;
      useActivateTabFocusWorkaround = useActivateTabFocusWorkaround_;
    }

    public Extension GetActiveExtension() {
      foreach (TabsStudioExt.TabExtension tabExt in tab.TabExtensions) {
        if (tabExt.IsExtensionActive) {
          return new Extension(tabExt);
        }
      }
      return null;
    }

    /// <summary>
    /// Re-activates the tab's currently active window, which is how switching to a tab is done.
    /// </summary>
    public void Activate() {
      ActivateExtension(GetActiveExtension());
    }

    public void ActivateExtension(Extension ext) {
      // On WPF shells the TabItem is briefly made focusable so it can take keyboard focus, then
      // set back to non-focusable, before the window is activated.
      if (useActivateTabFocusWorkaround) {
        tab.TabItem.Focusable = true;
        tab.TabItem.Focus();
        tab.TabItem.Focusable = false;
      }
      ext.Activate();
    }

    public uint Count() {
      return (uint)(tab.TabExtensions.Count);
    }

    public Extension GetExtension(uint i) {
      // With a single extension, any index returns that one extension without reading the header.
      if (Count() == 1) {
        return new Extension(tab.TabExtensions[0]);
      }
      // Otherwise the position is taken from the header labels, so the order follows the header
      // rather than the TabExtensions order.
      List<System.Windows.Controls.Label> labels = GetExtensionLabels();
      System.Windows.Controls.Label label = labels[(int)i];
      return FindExtension(label);
    }

    public bool IsEqual(System.Windows.Controls.TabItem item) {
      return tab.TabItem == item;
    }

    public uint GetExtensionIndex(Extension ext) {
      // A single extension always has index 0. With several, the index is the matching label's
      // position, or the label count if none matches.
      if (tab.TabExtensions.Count == 1) {
        return 0;
      }
      List<System.Windows.Controls.Label> labels = GetExtensionLabels();
      uint i = 0;
      foreach (System.Windows.Controls.Label item in labels) {
        if (ext.IsEqual(item)) {
          break;
        }
        ++i;
      }
      return i;
    }

    public System.Windows.Controls.TabItem GetTabItem() {
      return tab.TabItem;
    }

    /// <summary>
    /// The header is read as a DockPanel whose child 0 is skipped and whose children 1 to n are
    /// StackPanels, each starting with a Label. For two extensions, labels come from children 1 and
    /// 2. A header of another type, or one with fewer than two children, yields an empty list.
    /// </summary>
    private List<System.Windows.Controls.Label> GetExtensionLabels() {
      List<System.Windows.Controls.Label> labels = new List<System.Windows.Controls.Label>();
      var header = tab.TabItem.Header as System.Windows.Controls.DockPanel;
      if (header != null && header.Children.Count >= 2) {
        for (int i = 0; i < tab.TabExtensions.Count; ++i) {
          var stackPanel = header.Children[i + 1] as System.Windows.Controls.StackPanel;
          var item = stackPanel.Children[0] as System.Windows.Controls.Label;
          labels.Add(item);
        }
      }
      return labels;
    }

    /// <summary>
    /// Finds the extension whose label is this exact Label instance, or returns null if none is.
    /// </summary>
    private Extension FindExtension(System.Windows.Controls.Label label) {
      foreach (TabsStudioExt.TabExtension tabExt in tab.TabExtensions) {
        Extension extPtr = new Extension(tabExt);
        if (extPtr.IsEqual(label)) {
          return extPtr;
        }
      }
      return null;
    }
  }

  /// <summary>
  /// Activation goes through the extension's window.
  /// </summary>
  internal class Extension {
    private TabsStudioExt.TabExtension ext;

    public Extension(TabsStudioExt.TabExtension ext_) {
      ext = ext_;
    }

    public void Activate() {
      ext.Window.Activate();
    }

    public bool IsEqual(System.Windows.Controls.Label label) {
      return ext.Label == label;
    }
  }
}
