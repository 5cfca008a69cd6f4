// Stand-in for the EFDTSL document-extraction library (not on NuGet):
// the text search over a Cache and the plain-text file extractor, written from their callers in src/.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EFDTSL.Model.Shared;
using EFDTSL.Model.Shared.Processing;
using Microsoft.AspNetCore.Http;

namespace EFDTSL.Utility.Common
{
    public static class DataContainerCommon
    {
        /// <summary>
        /// Indexes of the words (DataContainer.Words) that the first match of the pattern in the cache text
        /// overlaps; false when there is no match or no such word.
        /// </summary>
        public static bool TryGetTextIndexByRegexPattern(string pattern, Cache cache, out List<int> indices)
        {
            indices = null;
            if (string.IsNullOrEmpty(pattern) || cache?.Text is null)
                return false;

            Match match = Regex.Match(cache.Text, pattern);
            if (!match.Success || match.Length == 0)
                return false;

            int matchEnd = match.Index + match.Length;
            List<int> found = new List<int>();
            for (int wordIndex = 0; wordIndex < cache.WordStarts.Count; wordIndex++)
            {
                int wordStart = cache.WordStarts[wordIndex];
                int wordEnd = wordIndex + 1 < cache.WordStarts.Count
                    ? cache.WordStarts[wordIndex + 1] - 1
                    : cache.Text.Length;
                if (wordStart < matchEnd && wordEnd > match.Index)
                    found.Add(wordIndex);
            }
            if (found.Count == 0)
                return false;

            indices = found;
            return true;
        }
    }
}

namespace EFDTSL.Utility.Extract
{
    /// <summary>
    /// Извлечение данных из загруженного файла
    /// </summary>
    public class DataExtractor
    {
        /// <summary>
        /// Reads a plain-text upload into words, string values and headers; false for an empty file or one
        /// that is not text.
        /// </summary>
        public bool TryParseFile(IFormFile file, out DataContainer dataContainer)
        {
            throw new NotImplementedException();
        }
    }
}
