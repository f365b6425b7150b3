/*
 * Checks how OptionsStorage saves and loads options, each test in a fresh temporary directory. It
 * covers a round trip, moving an old file from beside the assembly into the directory, and falling
 * back to defaults.
 */
namespace TabsStudioNavigator {
  using System;
  using System.IO;
  using Xunit;

  public class OptionsStorageTests {
    public static string NewSettingsDirectory() {
      // The directory is named by a new Guid under the temp path, so each call gives a distinct
      // empty one.
      return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }

    [Fact]
    public void SavedOptionsLoadBack() {
      string dir = NewSettingsDirectory();
      new OptionsStorage(dir).Save(new Options { cycleTab = true });
      Assert.True(new OptionsStorage(dir).Load().cycleTab);
    }

    [Fact]
    public void OldOptionsBesideTheAssemblyMoveIntoTheSettingsDirectory() {
      string dir = NewSettingsDirectory();
      // The old file has the assembly's name with a .tss extension.
      string oldPath = Path.ChangeExtension(typeof(OptionsStorage).Assembly.Location, "tss");
      File.WriteAllText(oldPath, "<Options><cycleTab>true</cycleTab></Options>");
      try {
        Assert.True(new OptionsStorage(dir).Load().cycleTab);
      } finally {
        File.Delete(oldPath);
      }
      // The old file is gone by now, so this passing shows the value was kept in the settings
      // directory.
      Assert.True(new OptionsStorage(dir).Load().cycleTab);
    }

    [Fact]
    public void MissingOrUnreadableOptionsGiveTheDefaults() {
      string dir = NewSettingsDirectory();
      Assert.False(new OptionsStorage(dir).Load().cycleTab);
      // Garbage in Navigator.tss must not throw; Load returns the defaults.
      File.WriteAllText(Path.Combine(dir, "Navigator.tss"), "not options");
      Assert.False(new OptionsStorage(dir).Load().cycleTab);
    }
  }
}
