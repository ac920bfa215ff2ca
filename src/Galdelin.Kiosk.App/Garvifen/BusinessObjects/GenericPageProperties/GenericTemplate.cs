/*
 * A page template made of a sequence of Property objects and a flag that hides the header.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.GenericPageProperties;

public class GenericTemplate
{
    public IEnumerable<Property> Properties { get; set; }
    public bool HideHeader { get; set; }
}
