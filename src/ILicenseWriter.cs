using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Stores a license setting.
/// </summary>
internal interface ILicenseWriter
{
    Task UpdateLicenseAsync(TagCombination request, CancellationToken token = default);
}
