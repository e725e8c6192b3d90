/*
 * Holds the shape filters used by the project's playlists, each with a numeric shape ID, a display
 * name looked up from a resource key, and five bitmaps: a source image plus vignette, reverse
 * vignette, highlight and reverse highlight variants. FilterBase carries the shared data, and its
 * copy constructor copies every field. PresetFilter loads its five bitmaps once from fixed image
 * resources. CustomFilter starts with no images, gets them from a FilterImageCreator through
 * SetImages, and goes back to that empty state through Clear.
 */
using ContentsManagementApp.ViewModel;
using Prism.Mvvm;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Shell;

namespace ContentsManagementApp.Model
{
    public class FilterBase
    {
        public int ShapeID
        {
            get; private set;
        }

        public string FilterName
        {
            get; private set;
        }

        public BitmapImage SourceImage
        {
            get; protected set;
        }
        public BitmapImage VignetteImage
        {
            get; protected set;
        }
        public BitmapImage ReverseVignetteImage
        {
            get; protected set;
        }
        public BitmapImage HighlightImage
        {
            get; protected set;
        }
        public BitmapImage ReverseHighlightImage
        {
            get; protected set;
        }

        /// <summary>
        /// The display name is resolved once here from the resource key, so changing the language
        /// later does not rename a filter that already exists.
        /// </summary>
        public FilterBase(string idResource, int shapeId)
        {
            FilterName = App.LoadString(idResource);
            ShapeID = shapeId;
        }

        /// <summary>
        /// The five BitmapImage properties are reference types, so the copy shares the same bitmap
        /// objects as the source rather than duplicating pixel data.
        /// </summary>
        public FilterBase(FilterBase _src)
        {
            ShapeID = _src.ShapeID;
            FilterName = _src.FilterName;
            SourceImage = _src.SourceImage;
            VignetteImage = _src.VignetteImage;
            ReverseVignetteImage = _src.ReverseVignetteImage;
            HighlightImage = _src.HighlightImage;
            ReverseHighlightImage = _src.ReverseHighlightImage;
        }
    }

    /// <summary>
    /// フィルター情報
    /// </summary>
    public class PresetFilter : FilterBase
    {
        public PresetFilter(string idResource, int shapeId, string _uribase)
            : base(idResource, shapeId)
        {
            // Every image path is the base URI plus a suffix; for example "…/Circle1" loads
            // Circle1.png, then Circle1A.png to Circle1D.png for the vignette, reverse vignette,
            // highlight and reverse highlight images in that order.
            SourceImage = App.LoadBitmapImage(_uribase + ".png");
            VignetteImage = App.LoadBitmapImage(_uribase + "A.png");
            ReverseVignetteImage = App.LoadBitmapImage(_uribase + "B.png");
            HighlightImage = App.LoadBitmapImage(_uribase + "C.png");
            ReverseHighlightImage = App.LoadBitmapImage(_uribase + "D.png");
        }
    }

    /// <summary>
    /// カスタムフィルター情報
    /// </summary>
    public class CustomFilter : FilterBase
    {
        /// <summary>
        /// Slot number of the custom filter, separate from ShapeID; ProjectDataManager numbers the
        /// slots from 1 and uses them to find each filter's original image file.
        /// </summary>
        public int CustomID
        {
            get; private set;
        }
        public bool AutoLevel
        {
            get; set;
        }
        public string OriginalFilePath
        {
            get; set;
        }
        /// <summary>
        /// このフィルターは登録済みか
        /// </summary>
        public bool IsRegistered
        {
            // A filter counts as registered once an original image path has been set, so Clear,
            // which nulls the path, also unregisters it.
            get { return OriginalFilePath != null; }
        }
        public bool ExistsInMivolixProjector
        {
            get; set;
        }

        /// <summary>
        /// AutoLevel starts as true, and Clear resets it to the same value, so a cleared filter
        /// looks like a freshly built one.
        /// </summary>
        public CustomFilter(string idResource, int shapeId, int customId) : base(idResource, shapeId)
        {
            CustomID = customId;
            AutoLevel = true;
        }

        /// <summary>
        /// クリアする
        /// </summary>
        public void Clear()
        {
            // Only the per-image state is reset; CustomID, ShapeID and FilterName stay, so the
            // slot can be filled again later.
            AutoLevel = true;
            SourceImage = null;
            VignetteImage = null;
            ReverseVignetteImage = null;
            HighlightImage = null;
            ReverseHighlightImage = null;
            OriginalFilePath = null;
            ExistsInMivolixProjector = false;
        }

        /// <summary>
        /// The creator's resized image becomes the source image, and the other four images map one
        /// to one.
        /// </summary>
        public void SetImages(FilterImageCreator imageCreator)
        {
            SourceImage = imageCreator.ResizeImage;
            VignetteImage = imageCreator.VignetteImage;
            ReverseVignetteImage = imageCreator.ReverseVignetteImage;
            HighlightImage = imageCreator.HighlightImage;
            ReverseHighlightImage = imageCreator.ReverseHighlightImage;
        }
    }
}
