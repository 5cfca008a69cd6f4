using System;
using System.Collections.Generic;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request.Shared;
using LansaLin.Base.Models.Api.Request.Shared.Satellite;

namespace LansaLin.Base.Models.Api.Request
{
    /// <summary>
    /// Запись: протоколы одного пациента за одну дату
    /// </summary>
    public class Record
    {
        public ObjectConcept Patient { get; set; }
        public ObjectConcept Author { get; set; }
        public ObjectConcept Clinic { get; set; }
        public ObjectConcept Department { get; set; }
        public RecordStatus Status { get; set; }
        public DateTime? Date { get; set; }
        public List<Protocol> Protocols { get; set; }

        /// <summary>
        /// Пациент указан: Patient is set and its Id is above 0
        /// </summary>
        public bool CheckValidPatient => Patient != null && Patient.Id > 0;
    }
}

namespace LansaLin.Base.Models.Api.Request.Shared
{
    /// <summary>
    /// Объект базы знаний (пациент, автор, клиника, отделение): id within its library and name
    /// </summary>
    public class ObjectConcept
    {
        public uint Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Протокол: код (long id), имя, текст, события
    /// </summary>
    public class Protocol
    {
        public ulong LibId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Группа протокола (long id as string); empty means the patient is the start of the protocol
        /// </summary>
        public string GroupId { get; set; }
        public List<Event> Events { get; set; }
        public ProtocolContainerAdapter SatelliteData { get; set; }
    }

    /// <summary>
    /// Протокол с данными записи: статус, дата, пациент, автор, клиника, отделение
    /// </summary>
    public class ProtocolExtended : Protocol
    {
        public RecordStatus Status { get; set; }
        public DateTime? Date { get; set; }
        public ObjectConcept Patient { get; set; }
        public ObjectConcept Author { get; set; }
        public ObjectConcept Clinic { get; set; }
        public ObjectConcept Department { get; set; }
    }

    /// <summary>
    /// Событие протокола
    /// </summary>
    public class Event
    {
        public ulong LibId { get; set; }
        public string Name { get; set; }
        public double? Value { get; set; }
        public List<Clarification> Clarifications { get; set; }
        public ContainerAdapter SatelliteData { get; set; }
    }

    /// <summary>
    /// Уточнение события или другого уточнения
    /// </summary>
    public class Clarification
    {
        public ulong LibId { get; set; }
        public string Name { get; set; }
        public double? Value { get; set; }
        public List<Clarification> Clarifications { get; set; }
        public ContainerAdapter SatelliteData { get; set; }
    }
}
