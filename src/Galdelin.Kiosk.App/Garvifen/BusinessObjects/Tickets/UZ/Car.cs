/*
 * Describes a train car with its free seat numbers, type, ticket cost and seat ranges, named by
 * property for DataContractSerializer and by the short JsonProperty keys for Json.NET. SeatRange
 * turns one 'from-to' string into an inclusive numeric range regardless of which end comes first.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Tickets.UZ;

namespace Garvifen.BusinessObjects.Tickets.UZ
{
    [DataContract(Namespace = "")]
    public class Car
    {
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("i")]
        public string Id { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("n")]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("fs")]
        public int[] FreeSeatsIds { get; set; }

        /// <summary>
        /// Computed from FreeSeatsIds, zero when it is null; not a data member, so neither
        /// serializer writes it.
        /// </summary>
        public int SeatsCount { get { return FreeSeatsIds == null ? 0 : FreeSeatsIds.Length; } }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("c")]
        public CarType CarType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("tc")]
        public decimal TicketCost { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("r")]
        public string[] Ranges { get; set; }
    }
    public struct SeatRange
    {
        public SeatRange(string input)
            : this()
        {
            // Exactly one '-' is required: '5-12' and '12-5' both give 5 to 12, while '-3-5'
            // splits into three parts and throws; non-numeric ends make Convert.ToInt32 throw.
            var splittedInput = input.Split('-');

            if (splittedInput.Length != 2)//неправильные входящие данные генераторы тиеле не интересны
                throw new ArgumentException("неправильные входящие параметры");

            //перевод строки в массив интов
            int[] ends = splittedInput.Select(o => Convert.ToInt32(o)).ToArray();

            //определение начала и конца
            this.Min = ends.Min();
            Max = ends.Max();
        }
        public int Min { get; private set; }
        public int Max { get; private set; }

        /// <summary>
        /// Inclusive at both ends, so range 5-12 contains 5 and 12.
        /// </summary>
        public bool ContainsNumber(int number)
        {
            return (number >= Min) && (number <= Max);
        }

        public override string ToString()
        {
            return string.Format("{0}-{1}", Min, Max);
        }
    }
}
