using Newtonsoft.Json;

namespace Oblatix.ManicTime.Shared.Helpers;

public static class JsonExtensions
{
    /// <summary>
    /// Newtonsoft defaults: property names keep their declared casing.
    /// </summary>
    public static string ToJson(this object value) => JsonConvert.SerializeObject(value);
}
