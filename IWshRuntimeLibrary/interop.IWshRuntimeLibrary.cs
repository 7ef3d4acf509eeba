/*
 * Declares the COM interface of a shell shortcut object, so managed code can read its full path,
 * get and set its description and target path, and write it out with Save. Each call goes through
 * COM interop: the runtime dispatches every member by its DispId, and strings cross the boundary
 * as BSTRs. With TypeIdentifier and the Guid, the runtime treats this declaration as equivalent to
 * any other declaration that carries the same GUID. The Guid and the DispIds must not change,
 * because the COM object matches members by them and not by their names.
 */
namespace IWshRuntimeLibrary {

    // RCW interface generated from COM metadata.
    // The interface ID is taken from metadata.

    [System.Runtime.InteropServices.ComImport, 
     System.Reflection.DefaultMember("FullName"), 
     System.Runtime.InteropServices.Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), 
     System.Runtime.InteropServices.TypeIdentifier()]
    public interface IWshShortcut {

        // Properties:
        // FullName

        [System.Runtime.InteropServices.DispId(0)]
        string FullName {
            // FullName has DispId 0 and is named by DefaultMember, which makes it the default
            // property, and it has no setter, so callers can only read it.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(0)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        // Description

        [System.Runtime.InteropServices.DispId(1001)]
        string Description {
            // The BSTR the COM object returns is converted into a managed string.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1001)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;

            // The value is passed in only and sent as a BSTR; the change is written to the
            // shortcut file by Save.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1001)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        // TargetPath

        [System.Runtime.InteropServices.DispId(1005)]
        string TargetPath {
            // Reads the shortcut's target through DispId 1005, which both accessors share.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1005)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;

            // Setting the target changes only the object in memory until Save is called.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1005)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        // Methods:

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2001)]
        void Save();
    }
}
