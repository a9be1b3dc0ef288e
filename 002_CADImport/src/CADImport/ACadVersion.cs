namespace CADImport
{
    /// <summary>
    /// Версии DWG по строке версии файла (те же значения, что DWGVersion)
    /// </summary>
    internal static class ACadVersion
    {
        public const DWGVersion AC1012 = DWGVersion.R13;
        public const DWGVersion AC1015 = DWGVersion.R2000;
        public const DWGVersion AC1018 = DWGVersion.R2004;
        public const DWGVersion AC1021 = DWGVersion.R2007;
        public const DWGVersion AC1024 = DWGVersion.R2010;
        public const DWGVersion AC1027 = DWGVersion.R2013;
        public const DWGVersion AC1032 = DWGVersion.R2018;
    }
}
