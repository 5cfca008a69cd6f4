namespace LansaLin.Base.Enums
{
    /// <summary>
    /// Результат записи или замены протокола
    /// </summary>
    public enum ProtocolResultStatus
    {
        None = 0,
        Modified = 1,
        Success = 2,
        Warning = 3,
        Fail = 4
    }
}
