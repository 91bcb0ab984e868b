/*
 * Read-only adapter that exposes a Category's id, name and image list to bindings. It also records
 * whether images should be included and reports whether a mobile-app image is available.
 */
using AppCore.Extensions;
using MibeRex;
using MibeRex.Entities;
using System.Collections.Generic;

namespace AppCore.ViewModels.Adapters
{
    public class BindableCategory
    {
        private readonly Category _category;

        public BindableCategory(Category category, bool includeImages = true)
        {
            _category = category;
            IncludeImages = includeImages;
        }

        public long Id
        {
            get { return _category.Id; }
        }
        

        public IList<Image> Images
        {
            get { return _category.Images; }
        }

        public string Name
        {
            get { return _category.Name; }
        }

        public bool IncludeImages { get; private set; }

        /// <summary>
        /// True only when the image list exists and GetImageUrl finds a non-empty URL under the
        /// "mobile-app" key.
        /// </summary>
        public bool HasImage
        {
            get { return Images != null && !Images.GetImageUrl("mobile-app").IsNullOrEmpty(); }
        }
    }
}
