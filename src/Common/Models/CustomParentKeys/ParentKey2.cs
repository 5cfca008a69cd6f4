/*
 * A key whose Parent is a ParentKey1 and whose Current is an int, forming a three-int chain that
 * is compared and hashed by value through the parent. IsContainsParent succeeds when this key or
 * its parent is in the list. Implicit operators convert to and from the generic ParentKey shapes,
 * ParentKeyIKey<int> and ParentKeyN<IParentKeyIV>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;

namespace LansaLin.Core.Common.Models.CustomParentKeys
{
    public class ParentKey2
        : IEquatable<ParentKey2>
        , IParentKeyIV
    {

        public ParentKey1 Parent { get; set; }

        public int Current { get; set; }


        public ParentKey2(ParentKey1 parent, int current)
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
            var c = obj as ParentKey2;
            return c != null && Equals(c);
        }

        public bool Equals(ParentKey2 other)
        {
            // Dispatches to ParentKey1.Equals(object), so separately built parents with equal ints
            // match; Parent must not be null.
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
            // For example, key (1,2)->3 with a list holding only ParentKey1(1,2) returns true
            // through the parent call.
            return otherKeys.Contains(this) || Parent.IsContainsParent(otherKeys);
        }



        public static implicit operator ParentKeyIKey<int>(ParentKey2 other) => new ParentKeyIKey<int>(other.Parent, other.Current);

        /// <summary>
        /// The cast runs ParentKey1's operator, so a new ParentKey1 is built from the inner
        /// ParentKey&lt;int, int&gt;.
        /// </summary>
        public static implicit operator ParentKey2(ParentKey<ParentKey<int, int>, int> other)
            => new ParentKey2((ParentKey1)other.Parent, other.Current);
        public static implicit operator ParentKey<ParentKey<int, int>, int>(ParentKey2 other)
            => new ParentKey<ParentKey<int, int>, int>((ParentKey<int, int>)other.Parent, other.Current);
        /// <summary>
        /// This direction keeps the given ParentKey1 instance as Parent, so changes to it show
        /// through both objects.
        /// </summary>
        public static implicit operator ParentKey2(ParentKey<ParentKey1, int> other) => new ParentKey2(other.Parent, other.Current);
        public static implicit operator ParentKey<ParentKey1, int>(ParentKey2 other) => new ParentKey<ParentKey1, int>(other.Parent, other.Current);

        public static implicit operator ParentKeyN<IParentKeyIV>(ParentKey2 other) => new ParentKeyN<IParentKeyIV>(other.Parent, other.Current);

    }


}
