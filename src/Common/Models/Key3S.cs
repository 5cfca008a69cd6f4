/*
 * Three-part value key with every part of type T, for use in hashed collections. Equals checks
 * Key1, Key2 and Key3 in turn and stops at the first mismatch, and the hash combines exactly those
 * parts. A default instance holds default(T) in each part.
 */
using System;

namespace LansaLin.Core.Common.Models
{
  public struct Key3S<T> : IEquatable<Key3S<T>>
  {
    public T Key1 { get; set; }
    public T Key2 { get; set; }
    public T Key3 { get; set; }

    public Key3S(T t1, T t2, T t3)
    {
      Key1 = t1;
      Key2 = t2;
      Key3 = t3;
    }

    public override int GetHashCode()
      => HashCode.Combine(Key1, Key2, Key3);

    public override bool Equals(object obj)
    {
      if (obj is Key3S<T> key)
        return Equals(key);
      return false;
    }

    public bool Equals(Key3S<T> other)
    {
      if (Key1.Equals(other.Key1) && Key2.Equals(other.Key2) && Key3.Equals(other.Key3))
        return true;
      return false;
    }
  }
}
