// Stand-in for Visual Studio's automation object, which the host hands to its add-ins: a DTE2 whose
// Commands records the named commands added, and document windows whose Activate() calls back the
// host. Only the members that Navigator and the example call answer; any other throws NotSupportedException.
namespace VisualStudioStub {
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using EnvDTE;
  using EnvDTE80;

  public class VisualStudio {
    public DTE2 Dte { get; }
    public List<string> NamedCommands { get; } = new List<string>();

    public VisualStudio(string name, string version) {
      var commands = AutomationProxy.Create<Commands2>(new Dictionary<string, Func<object[], object>> {
        { "AddNamedCommand2", args => { NamedCommands.Add((string)args[1]); return null; } }
      });
      Dte = AutomationProxy.Create<DTE2>(new Dictionary<string, Func<object[], object>> {
        { "get_Name", args => name },
        { "get_Version", args => version },
        { "get_Commands", args => commands }
      });
    }

    /// <summary>
    /// Activate only runs the callback here; in Visual Studio it brings the window forward and
    /// focuses it.
    /// </summary>
    public Window CreateWindow(Action activate) {
      return AutomationProxy.Create<Window>(new Dictionary<string, Func<object[], object>> {
        { "Activate", args => { activate(); return null; } }
      });
    }
  }

  public class AutomationProxy : DispatchProxy {
    private Dictionary<string, Func<object[], object>> members;

    public static T Create<T>(Dictionary<string, Func<object[], object>> members_) {
      T proxy = Create<T, AutomationProxy>();
      ((AutomationProxy)(object)proxy).members = members_;
      return proxy;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args) {
      Func<object[], object> member;
      if (!members.TryGetValue(targetMethod.Name, out member)) {
        throw new NotSupportedException(targetMethod.DeclaringType.Name + "." + targetMethod.Name);
      }
      return member(args);
    }
  }
}
