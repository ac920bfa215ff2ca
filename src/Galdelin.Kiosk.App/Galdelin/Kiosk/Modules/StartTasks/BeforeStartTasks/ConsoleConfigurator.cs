/*
 * Sets the console output encoding to UTF-8 without changing anything else.
 */
using System;
using System.Text;
using Serilog;

namespace Galdelin.Kiosk.Modules.StartTasks.BeforeStartTasks;
public static class ConsoleConfigurator
{
    public static void Configure()
    {
        Console.OutputEncoding = Encoding.UTF8;
    }
}
