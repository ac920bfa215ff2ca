/*
 * Empty subclasses of BasePushRequest and BasePushResponse that give the Mono flow its own named
 * types.
 */
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono;

public class MonoPushRequest : BasePushRequest
{
}

public class MonoPushResponse : BasePushResponse
{

}
