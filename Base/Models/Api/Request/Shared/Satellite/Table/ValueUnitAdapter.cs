/*
 * A single number with a unit, converted both ways to the EMC ValueUnit. The value and unit id are
 * fixed at construction; the unit name is set afterwards and stays null if never set.
 */
using EMC.Api.Base.Models.Shared.SatelliteData;

namespace LansaLin.Base.Models.Api.Request.Shared.Satellite.Table
{
    /// <summary>
    /// Значение с единицей измерения
    /// </summary>
    public class ValueUnitAdapter
    {
        public double Value { get; }
        public long UnitId { get; }
        public string UnitName { get; set; }

        public ValueUnitAdapter(double value, long unitId)
        {
            Value = value;
            UnitId = unitId;
        }

        public static explicit operator ValueUnit(ValueUnitAdapter adapter)
            => adapter == null ? null : new ValueUnit { Value = adapter.Value, UnitId = adapter.UnitId, UnitName = adapter.UnitName };

        /// <summary>
        /// A null ValueUnit converts to null instead of throwing.
        /// </summary>
        public static explicit operator ValueUnitAdapter(ValueUnit value)
            => value == null ? null : new ValueUnitAdapter(value.Value, value.UnitId) { UnitName = value.UnitName };
    }
}
