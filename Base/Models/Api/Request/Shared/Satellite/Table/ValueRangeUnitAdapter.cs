/*
 * Adds only a cast from the EMC ValueTwoUnit; the cast back to ValueTwoUnit is inherited from the
 * base adapter.
 */
using EMC.Api.Base.Models.Shared.SatelliteData;

namespace LansaLin.Base.Models.Api.Request.Shared.Satellite.Table
{
    /// <summary>
    /// Диапазон значений (от value1 до value2) с единицей измерения
    /// </summary>
    public class ValueRangeUnitAdapter : ValueTwoUnitAdapter
    {
        public ValueRangeUnitAdapter(double value1, double value2, long unitId) : base(value1, value2, unitId) { }

        /// <summary>
        /// UnitName is set after construction because the constructor takes only the two values and
        /// the unit id.
        /// </summary>
        public static explicit operator ValueRangeUnitAdapter(ValueTwoUnit value)
            => value == null ? null : new ValueRangeUnitAdapter(value.Value1, value.Value2, value.UnitId) { UnitName = value.UnitName };
    }
}
