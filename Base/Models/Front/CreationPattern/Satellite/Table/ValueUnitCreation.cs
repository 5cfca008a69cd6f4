using System.Collections.Generic;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Front.CreationPattern.Shared;

namespace LansaLin.Base.Models.Front.CreationPattern.Satellite.Table
{
    /// <summary>
    /// Значение с единицей: тип данных и допустимые единицы измерения
    /// </summary>
    public class ValueUnitCreation
    {
        public DataType DataType { get; }
        public List<UnitCreation> Units { get; }

        public ValueUnitCreation(DataType dataType, List<UnitCreation> units)
        {
            DataType = dataType;
            Units = units;
        }
    }
}
