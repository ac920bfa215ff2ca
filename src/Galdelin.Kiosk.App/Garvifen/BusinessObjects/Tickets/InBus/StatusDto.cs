/*
 * Extends ApplyDto, so a status reply binds "state" and also the "invoice" text.
 */
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.InBus;

public class StatusDto : ApplyDto
{
    #region Properties

    [JsonProperty("invoice")]
    public string Invoice { get; set; }

    #endregion
}
