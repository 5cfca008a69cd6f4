// Stand-in for the EMC.Api.Base client library of the EMC medical card store (not on NuGet):
// the stored element, its enums and its satellite value containers, written from their callers in src/.
using System;
using System.Collections.Generic;
using EMC.Api.Base.Models.Enums;
using EMC.Api.Base.Models.Shared.SatelliteData;

namespace EMC.Api.Base.Models
{
    /// <summary>
    /// Элемент медицинской карты: протокол, событие или уточнение
    /// </summary>
    public class EMCElement
    {
        public string Id { get; set; }
        public string RootId { get; set; }
        public string HeaderId { get; set; }
        public string StartId { get; set; }
        public string EndId { get; set; }
        public ElementStatus Status { get; set; }
        public ElementType Type { get; set; }
        public ulong PatientId { get; set; }
        public ulong? Level { get; set; }
        public DateTime CreationTime { get; set; }
        public ulong? ClinicId { get; set; }
        public ulong? DepartmentId { get; set; }
        public ulong? DoctorId { get; set; }
        public byte[] Value { get; set; }
        public string TextValue { get; set; }
        public Container SatelliteData { get; set; }
        public ProtocolContainer ProtocolSatelliteData { get; set; }
    }
}

namespace EMC.Api.Base.Models.Enums
{
    public enum ElementStatus
    {
        None = 0,
        AllNotCorrect = 1
    }

    public enum ElementType
    {
        Protocol = 0,
        Event = 1,
        Clarification = 2
    }

    public enum ReplaceStatus
    {
        None = 0,
        Replace = 1,
        Not = 2
    }
}

namespace EMC.Api.Base.Models.Shared.SatelliteData
{
    /// <summary>
    /// Значения события или уточнения: концепты, значения с единицей, диапазоны, отношения
    /// </summary>
    public class Container
    {
        public List<ValueConcept> Concepts { get; set; }
        public List<ValueUnit> Values { get; set; }
        public List<ValueTwoUnit> Ranges { get; set; }
        public List<ValueTwoUnit> Ratios { get; set; }
        public List<ValueTwoUnit> Ratios2 { get; set; }
    }

    /// <summary>
    /// Значения протокола
    /// </summary>
    public class ProtocolContainer
    {
    }

    public class ValueConcept
    {
        public double Value { get; set; }
        public ushort Lib { get; set; }
        public long Id { get; set; }
    }

    public class ValueUnit
    {
        public double Value { get; set; }
        public long UnitId { get; set; }
        public string UnitName { get; set; }
    }

    public class ValueTwoUnit
    {
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public long UnitId { get; set; }
        public string UnitName { get; set; }
    }
}
