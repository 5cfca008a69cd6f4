/*
 * Wraps a shared HttpClient for two kinds of POST: a JSON body, and a multipart form of files and
 * text fields. Each public GetResponse calls a private sender that returns a success flag, the
 * parsed body and the status code. It then turns an HTTP error status into a fresh TResponse
 * instead of an exception, while transport errors from HttpClient still propagate.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Responses;

namespace LansaLin.Core.Common
{
  public class WebUtil
  {
    private readonly HttpClient _httpClient;
    private const string contentTypeConst = "application/json";

    public WebUtil(HttpClient httpClient)
    {
      _httpClient = httpClient;
    }

    public async Task<TResponse> GetResponse<TRequest, TResponse>
        (
          Uri uri
        , TRequest request
        ) where TResponse : IResponseBase, new()
    {

      var (success, response, statusCode) = await PostAsync<TResponse>(uri, request, contentTypeConst);

      // On failure the result comes from new TResponse(). Only a 400 status gets an Alert, so any
      // other failed status leaves Alert as the constructor set it.
      if(!success)
      {
        var result = new TResponse();
        if (statusCode == HttpStatusCode.BadRequest)
          result.Alert = Alert.GetBadRequest("Сервер обнаружил в запросе клиента синтаксическую ошибку.", "Bad Request");
        return result;
      }

      return response;
    }

    public async Task<TResponse> GetResponse<TResponse>(String uri, Dictionary<string, (string, byte[])> fileCollection = null, Dictionary<string, /* dataItem*/ string > formDataDictionary = null)
        where TResponse : IResponseBase, new()
    {
      var (success, response, statusCode) = await MultipartFormDataAsync<TResponse>(uri, fileCollection, formDataDictionary);

      if (!success)
      {
        var result = new TResponse();
        if (statusCode == HttpStatusCode.BadRequest)
          result.Alert = Alert.GetBadRequest("Сервер обнаружил в запросе клиента синтаксическую ошибку.", "Bad Request");
        return result;
      }

      return response;
    }

    /// <summary>
    /// Only status 200 counts as success here. Any other code, including 201 or 204, returns false
    /// without reading the body.
    /// </summary>
    private async Task<(bool success, TResult response, HttpStatusCode statusCode)> PostAsync<TResult>(Uri uri, object data, string ContentType = "application/json")
    {
      var output = await _httpClient.PostAsJsonAsync(uri, data);

      if (output.StatusCode == HttpStatusCode.OK) {
        var result = await output.Content.ReadFromJsonAsync<TResult>();
        return (true, result, output.StatusCode);
      }

      return (false, default, output.StatusCode);
    }

    /// <summary>
    /// Unlike PostAsync, any 2xx status counts as success here. Throws before sending when both
    /// collections are null, though either one may be empty.
    /// </summary>
    private async Task<(bool success, TResult response, HttpStatusCode statusCode)> MultipartFormDataAsync<TResult>(String uri, Dictionary<string, (string, byte[])> fileCollection = null, Dictionary<string, /* dataItem*/ string > formDataDictionary = null)
    {
      if (fileCollection is null && formDataDictionary is null)
        throw new Exception("both parameters cannot be simultaneously [fileCollection, formDataDictionary]!!");

      // Disposing the form content after the reply is read also disposes every part added to it.
      using(var formData = new MultipartFormDataContent())
      {
        if (fileCollection is not null)
        {
          foreach (var item in fileCollection)
          {
            // Each file becomes a part named by its dictionary key, with Item1 as the file name
            // and Item2 as the bytes.
            var byteArrayContent = new ByteArrayContent(item.Value.Item2);
            formData.Add(content: byteArrayContent, name: item.Key, fileName: item.Value.Item1);
          }
        }

        if (formDataDictionary is not null)
        {
          foreach (var item in formDataDictionary)
          {
            formData.Add(content: new StringContent(item.Value), name: item.Key);
          }
        }

        var output = await _httpClient.PostAsync(uri, formData);

        if (!output.IsSuccessStatusCode)
          return (false, default, output.StatusCode);

        var result = await output.Content.ReadFromJsonAsync<TResult>();
        return (true, result, output.StatusCode);
      }
    }
  }
}
