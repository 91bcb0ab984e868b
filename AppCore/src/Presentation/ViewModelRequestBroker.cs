/*
 * Drops repeat view model requests made within 500 ms of the last accepted one. ShowViewModel runs
 * the given body only when allowViewModelRequest passes, and records each accepted request with
 * the clock's UTC time. Rejected requests are neither run nor recorded. A request counts as a
 * repeat when its view model type, parameter values and presentation values all equal those of the
 * last one.
 */
using System;
using AppCore.Extensions;
using MvvmCross.ViewModels;

namespace AppCore.Presentation
{
    public class ViewModelRequestBroker
    {
        private readonly IClock _clock;
        private ViewModelRequestRecord _lastViewModelRequest;

        public ViewModelRequestBroker(IClock clock)
        {
            _clock = clock;
        }

        public void ShowViewModel(MvxViewModelRequest request, Action<MvxViewModelRequest> body)
        {
            // Null requests are ignored without running the body.
            if (request == null || !allowViewModelRequest(request))
                return;
            // Recorded before the body runs, so a body that throws still counts as the last
            // request.
            _lastViewModelRequest = new ViewModelRequestRecord(request, _clock.UtcTimeNow);
            body(request);
        }

        bool allowViewModelRequest(MvxViewModelRequest request)
        {
            if (_lastViewModelRequest == null) return true;
            // The window is measured from the last accepted request. With identical requests at 0,
            // 300 and 600 ms, the first runs, the second is dropped and the third runs.
            if (_clock.UtcTimeNow.Subtract(_lastViewModelRequest.TimeRequested).TotalMilliseconds < 500.0)
            {
                if (request.ViewModelType != _lastViewModelRequest.Request.ViewModelType)
                    return true;
                if (!request.ParameterValues.IsEqualTo(_lastViewModelRequest.Request.ParameterValues))
                    return true;
                if (!request.PresentationValues.IsEqualTo(_lastViewModelRequest.Request.PresentationValues))
                    return true;
            }
            else
            {
                return true;
            }
            // Reached only inside the window when type, parameters and presentation values all
            // match.
            return false;
        }

        /// <summary>
        /// Pairs an accepted request with the UTC time it was accepted.
        /// </summary>
        class ViewModelRequestRecord
        {
            public DateTime TimeRequested { get; private set; }
            public MvxViewModelRequest Request { get; private set; }

            public ViewModelRequestRecord(MvxViewModelRequest request, DateTime timeRequested)
            {
                Request = request;
                TimeRequested = timeRequested;
            }
        }
    }
}
