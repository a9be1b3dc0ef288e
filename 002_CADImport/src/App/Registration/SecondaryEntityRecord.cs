using System;

namespace App.Registration
{
    /// <summary>
    /// Данные контекста аннотаций объекта (ACDB_MTEXTOBJECTCONTEXTDATA_CLASS): сырые записи
    /// </summary>
    [Serializable]
    public class SecondaryEntityRecord : HandledObject
    {
    }
}
