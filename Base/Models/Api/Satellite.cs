using System.Collections.Generic;
using System.Linq;
using EMC.Api.Base.Models.Shared.SatelliteData;
using LansaLin.Base.Models.Api.Request.Shared.Satellite.Table;

namespace LansaLin.Base.Models.Api.Request.Shared.Satellite
{
    /// <summary>
    /// Значения события или уточнения: концепты, значения с единицей, диапазоны, отношения.
    /// Converts both ways to the EMC Container; every value is copied, a null list stays null.
    /// </summary>
    public class ContainerAdapter
    {
        public List<ValueConceptAdapter> ConceptAdapters { get; }
        public List<ValueUnitAdapter> ValueUnitAdapters { get; }
        public List<ValueRangeUnitAdapter> RangeAdapters { get; }
        public List<ValueRatioUnitAdapter> RatioAdapters { get; }
        public List<ValueRatio2UnitAdapter> Ratio2Adapters { get; }

        public ContainerAdapter(
            List<ValueConceptAdapter> conceptAdapters = null,
            List<ValueUnitAdapter> valueUnitAdapters = null,
            List<ValueRangeUnitAdapter> rangeAdapters = null,
            List<ValueRatioUnitAdapter> ratioAdapters = null,
            List<ValueRatio2UnitAdapter> ratio2Adapters = null)
        {
            ConceptAdapters = conceptAdapters;
            ValueUnitAdapters = valueUnitAdapters;
            RangeAdapters = rangeAdapters;
            RatioAdapters = ratioAdapters;
            Ratio2Adapters = ratio2Adapters;
        }

        public static explicit operator Container(ContainerAdapter adapter)
        {
            if (adapter == null)
            {
                return null;
            }

            return new Container
            {
                Concepts = adapter.ConceptAdapters?.Select(x => (ValueConcept)x).ToList(),
                Values = adapter.ValueUnitAdapters?.Select(x => (ValueUnit)x).ToList(),
                Ranges = adapter.RangeAdapters?.Select(x => (ValueTwoUnit)x).ToList(),
                Ratios = adapter.RatioAdapters?.Select(x => (ValueTwoUnit)x).ToList(),
                Ratios2 = adapter.Ratio2Adapters?.Select(x => (ValueTwoUnit)x).ToList()
            };
        }

        public static explicit operator ContainerAdapter(Container container)
        {
            if (container == null)
            {
                return null;
            }

            return new ContainerAdapter(
                container.Concepts?.Select(x => (ValueConceptAdapter)x).ToList(),
                container.Values?.Select(x => (ValueUnitAdapter)x).ToList(),
                container.Ranges?.Select(x => (ValueRangeUnitAdapter)x).ToList(),
                container.Ratios?.Select(x => (ValueRatioUnitAdapter)x).ToList(),
                container.Ratios2?.Select(x => (ValueRatio2UnitAdapter)x).ToList());
        }
    }

    /// <summary>
    /// Значения протокола. The EMC ProtocolContainer holds no values yet, so the conversions
    /// only keep null as null.
    /// </summary>
    public class ProtocolContainerAdapter
    {
        public static explicit operator ProtocolContainer(ProtocolContainerAdapter adapter)
            => adapter == null ? null : new ProtocolContainer();

        public static explicit operator ProtocolContainerAdapter(ProtocolContainer container)
            => container == null ? null : new ProtocolContainerAdapter();
    }
}

namespace LansaLin.Base.Models.Api.Request.Shared.Satellite.Table
{
    /// <summary>
    /// Значение-концепт: число и концепт (библиотека, id)
    /// </summary>
    public class ValueConceptAdapter
    {
        public double Value { get; }
        public ushort Lib { get; }
        public long Id { get; }

        public ValueConceptAdapter(double value, ushort lib, long id)
        {
            Value = value;
            Lib = lib;
            Id = id;
        }

        public static explicit operator ValueConcept(ValueConceptAdapter adapter)
            => adapter == null ? null : new ValueConcept { Value = adapter.Value, Lib = adapter.Lib, Id = adapter.Id };

        public static explicit operator ValueConceptAdapter(ValueConcept value)
            => value == null ? null : new ValueConceptAdapter(value.Value, value.Lib, value.Id);
    }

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

        public static explicit operator ValueUnitAdapter(ValueUnit value)
            => value == null ? null : new ValueUnitAdapter(value.Value, value.UnitId) { UnitName = value.UnitName };
    }

    /// <summary>
    /// Два значения с единицей измерения: общая часть диапазона и отношений
    /// </summary>
    public abstract class ValueTwoUnitAdapter
    {
        public double Value1 { get; }
        public double Value2 { get; }
        public long UnitId { get; }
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

    /// <summary>
    /// Диапазон значений (от value1 до value2) с единицей измерения
    /// </summary>
    public class ValueRangeUnitAdapter : ValueTwoUnitAdapter
    {
        public ValueRangeUnitAdapter(double value1, double value2, long unitId) : base(value1, value2, unitId) { }

        public static explicit operator ValueRangeUnitAdapter(ValueTwoUnit value)
            => value == null ? null : new ValueRangeUnitAdapter(value.Value1, value.Value2, value.UnitId) { UnitName = value.UnitName };
    }

    /// <summary>
    /// Отношение значений (value1 / value2) с единицей измерения
    /// </summary>
    public class ValueRatioUnitAdapter : ValueTwoUnitAdapter
    {
        public ValueRatioUnitAdapter(double value1, double value2, long unitId) : base(value1, value2, unitId) { }

        public static explicit operator ValueRatioUnitAdapter(ValueTwoUnit value)
            => value == null ? null : new ValueRatioUnitAdapter(value.Value1, value.Value2, value.UnitId) { UnitName = value.UnitName };
    }

    /// <summary>
    /// Отношение значений второго вида (value1 : value2) с единицей измерения
    /// </summary>
    public class ValueRatio2UnitAdapter : ValueTwoUnitAdapter
    {
        public ValueRatio2UnitAdapter(double value1, double value2, long unitId) : base(value1, value2, unitId) { }

        public static explicit operator ValueRatio2UnitAdapter(ValueTwoUnit value)
            => value == null ? null : new ValueRatio2UnitAdapter(value.Value1, value.Value2, value.UnitId) { UnitName = value.UnitName };
    }
}
