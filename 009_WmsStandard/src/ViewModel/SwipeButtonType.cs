/*
 * Seven swipe-button kinds, whose values run 0 to 6 in declared order.
 */
namespace WmsStandard.ViewModel
{
    public enum SwipeButtonType
    {
        Edit,
        OpenPositions,
        Delete,
        AddPhoto,
        ChooseFile,
        RecognizePhoto,
        ViewAttachment
    }
}
