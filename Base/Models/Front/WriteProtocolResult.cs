/*
 * Wraps the result of one write so that TryAddProtocol can return it as a single out value.
 */
using LansaLin.Base.Models.Api.Response.Shared;

namespace LansaLin.Base.Models.Front
{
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
