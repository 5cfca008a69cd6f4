/*
 * Client for one semantic-generation endpoint. The constructor resolves the endpoint URI once from
 * the server URL. Each call stamps the configured key onto the request, posts it through the
 * shared WebUtil and blocks until the reply is parsed.
 */
using System;
using System.Threading.Tasks;
using UMKBCoreAPI.Api.Common.Helpers;
using LansaLin.Core.Models.UMKBCoreApiShared.Requests;
using LansaLin.Core.Models.UMKBCoreApiShared.Responses;

namespace LansaLin.Core.Common
{
  public class UMKBApiCustom
  {
    private readonly WebUtil webUtil;
    private readonly Uri uriGenerateSemanticByText;
    private const string urnGenerateSemanticByText = "api/semanticGenerator/generateSemanticByText";

    private readonly CustomKeys customKeys;

    public UMKBApiCustom(string serverUrl, WebUtil webUtil, CustomKeys customKeys)
    {
      this.webUtil = webUtil;

      var baseUri = UriHelper.GetUri(serverUrl);

      // The relative path is joined to the base AbsoluteUri by plain string concatenation, with no
      // separator added.
      this.uriGenerateSemanticByText = UriHelper.GetUri(baseUri.AbsoluteUri + urnGenerateSemanticByText);

      this.customKeys = customKeys;
    }

    public ResponseGenerateSemanticList GenerateSemanticByText(RequestGenerateSemanticByText request)
    {
      // The caller's request object is modified in place. GetResult rethrows a task failure
      // without wrapping it in an AggregateException.
      request.Key = customKeys.GenerateSemanticByText;
      return Task.Run(() => webUtil.GetResponse<RequestGenerateSemanticByText, ResponseGenerateSemanticList>(uriGenerateSemanticByText, request)).GetAwaiter().GetResult();
    }
  }
}
