/*
 * A key with a string Current and a parent of any IParentKeyIVStr type, used to extend string key
 * chains to any depth. Equality and hashing combine the parent's own value equality with the
 * string, and IsContainsParent checks this key and then the parent chain. Implicit operators
 * convert to and from ParentKey<IParentKeyIVStr, String> and ParentKeyStrN<IParentKeyIVStr>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;

namespace LansaLin.Core.Common.Models.CustomParentKeys
{
    public class ParentKeyIKeyStrFixed
    : IEquatable<ParentKeyIKeyStrFixed>
    , IParentKeyIVStr
    {

        public IParentKeyIVStr Parent { get; set; }

        public String Current { get; set; }


        public ParentKeyIKeyStrFixed(IParentKeyIVStr parent, String current)
        {
            Parent = parent;
            Current = current;
        }





        public override int GetHashCode()
        {
            return HashCode.Combine(Parent, Current);
        }


        public override bool Equals(Object obj)
        {
            var c = obj as ParentKeyIKeyStrFixed;
            return c != null && Equals(c);
        }

        public bool Equals(ParentKeyIKeyStrFixed other)
        {
            // String comparison is ordinal and case-sensitive, so "A" and "a" differ; Parent and
            // Current must be non-null here, though the hash accepts nulls.
            return Parent.Equals(other.Parent) && Current.Equals(other.Current);
        }

        public bool EqualParent(Object otherParent)
        {
            return Parent.Equals(otherParent);
        }
        public bool EqualCurrent(Object otherCurrent)
        {
            // True only for a string with the same characters; a boxed int never matches.
            return Current.Equals(otherCurrent);
        }

        public bool IsContainsParent(IEnumerable<IParentKey> otherKeys)
        {
            return otherKeys.Contains(this) || Parent.IsContainsParent(otherKeys);
        }



        public static implicit operator ParentKeyIKeyStrFixed(ParentKey<IParentKeyIVStr, String> other) => new ParentKeyIKeyStrFixed(other.Parent, other.Current);
        public static implicit operator ParentKey<IParentKeyIVStr, String>(ParentKeyIKeyStrFixed other) => new ParentKey<IParentKeyIVStr, String>(other.Parent, other.Current);

        public static implicit operator ParentKeyIKeyStrFixed(ParentKeyStrN<IParentKeyIVStr> other) => new ParentKeyIKeyStrFixed(other.Parent, other.Current);
        public static implicit operator ParentKeyStrN<IParentKeyIVStr>(ParentKeyIKeyStrFixed other) => new ParentKeyStrN<IParentKeyIVStr>(other.Parent, other.Current);

    }

}
