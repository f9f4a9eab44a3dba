/*
 * Declares the string keys this app adds to the Messages set it inherits from
 * Common.CoreStandard.Tools.Messages. Each key's value is the same text as its name, which keeps
 * every key here distinct from the others. The keys cover channel and subscription changes, hub,
 * channel, chat and list actions, navigation requests and error signals.
 */
namespace Belralio.Tools
{
    public class Messages : Common.CoreStandard.Tools.Messages
    {
        /// <summary>
        /// Being const, these values are copied into each calling assembly at compile time, so
        /// changing one requires rebuilding the code that uses it.
        /// </summary>
        public const string CurrentChannelChanged = "CurrentChannelChanged";
        public const string SubscriptionsChanged = "SubscriptionsChanged";
        public const string HubAdded = "HubAdded";
        public const string HubDeleted = "HubDeleted";
        public const string OpenHelpAction = "OpenHelpAction";
        public const string OpenSettingsAction = "OpenSettingsAction";
        public const string OpenFeedbackAction = "OpenFeedbackAction";
        public const string OpenHubAction = "OpenHubAction";
        public const string OpenNotification = "OpenNotification";
        public const string OpenChannelAction = "OpenChannelAction";
        public const string OpenTypedChannels = "OpenTypedChannels";
        public const string OpenFollowersAction = "OpenFollowersAction";
        public const string OpenFollowingAction = "OpenFollowingAction";
        public const string HashtagSearchAction = "HashtagSearchAction";
        public const string QuoteHubAction = "QuoteHubAction";
        public const string DeleteAction = "DeleteAction";
        public const string UnshareAction = "UnshareAction";
        public const string ChooseShareAction = "ChooseShareAction";
        public const string ChangeChannelIconAction = "ChangeChannelIconAction";
        public const string MessageTapped = "MessageTapped";
        public const string MessageSent = "MessageSent";
        public const string DeleteChat = "DeleteChat";
        public const string MessageReceived = "MessageReceived";
        public const string ScrollChatToBottom = "ScrollChatToBottom";
        public const string ButtonsRecieved = "ButtonsRecieved";
        public const string ShowCommandButtons = "ShowCommandButtons";
        public const string ListEdited = "ListEdited";
        public const string ListRemoved = "ListRemoved";
        public const string ChatCreated = "ChatCreated";
        public const string OpenChatAction = "OpenChatAction";
        public const string LeftChat = "LeftChat";
        public const string ChatSettingsContextMenu = "ChatSettingsContextMenu";
        public const string WebServiceExceptionOccured = "WebServiceExceptionOccured";

        /// <summary>
        /// Unlike the keys above, this is static readonly, so it is read at run time and cannot
        /// serve as a case label or attribute argument.
        /// </summary>
        public static readonly string AccessError = "AccessError";

        public Messages()
        {
        }
    }
}
