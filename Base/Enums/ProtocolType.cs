namespace LansaLin.Base.Enums
{
    /// <summary>
    /// Тип протокола по его группе.
    /// Группа 10081 называется Default (Technical) и LabAuto (Front.Transferrer);
    /// группы 2690081, 2700081, 2710081 называются OnlyEMC (Technical) и Children (Front.Transferrer).
    /// </summary>
    public enum ProtocolType
    {
        Unknown = 0,
        Default = 1,
        OnlyEMC = 2,
        Children = 3,
        LabAuto = 4
    }
}
