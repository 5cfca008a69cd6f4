/*
 * Kinds of value a satellite table row holds. The converter writes them to JSON by name instead of
 * number.
 */
using System.Text.Json.Serialization;

namespace LansaLin.Core.Models.UMKBCoreApiShared.Enums.SemanticGenerator.Satellite
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum TableRowValueType
    {
        Non = 0,
        Value = 1,
        Range = 2,
        Ratio = 3,
        Ratio2 = 4,
        Size = 5
    }
}
