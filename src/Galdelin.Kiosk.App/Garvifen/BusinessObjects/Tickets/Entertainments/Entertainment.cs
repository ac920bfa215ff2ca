/*
 * An event offered for sale, carried by the DataContract serializer with only Id always written;
 * IsSelected has no DataMember, so it is never serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments;

[DataContract(Name = "Entertainment", Namespace = "")]
public class Entertainment : IComparable, IEquatable<Entertainment>
{
    #region Properties

    [DataMember]
    public string Id { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Name { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Desc { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public decimal[] TicketPrices { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string TicketPricesDesc { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public DateTime SellValidTill { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public DateTime StartDate { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string StartDateDesc { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public Place Place { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string ShowId { get; set; }

    public bool IsSelected { get; set; }

    #endregion  //  Properties

    /// <summary>
    /// Two events with equal Name are equal even if their Id differs; two null names are also
    /// equal, and a null other gives false.
    /// </summary>
    public bool Equals(Entertainment other)
    {
        if (other == null)
        {
            return false;
        }

        return this.Name == other.Name;
    }

    public override int GetHashCode()
    {
        return Name?.GetHashCode() ?? 0;
    }

    public override string ToString()
    {
        return $"{Name} ({Desc})";
    }

    /// <summary>
    /// Orders by Name (ordinal), giving 0 when obj is an Entertainment with the same Name; any
    /// other type becomes null through as and sorts before this instance.
    /// </summary>
    public int CompareTo(object obj)
    {
        var c = obj as Entertainment;

        return c == null ? 1 : string.CompareOrdinal(this.Name, c.Name);
    }
}
