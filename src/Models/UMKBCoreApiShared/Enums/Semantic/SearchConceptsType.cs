namespace LansaLin.Core.Models.UMKBCoreApiShared.Enums.Semantic
{
    /// <summary>
    /// How concepts are searched.
    /// Values are explicit; keep them stable if stored or sent as numbers.
    /// </summary>
    public enum SearchConceptsType
    {
        /// <summary>
        /// Стандартный
        /// </summary>
        Default = 0,
        /// <summary>
        /// Жесткий поиск по данным парсеров концептов
        /// </summary>
        HardSearchByParsConcepts = 1,
        /// <summary>
        /// Жесткий поиск по данным парсеров
        /// </summary>
        HardSearchByParsers = 2
    }
}
