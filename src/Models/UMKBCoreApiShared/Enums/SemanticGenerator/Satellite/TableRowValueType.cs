namespace LansaLin.Core.Models.UMKBCoreApiShared.Enums.SemanticGenerator.Satellite
{
    /// <summary>
    /// Kind of value a table cell holds.
    /// </summary>
    public enum TableRowValueType
    {
        Unknown,
        Value,
        ValueRange,
        Ratio,
        Ratio2,
        ValueRatio2
    }
}
