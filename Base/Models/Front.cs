using System;
using System.Collections.Generic;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Base.Models.Api.Response.Shared;
using LansaLin.Base.Models.Front.CreationPattern.Satellite;
using LansaLin.Base.Models.Front.CreationPattern.Satellite.Table;
using LansaLin.Base.Models.Front.CreationPattern.Shared;
using LansaLin.Base.Models.Front.Shared;

namespace LansaLin.Base.Models.Front
{
    /// <summary>
    /// Протокол из списка доступных для создания
    /// </summary>
    public class FindedProtocol
    {
        public string Name { get; }
        public string Id { get; }

        public FindedProtocol(string name, string id)
        {
            Name = name;
            Id = id;
        }
    }

    /// <summary>
    /// Пациент врача: long id and name
    /// </summary>
    public class Patient
    {
        public string Id { get; }
        public string Name { get; }

        public Patient(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    /// <summary>
    /// Группа протоколов пациента
    /// </summary>
    public class ProtocolGroup
    {
        public string Name { get; }
        /// <summary>
        /// Long id группы as string
        /// </summary>
        public string Id { get; }
        public List<ProtocolInterface> Data { get; }

        public ProtocolGroup(string name, string id, List<ProtocolInterface> data)
        {
            Name = name;
            Id = id;
            Data = data;
        }
    }

    /// <summary>
    /// Протоколы пациента по группам
    /// </summary>
    public class PatientProtocols
    {
        public List<ProtocolGroup> ProtocolGroups { get; }

        public PatientProtocols(List<ProtocolGroup> protocolGroups)
        {
            ProtocolGroups = protocolGroups;
        }
    }

    /// <summary>
    /// Результат записи протокола с фронта
    /// </summary>
    public class WriteProtocolResult
    {
        public ProtocolResultExtended ProtocolResult { get; }

        public WriteProtocolResult(ProtocolResultExtended protocolResult)
        {
            ProtocolResult = protocolResult;
        }
    }
}

namespace LansaLin.Base.Models.Front.Shared
{
    /// <summary>
    /// Протокол для фронта: the data of a ProtocolExtended plus its EMC header id and its type
    /// </summary>
    public class ProtocolInterface
    {
        /// <summary>
        /// Id заголовка протокола в ЭМК
        /// </summary>
        public string HeaderId { get; set; }
        public ProtocolType Type { get; set; }
        public ulong LibId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string GroupId { get; set; }
        public List<Event> Events { get; set; }
        public ProtocolContainerAdapter SatelliteData { get; set; }
        public RecordStatus Status { get; set; }
        public DateTime? Date { get; set; }
        public ObjectConcept Patient { get; set; }
        public ObjectConcept Author { get; set; }
        public ObjectConcept Clinic { get; set; }
        public ObjectConcept Department { get; set; }

        /// <summary>
        /// Пациент указан: Patient is set and its Id is above 0
        /// </summary>
        public bool CheckValidPatientId => Patient != null && Patient.Id > 0;

        /// <summary>
        /// Copies the protocol data (all but HeaderId and Type) into a new ProtocolExtended.
        /// </summary>
        public ProtocolExtended ToProtocolExtended() => new ProtocolExtended
        {
            LibId = LibId,
            Name = Name,
            Text = Text,
            GroupId = GroupId,
            Events = Events,
            SatelliteData = SatelliteData,
            Status = Status,
            Date = Date,
            Patient = Patient,
            Author = Author,
            Clinic = Clinic,
            Department = Department
        };

        /// <summary>
        /// Copies the protocol data of a ProtocolExtended and sets its header id; Type stays Unknown.
        /// </summary>
        public static ProtocolInterface FromProtocolExtended(ProtocolExtended protocol, string headerId)
        {
            if (protocol == null)
            {
                return null;
            }

            return new ProtocolInterface
            {
                HeaderId = headerId,
                LibId = protocol.LibId,
                Name = protocol.Name,
                Text = protocol.Text,
                GroupId = protocol.GroupId,
                Events = protocol.Events,
                SatelliteData = protocol.SatelliteData,
                Status = protocol.Status,
                Date = protocol.Date,
                Patient = protocol.Patient,
                Author = protocol.Author,
                Clinic = protocol.Clinic,
                Department = protocol.Department
            };
        }
    }
}

namespace LansaLin.Base.Models.Front.CreationPattern
{
    /// <summary>
    /// Элемент шаблона создания протокола
    /// </summary>
    public class CreationElement
    {
        public string Name { get; }
        /// <summary>
        /// Long ids родителей as strings
        /// </summary>
        public List<string> Parents { get; }
        public CreationElementType Type { get; }
        public ContainerCreation SatelliteData { get; }

        public CreationElement(string name, List<string> parents, CreationElementType type, ContainerCreation satelliteData)
        {
            Name = name;
            Parents = parents;
            Type = type;
            SatelliteData = satelliteData;
        }
    }
}

namespace LansaLin.Base.Models.Front.CreationPattern.Satellite
{
    /// <summary>
    /// Допустимые значения элемента шаблона. Only ValueUnits is described by the code; the
    /// other parts are kept as given.
    /// </summary>
    public class ContainerCreation
    {
        public object Concepts { get; }
        public IEnumerable<ValueUnitCreation> ValueUnits { get; }
        public object Ranges { get; }
        public object Ratios { get; }
        public object Ratios2 { get; }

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

namespace LansaLin.Base.Models.Front.CreationPattern.Satellite.Table
{
    /// <summary>
    /// Значение с единицей: тип данных и допустимые единицы измерения
    /// </summary>
    public class ValueUnitCreation
    {
        public DataType DataType { get; }
        public List<UnitCreation> Units { get; }

        public ValueUnitCreation(DataType dataType, List<UnitCreation> units)
        {
            DataType = dataType;
            Units = units;
        }
    }
}

namespace LansaLin.Base.Models.Front.CreationPattern.Shared
{
    /// <summary>
    /// Единица измерения: name and long id as string
    /// </summary>
    public class UnitCreation
    {
        public string Name { get; }
        public string Id { get; }

        public UnitCreation(string name, string id)
        {
            Name = name;
            Id = id;
        }
    }
}
