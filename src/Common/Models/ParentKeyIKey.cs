/*
 * A generic key pairing any IParentKey parent with a Current of type TKey; ParentKeyN,
 * ParentKeyStrN and ParentKey2 to ParentKey4 convert into it. Equality and hashing combine the
 * parent's runtime Equals and hash with Current's, and IsContainsParent checks this key and then
 * each ancestor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;


namespace LansaLin.Core.Common.Models
{
    public class ParentKeyIKey<TKey>
        : IEquatable<ParentKeyIKey<TKey>>
        , IParentKey
    {

        public IParentKey Parent { get; set; }

        public TKey Current { get; set; }


        public ParentKeyIKey(IParentKey parent, TKey current)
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
            var c = obj as ParentKeyIKey<TKey>;
            return c != null && Equals(c);
        }

        public bool Equals(ParentKeyIKey<TKey> other)
        {
            if (Parent.Equals(other.Parent)) {
                // Uses TKey's own Equals; for a reference-type TKey, Current must be non-null
                // here.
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
            // For example, a list holding only this key's parent still returns true through the
            // recursive call.
            return otherKeys.Contains(this) || Parent.IsContainsParent(otherKeys);
        }



        public static implicit operator ParentKeyIKey<TKey>(ParentKey<IParentKey, TKey> other) => new ParentKeyIKey<TKey>(other.Parent, other.Current);
        public static implicit operator ParentKey<IParentKey, TKey>(ParentKeyIKey<TKey> other) => new ParentKey<IParentKey, TKey>(other.Parent, other.Current);
    }

}
