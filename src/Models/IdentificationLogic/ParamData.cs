/*
 * Parses up to two free-text values, each with its own unit id and unit name, into a
 * ContainerAdapter of value, range or ratio adapters. TryGetContainerAdapter calls TryGetData for
 * the first set, which must succeed, and then for the second, which is optional. TryGetData pulls
 * numbers and a delimiter out of the text with GetValueRegex and parses each number under Russian,
 * then US culture. It picks the adapter kind from how many numbers were found and which delimiter
 * separated them.
 */
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Base.Models.Api.Request.Shared.Satellite.Table;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UMKBCoreAPI.Common;

namespace LansaLin.Core.Models.IdentificationLogic
{
    public class ParamData
    {
        private const string REGEX_VALUE_GROUP = "val";
        private const string REGEX_DELIMITER_GROUP = "del";
        /// <summary>
        /// A match has an optional single separator character in group del: not a digit, letter,
        /// underscore, whitespace or '|'. It is followed by a number with optional '.' or ',' parts
        /// in group val. Example: "120/80" gives one match with val 120 and a second with del "/"
        /// and val 80.
        /// </summary>
        private static readonly Regex GetValueRegex = new Regex(@"\s*(?<" + REGEX_DELIMITER_GROUP + @">(?:[^\d|\s|\w]))?\s*(?<" + REGEX_VALUE_GROUP + @">\d+(?:[\.|\,]\d+)*)");
        private static readonly CultureInfo ENCultureInfo = new CultureInfo("en-US");
        private static readonly CultureInfo RuCultureInfo = new CultureInfo("ru-RU");
        public string MainObjectName { get; set; }
        public ulong? MainObject { get; set; }
        public string LocalizationName { get; set; }
        public ulong? LocalizationObject { get; set; }
        public string UnitName1 { get; set; }
        public ulong? UnitObject1 { get; set; }
        public string ValueObject1 { get; set; }
        public string UnitName2 { get; set; }
        public ulong? UnitObject2 { get; set; }
        public string ValueObject2 { get; set; }
        /// <summary>
        /// ru-RU is tried first, so a comma decimal such as "1,5" gives 1.5. Text that culture
        /// rejects is retried under en-US.
        /// </summary>
        private static bool TryParse(string str, out double value)
        {
            return double.TryParse(str, NumberStyles.Float, RuCultureInfo, out value) || double.TryParse(str, NumberStyles.Float, ENCultureInfo, out value);
        }

        /// <summary>
        /// Returns null when paramData is null or the first value cannot become an adapter. rvalue1
        /// still receives the first parsed number, even when the unit id is missing and null is
        /// returned.
        /// </summary>
        public static ContainerAdapter TryGetContainerAdapter(ParamData paramData, out double? rvalue1)
        {
            rvalue1 = default;
            if (paramData == null)
            {
                return null;
            }

            var valueUnitAdapters = new List<ValueUnitAdapter>();
            var valueRangeUnitAdapters = new List<ValueRangeUnitAdapter>();
            var valueRatioUnitAdapters = new List<ValueRatioUnitAdapter>();
            var valueRatio2UnitAdapters = new List<ValueRatio2UnitAdapter>();
            if (!TryGetData(paramData.ValueObject1, paramData.UnitObject1, paramData.UnitName1, out rvalue1, out ValueUnitAdapter valueUnitAdapter, out ValueRangeUnitAdapter valueRangeUnitAdapter, out ValueRatioUnitAdapter valueRatioUnitAdapter, out ValueRatio2UnitAdapter valueRatio2UnitAdapter))
            {
                return null;
            }
            if(valueUnitAdapter != null)
            {
                valueUnitAdapters.Add(valueUnitAdapter);
            }
            if (valueRangeUnitAdapter != null)
            {
                valueRangeUnitAdapters.Add(valueRangeUnitAdapter);
            }
            if (valueRatioUnitAdapter != null)
            {
                valueRatioUnitAdapters.Add(valueRatioUnitAdapter);
            }
            if (valueRatio2UnitAdapter != null)
            {
                valueRatio2UnitAdapters.Add(valueRatio2UnitAdapter);
            }
            // The second value adds to the lists only when it parses fully, and its number is
            // discarded. A failure here does not cancel the first value.
            if (TryGetData(paramData.ValueObject2, paramData.UnitObject2, paramData.UnitName2, out _, out valueUnitAdapter, out valueRangeUnitAdapter, out valueRatioUnitAdapter, out valueRatio2UnitAdapter))
            {
                if (valueUnitAdapter != null)
                {
                    valueUnitAdapters.Add(valueUnitAdapter);
                }
                if (valueRangeUnitAdapter != null)
                {
                    valueRangeUnitAdapters.Add(valueRangeUnitAdapter);
                }
                if (valueRatioUnitAdapter != null)
                {
                    valueRatioUnitAdapters.Add(valueRatioUnitAdapter);
                }
                if (valueRatio2UnitAdapter != null)
                {
                    valueRatio2UnitAdapters.Add(valueRatio2UnitAdapter);
                }
            }
            // Empty lists are passed as null, so the container carries only the adapter kinds
            // actually found, with at most two entries per kind.
            return new ContainerAdapter(valueUnitAdapters: valueUnitAdapters.Count == 0 ? null : valueUnitAdapters,
                rangeAdapters: valueRangeUnitAdapters.Count == 0 ? null : valueRangeUnitAdapters,
                ratioAdapters: valueRatioUnitAdapters.Count == 0 ? null : valueRatioUnitAdapters,
                ratio2Adapters: valueRatio2UnitAdapters.Count == 0 ? null : valueRatio2UnitAdapters);
        }


        /// <summary>
        /// Returns true with exactly one adapter set, chosen from the numbers and the delimiter.
        /// Blank text, no parsable number or no unit id give false.
        /// </summary>
        private static bool TryGetData(string valueObject, ulong? unitIdLongId, string unitName, out double? rvalue1, out ValueUnitAdapter valueUnitAdapter, out ValueRangeUnitAdapter valueRangeUnitAdapter, out ValueRatioUnitAdapter valueRatioUnitAdapter, out ValueRatio2UnitAdapter valueRatio2UnitAdapter)
        {
            rvalue1 = default;
            valueUnitAdapter = null;
            valueRangeUnitAdapter = null;
            valueRatioUnitAdapter = null;
            valueRatio2UnitAdapter = null;
            if (string.IsNullOrWhiteSpace(valueObject))
            {
                return false;
            }
            double? dvalue1 = default;
            double? dvalue2 = default;
            string delimeter = null;
            // Group 0 falls to default. A number that fails to parse is skipped by continue, which
            // moves on to the next group. The first number lands in dvalue1 and every later one
            // overwrites dvalue2, so "1-2-3" keeps 1 and 3.
            foreach (Match match in GetValueRegex.Matches(valueObject))
            {
                foreach (Group group in match.Groups)
                {
                    switch (group.Name)
                    {
                        case REGEX_VALUE_GROUP:
                            if (!TryParse(group.Value, out double doubleValue))
                            {
                                continue;
                            }

                            if (!dvalue1.HasValue)
                            {
                                dvalue1 = doubleValue;
                            }
                            else
                            {
                                dvalue2 = doubleValue;
                            }
                            break;

                        case REGEX_DELIMITER_GROUP:
                            // Every match resets the delimiter, to an empty string when its del
                            // group did not match. The separator before the last number therefore
                            // wins.
                            delimeter = group.Value;
                            break;

                        default:
                            break;
                    }
                }
            }

            if (!dvalue1.HasValue)
            {
                return false;
            }
            rvalue1 = dvalue1;

            // rvalue1 is already set here, so a caller still sees the number when a missing unit
            // makes this return false.
            if (!unitIdLongId.HasValue)
            {
                return false;
            }
            uint unitId = Converters.GetID(unitIdLongId.Value);

            // One number and no separator yields a plain value; for example, "37,5" gives 37.5.
            if (!dvalue2.HasValue && string.IsNullOrWhiteSpace(delimeter))
            {
                valueUnitAdapter = new ValueUnitAdapter(dvalue1.Value, unitId)
                {
                    UnitName = unitName
                };
                return true;
            }
            // A separator with only one number, as in "-5", is rejected, and so are two numbers
            // with no separator, as in "5 10".
            if (!dvalue2.HasValue || string.IsNullOrWhiteSpace(delimeter))
            {
                return false;
            }
            // '-' gives a range, '/' a ratio and ':' the second ratio kind. Any other separator is
            // rejected.
            switch (delimeter)
            {
                case "-":
                    valueRangeUnitAdapter = new ValueRangeUnitAdapter(dvalue1.Value, dvalue2.Value, unitId)
                    {
                        UnitName = unitName
                    };
                    return true;
                case "/":
                    valueRatioUnitAdapter = new ValueRatioUnitAdapter(dvalue1.Value, dvalue2.Value, unitId)
                    {
                        UnitName = unitName
                    };
                    break;
                case ":":
                    valueRatio2UnitAdapter = new ValueRatio2UnitAdapter(dvalue1.Value, dvalue2.Value, unitId)
                    {
                        UnitName = unitName
                    };
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
