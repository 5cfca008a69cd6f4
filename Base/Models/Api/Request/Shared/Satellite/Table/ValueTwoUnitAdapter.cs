/*
 * The shared base of the range and ratio adapters: two numbers and a unit id fixed at
 * construction, a settable unit name, and one cast to the EMC ValueTwoUnit that serves all three
 * subclasses.
 */
using EMC.Api.Base.Models.Shared.SatelliteData;

namespace LansaLin.Base.Models.Api.Request.Shared.Satellite.Table
{
    /// <summary>
    /// Два значения с единицей измерения: общая часть диапазона и отношений
    /// </summary>
    public abstract class ValueTwoUnitAdapter
    {
        public double Value1 { get; }
        public double Value2 { get; }
        public long UnitId { get; }
        /// <summary>
        /// UnitName is the only settable member, so the derived casts fill it in after the
        /// constructor runs.
        /// </summary>
        public string UnitName { get; set; }

        protected ValueTwoUnitAdapter(double value1, double value2, long unitId)
        {
            Value1 = value1;
            Value2 = value2;
            UnitId = unitId;
        }

        public static explicit operator ValueTwoUnit(ValueTwoUnitAdapter adapter)
            => adapter == null ? null : new ValueTwoUnit { Value1 = adapter.Value1, Value2 = adapter.Value2, UnitId = adapter.UnitId, UnitName = adapter.UnitName };
    }
}
