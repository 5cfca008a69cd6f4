// Stand-in for the EFDTSL document-extraction library (not on NuGet):
// the extracted document model (words, string values, headers) and its text cache, written from their callers in src/.
using System.Collections.Generic;
using System.Text;
using EFDTSL.Model.Shared.DocumentData;

namespace EFDTSL.Model.Shared
{
    /// <summary>
    /// Извлечённый документ: слова, их строки и заголовки
    /// </summary>
    public class DataContainer
    {
        /// <summary>
        /// The blank-separated tokens of the document, in order
        /// </summary>
        public List<Word> Words { get; set; } = new List<Word>();

        /// <summary>
        /// The strings the words point at (Word.Index)
        /// </summary>
        public List<string> StringValues { get; set; } = new List<string>();

        public List<Header> Headers { get; set; } = new List<Header>();

        /// <summary>
        /// The strings of the given words joined by single spaces
        /// </summary>
        public string GetStringValueByWords(List<int> wordIndexes)
        {
            if (wordIndexes is null)
                return string.Empty;

            StringBuilder builder = new StringBuilder();
            foreach (int wordIndex in wordIndexes)
            {
                if (builder.Length > 0)
                    builder.Append(' ');
                builder.Append(StringValues[Words[wordIndex].Index]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Имя заголовка (слова строки заголовка, без ":")
        /// </summary>
        public string GetHeaderNameStringValue(int headerIndex)
            => GetStringValueByWords(Headers[headerIndex].WordIndexes);

        /// <summary>
        /// Собственный текст заголовка (строки под ним, не являющиеся элементами)
        /// </summary>
        public string GetHeaderChieldTextStringValue(int headerIndex)
            => GetStringValueByWords(Headers[headerIndex].ChieldWordIndexes);
    }
}

namespace EFDTSL.Model.Shared.DocumentData
{
    /// <summary>
    /// Слово документа
    /// </summary>
    public class Word
    {
        /// <summary>
        /// Index into DataContainer.StringValues
        /// </summary>
        public int Index { get; set; }
    }

    /// <summary>
    /// Заголовок: строка, оканчивающаяся на ':'
    /// </summary>
    public class Header
    {
        /// <summary>
        /// Words of the header line (before ':')
        /// </summary>
        public List<int> WordIndexes { get; set; } = new List<int>();

        /// <summary>
        /// Words of the header's own child text
        /// </summary>
        public List<int> ChieldWordIndexes { get; set; } = new List<int>();

        public List<HeaderItem> HeaderItems { get; set; } = new List<HeaderItem>();
    }

    /// <summary>
    /// Элемент заголовка: строка "Имя: текст"
    /// </summary>
    public class HeaderItem
    {
        /// <summary>
        /// Words before ':'
        /// </summary>
        public List<int> WordIndexes { get; set; } = new List<int>();

        /// <summary>
        /// Words after ':'
        /// </summary>
        public List<int> ChieldWordIndexes { get; set; } = new List<int>();
    }
}

namespace EFDTSL.Model.Shared.Processing
{
    /// <summary>
    /// Текст документа: слова, соединённые одиночными пробелами; the ':' that ends a header or item name
    /// (dropped from its word by the extractor) is put back after that name
    /// </summary>
    public class Cache
    {
        public string Text { get; }

        /// <summary>
        /// Start of each word in Text (same order as DataContainer.Words)
        /// </summary>
        public List<int> WordStarts { get; } = new List<int>();

        public Cache(DataContainer dataContainer)
        {
            HashSet<int> nameEnds = new HashSet<int>();
            foreach (Header header in dataContainer.Headers)
            {
                if (header.WordIndexes.Count > 0)
                    nameEnds.Add(header.WordIndexes[^1]);
                foreach (HeaderItem headerItem in header.HeaderItems)
                {
                    if (headerItem.WordIndexes.Count > 0)
                        nameEnds.Add(headerItem.WordIndexes[^1]);
                }
            }

            StringBuilder builder = new StringBuilder();
            for (int wordIndex = 0; wordIndex < dataContainer.Words.Count; wordIndex++)
            {
                if (wordIndex > 0)
                    builder.Append(' ');
                WordStarts.Add(builder.Length);
                builder.Append(dataContainer.StringValues[dataContainer.Words[wordIndex].Index]);
                if (nameEnds.Contains(wordIndex))
                    builder.Append(':');
            }
            Text = builder.ToString();
        }
    }
}
