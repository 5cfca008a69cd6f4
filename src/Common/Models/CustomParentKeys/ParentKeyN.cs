/*
 * A generic int-valued key whose parent type is fixed by TParentKey, which may be any
 * IParentKeyIV, giving compile-time typed chains of any depth. Equality and hashing use the
 * parent's own implementation plus Current, and IsContainsParent walks up the parent chain.
 * Implicit operators convert to ParentKeyIKey<int> and to and from ParentKey<TParentKey, int>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;

namespace LansaLin.Core.Common.Models.CustomParentKeys
{
    public class ParentKeyN<TParentKey>
    : IEquatable<ParentKeyN<TParentKey>>
    , IParentKeyIV
    where TParentKey : IParentKeyIV
    {

        public TParentKey Parent { get; set; }

        public int Current { get; set; }


        public ParentKeyN(TParentKey parent, int current)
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
            // Each closed generic type is distinct, so ParentKeyN<ParentKey1> and
            // ParentKeyN<IParentKeyIV> with the same parent and Current are not equal.
            var c = obj as ParentKeyN<TParentKey>;
            return c != null && Equals(c);
        }

        public bool Equals(ParentKeyN<TParentKey> other)
        {
            if (Parent.Equals(other.Parent))
            {
                return Current.Equals(other.Current);
            }
            else
            {
                return false;
            }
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
        /// The same parent reference is passed on, so after conversion it still compares by its own
        /// Equals.
        /// </summary>
        public static implicit operator ParentKeyIKey<int>(ParentKeyN<TParentKey> other) => new ParentKeyIKey<int>(other.Parent, other.Current);


        public static implicit operator ParentKeyN<TParentKey>(ParentKey<TParentKey, int> other) => new ParentKeyN<TParentKey>(other.Parent, other.Current);
        public static implicit operator ParentKey<TParentKey, int>(ParentKeyN<TParentKey> other) => new ParentKey<TParentKey, int>(other.Parent, other.Current);

    }

}
