// A plain stand-in for InstallUtil, the setup's custom-action runner (Mono's installutil can't host SetupDll):
// InstallUtil.exe [/u] [/name=value ...] PATH/SetupDll.dll creates each [RunInstaller(true)] type of the
// assembly, gives it a Context with each option and assemblypath, and runs its install, or with /u its uninstall.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

public static class InstallUtil
{
    public static void Main(string[] args)
    {
        string assemblyPath = Path.GetFullPath(args[args.Length - 1]);
        string[] steps = args.Contains("/u")
            ? new[] { "OnBeforeUninstall", "Uninstall", "OnAfterUninstall" }
            : new[] { "OnBeforeInstall", "Install", "OnAfterInstall" };
        foreach (Type type in Assembly.LoadFrom(assemblyPath).GetExportedTypes())
        {
            var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (runInstaller == null || !runInstaller.RunInstaller)
                continue;
            var installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext();
            foreach (string option in args.Where(a => a.StartsWith("/")))
            {
                string[] pair = option.Substring(1).Split(new[] { '=' }, 2);
                installer.Context.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }
            installer.Context.Parameters["assemblypath"] = assemblyPath;
            // Unlike InstallUtil, nothing calls Commit or Rollback, and state is never saved, so
            // uninstall starts empty.
            var state = new Hashtable();
            foreach (string step in steps)
                typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(installer, new object[] { state });
        }
    }
}
