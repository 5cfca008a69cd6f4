/*
 * Value-type dictionary key made of two values of the same type T. Equality compares both parts
 * with their own Equals, and the hash combines both, so equal keys hash alike.
 */
using System;

namespace LansaLin.Core.Common.Models
{
  public struct Key2S<T> : IEquatable<Key2S<T>>
  {
    public T Key1 { get; set; }
    public T Key2 { get; set; }

    public Key2S(T t1, T t2)
    {
      Key1 = t1;
      Key2 = t2;
    }

    public override int GetHashCode()
      => HashCode.Combine(Key1, Key2);

    public override bool Equals(object obj)
    {
      if (obj is Key2S<T> key)
        return Equals(key);
      return false;
    }

    public bool Equals(Key2S<T> other)
    {
      if (Key1.Equals(other.Key1) && Key2.Equals(other.Key2))
        return true;
      return false;
    }
  }
}
