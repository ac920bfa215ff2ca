/*
 * The ad campaign (UTM tags) a validation request came with. The kiosk passes it along as the
 * server's contract has it; nothing on the kiosk fills it in yet, so it is sent as null.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "Utm", Namespace = "")]
    public class Utm
    {
    }
}
