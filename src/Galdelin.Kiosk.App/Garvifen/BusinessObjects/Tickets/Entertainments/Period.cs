/*
 * A date range with a description and the events that fall in it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments;

[DataContract(Name = "Period", Namespace = "")]
public class Period
{
    #region Properties

    [DataMember(EmitDefaultValue = false)]
    public string Description { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public DateTime StartDate { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public DateTime EndDate { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public Entertainment[] Entertainments { get; set; }

    #endregion  //  Properties

    /// <summary>
    /// Formats Description and the event count, with a null array counting as 0, giving "Weekend -
    /// 3" for three events.
    /// </summary>
    public override string ToString()
    {
        return $"{this.Description} - {(this.Entertainments != null ? this.Entertainments.Count() : 0)}";
    }
}
