// Replaces MvvmCross.Localization and MvvmCross.Plugin.JsonLocalization: the language binder, the text
// provider, and the builder that reads the app's JSON text files ({"Key": "Text", ...}) through the
// resource loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MvvmCross.Converters;
using MvvmCross.Plugin.JsonLocalization;
using Newtonsoft.Json;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
        string GetText(string namespaceKey, string typeKey, string name, params object[] formatArgs);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);
        string GetText(string entryKey, params object[] args);
    }

    /// <summary>Texts of one namespace and type (one text file), from the registered text provider.</summary>
    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string _namespaceName;
        private readonly string _typeName;
        private IMvxTextProvider _textProvider;

        public MvxLanguageBinder(string namespaceName = null, string typeName = null)
        {
            _namespaceName = namespaceName;
            _typeName = typeName;
        }

        public MvxLanguageBinder(Type owningObject) : this(owningObject.Namespace, owningObject.Name)
        {
        }

        protected IMvxTextProvider TextProvider => _textProvider ?? (_textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>());

        public virtual string GetText(string entryKey) => TextProvider.GetText(_namespaceName, _typeName, entryKey);

        public virtual string GetText(string entryKey, params object[] args)
            => args == null || args.Length == 0 ? GetText(entryKey) : TextProvider.GetText(_namespaceName, _typeName, entryKey, args);
    }

    /// <summary>Binds a language binder and a key (the parameter) to its text.</summary>
    public class MvxLanguageConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var binder = value as IMvxLanguageBinder;
            if (binder == null || parameter == null)
                return MvxBindingConstant.UnsetValue;
            return binder.GetText(parameter.ToString());
        }
    }
}

namespace MvvmCross.Plugin.ResourceLoader
{
    public interface IMvxResourceLoader
    {
        bool ResourceExists(string resourcePath);
        string GetTextResource(string resourcePath);
    }

    /// <summary>Reads resources as files under a root folder (the app's assets).</summary>
    public class MvxFileResourceLoader : IMvxResourceLoader
    {
        public MvxFileResourceLoader(string rootFolder) => RootFolder = rootFolder;

        public string RootFolder { get; }

        public bool ResourceExists(string resourcePath) => File.Exists(Path.Combine(RootFolder, resourcePath));

        public string GetTextResource(string resourcePath) => File.ReadAllText(Path.Combine(RootFolder, resourcePath));
    }
}

namespace MvvmCross.Plugin.JsonLocalization
{
    using MvvmCross.Localization;
    using MvvmCross.Plugin.ResourceLoader;

    public interface IMvxTextProviderBuilder
    {
        IMvxTextProvider TextProvider { get; }
        void LoadResources(string whichLocalizationFolder);
    }

    /// <summary>Texts keyed by namespace, type and name; a missing text gives its name back.</summary>
    public class MvxJsonDictionaryTextProvider : IMvxTextProvider
    {
        private readonly Dictionary<string, string> _entries = new Dictionary<string, string>();
        private readonly Action _ensureLoaded;

        public MvxJsonDictionaryTextProvider(Action ensureLoaded) => _ensureLoaded = ensureLoaded;

        public void Clear() => _entries.Clear();

        public void LoadJsonFromText(string namespaceKey, string typeKey, string rawJson)
        {
            var entries = JsonConvert.DeserializeObject<Dictionary<string, string>>(rawJson);
            foreach (var entry in entries)
                _entries[Key(namespaceKey, typeKey, entry.Key)] = entry.Value;
        }

        public string GetText(string namespaceKey, string typeKey, string name)
        {
            _ensureLoaded();
            // A missing key always gives the name back in this stub, while MvvmCross's dictionary
            // text provider does so only when it masks errors and otherwise throws
            // KeyNotFoundException.
            return _entries.TryGetValue(Key(namespaceKey, typeKey, name), out var text) ? text : name;
        }

        public string GetText(string namespaceKey, string typeKey, string name, params object[] formatArgs)
            => string.Format(GetText(namespaceKey, typeKey, name), formatArgs);

        private static string Key(string namespaceKey, string typeKey, string name) => $"{namespaceKey}|{typeKey}|{name}";
    }

    /// <summary>
    /// Reads, for each entry of ResourceFiles (type name to file name), the file
    /// {rootFolder}/{file}.json, or {rootFolder}/{folder}/{file}.json once LoadResources names a
    /// localization folder, through the registered IMvxResourceLoader; loads on first use.
    /// </summary>
    public abstract class MvxTextProviderBuilder : IMvxTextProviderBuilder
    {
        private readonly string _generalNamespaceKey;
        private readonly string _rootFolderForResources;
        private readonly MvxJsonDictionaryTextProvider _textProvider;
        private string _loadedFolder;
        private bool _loaded;

        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources)
        {
            _generalNamespaceKey = generalNamespaceKey;
            _rootFolderForResources = rootFolderForResources;
            _textProvider = new MvxJsonDictionaryTextProvider(EnsureLoaded);
        }

        public IMvxTextProvider TextProvider => _textProvider;

        protected abstract IDictionary<string, string> ResourceFiles { get; }

        public void LoadResources(string whichLocalizationFolder)
        {
            lock (_textProvider)
            {
                _textProvider.Clear();
                _loadedFolder = whichLocalizationFolder;
                _loaded = true;
                var loader = Mvx.IoCProvider.Resolve<IMvxResourceLoader>();
                foreach (var resource in ResourceFiles)
                {
                    var path = string.IsNullOrEmpty(whichLocalizationFolder)
                        ? $"{_rootFolderForResources}/{resource.Value}.json"
                        : $"{_rootFolderForResources}/{whichLocalizationFolder}/{resource.Value}.json";
                    if (loader.ResourceExists(path))
                        _textProvider.LoadJsonFromText(_generalNamespaceKey, resource.Key, loader.GetTextResource(path));
                }
            }
        }

        private void EnsureLoaded()
        {
            if (!_loaded)
                LoadResources(_loadedFolder);
        }
    }
}
