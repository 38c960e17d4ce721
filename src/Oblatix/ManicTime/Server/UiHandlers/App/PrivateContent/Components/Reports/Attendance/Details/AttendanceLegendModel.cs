/*
 * Holds the attendance legend: work-day totals per leave type, counts of active, absent, weekend
 * and work-free days, and remaining annual leave.
 */
namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details;

public record AttendanceLegendModel(
    AttendanceLeaveTypeTotalWorkDaysModel[] Types,
    int ActiveDaysCount,
    int AbsentDaysCount,
    int WeekendsCount,
    int WorkFreeDaysCount,
    AttendanceYearAnnualLeaveRemainingModel AnnualLeaveRemaining);
