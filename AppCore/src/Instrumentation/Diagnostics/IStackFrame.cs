/*
 * Abstracts one stack frame, exposing the reflected method it belongs to.
 */
using System.Reflection;

namespace AppCore.Instrumentation.Diagnostics
{
    public interface IStackFrame
    {
        MethodBase GetMethod();
    }
}
