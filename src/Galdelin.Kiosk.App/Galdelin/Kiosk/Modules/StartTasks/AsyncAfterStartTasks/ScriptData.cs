/*
 * Plain holder of a script's file name, path and text content.
 */
namespace Galdelin.Kiosk.Modules.StartTasks.AsyncAfterStartTasks;

public class ScriptData
{
    public string FileName { get; set; }

    public string Path { get; set; }

    public string ScriptContent { get; set; }
}
