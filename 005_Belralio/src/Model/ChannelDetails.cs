/*
 * Adds no members, reusing every Channel property and JSON mapping.
 */
namespace Belralio.Model
{
    public class ChannelDetails : Channel
    {
    }
}
