/*
 * Serializable daily weather entry for a city: the date, the city id and name, a weather type id
 * with its description, and night and day temperatures as whole numbers. As in the other feed
 * objects, DataMember sits on the private fields, so the field names define the wire format and
 * the properties only wrap them.
 */
namespace Garvifen.BusinessObjects.Bigmir
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Погода
    /// </summary>
    [DataContract(Name = "BigmirWeather", Namespace = "")]
    public class BigmirWeather
    {
        /// <summary>
        /// Дата
        /// </summary>
        [DataMember]
        private DateTime date;

        /// <summary>
        /// Идентификатор города
        /// </summary>
        [DataMember]
        private int cityId;

        /// <summary>
        /// Название города
        /// </summary>
        [DataMember]
        private string cityName;

        /// <summary>
        /// Идентификатор типа погоды
        /// </summary>
        [DataMember]
        private int weatherTypeId;

        /// <summary>
        /// Описание типа погоды
        /// </summary>
        [DataMember]
        private string weatherTypeDescr;

        /// <summary>
        /// Температура ночная
        /// </summary>
        [DataMember]
        private int tempNight;

        /// <summary>
        /// Температура дневная
        /// </summary>
        [DataMember]
        private int tempDay;

        /// <summary>
        /// Leaves numbers at 0, strings null and the date at DateTime.MinValue. No EmitDefaultValue
        /// setting is given, so these defaults are still written out on serialization.
        /// </summary>
        public BigmirWeather()
        {
        }

        /// <summary>
        /// Order matters. cityId and weatherTypeId are both int, and so are tempNight and tempDay,
        /// so swapped arguments compile and store wrong values. The night temperature comes before
        /// the day temperature.
        /// </summary>
        public BigmirWeather(DateTime date, int cityId, string cityName, int weatherTypeId, string weatherTypeDescr, int tempNight, int tempDay)
        {
            this.date = date;
            this.cityId = cityId;
            this.cityName = cityName;
            this.weatherTypeId = weatherTypeId;
            this.weatherTypeDescr = weatherTypeDescr;
            this.tempNight = tempNight;
            this.tempDay = tempDay;
        }

        /// <summary>
        /// Дата
        /// </summary>
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// Идентификатор города
        /// </summary>
        public int CityId
        {
            get { return cityId; }
            set { cityId = value; }
        }

        /// <summary>
        /// Название города
        /// </summary>
        public string CityName
        {
            get { return cityName; }
            set { cityName = value; }
        }

        /// <summary>
        /// Идентификатор типа погоды
        /// </summary>
        public int WeatherTypeId
        {
            get { return weatherTypeId; }
            set { weatherTypeId = value; }
        }

        /// <summary>
        /// Описание типа погоды
        /// </summary>
        public string WeatherTypeDescr
        {
            get { return weatherTypeDescr; }
            set { weatherTypeDescr = value; }
        }

        /// <summary>
        /// Температура ночная
        /// </summary>
        public int TempNight
        {
            // Temperatures are held only in whole degrees, and negative values fit the int as they
            // are.
            get { return tempNight; }
            set { tempNight = value; }
        }

        /// <summary>
        /// Температура дневная
        /// </summary>
        public int TempDay
        {
            get { return tempDay; }
            set { tempDay = value; }
        }
    }
}
