// Stand-in for FFImageLoading.Transformations: the transformations a CachedImage is asked to apply.
namespace FFImageLoading.Transformations
{
    public interface ITransformation { }

    public class CircleTransformation : ITransformation { }

    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }
        public bool EnableSolidColor { get; set; }
    }
}
