using LansaLin.Base.Enums;
using LansaLin.Base.Models.Front;
using LansaLin.Base.Models.Front.CreationPattern;
using LansaLin.Base.Models.Front.CreationPattern.Satellite;
using System.Collections.Generic;
using System.Linq;

namespace LansaLin.Core.Cache.Models
{
	/// <summary>
	/// Элемент кэша
	/// </summary>
	internal class CacheElement
	{
		/// <summary>
		/// ID библиотеки
		/// </summary>
		internal ushort Lib { get; set; }
		/// <summary>
		/// LongID концепта
		/// </summary>
		internal ulong LongId { get; set; }
		/// <summary>
		/// String form of LongId, kept alongside it; the Parents and child sets hold keys as
		/// strings.
		/// </summary>
		internal string LongIdStr { get; set; }
		/// <summary>
		/// Уровень
		/// </summary>
		internal ushort Level { get; set; }
		/// <summary>
		/// наименование
		/// </summary>
		internal string Name { get; set; }
		/// <summary>
		/// родители
		/// </summary>
		internal HashSet<string> Parents { get; set; }
		/// <summary>
		/// родители, через родительский протокол
		/// </summary>
		internal HashSet<string> ProtocolParents { get; set; }

		internal ContainerCreation SatelliteData { get; set; }


		/// <summary>
		/// Дочерние элементы
		/// </summary>
		internal HashSet<string> ChieldCacheElements { get; set; } = new HashSet<string>();

		/// <summary>
		/// Parents is copied to a new list, so the created element does not share the cached set; a
		/// null Parents stays null instead of throwing. SatelliteData is passed as the same
		/// reference.
		/// </summary>
		internal CreationElement ToCreationElement(CreationElementType type) 
			=> new CreationElement(Name, Parents?.ToList(), type, SatelliteData);
	}
}
