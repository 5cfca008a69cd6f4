/*
 * An immutable triple of library, id and level. DataContract serialisation goes through the
 * private fields under short names, and System.Text.Json builds it through the marked constructor.
 * Identity, hashing and ordering use only lib and id, so level is carried but ignored when
 * comparing.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using UMKBCoreAPI.Interfaces;

namespace LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator
{
    [DataContract]
    public class ConceptLevel : ILibId, IEquatable<ConceptLevel>, IComparable<ConceptLevel>
    {
        [DataMember(Name = "lib")] private readonly ushort lib;

        [DataMember(Name = "id")] private readonly uint id;

        [DataMember(Name = "level")] private readonly uint level;

        [IgnoreDataMember] public ushort Lib => lib;

        [IgnoreDataMember] public uint Id => id;

        [IgnoreDataMember] public uint Level => level;

        [JsonConstructor]
        public ConceptLevel(ushort lib, uint id, uint level)
        {
            this.lib = lib;
            this.id = id;
            this.level = level;
        }

        public ConceptLevel(ILibId other, uint level)
        {
            lib = other.Lib;
            id = other.Id;
            this.level = level;
        }

        /// <summary>
        /// Must stay consistent with Equals. For example, (1, 5, level 2) and (1, 5, level 7) are
        /// equal and hash alike, so they count as one key in a HashSet or Dictionary.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(lib, id);
        }

        public override bool Equals(object obj)
        {
            return obj is ConceptLevel conceptLevel && Equals(conceptLevel);
        }

        public bool Equals(ConceptLevel other)
        {
            return lib == other.lib && id == other.id;
        }

        /// <summary>
        /// Orders by lib, then by id; level never affects sorting.
        /// </summary>
        public int CompareTo(ConceptLevel other)
        {
            int comparelib = lib.CompareTo(other.lib);
            if (comparelib != 0)
            {
                return comparelib;
            }
            return id.CompareTo(other.id);
        }
    }
}
