/*
 * Element node of the parsed fragment tree, holding its tag name, attributes and child fragments.
 */
using System.Collections.Generic;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public record ElementFragment(
    string TagName,
    Dictionary<string, string> Attributes,
    List<Fragment> Children) : Fragment;
