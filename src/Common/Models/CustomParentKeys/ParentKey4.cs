/*
 * A key whose Parent is a ParentKey3 and whose Current is an int; it is the deepest fixed chain
 * and holds five ints. Equality and hashing recurse down through ParentKey3, ParentKey2 and
 * ParentKey1, and IsContainsParent checks this key and then every ancestor. Implicit operators
 * convert it to and from the generic ParentKey nestings rooted at int pairs, ParentKey1,
 * ParentKey2 or ParentKey3, and to ParentKeyIKey<int> and ParentKeyN<IParentKeyIV>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;

namespace LansaLin.Core.Common.Models.CustomParentKeys
{
    public class ParentKey4
        : IEquatable<ParentKey4>
        , IParentKeyIV
    {

        public ParentKey3 Parent { get; set; }

        public int Current { get; set; }


        public ParentKey4(ParentKey3 parent, int current)
        {
            Parent = parent;
            Current = current;
        }





        public override int GetHashCode()
        {
            // Combines Current with Parent's hash, which is built from the whole chain below, so
            // mutating any level changes it.
            return HashCode.Combine(Parent, Current);
        }


        public override bool Equals(Object obj)
        {
            var c = obj as ParentKey4;
            return c != null && Equals(c);
        }

        public bool Equals(ParentKey4 other)
        {
            // Recurses through ParentKey3, ParentKey2 and ParentKey1 by value, so chains built
            // separately with equal ints are equal.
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
            // For example, for (1,2)->3->4->5, a list holding the ParentKey2 (1,2)->3 succeeds
            // when that level checks itself, two calls down.
            return otherKeys.Contains(this) || Parent.IsContainsParent(otherKeys);
        }



        public static implicit operator ParentKeyIKey<int>(ParentKey4 other) => new ParentKeyIKey<int>(other.Parent, other.Current);

        /// <summary>
        /// The cast runs ParentKey3's operator, which cascades through ParentKey2's and
        /// ParentKey1's, so every level is rebuilt.
        /// </summary>
        public static implicit operator ParentKey4(ParentKey<ParentKey<ParentKey<ParentKey<int, int>, int>, int>, int> other)
            => new ParentKey4((ParentKey3)other.Parent, other.Current);
        public static implicit operator ParentKey<ParentKey<ParentKey<ParentKey<int, int>, int>, int>, int>(ParentKey4 other)
            => new ParentKey<ParentKey<ParentKey<ParentKey<int, int>, int>, int>, int>((ParentKey<ParentKey<ParentKey<int, int>, int>, int>)other.Parent, other.Current);
        /// <summary>
        /// The given ParentKey3 instance is kept as Parent rather than rebuilt.
        /// </summary>
        public static implicit operator ParentKey4(ParentKey<ParentKey3, int> other) => new ParentKey4(other.Parent, other.Current);
        public static implicit operator ParentKey<ParentKey3, int>(ParentKey4 other) => new ParentKey<ParentKey3, int>(other.Parent, other.Current);
        /// <summary>
        /// ParentKey3's operator keeps the inner ParentKey2, so only the ParentKey3 level is new.
        /// </summary>
        public static implicit operator ParentKey4(ParentKey<ParentKey<ParentKey2, int>, int> other)
            => new ParentKey4((ParentKey3)other.Parent, other.Current);
        public static implicit operator ParentKey<ParentKey<ParentKey2, int>, int>(ParentKey4 other)
            => new ParentKey<ParentKey<ParentKey2, int>, int>((ParentKey<ParentKey2, int>)other.Parent, other.Current);
        /// <summary>
        /// Here ParentKey3's operator rebuilds the ParentKey2 level through ParentKey2's operator,
        /// which keeps the innermost ParentKey1.
        /// </summary>
        public static implicit operator ParentKey4(ParentKey<ParentKey<ParentKey<ParentKey1, int>, int>, int> other)
            => new ParentKey4((ParentKey3)other.Parent, other.Current);
        public static implicit operator ParentKey<ParentKey<ParentKey<ParentKey1, int>, int>, int>(ParentKey4 other)
            => new ParentKey<ParentKey<ParentKey<ParentKey1, int>, int>, int>((ParentKey<ParentKey<ParentKey1, int>, int>)other.Parent, other.Current);

        public static implicit operator ParentKeyN<IParentKeyIV>(ParentKey4 other) => new ParentKeyN<IParentKeyIV>(other.Parent, other.Current);

    }
}
