using LansaLin.Base.Enums;

namespace LansaLin.Base.Extensions
{
    public static class BindingElementTypeExtensions
    {
        /// <summary>
        /// Тип элемента по классу связи с родителем: протокол → событие и деление
        /// параметрического события — Concept, событие → характер/исследование —
        /// Clarification, событие → локализация — Localization; простая связь родитель →
        /// потомок ничего не говорит об элементе, поэтому она и прочие классы — Unknown.
        /// </summary>
        public static CreationElementType ToType(this BindingElementType type) => type switch
        {
            BindingElementType.ProtocolEvent => CreationElementType.Concept,
            BindingElementType.ProtocolEventAdditional => CreationElementType.Concept,
            BindingElementType.ParametricDivision => CreationElementType.Concept,
            BindingElementType.EventCharacter => CreationElementType.Clarification,
            BindingElementType.EventResearch => CreationElementType.Clarification,
            BindingElementType.EventLocalization => CreationElementType.Localization,
            _ => CreationElementType.Unknown
        };
    }
}
