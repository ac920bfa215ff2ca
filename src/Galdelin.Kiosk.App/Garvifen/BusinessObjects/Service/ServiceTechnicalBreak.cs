/*
 * Pairs a service ID with the message to show during that service's technical break.
 */
namespace Garvifen.BusinessObjects.Service
{
	/// <summary>
	/// Класс для хранения информации с настройками технических перерывов
	/// </summary>
	public class ServiceTechnicalBreak
	{
		public int ServiceId { get; set; }
		public string Message { get; set; }
	}
}
