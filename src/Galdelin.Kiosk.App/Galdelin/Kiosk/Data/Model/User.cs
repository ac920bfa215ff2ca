/*
 * Maps the Users table of operators: login data, mail address, optional group-profile and role
 * ids, and a flag for mailing encashment checks.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galdelin.Kiosk.Data.Model;

[Table("Users")]
public class User
{
    [Key]
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Login { get; set; }
    public string? Password { get; set; }
    public string? Mail { get; set; }
    public int? UserGroupProfileId { get; set; }
    public bool NeedToSendEncashmentCheckToEmail { get; set; }
    public int? UserRoleId { get; set; }
}
