/*
 * Holds a zip file name and an AutoResetEvent together in two public fields that the constructor
 * sets once.
 */
using System.Threading;

namespace Galdelin.Kiosk.Processing.SendLog;

internal class State
{
    public string zipFileName;
    public AutoResetEvent deleteFileResetEvent;

    public State(string fileName, AutoResetEvent manualEvent )
    {
        zipFileName = fileName;
        deleteFileResetEvent = manualEvent;
    }
}
