/*
 * A generic string-valued key whose parent type is fixed by TParentKey, which may be any
 * IParentKeyIVStr, so string chains of any depth keep their parent type at compile time, for
 * example ParentKeyStrN<ParentKeyStr1>. Equality and hashing combine the parent's own
 * implementation with the ordinal string Current. IsContainsParent checks this key and then walks
 * up the parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;

namespace LansaLin.Core.Common.Models.CustomParentKeys
{
    public class ParentKeyStrN<TParentKey>
    : IEquatable<ParentKeyStrN<TParentKey>>
    , IParentKeyIVStr
    where TParentKey : IParentKeyIVStr
    {

        public TParentKey Parent { get; set; }

        public String Current { get; set; }


        public ParentKeyStrN(TParentKey parent, String current)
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
            var c = obj as ParentKeyStrN<TParentKey>;
            // Closed generic types differ, so ParentKeyStrN<ParentKeyStr1> never equals
            // ParentKeyStrN<IParentKeyIVStr>, even with identical values.
            return c != null && Equals(c);
        }

        public bool Equals(ParentKeyStrN<TParentKey> other)
        {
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
            return otherKeys.Contains(this) || Parent.IsContainsParent(otherKeys);
        }




        /// <summary>
        /// Wraps the same parent reference as an IParentKey; the result compares equal only with
        /// other ParentKeyIKey&lt;String&gt; keys.
        /// </summary>
        public static implicit operator ParentKeyIKey<String>(ParentKeyStrN<TParentKey> other) => new ParentKeyIKey<String>(other.Parent, other.Current);


        public static implicit operator ParentKeyStrN<TParentKey>(ParentKey<TParentKey, String> other) => new ParentKeyStrN<TParentKey>(other.Parent, other.Current);
        public static implicit operator ParentKey<TParentKey, String>(ParentKeyStrN<TParentKey> other) => new ParentKey<TParentKey, String>(other.Parent, other.Current);

    }

}
