namespace LansaLin.Base.Enums
{
    /// <summary>
    /// Тип элемента шаблона создания протокола
    /// </summary>
    public enum CreationElementType
    {
        Unknown = 0,
        /// <summary>
        /// Событие
        /// </summary>
        Concept = 1,
        /// <summary>
        /// Уточнение характера или исследования
        /// </summary>
        Clarification = 2,
        /// <summary>
        /// Локализация
        /// </summary>
        Localization = 3
    }
}
