/*
 * Finds the closed IReturn<> interface that a view model implements and logs view model failures
 * with context values. ReturnInterface gives null when there is no such interface, and
 * SingleOrDefault throws when there are several, such as two different type arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AppCore.ViewModels.Base;
using MvvmCross.ViewModels;

namespace AppCore.Extensions
{
    public static class ViewModelExtensions
    {
        public static Type ReturnInterface(this IMvxViewModel input)
        {
            return
                input.GetType()
                    .GetTypeInfo()
                    .ImplementedInterfaces
                    .SingleOrDefault(@interface => @interface.IsConstructedGenericType && @interface.GetGenericTypeDefinition() == typeof(IReturn<>));
        }

        public static void LogDiagnostics(this ViewModelBase viewModel, Exception e, string message, params Tuple<string, string>[] extras)
        {
            var dictionary = new Dictionary<string, string>();
            dictionary["ViewModelNull"] = viewModel.NullCheckToString();
            dictionary["Source"] = e.Source.NullCheckToString();
            // With a null view model, the null-conditional leaves this entry null and the Logger
            // call below is skipped, so nothing is logged.
            dictionary["LanguageNull"] = viewModel?.Language.NullCheckToString();

            foreach (var tuple in extras)
            {
                // Extra pairs are written last, so one that reuses a built-in key replaces that
                // value.
                dictionary[tuple.Item1] = tuple.Item2;
            }

            viewModel?.Logger.Error(new InvalidDataException(message, e), dictionary);
        }
    }
}
