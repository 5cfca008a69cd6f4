// Stand-in for the UMKBCoreAPI client library of the UMKB knowledge base (not on NuGet):
// the client interfaces of the knowledge-base operations, written from their callers in src/.
using UMKBCoreAPI.Models.Api.Requests.Anj;
using UMKBCoreAPI.Models.Api.Requests.Pars;
using UMKBCoreAPI.Models.Api.Requests.Shared;
using UMKBCoreAPI.Models.Api.Requests.Umkb;
using UMKBCoreAPI.Models.Api.Requests.User;
using UMKBCoreAPI.Models.Api.Responses.Anj;
using UMKBCoreAPI.Models.Api.Responses.Pars;
using UMKBCoreAPI.Models.Api.Responses.Umkb;
using UMKBCoreAPI.Models.Api.Responses.User;

namespace UMKBCoreAPI.Interfaces
{
    /// <summary>
    /// Клиент базы знаний UMKB
    /// </summary>
    public interface IUmkbApiInterface
    {
        IUmkbApi Umkb { get; }
        IAnjApi Anj { get; }
        IParsApi Pars { get; }
        IUserApi User { get; }
    }

    /// <summary>
    /// Семантическая сеть: имена, связи, значения, изменение
    /// </summary>
    public interface IUmkbApi
    {
        ResponseGetNameDetailsDB GetNameDetailsDB(RequestKeyLibIds request);
        ResponseGetSemantic GetSemantic(RequestGetSemantic request);
        ResponseGetBelList GetBelList(RequestGetBelList request);
        ResponseGetVarcharWhere GetVarcharWhere(RequestGetVarcharWhere request);
        ResponseModeling Modeling(RequestModeling request);
        ResponseGetValue GetValue(RequestKeyLibIds request);
    }

    /// <summary>
    /// Поиск концептов по текстам
    /// </summary>
    public interface IAnjApi
    {
        ResponseSearchConceptList SearchConceptList(RequestSearchConceptList request);
    }

    /// <summary>
    /// Разбор текстов парсерами
    /// </summary>
    public interface IParsApi
    {
        ResponseMeaningObjects MeaningObjects(RequestMeaningObjects request);
    }

    /// <summary>
    /// Пользователи
    /// </summary>
    public interface IUserApi
    {
        ResponseGetUserInfoByEmail GetUserInfoByEmail(RequestGetUserInfoByEmail request);
    }
}
