namespace CADImport
{
    public static partial class CADConst
    {
        /// <summary>
        /// Уровень продукта для ключа с флагом "l"
        /// </summary>
        public static readonly string RunTimeLicence = "Run-time licence";

        /// <summary>
        /// Уровень продукта для ключа с флагом "p"
        /// </summary>
        public static readonly string Plataforma = "Platform licence";
    }
}
