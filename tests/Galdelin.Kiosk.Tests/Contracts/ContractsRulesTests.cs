/*
 * Checks that GenerateTree, run on a flat list of service parameters, hangs each entry under the
 * entry whose Id matches its ParentId and returns the roots, and that IsComplex is true only for a
 * parameter that got children.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Data;

namespace Galdelin.Kiosk.Tests.Contracts;

/// <summary>The rules the contracts' types carry for the parts that use them.</summary>
public class ContractsRulesTests
{
    [Fact]
    public void Service_parameters_with_children_are_complex_after_the_tree_is_built()
    {
        var parameters = new List<ClienveldeNixParam>
        {
            new() { Id = 1, Name = "Codes" },
            new() { Id = 2, ParentId = 1, Name = "Code", StringValue = "4149" },
            new() { Id = 3, Name = "EntryPage", StringValue = "Mobile" },
        };

        // Example: Code (Id 2, ParentId 1) goes under Codes (Id 1), so the roots are 1 and 3, in
        // list order.
        var roots = parameters.GenerateTree().Cast<IClienveldeNixParam>().ToList();

        Assert.Equal(new[] { 1, 3 }, roots.Select(p => p.Id));
        Assert.True(roots[0].IsComplex);
        Assert.Equal("4149", Assert.Single(roots[0].ChildItems).StringValue);
        Assert.False(roots[1].IsComplex);
    }
}
