namespace Oblatix.ManicTime.Shared.AppSettings;

public enum GlobalAppSetting
{
    /// <summary>
    /// The member name is the stored key, so renaming a member changes which value is read.
    /// </summary>
    AppFirstStartupDate
}
