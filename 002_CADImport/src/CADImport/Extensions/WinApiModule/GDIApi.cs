using System.Runtime.InteropServices;

namespace CADImport.Extensions.WinApiModule
{
    public abstract partial class GDIApi
    {
        /// <summary>
        /// Retrieves device-specific information about a specified device.
        /// </summary>
        /// <param name="hdc">Device context.</param>
        /// <param name="nIndex">Specifies the item to return. Use <see cref="DeviceCap"/>.</param>
        /// <returns></returns>
        [DllImport("gdi32.dll", EntryPoint="GetDeviceCaps", CharSet=CharSet.Ansi)]
        private static extern int gdi32GetDeviceCaps(nint hdc, int nIndex);

        /// <summary>
        /// Returns the identifier of the system's active ANSI code page.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern uint GetACP();
    }
}
