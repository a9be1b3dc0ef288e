using System.Runtime.InteropServices;

namespace CADImport.Extensions.WinApiModule
{
    public abstract class GDIApi
    {
        /// <summary>
        /// Retrieves device-specific information about a specified device.
        /// </summary>
        /// <param name="hdc">Device context.</param>
        /// <param name="nIndex">Specifies the item to return. Use <see cref="DeviceCap"/>.</param>
        /// <returns></returns>
        [DllImport("gdi32.dll", CharSet=CharSet.Ansi)]
        public static extern int GetDeviceCaps(nint hdc, int nIndex);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern uint GetACP();
    }
}
