/*
 * Carries a shared report's identifying and filter fields for data moving, built by copying them
 * from a SharedReports.SharedReport.
 */
namespace Oblatix.ManicTime.Server.UserDataMoving.Target;

public class SharedReportResource
{
    public int Id { get; set; }
    public string Hash { get; set; }
    public string Name { get; set; }
    public string[] TagCombinations { get; set; }
    public int BillableFilterType { get; set; }

    /// <summary>
    /// Assigns each field directly, so TagCombinations is the same array instance as on the source
    /// report, and later changes to either array show in both.
    /// </summary>
    public static SharedReportResource Create(SharedReports.SharedReport sharedReport) =>
        new()
        {
            Id = sharedReport.Id,
            Hash = sharedReport.Hash,
            Name = sharedReport.Name,
            TagCombinations = sharedReport.TagCombinations,
            BillableFilterType = sharedReport.BillableFilterType
        };
}
