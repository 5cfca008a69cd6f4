using LansaLin.Base.Enums;

namespace LansaLin.Base.Models.Cache
{
    /// <summary>
    /// Данные связки родителя и потомка в кеше: класс связи и направление обхода (Route)
    /// </summary>
    public struct BindingData
    {
        public BindingElementType Type { get; set; }
        public short Route { get; set; }
    }
}
