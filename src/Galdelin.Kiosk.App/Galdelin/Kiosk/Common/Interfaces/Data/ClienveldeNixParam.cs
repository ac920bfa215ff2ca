/*
 * One service parameter of a payment, mapped from the stored service parameters. GenerateTree
 * hangs each parameter's children under it; a parameter with children is complex.
 */
using System.Collections.Generic;
using System.Linq;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.Common.Interfaces.Data
{
    public class ClienveldeNixParam : IClienveldeNixParam
    {
        public int Id { get; set; }

        public int? ParentId { get; set; }

        public int TypeId { get; set; }

        public string SubItem { get; set; }

        public string Name { get; set; }

        public string StringValue { get; set; }

        public decimal? NumberValue { get; set; }

        public IEnumerable<IClienveldeNixParam> ChildItems { get; private set; } = Enumerable.Empty<IClienveldeNixParam>();

        IEnumerable<ITreeItem<int>> ITreeItem<int>.ChildItems
        {
            set => ChildItems = value.Cast<IClienveldeNixParam>();
        }

        public bool IsComplex => ChildItems.Any();
    }
}
