/*
 * Its only member beyond the base is the cast from ValueTwoUnit; converting back uses the
 * inherited cast.
 */
using EMC.Api.Base.Models.Shared.SatelliteData;

namespace LansaLin.Base.Models.Api.Request.Shared.Satellite.Table
{
    /// <summary>
    /// Отношение значений (value1 / value2) с единицей измерения
    /// </summary>
    public class ValueRatioUnitAdapter : ValueTwoUnitAdapter
    {
        public ValueRatioUnitAdapter(double value1, double value2, long unitId) : base(value1, value2, unitId) { }

        /// <summary>
        /// Any ValueTwoUnit can be cast here, because nothing in the value marks it as a ratio.
        /// </summary>
        public static explicit operator ValueRatioUnitAdapter(ValueTwoUnit value)
            => value == null ? null : new ValueRatioUnitAdapter(value.Value1, value.Value2, value.UnitId) { UnitName = value.UnitName };
    }
}
