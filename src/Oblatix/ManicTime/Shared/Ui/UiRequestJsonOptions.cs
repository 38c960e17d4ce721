using System.Text.Json;

namespace Oblatix.ManicTime.Shared.Ui;

public static class UiRequestJsonOptions
{
    /// <summary>
    /// Web defaults: camelCase names and case-insensitive reading; output on one line.
    /// </summary>
    public static readonly JsonSerializerOptions DefaultNotIndented = new(JsonSerializerDefaults.Web) { WriteIndented = false };
}
