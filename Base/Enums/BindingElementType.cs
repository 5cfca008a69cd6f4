namespace LansaLin.Base.Enums
{
    /// <summary>
    /// Тип связки элементов: значение — класс связи (Plex.Level) базы знаний.
    /// </summary>
    public enum BindingElementType : ushort
    {
        /// <summary>
        /// Родитель → потомок (Consts.GET_PARENTS_CHIELDS_LEVELS)
        /// </summary>
        ParentChield = 2,
        /// <summary>
        /// Деление параметрического события
        /// </summary>
        ParametricDivision = 820,
        /// <summary>
        /// Событие → локализация
        /// </summary>
        EventLocalization = 1062,
        /// <summary>
        /// Событие → уточнение характера
        /// </summary>
        EventCharacter = 1063,
        /// <summary>
        /// Протокол → событие
        /// </summary>
        ProtocolEvent = 1065,
        /// <summary>
        /// Протокол → событие (дополнительная связь)
        /// </summary>
        ProtocolEventAdditional = 1407,
        /// <summary>
        /// Событие → уточнение исследования
        /// </summary>
        EventResearch = 1582
    }
}
