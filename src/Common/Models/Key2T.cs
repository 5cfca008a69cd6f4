/*
 * Two-part value key whose parts may have different types. Two keys are equal when Key1 and Key2
 * are each equal by their own Equals, and HashCode.Combine over the same parts keeps hashing
 * consistent with that.
 */
using System;

namespace LansaLin.Core.Common.Models
{
  public struct Key2T<T1, T2> : IEquatable<Key2T<T1, T2>>
  {
    public T1 Key1 { get; set; }
    public T2 Key2 { get; set; }

    public Key2T(T1 t1, T2 t2)
    {
      Key1 = t1;
      Key2 = t2;
    }

    public override int GetHashCode()
      => HashCode.Combine(Key1, Key2);

    public override bool Equals(object obj)
    {
      if (obj is Key2T<T1, T2> key)
        return Equals(key);
      return false;
    }

    public bool Equals(Key2T<T1, T2> other)
    {
      if (Key1.Equals(other.Key1) && Key2.Equals(other.Key2))
        return true;
      return false;
    }
  }
}
