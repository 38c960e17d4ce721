/*
 * Pairs a leave type with its total work days, kept as a decimal.
 */
namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details;

public record AttendanceLeaveTypeTotalWorkDaysModel(AttendanceLeaveTypeModel Type, decimal TotalWorkDays)
{
}
