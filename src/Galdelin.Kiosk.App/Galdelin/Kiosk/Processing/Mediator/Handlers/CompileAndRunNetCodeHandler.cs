/*
 * Handles the server's .NET code command: the C# code in the command's ExtendedData is compiled
 * and run as a script (Roslyn), with the application's own assemblies at hand; its value is the
 * result's message. Code that does not compile fails the command with the compiler's errors.
 */
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

public class CompileAndRunNetCodeHandler(IServiceProvider serviceProvider, ILogger<CompileAndRunNetCodeHandler> logger)
    : BaseCommandHandler(serviceProvider, logger), IRequestHandler<CompileAndRunNetCode>
{
    public async Task<Unit> Handle(CompileAndRunNetCode request, CancellationToken cancellationToken)
    {
        var code = request.Command?.ExtendedData;
        if (string.IsNullOrWhiteSpace(code))
        {
            await SendCommandResult(request, false, "Код не вказано.", cancellationToken);
            return Unit.Value;
        }

        LogStartCommand("Компіляція та виконання коду...");
        var options = ScriptOptions.Default
            .AddReferences(typeof(CompileAndRunNetCodeHandler).Assembly)
            .AddImports("System", "System.IO", "System.Linq", "System.Collections.Generic");
        try
        {
            var value = await CSharpScript.EvaluateAsync(code, options, cancellationToken: cancellationToken);
            await SendCommandResult(request, true, value?.ToString(), cancellationToken);
        }
        catch (CompilationErrorException ex)
        {
            await SendCommandResult(request, false, string.Join("\n", ex.Diagnostics), cancellationToken);
        }

        LogEndCommand("Виконання коду завершено.");
        return Unit.Value;
    }
}
