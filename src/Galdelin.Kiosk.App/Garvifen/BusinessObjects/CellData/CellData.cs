/*
 * The mobile cell the kiosk's modem is attached to, as the update API's UpdateCell call posts it.
 * No part of the kiosk fills it in yet.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.CellData
{
    [DataContract(Name = "CellData", Namespace = "")]
    public class CellData
    {
    }
}
