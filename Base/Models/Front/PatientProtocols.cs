/*
 * Wraps one patient's protocol groups; the patient key lives in the dictionary that holds this
 * object.
 */
using System.Collections.Generic;

namespace LansaLin.Base.Models.Front
{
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
}
