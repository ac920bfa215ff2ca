/*
 * Plain data for a service group, holding only its id and optional name.
 */
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Controls.Controls;
using Galdelin.Kiosk.Data.BusinessObjects.KioskServerProvider;
using Galdelin.Kiosk.Data.Repository.Abstractions;

namespace Galdelin.Kiosk.App.Models
{
    public class ServiceGroupDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
    }
}
