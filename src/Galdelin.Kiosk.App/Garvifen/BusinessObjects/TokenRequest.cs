/*
 * Pairs a user name with a password as plain, unvalidated strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Garvifen.BusinessObjects
{
    public class TokenRequest
    {        
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
