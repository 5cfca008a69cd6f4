using LansaLin.Base.Enums;

namespace LansaLin.Base.Models.Api.Response.Shared
{
    /// <summary>
    /// Результат записи одного протокола: id заголовка в ЭМК, статус, сообщение
    /// </summary>
    public class ProtocolResult
    {
        public string Id { get; }
        public ProtocolResultStatus Status { get; }
        public string Message { get; }

        public ProtocolResult(string id, ProtocolResultStatus status, string message)
        {
            Id = id;
            Status = status;
            Message = message;
        }
    }
}
