/*
 * Fills in each image's missing URL by appending its file name to a base URL. Images that already
 * have a URL are left alone.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace MibeRex.Extensions
{
    internal static class EntityExtensions
    {
        public static void SetImageUrls(this IList<Image> images, string baseUrl)
        {
            if (images == null || string.IsNullOrWhiteSpace(baseUrl))
            {
                return;
            }

            foreach (Image image in images)
            {
                if (string.IsNullOrWhiteSpace(image.Url))
                {
                    // No separator is added, so "img/" plus "a.png" gives "img/a.png".
                    image.Url = baseUrl + image.FileName;
                }
            }
        }
    }
}
