/*
 * Maps the TerminalEvaluationCount table: the customer evaluations counted since StartTime.
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Kiosks;

public class TerminalEvaluationCount
{
    [Key]
    public int Id { get; set; }

    public DateTime StartTime { get; set; }
}
