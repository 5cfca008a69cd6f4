using LansaLin.Base.Enums;

namespace LansaLin.Base.Extensions
{
    public static class BindingElementTypeExtensions
    {
        /// <summary>
        /// Тип элемента по классу связи с родителем: протокол → событие and the division of a
        /// parametric event give Concept, event → character/research give Clarification,
        /// event → localization gives Localization; a plain parent → child link says nothing of
        /// the element, so it and any other class give Unknown.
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
