using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Net.Http.Headers;

namespace Galdelin.Kiosk.App.Middlewares;

/// <summary>
/// Declares an empty class with no members or behaviour.
/// </summary>
public class StaticFilesConfiguration
{
}
