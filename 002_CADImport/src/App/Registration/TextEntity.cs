/*
 * Represents a text entity that always reports its type as Text and sets Handle to zero, ignoring
 * whatever handle it is given.
 */
using System;
using CADImport;
using CADImport.Professional;

namespace App.Registration
{
    [Serializable]
    internal class TextEntity : CADText
    {
        public override EntityType EntType
        {
            get
            {
                return EntityType.Text;
            }
        }

        protected override void SetHandle(ulong handle)
        {
            this.Handle = 0;
        }
    }
}
