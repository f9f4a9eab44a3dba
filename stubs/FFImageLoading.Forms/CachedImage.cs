// Stand-in for FFImageLoading.Forms: an Image with placeholders and a list of transformations.
using System.Collections.Generic;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        public bool DownsampleToViewSize { get; set; }

        /// <summary>
        /// Only holds the transformations, which nothing here applies, unlike FFImageLoading, which
        /// applies them to the loaded image.
        /// </summary>
        public List<ITransformation> Transformations { get; } = new List<ITransformation>();
    }
}
