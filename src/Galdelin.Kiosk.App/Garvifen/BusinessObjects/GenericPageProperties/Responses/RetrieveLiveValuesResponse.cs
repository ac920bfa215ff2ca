/*
 * Pairs an owner key with the list of live key-value results returned for it.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.GenericPageProperties.Responses;

public class RetrieveLiveValuesResponse
{
    public string OwnerKey { get; set; }
    public List<LiveValue> Values { get; set; }
}
