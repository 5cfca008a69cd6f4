/*
 * Sorts ProtocolInterface items with undated entries first, then dated entries from newest to
 * oldest.
 */
using System;
using System.Collections.Generic;

using LansaLin.Base.Models.Front.Shared;

namespace LansaLin.Core.Common.Comparers
{
    public class ProtocolInterfaceDateComparer : IComparer<ProtocolInterface>
    {
        public int Compare(ProtocolInterface x, ProtocolInterface y)
        {
            if (!x.Date.HasValue)
                if (!y.Date.HasValue)
                    return 0;
            if (!x.Date.HasValue)
                return -1;
            if (!y.Date.HasValue)
                return 1;

            // Negation gives descending order: if y is later than x, Compare gives -1, which is
            // returned as 1, so y comes first.
            var res = DateTime.Compare(x.Date.Value, y.Date.Value);
            if (res != 0)
                return -res;
            else
                return res;
        }
    }

}
