/*
 * Adds an optional parser id and a list of scenario ids to Genesis.
 */
using System.Collections.Generic;

namespace LansaLin.Core.Models.UMKBCoreApiShared.Semantic
{
    public class GenesisByText : Genesis
    {
        public uint? Parser { get; set; }
        public List<uint> Scenaries { get; set; }
    }
}
