/*
 * Venue details for an event: name, location, contacts and a comment, each marked DataMember with
 * EmitDefaultValue false.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments;

public class Place
{
    #region Properties

    [DataMember(EmitDefaultValue = false)]
    public string Name { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Location { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Contacts { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Comment { get; set; }

    #endregion  //  Properties
}
