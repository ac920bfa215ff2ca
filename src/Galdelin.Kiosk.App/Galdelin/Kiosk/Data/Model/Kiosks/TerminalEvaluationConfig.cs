/*
 * Maps the TerminalEvaluationsConfig table: the evaluation settings row.
 */
using System.ComponentModel.DataAnnotations;

namespace Galdelin.Kiosk.Data.Model.Kiosks;

public class TerminalEvaluationConfig
{
    [Key]
    public int Id { get; set; }
}
