/*
 * Holds the values attached to an event or clarification in five typed lists and converts the
 * whole set to and from the EMC Container with explicit casts. Each list is converted item by item
 * with the matching adapter cast, so order and length are kept.
 */
using System.Collections.Generic;
using System.Linq;
using EMC.Api.Base.Models.Shared.SatelliteData;
using LansaLin.Base.Models.Api.Request.Shared.Satellite.Table;

namespace LansaLin.Base.Models.Api.Request.Shared.Satellite
{
    /// <summary>
    /// Значения события или уточнения: концепты, значения с единицей, диапазоны, отношения.
    /// Приводится к Container ЭМК и обратно; значения копируются, null-список остаётся null.
    /// </summary>
    public class ContainerAdapter
    {
        /// <summary>
        /// The properties are get-only, but they hold the very lists passed to the constructor, so
        /// changing those lists later changes this adapter.
        /// </summary>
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

            // Ranges, ratios and second ratios all become ValueTwoUnit, so on the EMC side only
            // the list a value sits in tells the three kinds apart.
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

            // On the way back, each list picks its adapter type by position: Ranges gives range
            // adapters, Ratios gives ratio adapters, and Ratios2 gives second ratio adapters.
            return new ContainerAdapter(
                container.Concepts?.Select(x => (ValueConceptAdapter)x).ToList(),
                container.Values?.Select(x => (ValueUnitAdapter)x).ToList(),
                container.Ranges?.Select(x => (ValueRangeUnitAdapter)x).ToList(),
                container.Ratios?.Select(x => (ValueRatioUnitAdapter)x).ToList(),
                container.Ratios2?.Select(x => (ValueRatio2UnitAdapter)x).ToList());
        }
    }
}
