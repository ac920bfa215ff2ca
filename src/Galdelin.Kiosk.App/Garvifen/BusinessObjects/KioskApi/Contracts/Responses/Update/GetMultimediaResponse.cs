/*
 * Response carrying a list of Multimedia items alongside the base ResponseCode.
 */
using Garvifen.BusinessObjects.Media;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;

public class GetMultimediaResponse : BaseApiResponse
{
    public IList<Multimedia> Multimedia { get; set; }
}
