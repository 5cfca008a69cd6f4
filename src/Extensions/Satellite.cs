/*
 * Converts satellite table data into a ContainerAdapter by sorting each table cell into one of
 * five adapter lists according to its value type and its concept's Lib. Cells of Lib 56 whose type
 * is Range, Ratio, Ratio2 or Value go to the matching unit adapter lists, and every other cell
 * with a concept goes to the concept list. Empty lists are passed on as null, and null is returned
 * when there is nothing to convert.
 */
using System.Collections.Generic;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Base.Models.Api.Request.Shared.Satellite.Table;
using LansaLin.Core.Models.UMKBCoreApiShared.Enums.SemanticGenerator.Satellite;
using LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator.Satellite;

namespace LansaLin.Core.Extensions
{
    public static class Satellite
    {
        /// <summary>
        /// Null input gives null; TableData itself is enumerated directly, and cells without a
        /// concept are skipped.
        /// </summary>
        public static ContainerAdapter ToAdapterSatelliteData(this SatelliteData satelliteData)
        {
            if (satelliteData == null)
                return null;

            var lstTableConceptAdapters = new List<ValueConceptAdapter>();
            var lstTableUnitAdapters = new List<ValueUnitAdapter>();
            var lstTableRangeUnitAdapters = new List<ValueRangeUnitAdapter>();
            var lstTableRatioUnitAdapters = new List<ValueRatioUnitAdapter>();
            var lstTableRatio2UnitAdapters = new List<ValueRatio2UnitAdapter>();

            foreach (var tableCell in satelliteData.TableData)
            {
                if (tableCell.Concept == null) continue;

                // Switches on the pair: a Lib other than 56, or a type not listed, falls to the
                // default concept adapter, which keeps Value1 and the Lib. Value2 is kept only by
                // the range and ratio adapters.
                switch (tableCell.Type, tableCell.Concept.Lib)
                {
                    case (TableRowValueType.Range, 56):
                        lstTableRangeUnitAdapters.Add(new ValueRangeUnitAdapter(tableCell.Value1, tableCell.Value2, tableCell.Concept.Id));
                        break;
                    case (TableRowValueType.Ratio, 56):
                        lstTableRatioUnitAdapters.Add(new ValueRatioUnitAdapter(tableCell.Value1, tableCell.Value2, tableCell.Concept.Id));
                        break;
                    case (TableRowValueType.Ratio2, 56):
                        lstTableRatio2UnitAdapters.Add(new ValueRatio2UnitAdapter(tableCell.Value1, tableCell.Value2, tableCell.Concept.Id));
                        break;
                    case (TableRowValueType.Value, 56):
                        lstTableUnitAdapters.Add(new ValueUnitAdapter(tableCell.Value1, tableCell.Concept.Id));
                        break;
                    default:
                        lstTableConceptAdapters.Add(new ValueConceptAdapter(tableCell.Value1, tableCell.Concept.Lib, tableCell.Concept.Id));
                        break;
                }
            }

            // When no adapter was made, for example because every cell lacks a concept, null is
            // returned instead of an empty container.
            if (lstTableConceptAdapters.Count == 0 && lstTableUnitAdapters.Count == 0 && lstTableRangeUnitAdapters.Count == 0 && lstTableRatioUnitAdapters.Count == 0 && lstTableRatio2UnitAdapters.Count == 0) return null;

            // Each empty list becomes null, so the container holds only the kinds of cell that
            // occurred.
            return new ContainerAdapter(
                lstTableConceptAdapters.Count > 0 ? lstTableConceptAdapters : null,
                lstTableUnitAdapters.Count > 0 ? lstTableUnitAdapters : null,
                lstTableRangeUnitAdapters.Count > 0 ? lstTableRangeUnitAdapters : null,
                lstTableRatioUnitAdapters.Count > 0 ? lstTableRatioUnitAdapters : null,
                lstTableRatio2UnitAdapters.Count > 0 ? lstTableRatio2UnitAdapters : null
            );
        }
    }
}
