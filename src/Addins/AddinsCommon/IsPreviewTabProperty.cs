/*
 * Reads a tab element's IsPreviewTab dependency property through a descriptor found by name on the
 * first call and then reused, resolved against that first tab's type.
 */
namespace AddinsCommon {
  using System.ComponentModel;
  using System.Windows;

  internal class IsPreviewTabProperty {
    private DependencyPropertyDescriptor isPreviewTabDescriptor;

    public bool IsPreviewTab(UIElement tab) {
      if (isPreviewTabDescriptor == null) {
        isPreviewTabDescriptor = DependencyPropertyDescriptor.FromName("IsPreviewTab", tab.GetType(), tab.GetType());
      }
      return (bool)isPreviewTabDescriptor.GetValue(tab);
    }
  }
}
