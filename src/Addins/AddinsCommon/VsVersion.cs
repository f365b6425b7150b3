/*
 * Sorts the host into one of a few shells from the automation object's name and version string,
 * then answers whether that shell is WPF-based and whether it is VS14 or SSMS2016, the pair for
 * which Commands skips command registration.
 */
namespace AddinsCommon {
  using EnvDTE80;

  internal class VsVersion {
    private EnvDTE80.DTE2 dte;
    private Version version;

    public VsVersion(EnvDTE80.DTE2 dte_) {
      dte = dte_;
      version = DetectVersion();
    }

    public bool IsWpfShell() {
      return version == Version.VS2010 || version == Version.VS11 || version == Version.VS14 || version == Version.SSMS2012 || version == Version.SSMS2016;
    }

    public bool IsExtension() {
      return version == Version.VS14 || version == Version.SSMS2016;
    }

    private Version DetectVersion() {
      // Management Studio is told apart by name, and its major number is read from the two
      // characters at offset 6 of the version string, so "13" gives SSMS2016 and "11" or "12"
      // gives SSMS2012.
      if (dte.Name.Equals("Microsoft SQL Server Management Studio")) {
        string v = dte.Version.Substring(6, 2);
        if (v.Equals("13")) {
          return Version.SSMS2016;
        } else if (v.Equals("11") || v.Equals("12")) {
          return Version.SSMS2012;
        } else {
          return Version.SSMS;
        }
      } else if (dte.Version.Equals("10.0")) {
        return Version.VS2010;
      } else if (dte.Version.Equals("11.0") || dte.Version.Equals("12.0")) {
        return Version.VS11;
      } else if (dte.Version.Equals("14.0") || dte.Version.Equals("15.0")) {
        return Version.VS14;
      } else {
        // Any Visual Studio version not listed above, older or newer, falls back to VS2008, which
        // counts as neither WPF nor extension.
        return Version.VS2008;
      }
    }

    private enum Version {
      VS2008,
      VS2010,
      VS11,
      VS14,
      SSMS,
      SSMS2012,
      SSMS2016
    }
  }
}
