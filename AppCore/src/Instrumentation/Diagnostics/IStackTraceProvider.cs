/*
 * Produces an IStackTrace, letting callers obtain stack traces through an interface.
 */
namespace AppCore.Instrumentation.Diagnostics
{
    public interface IStackTraceProvider
    {
        IStackTrace GetStackTrace();
    }
}
