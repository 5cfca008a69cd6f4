/*
 * The root of the string key chains: two strings, Parent and Current, compared ordinally and
 * hashed by value, with conversions both ways to ParentKey<string, string>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;

namespace LansaLin.Core.Common.Models.CustomParentKeys
{
    public class ParentKeyStr1
        : IEquatable<ParentKeyStr1>
        , IParentKeyIVStr
    {
        public String Parent { get; set; }

        public String Current { get; set; }


        public ParentKeyStr1(String parent, String current)
        {
            Parent = parent;
            Current = current;
        }


        public override int GetHashCode()
        {
            // HashCode.Combine accepts null strings, but Equals below needs a non-null Parent and
            // Current.
            return HashCode.Combine(Parent, Current);
        }


        public override bool Equals(Object obj)
        {
            var c = obj as ParentKeyStr1;
            return c != null && Equals(c);
        }

        public bool Equals(ParentKeyStr1 other)
        {
            // Comparison is case-sensitive and ordinal, so ("a","b") and ("A","b") are different
            // keys.
            return Parent.Equals(other.Parent) && Current.Equals(other.Current);
        }

        public bool EqualParent(Object otherParent)
        {
            return Parent.Equals(otherParent);
        }
        public bool EqualCurrent(Object otherCurrent)
        {
            return Current.Equals(otherCurrent);
        }

        public bool IsContainsParent(IEnumerable<IParentKey> otherKeys)
        {
            // There is no parent key to walk, so only this key itself is sought.
            return otherKeys.Contains(this);
        }

        public static implicit operator ParentKeyStr1(ParentKey<string, string> other) => new ParentKeyStr1(other.Parent, other.Current);
        public static implicit operator ParentKey<string, string>(ParentKeyStr1 other) => new ParentKey<string, string>(other.Parent, other.Current);

    }

}
