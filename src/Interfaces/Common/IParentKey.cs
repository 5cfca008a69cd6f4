/*
 * Declares key contracts for comparing parent and current values, with two variants whose settable
 * Current is an int or a string.
 */
using System.Collections.Generic;

namespace LansaLin.Core.Interfaces.Common
{
	public interface IParentKey
	{
		bool IsContainsParent(IEnumerable<IParentKey> otherKeys);
		bool EqualParent(object otherParent);
		bool EqualCurrent(object otherCurrent);
	}

	public interface IParentKeyIV : IParentKey
	{
		int Current { get; set; }
	}

	public interface IParentKeyIVStr : IParentKey
	{
		string Current { get; set; }
	}
}
