/*
 * Creates a Windows shortcut file through the Windows Script Host COM object, pointing at a target
 * path with a description.
 */
using System.Diagnostics.CodeAnalysis;

using IWshRuntimeLibrary;
using WshShell = IWshRuntimeLibrary.WshShell;

namespace Support
{
  [SuppressMessage(
    "Microsoft.Design",
    "CA1060:MovePInvokesToNativeMethodsClass",
    Justification = "This is a targeted use of an 'internal service' method."
  )]
  public static class Shortcut
  {
    #region Methods
    public static void Create(
      in string fileName,
      in string target,
      in string description
    )
    {
      object shell = new WshShell();
      // CreateShortcut opens the link at fileName, or a new one if none exists, and nothing is
      // written until Save.
      var shortcut = (IWshShortcut)((WshShell)shell).CreateShortcut(fileName);
      shortcut.TargetPath = target;
      shortcut.Description = description;
      // Save writes to fileName, replacing any shortcut already there.
      shortcut.Save();
    }
    #endregion
  }
}
