/*
 * An immutable concept value that converts both ways to the EMC ValueConcept by copying its
 * number, library and id; null on either side converts to null.
 */
using EMC.Api.Base.Models.Shared.SatelliteData;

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

        /// <summary>
        /// The conversion builds through the constructor, so the adapter stays read-only after it
        /// is created.
        /// </summary>
        public static explicit operator ValueConceptAdapter(ValueConcept value)
            => value == null ? null : new ValueConceptAdapter(value.Value, value.Lib, value.Id);
    }
}
