/*
 * Checks custom fields in order and stops at the first failure, returning its localized message
 * and zero-based index; when every field passes it returns success with Constants.InvalidIndex.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AppCore.ViewModels.Adapters;
using MvvmCross.Localization;

namespace AppCore.Extensions
{
    public static class ValidationExtensions
    {
        public static Tuple<CommandValidationResult, int> Validate(this IEnumerable<BindableCustomField> customFields,
            IMvxLanguageBinder language)
        {
            var failIndex = 0;
            foreach (var customField in customFields)
            {
                CommandValidationResult valResult = null;
                // A required blank field fails before its pattern is checked, and a blank optional
                // field skips the pattern entirely.
                if (customField.IsRequired && string.IsNullOrWhiteSpace(customField.Value))
                {
                    valResult = CommandValidationResult.Failure(language.GetText("ValidationExtension_MissingValue_Message", customField.Label));
                }
                else if (!string.IsNullOrWhiteSpace(customField.ValidationRegex) && !string.IsNullOrWhiteSpace(customField.Value))
                {
                    // IsMatch passes when the pattern matches any part of the value unless the
                    // pattern is anchored; an invalid pattern makes the Regex constructor throw.
                    var regex = new Regex(customField.ValidationRegex);
                    if (!regex.IsMatch(customField.Value))
                        valResult = CommandValidationResult.Failure(language.GetText("ValidationExtension_InvalidValue_Message", customField.Label));
                }

                if (valResult != null)
                {
                    // Example: an optional empty field followed by a required blank field returns
                    // the missing-value failure with index 1.
                    return new Tuple<CommandValidationResult, int>(valResult, failIndex);
                }

                failIndex++;
            }

            return new Tuple<CommandValidationResult, int>(CommandValidationResult.Success(), Constants.InvalidIndex);
        }
    }
}
