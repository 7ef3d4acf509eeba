/*
 * Converts a GDI+ Icon into a WPF ImageSource by way of a GDI bitmap handle, which is freed
 * through gdi32 once WPF has built its own bitmap source from it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Views
{
    internal static class IconUtilities
    {
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        public static ImageSource ToImageSource(this Icon icon)
        {
            // GetHbitmap creates a new GDI bitmap that the caller has to free.
            var hBitmap = icon.ToBitmap().GetHbitmap();
            ImageSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,BitmapSizeOptions.FromEmptyOptions());
            // SetLastError on the import lets Win32Exception report the error code from a failed
            // delete.
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }

            return source;
        }
    }
}
