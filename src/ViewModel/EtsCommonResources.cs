/*
 * Supplies images to views. The area, line, import and device icons come from the SDK resource
 * service. Other icons load from files embedded in this assembly under a folder named at
 * construction.
 */
namespace Ixmebex.KnxPanel.ViewModel
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Knx.Ets.Common.Resources;
    using Knx.Ets.Common.Resources.Enumerations;

    internal sealed class EtsCommonResources : ICommonResources
    {
        private readonly IEtsResources _resources;
        private readonly string _nonEtsResourceBase;

        public EtsCommonResources(IEtsResources resources, string nonEtsResourceBase)
        {
            this._resources = resources;
            this._nonEtsResourceBase = nonEtsResourceBase;
        }

        public ImageSource GetIconFromResourceFile(string resourceFileName, int size)
        {
            // Without a resource folder no file icon can be located, so callers receive null.
            if (this._nonEtsResourceBase == null)
            {
                return null;
            }

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // Decoding at the requested height keeps memory to that size, and the width follows
            // the image's aspect ratio.
            bitmap.DecodePixelHeight = size;
            bitmap.CacheOption = BitmapCacheOption.OnLoad; // the stream can be closed after the image is loaded
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            // Builds a pack URI into this assembly; for example, folder Icons and file a.png give
            // component/Icons/a.png under the assembly's name.
            bitmap.UriSource = new Uri(
                $"pack://application:,,,/{typeof(EtsCommonResources).Assembly.GetName().Name};component/{this._nonEtsResourceBase}/{resourceFileName}", UriKind.RelativeOrAbsolute);
            bitmap.EndInit();
            // A frozen bitmap can be shared across threads and binding targets without change
            // tracking.
            if (bitmap.CanFreeze)
            {
                bitmap.Freeze();
            }
            return bitmap;
        }

        public ImageSource AreaIcon => this._resources.GetImage(EtsImageResource.Area);

        public ImageSource LineIcon
        {
            get { return this._resources.GetImage(EtsImageResource.Line); }
        }

        public ImageSource ImportIcon
        {
            get
            {
                return this._resources.GetImage(EtsImageResource.ImportFromExternalFile);
            }
        }

        public ImageSource DeviceIcon => this._resources.GetImage(EtsImageResource.Device);
    }
}
