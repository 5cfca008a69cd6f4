namespace LansaLin.Core.Models.UMKBCoreApiShared.Enums.Semnatic
{
    /// <summary>
    /// How concepts are searched.
    /// </summary>
    public enum SearchConceptsType
    {
        Unknown,
        ByDScription,
        ExistConcepts,
        BySemantic
    }
}
