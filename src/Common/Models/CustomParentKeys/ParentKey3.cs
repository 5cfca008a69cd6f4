/*
 * A key whose Parent is a ParentKey2 and whose Current is an int, so it holds four ints as a
 * chain. Equality and hashing recurse through ParentKey2 down to ParentKey1, and IsContainsParent
 * checks this key and then each ancestor. Implicit operators map it to the generic ParentKey forms
 * nested over int pairs, ParentKey1 or ParentKey2, and to ParentKeyIKey<int> and
 * ParentKeyN<IParentKeyIV>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;

namespace LansaLin.Core.Common.Models.CustomParentKeys
{
    public class ParentKey3
        : IEquatable<ParentKey3>
        , IParentKeyIV
    {

        public ParentKey2 Parent { get; set; }

        public int Current { get; set; }


        public ParentKey3(ParentKey2 parent, int current)
        {
            Parent = parent;
            Current = current;
        }





        public override int GetHashCode()
        {
            // The hash combines ParentKey2's hash, which in turn combines ParentKey1's, so it
            // covers all four ints.
            return HashCode.Combine(Parent, Current);
        }


        public override bool Equals(Object obj)
        {
            var c = obj as ParentKey3;
            return c != null && Equals(c);
        }

        public bool Equals(ParentKey3 other)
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
            // Tests this key, then ParentKey2, then ParentKey1, stopping at the first hit; each
            // level runs its own Contains, so otherKeys may be enumerated up to three times.
            return otherKeys.Contains(this) || Parent.IsContainsParent(otherKeys);
        }



        public static implicit operator ParentKeyIKey<int>(ParentKey3 other) => new ParentKeyIKey<int>(other.Parent, other.Current);

        /// <summary>
        /// The cast runs ParentKey2's operator, which runs ParentKey1's, so the whole parent chain
        /// is rebuilt.
        /// </summary>
        public static implicit operator ParentKey3(ParentKey<ParentKey<ParentKey<int, int>, int>, int> other)
            => new ParentKey3((ParentKey2)other.Parent, other.Current);
        public static implicit operator ParentKey<ParentKey<ParentKey<int, int>, int>, int>(ParentKey3 other)
            => new ParentKey<ParentKey<ParentKey<int, int>, int>, int>((ParentKey<ParentKey<int, int>, int>)other.Parent, other.Current);
        public static implicit operator ParentKey3(ParentKey<ParentKey2, int> other) => new ParentKey3(other.Parent, other.Current);
        public static implicit operator ParentKey<ParentKey2, int>(ParentKey3 other) => new ParentKey<ParentKey2, int>(other.Parent, other.Current);
        /// <summary>
        /// ParentKey2's operator for this shape keeps the inner ParentKey1 instance, so only the
        /// middle level is new.
        /// </summary>
        public static implicit operator ParentKey3(ParentKey<ParentKey<ParentKey1, int>, int> other)
            => new ParentKey3((ParentKey2)other.Parent, other.Current);
        public static implicit operator ParentKey<ParentKey<ParentKey1, int>, int>(ParentKey3 other)
            => new ParentKey<ParentKey<ParentKey1, int>, int>((ParentKey<ParentKey1, int>)other.Parent, other.Current);

        public static implicit operator ParentKeyN<IParentKeyIV>(ParentKey3 other) => new ParentKeyN<IParentKeyIV>(other.Parent, other.Current);

    }

}
