/*
 * A key of two ints, Parent and Current, compared and hashed by value so it works in hash sets and
 * as a dictionary key; it has no parent chain and converts both ways to ParentKey<int, int>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LansaLin.Core.Interfaces.Common;

namespace LansaLin.Core.Common.Models.CustomParentKeys
{
    public class ParentKey1
        : IEquatable<ParentKey1>
        , IParentKeyIV
    {
        public int Parent { get; set; }

        public int Current { get; set; }


        public ParentKey1(int parent, int current)
        {
            Parent = parent;
            Current = current;
        }



        /// <summary>
        /// Both settable properties feed the hash, so changing one while the key sits in a HashSet
        /// or Dictionary leaves it unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Parent, Current);
        }


        public override bool Equals(Object obj)
        {
            var c = obj as ParentKey1;
            // Null and other types end here as false; the typed overload below does not check for
            // null.
            return c != null && Equals(c);
        }

        public bool Equals(ParentKey1 other)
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
        /// <summary>
        /// int.Equals(object) matches only a boxed int of the same value, so a boxed long 5 gives
        /// false against Parent 5.
        /// </summary>
        public bool EqualParent(Object otherParent)
        {
            return Parent.Equals(otherParent);
        }
        public bool EqualCurrent(Object otherCurrent)
        {
            return Current.Equals(otherCurrent);
        }


        /// <summary>
        /// There is no parent to walk, so only this key is looked for.
        /// </summary>
        public bool IsContainsParent(IEnumerable<IParentKey> otherKeys)
        {
            return otherKeys.Contains(this);
        }

        public static implicit operator ParentKey1(ParentKey<int, int> other) => new ParentKey1(other.Parent, other.Current);
        public static implicit operator ParentKey<int, int>(ParentKey1 other) => new ParentKey<int, int>(other.Parent, other.Current);

    }


}
