/*
 * Reads an uploaded file into a DataContainer through the injected DataExtractor. It then
 * interprets that container in two independent ways: as a Record with one Protocol per header or
 * header item, and as a patient name found by a regular expression. Both readers report failure
 * through their bool result.
 */
using EFDTSL.Model.Shared;
using EFDTSL.Model.Shared.DocumentData;
using EFDTSL.Model.Shared.Processing;
using EFDTSL.Utility.Common;
using EFDTSL.Utility.Extract;
using LansaLin.Base.Models.Api.Request;
using LansaLin.Base.Models.Api.Request.Shared;
using Microsoft.AspNetCore.Http;
using System;

namespace LansaLin.Core.Common
{
  public class EFDTSLUtility
  {
    /// <summary>
    /// The lookbehind needs an "ФИО:" or "фио:" label followed by optional whitespace. The match is
    /// two or three words, each made of one capital Latin or Cyrillic letter followed by lowercase
    /// letters.
    /// </summary>
    private const string EXTRACT_NAME_PATTERN = @"(?<=(ФИО|фио):\s*)([A-ZА-Я][a-zа-я]+\s+[A-ZА-Я][a-zа-я]+(\s+[A-ZА-Я][a-zа-я]+)?)";

    private readonly DataExtractor _dataExtractor;

    public EFDTSLUtility(DataExtractor dataExtractor)
    {
      _dataExtractor = dataExtractor;
    }

    public bool TryExecuteDataContainer(IFormFile file, out DataContainer dataContainer)
      => _dataExtractor.TryParseFile(file, out dataContainer);

    private Protocol GetEpisodeByHeaderItem(DataContainer dataContainer, HeaderItem headerItem)
      => new()
      {
        Events = new(),
        Name = dataContainer.GetStringValueByWords(headerItem.WordIndexes),
        Text = dataContainer.GetStringValueByWords(headerItem.ChieldWordIndexes),
      };

    /// <summary>
    /// The header is addressed by its position in Headers, so the index passed must be the loop
    /// position.
    /// </summary>
    private Protocol GetEpisodeByHeader(DataContainer dataContainer, int headerIndex)
      => new()
      {
        Events = new(),
        Name = dataContainer.GetHeaderNameStringValue(headerIndex),
        Text = dataContainer.GetHeaderChieldTextStringValue(headerIndex),
      };

    /// <summary>
    /// Returns false and leaves record null when the container, or any of Words, StringValues or
    /// Headers, is null or empty.
    /// </summary>
    public bool TryParseDataContainerToRecord(DataContainer dataContainer, out Record record)
    {
      record = default;

      if (dataContainer is null)
        return false;
      if (dataContainer.Words is null || dataContainer.Words.Count == 0)
        return false;
      if (dataContainer.StringValues is null || dataContainer.StringValues.Count == 0)
        return false;
      if (dataContainer.Headers is null || dataContainer.Headers.Count == 0)
        return false;

      record = new()
      {
        Status = (LansaLin.Base.Enums.RecordStatus)(-100500),
        Protocols = new()
      };

      // Example: H0 with two items and H1 with none give three protocols, in this order: H0 item
      // 0, H0 item 1, H1. A header with items adds no protocol of its own.
      for (int iterHeaderIndex = 0; iterHeaderIndex < dataContainer.Headers.Count; iterHeaderIndex++)
      {
        Header header = dataContainer.Headers[iterHeaderIndex];
        if (header.HeaderItems is not null && header.HeaderItems.Count > 0)
        {
          foreach (HeaderItem headerItem in header.HeaderItems)
          {
            Protocol protocol = GetEpisodeByHeaderItem(dataContainer, headerItem);
            record.Protocols.Add(protocol);
          }
          continue;
        }

        Protocol headerProtocol = GetEpisodeByHeader(dataContainer, iterHeaderIndex);
        record.Protocols.Add(headerProtocol);
      }
      return true;
    }

    public bool TryExtractPatientName(DataContainer dataContainer, out string patientName, out EFDTSL.Model.Shared.Processing.Cache cache)
    {
      patientName = default;
      cache = default;

      try
      {
        cache = new(dataContainer);
        if (cache is null)
          return false;

        if (!DataContainerCommon.TryGetTextIndexByRegexPattern(EXTRACT_NAME_PATTERN, cache, out var extractedPatientNameIndices))
          return false;

        patientName = string.Empty;
        for (int iter = 0; iter < extractedPatientNameIndices.Count; iter++)
        {
          if (iter != 0)
            patientName += " ";

          // Each matched index picks a word, and that word's Index picks its text in StringValues.
          // Indices [4, 5] give the text of word 4, a space, then the text of word 5.
          patientName += dataContainer.StringValues[dataContainer.Words[extractedPatientNameIndices[iter]].Index];
        }
        return true;
      }
      catch (Exception ex)
      {
        // Exceptions are printed and turned into false. cache and patientName keep whatever they
        // held when the exception was thrown.
        Console.WriteLine("Could't extract patient name! Message: " + ex.Message);
      }
      return false;
    }
  }
}
