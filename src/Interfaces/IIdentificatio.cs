using LansaLin.Core.Models.ExtractedData;

namespace LansaLin.Core.Interfaces
{
	/// <summary>
	/// Представляет интерфейс идентификации
	/// </summary>
	public interface IIdentificatio
	{
		/// <summary>
		/// Пытается установить данные по тексту.
		/// </summary>
		/// <returns><c>true</c> в случае успешного выполнения метода, иначе - <c>false</c>.</returns>
		bool TrySetDataByText(uint patientId, ProtocolExtractedData protocolDataMaps, EventExtractedData eventDataMaps, ClarificationExtractedData clarificationDataMap);
	}
}
