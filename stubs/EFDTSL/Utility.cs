// Stand-in for the EFDTSL document-extraction library (not on NuGet):
// the text search over a Cache and the plain-text file extractor, written from their callers in src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using EFDTSL.Model.Shared;
using EFDTSL.Model.Shared.DocumentData;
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
        /// Reads a plain-text (UTF-8) upload into words, string values and headers; false for an empty file or
        /// one that is not text. A line ending with ':' starts a header; below it a line "Name: text" is a
        /// header item and other lines are the header's own text. The ':' ending a header or item name is
        /// dropped from its word.
        /// </summary>
        public bool TryParseFile(IFormFile file, out DataContainer dataContainer)
        {
            dataContainer = null;
            if (file is null || file.Length == 0)
                return false;

            string text;
            try
            {
                using StreamReader reader = new StreamReader(file.OpenReadStream(), new UTF8Encoding(false, true));
                text = reader.ReadToEnd();
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
            if (text.Contains('\0'))
                return false;

            DataContainer container = new DataContainer();
            Dictionary<string, int> stringIndexes = new Dictionary<string, int>();
            Header header = null;
            foreach (string line in text.Split('\n'))
            {
                string[] tokens = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                    continue;

                if (tokens[^1].EndsWith(':'))
                {
                    header = new Header { WordIndexes = AddWords(container, stringIndexes, tokens, true) };
                    container.Headers.Add(header);
                    continue;
                }

                int nameEnd = Array.FindIndex(tokens, x => x.EndsWith(':'));
                if (header is not null && nameEnd >= 0)
                {
                    header.HeaderItems.Add(new HeaderItem
                    {
                        WordIndexes = AddWords(container, stringIndexes, tokens[..(nameEnd + 1)], true),
                        ChieldWordIndexes = AddWords(container, stringIndexes, tokens[(nameEnd + 1)..], false),
                    });
                    continue;
                }

                List<int> wordIndexes = AddWords(container, stringIndexes, tokens, false);
                header?.ChieldWordIndexes.AddRange(wordIndexes);
            }
            if (container.Words.Count == 0)
                return false;

            dataContainer = container;
            return true;
        }

        /// <summary>
        /// Adds the tokens as words (equal strings share one string value); with isName the ':' ending the
        /// last token is dropped
        /// </summary>
        private static List<int> AddWords(DataContainer container, Dictionary<string, int> stringIndexes, string[] tokens, bool isName)
        {
            List<int> wordIndexes = new List<int>();
            for (int iter = 0; iter < tokens.Length; iter++)
            {
                string value = isName && iter == tokens.Length - 1 ? tokens[iter][..^1] : tokens[iter];
                if (value.Length == 0)
                    continue;

                if (!stringIndexes.TryGetValue(value, out int stringIndex))
                {
                    stringIndex = container.StringValues.Count;
                    stringIndexes.Add(value, stringIndex);
                    container.StringValues.Add(value);
                }
                wordIndexes.Add(container.Words.Count);
                container.Words.Add(new Word { Index = stringIndex });
            }
            return wordIndexes;
        }
    }
}
