/*
 * Declares the ole32 calls that load an embedded OLE object from memory and draw it: the bytes are
 * wrapped as ILockBytes, opened as an IStorage, loaded as an IOleObject with OleLoad, then
 * rendered with OleDraw.
 */
using System;
using System.Runtime.InteropServices;
using CADImport;
using CADImport.Extensions.WinApiModule;

namespace C
{
    /// <summary>
    /// Функции ole32 для загрузки и отрисовки внедренных OLE-объектов (только Windows)
    /// </summary>
    internal static class Ole32
    {
        /// <summary>
        /// Same IID as the Guid attribute on OleApi.IOleObject.
        /// </summary>
        internal const string IOleObject = "00000112-0000-0000-C000-000000000046";
        /// <summary>
        /// Combined with STGM_SHARE_EXCLUSIVE by OR to form a grfMode value.
        /// </summary>
        internal const int STGM_READWRITE = 0x00000002;
        internal const int STGM_SHARE_EXCLUSIVE = 0x00000010;

        /// <summary>
        /// HRESULT test: zero and positive codes such as S_FALSE (1) count as success, and negative
        /// codes count as failure.
        /// </summary>
        internal static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        [DllImport("ole32.dll")]
        internal static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out OleApi.ILockBytes ppLkbyt);

        [DllImport("ole32.dll")]
        internal static extern int StgOpenStorageOnILockBytes(OleApi.ILockBytes plkbyt, OleApi.IStorage pstgPriority, int grfMode, IntPtr snbExclude, int reserved, out OleApi.IStorage ppstgOpen);

        [DllImport("ole32.dll")]
        internal static extern int OleLoad(OleApi.IStorage pStg, ref Guid riid, OleApi.IOleClientSite pClientSite, out OleApi.IOleObject ppvObj);

        [DllImport("ole32.dll")]
        internal static extern int OleDraw(OleApi.IOleObject pUnknown, uint dwAspect, IntPtr hdcDraw, ref RECT lprcBounds);
    }
}
