/*
 * Each Create call builds a new InstrumentService, and every service it builds shares the
 * messenger and stack-trace provider given to the factory's constructor.
 */
using AppCore.Instrumentation;
using AppCore.Instrumentation.Diagnostics;
using MvvmCross.Plugin.Messenger;

namespace AppCore
{
    public class InstrumentServiceFactory
    {
        private IMvxMessenger _messenger;
        private IStackTraceProvider _stackProvider;

        public InstrumentServiceFactory(IMvxMessenger messenger, IStackTraceProvider stackProvider)
        {
            _messenger = messenger;
            _stackProvider = stackProvider;
        }

        public IInstrumentService Create()
        {
            return new InstrumentService(_messenger, _stackProvider);
        }
    }
}
