using System;
using System.Runtime.InteropServices;

namespace GaldaRix
{
    internal static class NativeMethods
    {
        /// <summary>Frees a GDI object, such as the HBITMAP that Bitmap.GetHbitmap returns.</summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);
    }
}
