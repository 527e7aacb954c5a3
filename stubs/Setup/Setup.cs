// Stand-in installer: registers the stand-in SolidWorks and Visualize folders beside it in the
// installer's product entries, the way the real installers do, so that the benchmark finds them.
using System;
using System.IO;
using Microsoft.Win32;

static class Setup
{
    static void Main()
    {
        string folder = Path.GetDirectoryName(typeof(Setup).Assembly.Location);
        Register("SOLIDWORKS 2024", Path.Combine(folder, "SOLIDWORKS"));
        Register("SOLIDWORKS Visualize 2024", Path.Combine(folder, "SOLIDWORKS Visualize"));
    }

    static void Register(string displayName, string installLocation)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\" + displayName.Replace(" ", "") + @"\InstallProperties"))
        {
            key.SetValue("DisplayName", displayName);
            key.SetValue("InstallLocation", installLocation);
        }
        Console.WriteLine(displayName + " installed in " + installLocation);
    }
}
