/*
 * A key with an int Current and a parent of any IParentKeyIV type, so one class can extend a chain
 * of any depth, for example on top of ParentKey4. Equality, hashing and IsContainsParent defer to
 * the parent's own runtime implementation. Implicit operators convert it to and from
 * ParentKeyN<IParentKeyIV> and the generic ParentKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;

namespace LansaLin.Core.Common.Models.CustomParentKeys
{
    public class ParentKeyIKeyFixed
    : IEquatable<ParentKeyIKeyFixed>
    , IParentKeyIV
    {

        public IParentKeyIV Parent { get; set; }

        public int Current { get; set; }


        public ParentKeyIKeyFixed(IParentKeyIV parent, int current)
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
            var c = obj as ParentKeyIKeyFixed;
            // Only ParentKeyIKeyFixed instances pass, so a ParentKeyN<IParentKeyIV> with the same
            // values compares unequal.
            return c != null && Equals(c);
        }

        public bool Equals(ParentKeyIKeyFixed other)
        {
            // Virtual dispatch compares parents by their runtime type, so a ParentKey1 parent
            // never equals a ParentKey2 parent, even if their ints overlap.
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



        public static implicit operator ParentKeyIKeyFixed(ParentKey<IParentKeyIV, int> other) => new ParentKeyIKeyFixed(other.Parent, other.Current);
        /// <summary>
        /// The outgoing type takes its parent as IParentKey, unlike the incoming
        /// ParentKey&lt;IParentKeyIV, int&gt;, so this pair does not round-trip through one
        /// ParentKey type.
        /// </summary>
        public static implicit operator ParentKey<IParentKey, int>(ParentKeyIKeyFixed other) => new ParentKey<IParentKey, int>(other.Parent, other.Current);

        public static implicit operator ParentKeyIKeyFixed(ParentKeyN<IParentKeyIV> other) => new ParentKeyIKeyFixed(other.Parent, other.Current);
        public static implicit operator ParentKeyN<IParentKeyIV>(ParentKeyIKeyFixed other) => new ParentKeyN<IParentKeyIV>(other.Parent, other.Current);

    }

}
