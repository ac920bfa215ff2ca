/*
 * Show details with a poster image held as a System.Drawing Bitmap, marked for the DataContract
 * serializer so that default values are left out; it carries no JSON attributes.
 */
using System.Drawing;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments;

[DataContract(Name = "ShowInfo", Namespace = "")]
public class ShowInfo
{
    #region Properties

    [DataMember(EmitDefaultValue = false)]
    public string Id { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Name { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Description { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public Bitmap Poster { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string ShowTimes { get; set; }

    #endregion  //  Properties
}
