/*
 * Reads presentation flags and string parameters from navigation requests and writes integer
 * parameters back. Each Is...Request check tests only whether its marker key exists in
 * PresentationValues, ignoring the stored value. Each check returns false for a null request or a
 * null dictionary.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace AppCore.Extensions
{
    public static class MvxViewModelRequestExtensions
    {
        public static bool IsStartModalStackRequest(this MvxViewModelRequest request)
        {
            return request?.PresentationValues?.ContainsKey("__START_MODAL_STACK__") == true;
        }

        public static bool IsClearStackRequest(this MvxViewModelRequest request)
        {
            return request?.PresentationValues?.ContainsKey("__CLEAR_STACK__") == true;
        }

        public static bool IsNavigateBackOrInPlaceRequest(this MvxViewModelRequest request)
        {
            return request?.PresentationValues?.ContainsKey("__IN_PLACE__") == true;
        }

        public static bool IsNavigateBackAndClearStackRequest(this MvxViewModelRequest request)
        {
            return request?.PresentationValues?.ContainsKey("_NAVIGATE_BACK_CLEAR_STACK_") == true;
        }

        public static bool IsClearModalStackAndContinueRequest(this MvxViewModelRequest request)
        {
            return request?.PresentationValues?.ContainsKey("_CLEAR_MODAL_STACK_AND_CONTINUE_") == true;
        }

        public static bool IsClearModalStackRequest(this MvxViewModelRequest request)
        {
            return request?.PresentationValues?.ContainsKey("__CLEAR_MODAL_STACK__") == true;
        }

        public static string GetParameterValue(this MvxViewModelRequest request, string key)
        {
            var value = string.Empty;
            // A missing key, null dictionary or null request gives an empty string rather than
            // null; a key present with a null value returns that null.
            return request?.ParameterValues?.TryGetValue(key, out value) == true ? value : string.Empty;
        }
        
        public static int? GetParameterValueAsInt(this MvxViewModelRequest request, string key)
        {
            var value = request.GetParameterValue(key);
            // An empty or non-numeric value such as "abc" fails to parse and yields null.
            if (int.TryParse(value, out var intValue))
                return intValue;

            return null;
        }

        public static void SetParameterValue(this MvxViewModelRequest request, string key, int value)
        {
            if (request == null)
                return;

            // The dictionary is created on first write, so a request without parameters can still
            // receive one; an existing key is overwritten.
            if (request.ParameterValues == null)
                request.ParameterValues = new Dictionary<string, string>();

            request.ParameterValues[key] = value.ToString();
        }

    }
}
