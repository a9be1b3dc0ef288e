using System;
using System.Runtime.InteropServices;

namespace CADImport.Extensions.WinApiModule
{
    /// <summary>
    /// COM-интерфейсы OLE, через которые ole32 загружает и рисует внедренный объект (OLE2FRAME).
    /// Методы интерфейсов не вызываются напрямую: объекты передаются в функции ole32 (C.gw).
    /// </summary>
    public static class OleApi
    {
        [ComImport, Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IOleObject
        {
        }

        [ComImport, Guid("0000000A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface ILockBytes
        {
        }

        [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IStorage
        {
        }

        [ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IOleClientSite
        {
        }
    }
}
