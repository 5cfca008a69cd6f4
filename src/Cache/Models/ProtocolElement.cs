using System;
using System.Collections.Generic;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Front;

namespace LansaLin.Core.Cache.Models
{
	/// <summary>
	/// Элемент для работы с протоколом
	/// </summary>
	internal class ProtocolElement
	{
		/// <summary>
		/// ID протокола
		/// </summary>
		internal ulong LongId { get; set; }
		/// <summary>
		/// String form of LongId; the child element set stores string keys.
		/// </summary>
		internal string LongIdStr { get; set; }
		/// <summary>
		/// наименование протокола
		/// </summary>
		internal string Name { get; set; }
		/// <summary>
		/// Род
		/// </summary>
		internal ProtocolType Type { get; set; }
		
		/// <summary>
		/// Дочерние элементы
		/// </summary>
		internal HashSet<string> ChieldCacheElements { get; set; } = new HashSet<string>();

		/// <summary>
		/// Uses LongIdStr rather than LongId, so LongIdStr must be filled before this is called.
		/// </summary>
		internal FindedProtocol ToFindedProtocol() => new FindedProtocol(Name, LongIdStr);
	}
}
