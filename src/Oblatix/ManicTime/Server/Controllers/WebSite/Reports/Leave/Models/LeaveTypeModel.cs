namespace Oblatix.ManicTime.Server.Controllers.WebSite.Reports.Leave.Models;

public class LeaveTypeModel
{
    /// <summary>
    /// The string properties have no initial value, so any that are never set stay null.
    /// </summary>
    public int Id { get; set; }
    public string Name { get; set; }
    public string Color { get; set; }
    public string SpecialType { get; set; }
    public bool IsEditable { get; set; }
}
