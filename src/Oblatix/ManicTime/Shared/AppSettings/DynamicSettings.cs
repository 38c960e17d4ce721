using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// A JSON object whose keys are changed one by one.
/// </summary>
public class DynamicSettings(string? json)
{
    private readonly JObject _settings = string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);

    public DynamicSettings Update(string key, object value)
    {
        _settings[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        return this;
    }

    public string Serialize() => _settings.ToString(Formatting.None);
}
