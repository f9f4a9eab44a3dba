/*
 * Lists four channel view kinds, numbered from Followers as zero.
 */
namespace Belralio.ViewModel
{
    public enum ChannelViewType
    {
        Followers,
        Following,
        ChannelType,
        SearchChannels
    }
}
