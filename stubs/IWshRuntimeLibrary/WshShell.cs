// Stand-in for the Windows Script Host COM class IWshRuntimeLibrary.WshShell, whose interop assembly isn't served.
// It creates the real WScript.Shell COM object (Windows only) and hands its shortcuts back as the
// IWshShortcut interface of IWshRuntimeLibrary/interop.IWshRuntimeLibrary.cs; special folders come from Environment.
using System;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The shell object that creates shortcuts.
    /// </summary>
    public class WshShell
    {
        private readonly object _shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

        public WshSpecialFolders SpecialFolders { get; } = new WshSpecialFolders();

        public IWshShortcut CreateShortcut(string pathLink)
        {
            return (IWshShortcut)_shell.GetType().InvokeMember("CreateShortcut", System.Reflection.BindingFlags.InvokeMethod, null, _shell, new object[] { pathLink });
        }
    }

    /// <summary>
    /// The shell's special folders by name, such as "Desktop".
    /// </summary>
    public class WshSpecialFolders
    {
        public object Item(ref object index)
        {
            // WSH folder names that are not Environment.SpecialFolder names, such as
            // "AllUsersDesktop", give an empty string here.
            return Enum.TryParse((string)index, out Environment.SpecialFolder folder) ? Environment.GetFolderPath(folder) : string.Empty;
        }
    }
}
