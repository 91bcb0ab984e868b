/*
 * A menu entry whose text, subtitle, context and visibility come from delegates that are invoked
 * on every read, so bindings see current values instead of a snapshot. Tapping the entry runs the
 * supplied MvxAsyncCommand.
 */
using System;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using MvvmCross.Commands;

namespace AppCore.Configuration
{
    public class ViewModelAsyncCommandMenuItem : IMenuItem
    {
	    private readonly Func<object> _getContext;
	    private readonly Func<string> _getText;
		private readonly Func<string> _getSubtitle;
		private readonly Func<bool> _isVisible; 
		
		public string Text { get { return _getText.Invoke(); } }

	    public string Subtitle { get { return _getSubtitle.Invoke(); } }

		public string IconPath { get; private set; }

	    public object Context { get { return _getContext.Invoke(); } }

	    public MvxAsyncCommand Command { get; private set; }

        /// <summary>
        /// Internal, so it can only be built inside this assembly. Each delegate is invoked without
        /// a null check and must therefore be non-null before its property is read.
        /// </summary>
        internal ViewModelAsyncCommandMenuItem(Func<object> getContext, 
			Func<string> getText, 
			Func<string> getSubtitle, 
			string iconPath, 
			Func<bool> isVisible, 
			MvxAsyncCommand command)
        {
            _getContext = getContext;
            _getText = getText;
            _isVisible = isVisible;
            _getSubtitle = getSubtitle;
            Command = command;
			IconPath = iconPath;
        }

		/// <summary>
		/// The user and store arguments are ignored; visibility is whatever the delegate returns at
		/// the moment of the call.
		/// </summary>
		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			return _isVisible.Invoke ();
		}
    }
}
