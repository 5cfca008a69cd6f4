namespace LansaLin.Base.Enums
{
    /// <summary>
    /// Тип вводимого значения
    /// </summary>
    public enum DataType
    {
        None = 0,
        Number = 1,
        Persent = 2,
        /// <summary>
        /// Число или процент, с добавлением единиц
        /// </summary>
        PersentAndAdding = 3
    }
}
