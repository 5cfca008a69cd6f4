/*
 * Differs from the range and ratio adapters only by its type, which ContainerAdapter uses to keep
 * it in the Ratios2 list.
 */
using EMC.Api.Base.Models.Shared.SatelliteData;

namespace LansaLin.Base.Models.Api.Request.Shared.Satellite.Table
{
    /// <summary>
    /// Отношение значений второго вида (value1 : value2) с единицей измерения
    /// </summary>
    public class ValueRatio2UnitAdapter : ValueTwoUnitAdapter
    {
        public ValueRatio2UnitAdapter(double value1, double value2, long unitId) : base(value1, value2, unitId) { }

        /// <summary>
        /// Copies both values, the unit id and the unit name; null gives null.
        /// </summary>
        public static explicit operator ValueRatio2UnitAdapter(ValueTwoUnit value)
            => value == null ? null : new ValueRatio2UnitAdapter(value.Value1, value.Value2, value.UnitId) { UnitName = value.UnitName };
    }
}
