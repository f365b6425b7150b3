/*
 * Edits the shared Options in a window. The check box starts from cycleTab, and only OK copies its
 * state back and sets DialogResult true, so Cancel leaves the options unchanged.
 */
namespace TabsStudioNavigator {
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for OptionsDialog.xaml
  /// </summary>
  public partial class OptionsDialog : Window {
    private Options options;

    public OptionsDialog(Options options_) {
      options = options_;
      InitializeComponent();
      checkBoxCycleTab.IsChecked = options.cycleTab;
    }

    private void buttonOK_Click(object sender, RoutedEventArgs e) {
      options.cycleTab = checkBoxCycleTab.IsChecked.Value;
      DialogResult = true;
    }
  }
}
