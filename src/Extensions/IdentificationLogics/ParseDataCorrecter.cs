/*
 * Turns parsing scenarios matched against a text into data objects, each a span of the text with
 * parameter data attached, and merges several sets of such objects into one list without overlaps.
 * GetResults walks each scenario's meaning objects in order and shifts spans that run past the
 * text. It fills one ParamData per finding through the bool FillParamData, and joins grouped or
 * nearby spans through the void FillParamData and FillGroupData. It outputs only objects that got
 * a main concept, keyed by start index. FixResults takes several dictionaries of that kind and
 * picks, from the lowest start upward, the first object that does not overlap, with earlier
 * dictionaries winning ties.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LansaLin.Core.Models.IdentificationLogic;

namespace LansaLin.Core.Extensions.IdentificationLogics
{
    /// <summary>
    /// Holds only static helpers and no fields, so every call works on its own lists.
    /// </summary>
    class ParseDataCorrecter
    {
        /// <summary>
        /// Merges start-keyed dictionaries into one list ordered by start, in which no two objects
        /// overlap, and marks each accepted object with MethodIndex 2. Example: [{0: 0..4}, {0:
        /// 0..9, 6: 6..8}] gives the keys [0, 6]. At 0 the first dictionary wins with 0..4. At 6
        /// only the second dictionary has an object, and 6 &gt; 4, so the list is [0..4, 6..8].
        /// Empty input, or only empty dictionaries, gives an empty list.
        /// </summary>
        internal static List<DataObject> FixResults(List<Dictionary<int, DataObject>> results)
        {
            var listDO = new List<DataObject>();
            // Distinct start keys across all dictionaries; they are sorted below so objects are
            // accepted from left to right.
            var listIndexs = new List<int>();

            foreach (var result in results)
            {
                if (result.Count == 0) continue;

                foreach (var dict in result)
                {
                    if (!listIndexs.Contains(dict.Key))
                        listIndexs.Add(dict.Key);
                }
            }

            if (listIndexs.Count == 0)
                return listDO;

            listIndexs.Sort();

            // End of the last accepted object, inclusive; starting at -1 lets an object at index 0
            // be accepted.
            var localEnd = -1;
            for (int i = 0; i < listIndexs.Count; i++)
            {
                var index = listIndexs[i];

                // Dictionaries are tried in list order, so at an equal start an earlier dictionary
                // has priority, and a later one is used only when the earlier one has no object
                // there or its object overlaps.
                foreach (var result in results)
                {
                    if (result.Count == 0) continue;

                    if (!result.TryGetValue(index, out var @do)) continue;

                    // An object starting at or before the (inclusive) end of the last accepted
                    // object overlaps it, so the next result is tried instead.
                    if (@do.Start <= localEnd) continue;

                    listDO.Add(@do);
                    // The flag is set on the object itself, which the caller's dictionaries also
                    // hold, so they see the change.
                    @do.MethodIndex = 2;
                    localEnd = @do.End;
                    break;
                }
            }

            return listDO;
        }

        /// <summary>
        /// Matches each scenario of parsingMap against str and returns the data objects that carry
        /// a main concept, keyed by their start index in str. A null map gives an empty dictionary;
        /// str must not be null, since it is lowercased first. Within a scenario, meaning objects
        /// are read in list order, and findings that are grouped or close together are joined into
        /// one span with merged parameter data.
        /// </summary>
        internal static Dictionary<int, DataObject> GetResults(string str, Dictionary<ushort, UMKBCoreAPI.Models.Api.Responses.Shared.ParsingScenario> parsingMap)
        {
            var result = new Dictionary<int, DataObject>();

            if (parsingMap == null)
            {
                return result;
            }

            // Lowercased once so that the shift search below ignores case.
            var lowerStr = str.ToLower();

            foreach (var item in parsingMap)
            {
                var pScenario = item.Value;

                if (pScenario == null) continue;

                var lastDeny = false;
                // Findings of this scenario that later objects may join or extend.
                var findedResultForPScenario = new List<DataObject>();
                // Objects this scenario may output; a Deny object or a negated span clears the
                // list, so none of the scenario's objects reach the result.
                var previosDO = new List<DataObject>();
                // Parameter data of the current finding. Data objects keep a reference to it, so
                // values filled in by later meaning objects also show up on objects made earlier,
                // until it is reset to null.
                ParamData paramData = null;

                for (int moi = 0; moi < pScenario.MeaningObject.Count; moi++)
                {
                    var meaningObject = pScenario.MeaningObject[moi];

                    // This starts as null: an object inside the text is kept unshifted, and one whose
                    // span runs past the text is skipped when no shift is found.
                    int? startShift = null;
                    // The span's last index, start plus length minus one, lies past the text, so
                    // its origin position has to be shifted to fit this text.
                    if (meaningObject.OriginTextIndex + meaningObject.OriginTextLength - 1 >= str.Length)
                    {
                        // Searches for an anchor: a meaning object of any scenario whose value has
                        // at least five characters and, less its last two characters, occurs in
                        // the text. The first anchor whose offset is non-zero and moves this span
                        // inside the text sets the shift. Example: an anchor at origin 20 found at
                        // 12 gives delta 8, so a span at 30 with length 5 moves to 22..26, which
                        // is kept when the text is longer than 26.
                        foreach (var pItem in parsingMap)
                        {
                            foreach (var MO in pItem.Value.MeaningObject)
                            {
                                if (string.IsNullOrWhiteSpace(MO.Val) || MO.Val.Length < 5) continue;

                                var valueIndex = -1;
                                // IndexOf returns only the first occurrence; the last two
                                // characters of the value are not compared, so text whose final
                                // two characters differ still matches.
                                if ((valueIndex = lowerStr.IndexOf(MO.Val.ToLower().Substring(0, MO.Val.Length - 2))) < 0) continue;

                                var delta = MO.OriginTextIndex - valueIndex;
                                // A zero delta would leave the span where it is, past the end, so
                                // it is skipped like a delta that still does not fit.
                                if (delta == 0 || meaningObject.OriginTextIndex - delta + meaningObject.OriginTextLength - 1 >= str.Length) continue;

                                startShift = delta;
                                break;
                            }

                            if (startShift.HasValue)
                                break;
                        }

                        // No anchor fits, so this meaning object is dropped.
                        if (!startShift.HasValue) continue;
                    }

                    // The shift is subtracted, so a positive delta moves the span to the left.
                    int localIndex = meaningObject.OriginTextIndex - (startShift.HasValue ? startShift.Value : 0);
                    int localLength = meaningObject.OriginTextLength;

                    // Any exception inside, for example from Substring with an out-of-range index,
                    // is swallowed, and only this meaning object is dropped.
                    try
                    {
                        var breakList = false;
                        // An object far from the last finding starts a finding of its own, so it
                        // gets its own data and leaves the earlier finding's data as it is.
                        var lastDO = findedResultForPScenario.LastOrDefault();
                        if (lastDO != null && localIndex > lastDO.End && Regex.Matches(str.Substring(lastDO.End, localIndex - lastDO.End), @"\s+\S+").Count >= 2)
                            paramData = null;

                        // Unknown patterns make FillParamData return false, so the object is
                        // skipped; a Deny object empties previosDO and sets breakList.
                        if (!FillParamData(meaningObject, previosDO, ref paramData, ref lastDeny, ref breakList)) continue;

                        // After a Deny the rest of the scenario is not read, and because previosDO
                        // is already empty the scenario adds nothing.
                        if (breakList) break;

                        // Values collected from a group's members; they reach paramData only
                        // through FillGroupData.
                        ulong? main = null, localization = null, refUnitId1 = null, refUnitId2 = null;
                        string mainName = null, localizationName = null, unitName1 = null, unitName2 = null;
                        string refValue1 = null, refValue2 = null;
                        // Index of the last member read; it is used to move the loop past the
                        // group's members after the group is merged.
                        int? lastMemberIndex = null;

                        // A level 13 object is handled as a group whose GroupPatternIndexs point
                        // to members in this scenario's MeaningObject list. A group with no
                        // members is skipped.
                        if (meaningObject.Level == 13)
                        {
                            if (meaningObject.GroupPatternIndexs == null || meaningObject.GroupPatternIndexs.Count == 0) continue;

                            // The span is widened to end where the last member ends. Example: with
                            // the group at 10 and its last member at 18 with length 4, the end is
                            // 21, so localLength becomes 12.
                            int localEndIndex = localIndex + localLength - 1;
                            UMKBCoreAPI.Models.Api.Responses.Shared.MeaningObject member = null;

                            foreach (var memberIndex in meaningObject.GroupPatternIndexs)
                            {
                                member = pScenario.MeaningObject[memberIndex];
                                lastMemberIndex = memberIndex;
                                FillParamData(member, ref main, ref mainName, ref localization, ref localizationName, ref refUnitId1, ref unitName1, ref refValue1, ref refUnitId2, ref unitName2, ref refValue2);
                            }

                            // Only the last member is checked for a nested group, and only one
                            // level deep. Its members are read too, and the last of them sets the
                            // end. A nested group without members causes the whole object to be
                            // skipped.
                            if (member.Level == 13)
                            {
                                if (member.GroupPatternIndexs == null || member.GroupPatternIndexs.Count == 0) continue;

                                UMKBCoreAPI.Models.Api.Responses.Shared.MeaningObject nestedMember = null;
                                foreach (var memberIndex in member.GroupPatternIndexs)
                                {
                                    nestedMember = pScenario.MeaningObject[memberIndex];
                                    lastMemberIndex = memberIndex;
                                    FillParamData(nestedMember, ref main, ref mainName, ref localization, ref localizationName, ref refUnitId1, ref unitName1, ref refValue1, ref refUnitId2, ref unitName2, ref refValue2);
                                }

                                localEndIndex = nestedMember.OriginTextIndex + nestedMember.OriginTextLength - 1;

                            }
                            else
                                localEndIndex = member.OriginTextIndex + member.OriginTextLength - 1;

                            localLength = (localEndIndex - localIndex) + 1;
                        }

                        // Set when this span lies inside an earlier finding and adds nothing past
                        // that finding's end.
                        bool skipDataObjectCreation = false;
                        if (findedResultForPScenario.Count > 0)
                        {
                            // Each earlier finding is compared with the new span, and the first
                            // one the span joins ends the loop.
                            foreach (var finDO in findedResultForPScenario)
                            {
                                // The span starts strictly inside the finding; if it also ends
                                // after the finding, the two are joined into one span starting at
                                // the finding's start.
                                if (localIndex > finDO.Start && localIndex < finDO.End)
                                {
                                    if (localIndex + localLength - 1 > finDO.End)
                                    {
                                        // FillGroupData widens localIndex and localLength to start
                                        // at finDO.Start, removes finDO from previosDO and copies
                                        // the group's values into paramData.
                                        FillGroupData(previosDO, finDO, ref paramData, main, mainName, localization, localizationName, refUnitId1, unitName1, refValue1, refUnitId2, unitName2, refValue2, ref localIndex, ref localLength);

                                        // Removing the finding and breaking straight away keeps
                                        // the foreach from continuing over a changed list.
                                        findedResultForPScenario.Remove(finDO);
                                        // moi is set to the group's last member, so the loop's
                                        // increment resumes just after it.
                                        if (lastMemberIndex.HasValue)
                                            moi = lastMemberIndex.Value;
                                        break;
                                    }
                                    else
                                        skipDataObjectCreation = true;
                                }
                                else if (localIndex > finDO.End)
                                {
                                    // The span is joined when the text between the two has fewer
                                    // than two runs of whitespace followed by non-whitespace.
                                    // Example: in "pain in chest", "pain" ends at 3 and "chest"
                                    // starts at 8. Substring(3, 5) is "n in ", which holds one
                                    // run, so the two spans are joined.
                                    if (Regex.Matches(str.Substring(finDO.End, localIndex - finDO.End), @"\s+\S+").Count < 2)
                                    {
                                        FillGroupData(previosDO, finDO, ref paramData, main, mainName, localization, localizationName, refUnitId1, unitName1, refValue1, refUnitId2, unitName2, refValue2, ref localIndex, ref localLength);

                                        findedResultForPScenario.Remove(finDO);
                                        if (lastMemberIndex.HasValue)
                                            moi = lastMemberIndex.Value;
                                        break;
                                    }
                                    else if (paramData == null)
                                    {
                                        previosDO.Remove(finDO);
                                        if (lastMemberIndex.HasValue)
                                            moi = lastMemberIndex.Value;
                                    }
                                }
                            }
                        }
                        else if (lastMemberIndex.HasValue)
                        {
                            // A group that is the scenario's first finding keeps its members'
                            // values; its span stays as it is.
                            FillGroupData(previosDO, new DataObject() { Start = localIndex }, ref paramData, main, mainName, localization, localizationName, refUnitId1, unitName1, refValue1, refUnitId2, unitName2, refValue2, ref localIndex, ref localLength);
                            // The loop resumes after the group's last member, so the members are
                            // not read again on their own.
                            moi = lastMemberIndex.Value;
                        }

                        // A span inside an earlier finding creates no object of its own.
                        if (skipDataObjectCreation)
                            continue;

                        // localIndex and localLength may have been widened by a join, so this text
                        // covers the whole merged span.
                        string spanText = str.Substring(localIndex, localLength);
                        // A span containing " не ", with a space on each side and compared in
                        // lowercase, drops every object of this scenario and ends it, as a Deny
                        // object does.
                        if (!string.IsNullOrWhiteSpace(spanText) && spanText.ToLower().IndexOf(" не ") >= 0)
                        {
                            previosDO.Clear();
                            break;
                        }

                        // End is inclusive, matching the span comparisons above, and ParamData is
                        // the shared instance, not a copy.
                        previosDO.Add(new DataObject()
                        {
                            Start = localIndex,
                            End = localIndex + localLength - 1,
                            Name = spanText,
                            ParamData = paramData
                        });
                        // The same object is tracked in both lists, so removing it from one list
                        // leaves it in the other.
                        findedResultForPScenario.Add(previosDO[previosDO.Count - 1]);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Only objects whose data got a main concept are output; a later object with the
                // same start, from this scenario or a later one, replaces the earlier object.
                foreach (var @do in previosDO)
                {
                    if (@do.ParamData == null || !@do.ParamData.MainObject.HasValue) continue;

                    if (result.ContainsKey(@do.Start))
                        result.Remove(@do.Start);

                    result.Add(@do.Start, @do);
                }
            }

            return result;
        }

        /// <summary>
        /// Joins a span onto the earlier object lastMO. The start moves back to lastMO.Start and
        /// the length grows by the same amount, so the end stays put: start 12 with length 4 (end
        /// 15) and lastMO.Start 5 become start 5 with length 11. lastMO is then removed from the
        /// given list, which is previosDO in every call. Each collected value that is set
        /// (non-null, or non-empty text) is written into ParamData, which is created if null; unset
        /// values leave earlier ones in place.
        /// </summary>
        static void FillGroupData(List<DataObject> findedResultForPScenario, DataObject lastMO, ref ParamData ParamData, ulong? main, string mainName, ulong? localization, string localizationName, ulong? unitId1, string unitName1, string value1, ulong? unitId2, string unitName2, string value2, ref int start, ref int length)
        {
            length = length + (start - lastMO.Start);
            start = lastMO.Start;
            findedResultForPScenario.Remove(lastMO);

            if (main.HasValue)
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.MainObject = main;

            }

            if (!string.IsNullOrEmpty(mainName))
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.MainObjectName = mainName;

            }

            if (localization.HasValue)
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.LocalizationObject = localization;

            }

            if (!string.IsNullOrEmpty(localizationName))
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.LocalizationName = localizationName;

            }

            if (unitId1.HasValue)
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.UnitObject1 = unitId1;

            }

            if (!string.IsNullOrEmpty(unitName1))
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.UnitName1 = unitName1;

            }

            if (!string.IsNullOrEmpty(value1))
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.ValueObject1 = value1;

            }

            if (unitId2.HasValue)
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.UnitObject2 = unitId2;

            }

            if (!string.IsNullOrEmpty(unitName2))
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.UnitName2 = unitName2;

            }

            if (!string.IsNullOrEmpty(value2))
            {
                if (ParamData == null)
                    ParamData = new ParamData();
                ParamData.ValueObject2 = value2;
            }
        }

        /// <summary>
        /// Collects one group member's pattern value into the caller's locals instead of into
        /// ParamData. Number fills refValue1 first and then refValue2. Unit and Percent fill the
        /// first unit slot and then the second, and any further one overwrites the second slot.
        /// Patterns not listed are ignored.
        /// </summary>
        static void FillParamData(UMKBCoreAPI.Models.Api.Responses.Shared.MeaningObject meaningObject
                                            , ref ulong? main, ref string mainName
                                            , ref ulong? localization, ref string localizationName
                                            , ref ulong? refUnitId1, ref string unitName1, ref string refValue1
                                            , ref ulong? refUnitId2, ref string unitName2, ref string refValue2)
        {
            switch (meaningObject.Pattern)
            {
                case "SymptomBasis":
                case "ParametricIndex":
                    {
                        main = meaningObject.IdConcept;
                        mainName = meaningObject.Name;
                    }
                    break;
                case "Number":
                    {
                        if (string.IsNullOrEmpty(refValue1))
                            refValue1 = meaningObject.Val;
                        else
                            refValue2 = meaningObject.Val;
                    }
                    break;
                case "Unit":
                    {
                        if (!refUnitId1.HasValue)
                        {
                            refUnitId1 = meaningObject.IdConcept;
                            unitName1 = meaningObject.Name;
                        }
                        else
                        {
                            refUnitId2 = meaningObject.IdConcept;
                            unitName2 = meaningObject.Name;
                        }
                    }
                    break;
                case "LocalizationAnatomicalRegions":
                    {
                        localization = meaningObject.IdConcept;
                        localizationName = meaningObject.Name;
                    }
                    break;
                case "Percent":
                    {
                        if (!refUnitId1.HasValue)
                        {
                            refUnitId1 = meaningObject.IdConcept;
                            unitName1 = meaningObject.Name;
                        }
                        else
                        {
                            refUnitId2 = meaningObject.IdConcept;
                            unitName2 = meaningObject.Name;
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Applies one meaning object to the current ParamData, creating it when null, with the
        /// same slot rules as the overload above. It returns false for any pattern not listed,
        /// which makes the caller skip the object. Deny is the only case that sets breakList: it
        /// sets lastDeny, empties the given list (previosDO in the caller) and returns true.
        /// </summary>
        static bool FillParamData(UMKBCoreAPI.Models.Api.Responses.Shared.MeaningObject meaningObject
                                                 , List<DataObject> findedResultForPScenario
                                                 , ref ParamData ParamData
                                                 , ref bool lastDeny
                                                 , ref bool breakList)
        {
            switch (meaningObject.Pattern)
            {
                case "Deny":
                    {
                        lastDeny = true;

                        findedResultForPScenario.Clear();

                        breakList = true;
                        return true;
                    }
                case "SymptomBasis":
                case "ParametricIndex":
                    {
                        if (ParamData == null)
                            ParamData = new ParamData();

                        ParamData.MainObject = meaningObject.IdConcept;
                        ParamData.MainObjectName = meaningObject.Name;

                        return true;
                    }
                case "Number":
                    {
                        if (ParamData == null)
                            ParamData = new ParamData();

                        // Slots are judged on the shared ParamData, so a Number that follows one
                        // already stored by an earlier object of the same finding goes into the
                        // second slot.
                        if (string.IsNullOrEmpty(ParamData.ValueObject1))
                            ParamData.ValueObject1 = meaningObject.Val;
                        else
                            ParamData.ValueObject2 = meaningObject.Val;

                        return true;
                    }

                case "Unit":
                    {
                        if (ParamData == null)
                            ParamData = new ParamData();

                        if (!ParamData.UnitObject1.HasValue)
                        {
                            ParamData.UnitObject1 = meaningObject.IdConcept;
                            ParamData.UnitName1 = meaningObject.Name;
                        }
                        else
                        {
                            ParamData.UnitObject2 = meaningObject.IdConcept;
                            ParamData.UnitName2 = meaningObject.Name;
                        }

                        return true;
                    }
                case "LocalizationAnatomicalRegions":
                    {
                        if (ParamData == null)
                            ParamData = new ParamData();

                        ParamData.LocalizationObject = meaningObject.IdConcept;
                        ParamData.LocalizationName = meaningObject.Name;

                        return true;
                    }
                case "Percent":
                    {
                        if (ParamData == null)
                            ParamData = new ParamData();

                        if (!ParamData.UnitObject1.HasValue)
                        {
                            ParamData.UnitObject1 = meaningObject.IdConcept;
                            ParamData.UnitName1 = meaningObject.Name;
                        }
                        else
                        {
                            ParamData.UnitObject2 = meaningObject.IdConcept;
                            ParamData.UnitName2 = meaningObject.Name;
                        }
                        return true;
                    }

                default:
                    return false;
            }
        }
    }
}
