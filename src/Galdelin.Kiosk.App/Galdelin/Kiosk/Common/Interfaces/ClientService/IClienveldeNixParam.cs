/*
 * Payment parameter node in an int-keyed tree, holding a text value and a numeric value.
 */
using System.Collections.Generic;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService
{
    public interface IClienveldeNixParam : ITreeItem<int>
    {
        int TypeId { get; }
        string SubItem { get; }
        string Name { get; }
        string StringValue { get; }
        decimal? NumberValue { get; }
        /// <summary>
        /// This getter hides the base ChildItems setter, so implementers provide both; GenerateTree
        /// fills children through the setter.
        /// </summary>
        IEnumerable<IClienveldeNixParam> ChildItems { get; }
        bool IsComplex { get; }
    }
}
