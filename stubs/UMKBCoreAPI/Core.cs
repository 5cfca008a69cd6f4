// Stand-in for the UMKBCoreAPI client library of the UMKB knowledge base (not on NuGet):
// the shared core types (alerts, responses, ids and their JSON converter, id conversions, URI helper), written from their callers in src/.
using System;

namespace UMKBCoreAPI.Models.Api.Responses
{
    /// <summary>
    /// Ответ сервера: код, уровень и сообщение
    /// </summary>
    public class Alert
    {
        public string Code { get; set; }
        public string Level { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }

        public static Alert GetOk(string message = null)
            => new Alert { Code = "200", Level = "success", Message = message, Title = "OK" };

        public static Alert GetBadRequest(string message, string title = null)
            => new Alert { Code = "400", Level = "error", Message = message, Title = title ?? "Bad Request" };

        public static Alert GetInternalError(string message, string title = null)
            => new Alert { Code = "500", Level = "error", Message = message, Title = title ?? "Internal Server Error" };
    }

    public class ResponseBase
    {
        public Alert Alert { get; set; }
    }
}

namespace UMKBCoreAPI.Interfaces
{
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using UMKBCoreAPI.Models.Api.Responses;

    /// <summary>
    /// Концепт базы знаний: библиотека и id
    /// </summary>
    [JsonConverter(typeof(LibIdJsonConverter))]
    public interface ILibId
    {
        ushort Lib { get; }
        uint Id { get; }
    }

    /// <summary>
    /// ILibId в JSON: {"lib", "id"} (имена без учёта регистра), читается как UmkbId
    /// </summary>
    public class LibIdJsonConverter : JsonConverter<ILibId>
    {
        public override ILibId Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            ushort lib = 0;
            uint id = 0;
            foreach (var property in JsonElement.ParseValue(ref reader).EnumerateObject())
            {
                if (string.Equals(property.Name, "lib", StringComparison.OrdinalIgnoreCase))
                    lib = property.Value.GetUInt16();
                else if (string.Equals(property.Name, "id", StringComparison.OrdinalIgnoreCase))
                    id = property.Value.GetUInt32();
            }
            return new Models.UmkbId(lib, id);
        }

        public override void Write(Utf8JsonWriter writer, ILibId value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber("lib", value.Lib);
            writer.WriteNumber("id", value.Id);
            writer.WriteEndObject();
        }
    }

    public interface IResponseBase
    {
        Alert Alert { get; set; }
    }
}

namespace UMKBCoreAPI.Models
{
    using UMKBCoreAPI.Interfaces;

    public class UmkbId : ILibId, IEquatable<UmkbId>
    {
        public ushort Lib { get; }
        public uint Id { get; }

        public UmkbId(ushort lib, uint id)
        {
            Lib = lib;
            Id = id;
        }

        public bool Equals(UmkbId other) => other is not null && Lib == other.Lib && Id == other.Id;
        public override bool Equals(object obj) => obj is UmkbId other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Lib, Id);
        public override string ToString() => Common.Converters.GetLongID(Lib, Id).ToString();
    }
}

namespace UMKBCoreAPI.Common
{
    /// <summary>
    /// Long id = id * 10000 + lib
    /// </summary>
    public static class Converters
    {
        private const ulong LibBase = 10000;

        public static ulong GetLongID(ushort lib, uint id) => id * LibBase + lib;

        /// <summary>
        /// Returns false when the long id holds no id part.
        /// </summary>
        public static bool GetPairID(ulong longId, out ushort lib, out uint id)
        {
            lib = longId.GetLib();
            id = longId.GetID();
            return id != 0;
        }

        public static ushort GetLib(this ulong longId) => (ushort)(longId % LibBase);

        public static uint GetID(this ulong longId) => (uint)(longId / LibBase);
    }
}

namespace UMKBCoreAPI.Api.Common.Helpers
{
    public static class UriHelper
    {
        public static Uri GetUri(string uri) => new Uri(uri, UriKind.Absolute);
    }
}
