/*
 * Carries one settable text option, GenerateSemanticByText, and has no logic of its own.
 */
namespace LansaLin.Core.Common
{
    public class CustomKeys
    {
        public string GenerateSemanticByText { get; set; }
    }
}
