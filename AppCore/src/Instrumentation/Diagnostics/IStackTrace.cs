/*
 * Abstracts a stack trace as a frame count with indexed frame access.
 */
namespace AppCore.Instrumentation.Diagnostics
{
    public interface IStackTrace
    {
        int FrameCount { get; }

        IStackFrame GetFrame(int index);
    }
}
