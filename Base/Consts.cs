using System.Collections.Generic;

namespace LansaLin.Base
{
    /// <summary>
    /// Общие константы: библиотеки и классы связей базы знаний.
    /// LongID = id * 10000 + lib (UMKBCoreAPI.Common.Converters.GetLongID).
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Библиотеки, по которым семантический генератор ищет события и уточнения:
        /// библиотеки находок (9, 10, 25, 38, 44) и локализаций (6).
        /// </summary>
        public static readonly List<ushort> CONTEXT_LIBS = new List<ushort> { 9, 10, 25, 38, 44, 6 };

        /// <summary>
        /// Библиотеки, для концептов которых имена подтягиваются из базы знаний по LibId:
        /// протоколы (81), находки (9, 10, 25, 38, 44), локализации (1, 6, 16, 20).
        /// </summary>
        public static readonly HashSet<ushort> GET_NAMES_LIBS = new HashSet<ushort> { 81, 9, 10, 25, 38, 44, 1, 6, 16, 20 };

        /// <summary>
        /// Классы связей для поиска родителей и потомков.
        /// </summary>
        public static readonly List<ushort> GET_PARENTS_CHIELDS_LEVELS = new List<ushort>
        {
            2 // класс связи родитель → потомок
        };

        /// <summary>
        /// Единицы измерения (библиотека 56) для параметрических событий без своих единиц:
        /// LongID → краткое имя.
        /// </summary>
        public static readonly Dictionary<ulong, string> DEFAULT_UNITS = new Dictionary<ulong, string>
        {
            [10056] = "°C",
            [20056] = "мм рт. ст."
        };
    }
}
