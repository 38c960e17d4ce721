/*
 * Pairs a leave type with an array of usernames and an optional leave id, which defaults to null.
 */
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details;

public record AttendanceLeaveTypeWithUsersModel(LeaveTypeWithTranslatedName Type, string[] Usernames,
    int? LeaveId = null)
{
}
