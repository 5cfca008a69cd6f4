/*
 * Turns a set of numeric id strings into ILibId keys plus a map from each original string to its
 * key, through the TryToILibIds extension. Each string is split into a lib part and an auth part.
 * Strings whose lib equals defaultLib stay as composite UmkbId keys; the others are reread as bare
 * uint auth values and are paired with defaultLib at the end. The whole set must fall into one
 * group, otherwise false is returned and both outputs are null.
 */
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using UMKBCoreAPI.Common;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models;

using LansaLin.Core.Interfaces.Common;

using Interfaces = UMKBCoreAPI.Interfaces;
using UMKBModels = UMKBCoreAPI.Models;

namespace LansaLin.Core.Common.Converters
{
    public static class UMKBCoreApiConverters
    {
        public static bool TryToILibIds(this HashSet<string> strLibIds, ushort defaultLib,
            out HashSet<ILibId> result,
            out Dictionary<string, ILibId> map)
        {

            // Empty input succeeds with empty, non-null outputs before the group check below could
            // reject it.
            if (strLibIds.Count == 0) { 
                result = new HashSet<ILibId>(); 
                map = new Dictionary<string, ILibId>();
                return true; 
            }

            // Out parameters must be set before any of the early false returns that follow.
            result = null; map = null;            

            HashSet<UInt32> hashUints = new HashSet<UInt32>();
            HashSet<ILibId> hashILibIds = new HashSet<ILibId>();

            Dictionary<uint, string> mapUint = new Dictionary<uint, string>();
            Dictionary<ILibId, string> mapILibIds = new Dictionary<ILibId, string>();

            foreach (var strLibId in strLibIds) {
                uint auth = 0;

                if (!ulong.TryParse(strLibId, out var parseResult))
                {
                    if (!uint.TryParse(strLibId, out auth)) { return false; }

                    hashUints.Add(auth);
                    mapUint.Add(auth, strLibId);
                }

                // Сплит на lib и auth
                UMKBCoreAPI.Common.Converters.GetPairID(parseResult, out ushort lib, out auth);

                // The string is reread as a bare auth value; one over uint.MaxValue fails here,
                // and the whole call returns false.
                if (lib != defaultLib)
                {
                    if (!uint.TryParse(strLibId, out auth)) { return false; }

                    hashUints.Add(auth);
                    // Add throws if two strings that reach this point parse to the same number,
                    // such as "7" and "07".
                    mapUint.Add(auth, strLibId);
                    continue;
                }

                var key = new UmkbId(lib, auth);
                hashILibIds.Add(key);
                mapILibIds.Add(key, strLibId);
            }

            // Rejects a set with no ids, a set mixing both groups, or a set where neither group
            // covers every input string.
            if (hashUints.Count == 0 && hashILibIds.Count == 0
                || hashUints.Count > 0 && hashILibIds.Count > 0
                || (hashUints.Count != strLibIds.Count && hashILibIds.Count != strLibIds.Count)
                ) {
                return false;
            }

            result = new HashSet<ILibId>();
            map = new Dictionary<string, ILibId>();
            if (hashUints.Count > 0) {                
                foreach (var id in hashUints)
                {
                    // For example, if "12" and "34" split to a lib other than defaultLib, they
                    // become UmkbId(defaultLib, 12) and UmkbId(defaultLib, 34), mapped from their
                    // own strings.
                    UmkbId umkbKey = new UmkbId(defaultLib, id);
                    result.Add(umkbKey);
                    map.Add(mapUint[id], umkbKey);
                }
            }
            else if (hashILibIds.Count > 0) {                
                foreach (var key in hashILibIds)
                {
                    result.Add(key);
                    map.Add(mapILibIds[key], key);
                }
            }


            return true;
        }
    }


}
