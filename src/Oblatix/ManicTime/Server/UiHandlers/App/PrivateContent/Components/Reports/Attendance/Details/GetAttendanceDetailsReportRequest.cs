/*
 * Asks for an attendance details report over a date range, with an optional team, user ids and
 * grouping, and with the day, hour and attendance filters passed as strings.
 */
using System;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details;

[UiRequest(UiRequestAccess.Authenticated)]
public record GetAttendanceDetailsReportRequest(
    DateOnly From,
    DateOnly To,
    int? TeamId,
    string[] UserIds,
    int? GroupBy,
    string DaysOfWeek,
    string HoursOfDay,
    string AttendanceFilter,
    bool SingleUserDetails)
    : IRequest<GetAttendanceDetailsReportResponse>
{
}
