/*
 * Reads the image location of an inventory texture when its asset handle is a UriImageHandle, and
 * turns that location into a path string.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.DataModels;
using System;

namespace Daldarix.Raytrace.Drawing.Viewer.Extensions
{
    public static class TextureExtensions
    {
        public static Uri GetImageUri(this IInventoryTextureDataModel dataModel)
        {
            if (dataModel.AssetHandle is UriImageHandle uriImageHandle)
            {
                return uriImageHandle.Uri;
            }
            return null;
        }

        public static string GetImagePath(this IInventoryTextureDataModel dataModel)
        {
            Uri uri = dataModel.GetImageUri();

            // Absolute URIs give their unescaped local path and relative ones their unescaped
            // text; a texture without a URI handle gives null.
            if (uri is not null)
            {
                if (uri.IsAbsoluteUri)
                {
                    return Uri.UnescapeDataString(uri.LocalPath);
                }
                else
                {
                    return Uri.UnescapeDataString(uri.ToString());
                }
            }
            return null;
        }
    }
}
