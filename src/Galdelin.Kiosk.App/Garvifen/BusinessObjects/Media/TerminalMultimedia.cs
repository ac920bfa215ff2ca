/*
 * The image of an ad as the kiosk keeps it: the same fields as Multimedia under the contract name
 * TerminalMultimedia.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Media
{
    [DataContract(Name = "TerminalMultimedia", Namespace = "")]
    public class TerminalMultimedia : Multimedia
    {
    }
}
