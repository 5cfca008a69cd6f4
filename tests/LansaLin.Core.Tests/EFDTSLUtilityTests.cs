/*
 * Feeds UTF-8 text to EFDTSLUtility as an uploaded form file and checks three things: the
 * DataContainer it extracts, the Record built from that container, and the patient name found in
 * it. Upload wraps the text in a FormFile, and Extract asserts that extraction succeeded before
 * handing the container on. Each test then passes the container to the next utility call, so a
 * failed extraction stops a test before its later assertions run.
 */
using System.IO;
using System.Linq;
using System.Text;

using EFDTSL.Model.Shared;
using EFDTSL.Utility.Extract;
using LansaLin.Base.Enums;
using Record = LansaLin.Base.Models.Api.Request.Record;
using LansaLin.Core.Common;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// EFDTSLUtility over the EFDTSL stand-in: upload → DataContainer → Record, patient name.
    /// </summary>
    public class EFDTSLUtilityTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each fact, so every test gets its own utility over
        /// a fresh DataExtractor.
        /// </summary>
        private readonly EFDTSLUtility _utility = new(new DataExtractor());

        private static IFormFile Upload(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // The stream holds the whole byte array, so the length passed is the byte count, not
            // the character count. Each Cyrillic letter takes two bytes in UTF-8.
            return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "document.txt");
        }

        private DataContainer Extract(string text)
        {
            Assert.True(_utility.TryExecuteDataContainer(Upload(text), out DataContainer container));
            return container;
        }

        [Fact]
        public void TryExecuteDataContainer_ReadsWordsAndHeaders_RejectsEmptyUpload()
        {
            // Both \n and \r\n end a line here, and a trailing colon marks a header line. The
            // expected words below carry no colon.
            DataContainer container = Extract("Жалобы:\nболь в груди\nАнамнез:\r\nболь с утра\n");

            Assert.Equal(new[] { "Жалобы", "боль", "в", "груди", "Анамнез", "боль", "с", "утра" },
                container.Words.Select(x => container.StringValues[x.Index]));
            // There are eight words but only seven string values, because the repeated "боль" is
            // stored once and both words point at the same index.
            Assert.Equal(7, container.StringValues.Count);
            Assert.Equal(2, container.Headers.Count);
            Assert.Equal("Анамнез", container.GetHeaderNameStringValue(1));
            // The header's child text is the words under it joined with single spaces, here the
            // line after "Анамнез:".
            Assert.Equal("боль с утра", container.GetHeaderChieldTextStringValue(1));

            // An empty upload makes extraction fail, and the out container is set to null.
            Assert.False(_utility.TryExecuteDataContainer(Upload(""), out container));
            Assert.Null(container);
        }

        [Fact]
        public void TryParseDataContainerToRecord_ProtocolPerItemOrHeader_FalseWithoutHeaders()
        {
            DataContainer container = Extract("Жалобы:\nболь в груди\nОсмотр:\nПульс: 72 в минуту\nДавление: 120/80\n");

            Assert.True(_utility.TryParseDataContainerToRecord(container, out Record record));
            Assert.Equal((RecordStatus)(-100500), record.Status);
            Assert.Equal(new[] { ("Жалобы", "боль в груди"), ("Пульс", "72 в минуту"), ("Давление", "120/80") },
                record.Protocols.Select(x => (x.Name, x.Text)));

            // Text with no header line gives no Record at all, and the out value is null.
            Assert.False(_utility.TryParseDataContainerToRecord(Extract("боль в груди"), out record));
            Assert.Null(record);
        }

        [Fact]
        public void TryExtractPatientName_FindsNameAfterLabel_FalseWithout()
        {
            Assert.True(_utility.TryExtractPatientName(Extract("Пациент:\nФИО: Иванов Иван Иванович\nЖалобы:\nболь в груди"),
                out string patientName, out _));
            Assert.Equal("Иванов Иван Иванович", patientName);

            // Without the label line no name is found, and the name comes back null.
            Assert.False(_utility.TryExtractPatientName(Extract("Жалобы:\nболь в груди"), out patientName, out _));
            Assert.Null(patientName);
        }
    }
}
