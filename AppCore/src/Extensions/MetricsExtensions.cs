using System.Net.Http;
using System.Reflection;
using AppCore.Instrumentation.Diagnostics;
using AppCore.Instrumentation.Metrics;
using AppCore.Messaging.Messages;
using MvvmCross.Plugin.Messenger;
using MibeRex;

namespace AppCore.Extensions
{
    public static class MetricsExtensions
    {
        /// <summary>
        /// Read once per process, so each comparison in the loop is just a string check.
        /// </summary>
        private static readonly string OloClientAssemblyFullName = typeof(OloClient).GetTypeInfo().Assembly.FullName;

        public static void PublishMetric(this HttpMessageHandler handler, IMvxMessenger messenger, IStackTrace stackTrace, long elapsedMilliseconds, bool successful)
        {
            // Iterate through stack trace, looking for frame coming from the MibeRex assembly.
            // This effectively gives us the appropriate DeclaringType and Method without inspecting the
            // parameters passed to the handler, allowing us to handle an arbitrarily large number of cases.
            for (int i = stackTrace.FrameCount - 1; i >= 0; i--)
            {
                var method = stackTrace.GetFrame(i).GetMethod();

                var declaringType = method.DeclaringType;

                // This assumes every frame has a declaring type. A frame without one would throw
                // here.
                var declaringTypeAssemblyName = declaringType.GetTypeInfo().Assembly.FullName;

                if (declaringTypeAssemblyName == OloClientAssemblyFullName)
                {
                    var apiCallMetric = new ApiCallTimedMetric(method.DeclaringType, method, elapsedMilliseconds, successful);

                    messenger.Publish(new MetricMessage(handler, apiCallMetric));

                    break;
                }
            }
        }
    }
}
