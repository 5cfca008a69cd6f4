/*
 * Three-part value key that allows a different type for each part. Equality requires all three
 * parts to be equal by their own Equals, checked left to right. GetHashCode combines the same
 * three parts, so equal keys hash alike, and as a struct the key is copied on assignment.
 */
using System;

namespace LansaLin.Core.Common.Models
{
  public struct Key3T<T1, T2, T3> : IEquatable<Key3T<T1, T2, T3>>
  {
    public T1 Key1 { get; set; }
    public T2 Key2 { get; set; }
    public T3 Key3 { get; set; }

    public Key3T(T1 t1, T2 t2, T3 t3)
    {
      Key1 = t1;
      Key2 = t2;
      Key3 = t3;
    }

    public override int GetHashCode()
      => HashCode.Combine(Key1, Key2, Key3);

    public override bool Equals(object obj)
    {
      if (obj is Key3T<T1, T2, T3> key)
        return Equals(key);
      return false;
    }

    public bool Equals(Key3T<T1, T2, T3> other)
    {
      if (Key1.Equals(other.Key1) && Key2.Equals(other.Key2) && Key3.Equals(other.Key3))
        return true;
      return false;
    }
  }
}
