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

    /// <summary>
    /// Тип протокола по его группе.
    /// Group 10081 is named Default (Technical) and LabAuto (Front.Transferrer);
    /// groups 2690081, 2700081, 2710081 are named OnlyEMC (Technical) and Children (Front.Transferrer).
    /// </summary>
    public enum ProtocolType
    {
        Unknown = 0,
        Default = 1,
        OnlyEMC = 2,
        Children = 3,
        LabAuto = 4
    }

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

    /// <summary>
    /// Тип связки элементов: the value is the link class (Plex.Level) of the knowledge base.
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

    /// <summary>
    /// Источник (справочник) концептов: the value is the library number.
    /// </summary>
    public enum Provider : ushort
    {
        SNOMED = 9,
        LOINC = 38,
        NMU = 81
    }
}
