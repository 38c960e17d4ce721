/*
 * Carries a leave type's id, name, color, special type and editable flag for the attendance
 * details report.
 */
using Oblatix.ManicTime.Server.Controllers.WebSite.Reports.Leave.Models;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details;

public record AttendanceLeaveTypeModel(int Id, string Name, string Color, string SpecialType, bool IsEditable)
{
    /// <summary>
    /// Copies the five fields one by one without checks, so passing null throws.
    /// </summary>
    public static AttendanceLeaveTypeModel CreateFromModel(LeaveTypeModel withTranslatedName)
    {
        return new AttendanceLeaveTypeModel(withTranslatedName.Id, withTranslatedName.Name, withTranslatedName.Color,
            withTranslatedName.SpecialType, withTranslatedName.IsEditable);
    }
}
