/*
 * Carries the same five value groups as ContainerAdapter (concepts, value units, ranges, ratios
 * and second ratios), but for a creation element and without any conversion.
 */
using System.Collections.Generic;
using LansaLin.Base.Models.Front.CreationPattern.Satellite.Table;

namespace LansaLin.Base.Models.Front.CreationPattern.Satellite
{
    /// <summary>
    /// Допустимые значения элемента шаблона. Кодом описан только ValueUnits; остальные
    /// части хранятся как переданы.
    /// </summary>
    public class ContainerCreation
    {
        public object Concepts { get; }
        public IEnumerable<ValueUnitCreation> ValueUnits { get; }
        public object Ranges { get; }
        public object Ratios { get; }
        public object Ratios2 { get; }

        /// <summary>
        /// No argument is checked, so any group may be null; ValueUnits may be a deferred sequence
        /// that runs again on each enumeration.
        /// </summary>
        public ContainerCreation(object concepts, IEnumerable<ValueUnitCreation> valueUnits, object ranges, object ratios, object ratios2)
        {
            Concepts = concepts;
            ValueUnits = valueUnits;
            Ranges = ranges;
            Ratios = ratios;
            Ratios2 = ratios2;
        }
    }
}
