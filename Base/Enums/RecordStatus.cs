namespace LansaLin.Base.Enums
{
    /// <summary>
    /// Статус записи (протокола). Значение -100500 используется как приведение без имени (EMCUtility).
    /// </summary>
    public enum RecordStatus
    {
        None = 0,
        /// <summary>
        /// Все данные не корректны
        /// </summary>
        AllNo = 1,
        /// <summary>
        /// Протокол отменен (удален)
        /// </summary>
        Deleted = -100
    }
}
