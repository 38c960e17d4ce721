namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details;

public record AttendanceYearAnnualLeaveRemainingModel;
