namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details;

public record GetAttendanceDetailsReportResponse(AttendanceLegendModel Legend);
