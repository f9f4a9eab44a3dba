// Stand-in for FFImageLoading.Svg.Forms: a CachedImage whose source may be an SVG.
namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage { }
}
