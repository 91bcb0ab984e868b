/*
 * Captures the current call stack with System.Diagnostics and exposes it, frame by frame, through
 * the IStackTrace and IStackFrame interfaces.
 */
using System.Diagnostics;
using System.Reflection;
using AppCore.Instrumentation.Diagnostics;

namespace AppCoreUI.Shared
{
    public class StackTraceProvider : IStackTraceProvider
    {
        public IStackTrace GetStackTrace()
        {
            // The trace is taken when this runs, so frame 0 is GetStackTrace itself.
            return new StackTraceAdapter(new StackTrace());
        }
    }

    public class StackTraceAdapter : IStackTrace
    {
        private readonly StackTrace _stackTrace;

        public StackTraceAdapter(StackTrace stackTrace)
        {
            _stackTrace = stackTrace;
        }

        public int FrameCount => _stackTrace.FrameCount;

        public IStackFrame GetFrame(int index)
        {
            // A new wrapper is created on every call; the index is passed to StackTrace.GetFrame
            // unchecked.
            return new StackFrameAdapter(_stackTrace.GetFrame(index));
        }
    }

    public class StackFrameAdapter : IStackFrame
    {
        private readonly StackFrame _frame;

        public StackFrameAdapter(StackFrame frame)
        {
            _frame = frame;
        }

        public MethodBase GetMethod()
        {
            return _frame.GetMethod();
        }
    }
}
