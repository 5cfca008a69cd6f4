/*
 * Reference-type key that pairs a current value with its parent. The parent may itself be a
 * ParentKey, which forms a chain. Equality and hash use both Parent and Current. IsContainsParent
 * walks the chain upward to test whether any link is in a given set.
 */
using LansaLin.Core.Interfaces.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LansaLin.Core.Common.Models
{
  public class ParentKey<TParent, TKey> : IEquatable<ParentKey<TParent, TKey>>, IParentKey
  {
    public TParent Parent { get; set; }
    public TKey Current { get; set; }

    public ParentKey(TParent parent, TKey current)
    {
      Parent = parent;
      Current = current;
    }

    public override int GetHashCode()
      => HashCode.Combine(Parent, Current);

    public override bool Equals(object obj)
      => obj is ParentKey<TParent, TKey> key && Equals(key);

    public bool Equals(ParentKey<TParent, TKey> other)
    {
      if (Parent.Equals(other.Parent) && Current.Equals(other.Current))
        return true;
      return false;
    }

    public bool Equals(IParentKey obj)
      => obj is ParentKey<TParent, TKey> key && Equals(key);

    public bool EqualParent(object otherParent)
      => Parent.Equals(otherParent);

    public bool EqualCurrent(object otherCurrent)
      => Current.Equals(otherCurrent);

    /// <summary>
    /// Example: for key (P, c) with P = (A, b), the result is true if otherKeys holds a key equal
    /// to (P, c) or to (A, b). The walk stops at A because A is not an IParentKey.
    /// </summary>
    public bool IsContainsParent(IEnumerable<IParentKey> otherKeys)
    {
      if (otherKeys.Contains(this))
        return true;
      else if(Parent is IParentKey parentKey && parentKey.IsContainsParent(otherKeys))
        return true;
      return false;
    }
  }
}
