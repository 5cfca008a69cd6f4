namespace LansaLin.Base.Enums
{
    /// <summary>
    /// Источник (справочник) концептов: значение — номер библиотеки.
    /// </summary>
    public enum Provider : ushort
    {
        SNOMED = 9,
        LOINC = 38,
        NMU = 81
    }
}
