/*
 * Keeps Options as XML in Navigator.tss under the add-in settings directory. Load tries that file
 * first, then an older file beside the executing assembly with its extension changed to tss. If
 * the older file loads, it is saved to the new location at once, and if both fail, default Options
 * are returned. Save replaces the file, and every read or write error is swallowed.
 */
namespace TabsStudioNavigator {
  using System;
  using System.IO;
  using System.Reflection;
  using System.Xml.Serialization;

  internal class OptionsStorage {
    private string addinSettingsDirectory;

    public OptionsStorage(string addinSettingsDirectory_) {
      addinSettingsDirectory = addinSettingsDirectory_;
    }

    public Options Load() {
      try {
        using (FileStream fs = new FileStream(GetStoragePath(), FileMode.Open, FileAccess.Read, FileShare.Read)) {
          var serializer = new XmlSerializer(typeof(Options));
          return serializer.Deserialize(fs) as Options;
        }
      }
      catch (Exception) { }

      try {
        using (FileStream fs = new FileStream(GetOldStoragePath(), FileMode.Open, FileAccess.Read, FileShare.Read)) {
          var serializer = new XmlSerializer(typeof(Options));
          var options = serializer.Deserialize(fs) as Options;
          Save(options);
          return options;
        }
      }
      catch (Exception) { }

      return new Options();
    }

    public void Save(Options options) {
      try {
        using (FileStream fs = new FileStream(GetStoragePath(), FileMode.Create)) {
          var serializer = new XmlSerializer(typeof(Options));
          serializer.Serialize(fs, options);
        }
      }
      catch (Exception) { }
    }

    private string GetOldStoragePath() {
      return Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, "tss");
    }

    private string GetStoragePath() {
      return Path.Combine(addinSettingsDirectory, "Navigator.tss");
    }
  }
}
