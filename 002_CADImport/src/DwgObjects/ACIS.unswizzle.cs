/*
 * Holds the metadata of one section as plain get/set properties with no checks, so any stored
 * value, negatives included, comes back as set. The constructor creates an empty subsections list,
 * so a new instance has no null list unless a caller replaces the public field.
 */
namespace DwgObjects
{
    using System;

    [Serializable()]
	internal class SectionInfo
    {
        private int sectionNumber;
        private int sectionSize;
        private int sectionAddress;
        private int packSize;
        private int unpackSize;
        private string name;
        private int extra;
        /// <summary>
        /// Untyped public list; this class adds nothing to it and sets no rule on what callers put
        /// in.
        /// </summary>
        public System.Collections.ArrayList subsections;

        /// <summary>
        /// Besides allocating the list, nothing is set, so numeric fields start at 0 and name at
        /// null.
        /// </summary>
        public SectionInfo()
        {
            this.subsections = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Extra has no meaning assigned in this class; it only stores what is given.
        /// </summary>
        public int Extra
        {
            get
            {
                return this.extra;
            }

            set
            {
                this.extra = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        public int PackSize
        {
            get
            {
                return this.packSize;
            }

            set
            {
                this.packSize = value;
            }
        }

        public int SectionAddress
        {
            get
            {
                return this.sectionAddress;
            }

            set
            {
                this.sectionAddress = value;
            }
        }

        public int SectionNumber
        {
            get
            {
                return this.sectionNumber;
            }

            set
            {
                this.sectionNumber = value;
            }
        }

        public int SectionSize
        {
            get
            {
                return this.sectionSize;
            }

            set
            {
                this.sectionSize = value;
            }
        }

        public int UnpackSize
        {
            get
            {
                return this.unpackSize;
            }

            set
            {
                this.unpackSize = value;
            }
        }
    }
}
