using System;
using Microsoft.Win32;

namespace SelreRia.Utilities
{
    /// <summary>
    /// Facts about the machine the program runs on.
    /// </summary>
    public static class DeviceUtils
    {
        private const string BiosKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";

        /// <summary>
        /// The machine's model as its firmware names it (for example "Surface Pro 7"), or null when it can't be read.
        /// </summary>
        public static string GetModel()
        {
            try
            {
                // GetValue returns null when the key or value is missing, and "as string" also
                // turns a non-string value into null.
                return Registry.GetValue(BiosKey, "SystemProductName", null) as string;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
