/*
 * Adds this application's message keys to the shared Messages set in Common.CoreStandard. Each key
 * is a string equal to its own field name through nameof, so renaming a field also changes the
 * value that every user of that key sees.
 */
namespace WmsStandard.Tools
{
    /// <summary>
    /// Inheriting makes the base keys reachable through this class name as well.
    /// </summary>
    public class Messages : Common.CoreStandard.Tools.Messages
    {
        /// <summary>
        /// These are static readonly rather than const. Referencing assemblies therefore read the
        /// value at run time instead of copying it in at build time.
        /// </summary>
        public static readonly string EditItem = nameof(EditItem);

        public static readonly string EditProcess = nameof(EditProcess);

        public static readonly string OpenSettings = nameof(OpenSettings);

        public static readonly string ProcessesOpen = nameof(ProcessesOpen);

        public static readonly string ProcessesTabsOpen = nameof(ProcessesTabsOpen);

        public static readonly string OpenProcess = nameof(OpenProcess);

        public static readonly string OpenItem = nameof(OpenItem);

        public static readonly string MoreProcessOptions = nameof(MoreProcessOptions);

        public static readonly string MoreItemOptions = nameof(MoreItemOptions);

        public static readonly string ProcessSaved = nameof(ProcessSaved);

        public static readonly string ProcessAdded = nameof(ProcessAdded);

        public static readonly string ReReadCellar = nameof(ReReadCellar);

        /// <summary>
        /// Item and process keys come in matching pairs, such as LocateItem and LocateProcess. Each
        /// key in a pair is a distinct string, so a subscriber to one does not receive the other.
        /// </summary>
        public static readonly string LocateItem = nameof(LocateItem);

        public static readonly string LocateProcess = nameof(LocateProcess);

        public static readonly string CheckPosition = nameof(CheckPosition);

        public static readonly string LocateChildItem = nameof(LocateChildItem);

        public static readonly string ResetItems = nameof(ResetItems);

        public static readonly string ResetProcesses = nameof(ResetProcesses);

        /// <summary>
        /// Only the key is defined here; any payload travels with the message and has no type given
        /// by this class.
        /// </summary>
        public static readonly string MultiSelectionModeState = nameof(MultiSelectionModeState);

        public static readonly string ConnectionChanged = nameof(ConnectionChanged);

        public static readonly string NeedSync = nameof(NeedSync);

        public static readonly string OperationsInLocalDb = nameof(OperationsInLocalDb);

        public static readonly string OpenBelralioProfilePage = nameof(OpenBelralioProfilePage);

        public static readonly string OpenBelralioChatsPage = nameof(OpenBelralioChatsPage);

        public static readonly string OpenBelralioFeedPage = nameof(OpenBelralioFeedPage);

        public static readonly string ProcessesDirectionScroll = nameof(ProcessesDirectionScroll);

        public static readonly string ItemsDirectionScroll = nameof(ItemsDirectionScroll);

        public static readonly string ItemSaved = nameof(ItemSaved);

        public static readonly string NeedRefreshProcess = nameof(NeedRefreshProcess);

        public static readonly string CheckAllPositions = nameof(CheckAllPositions);

        public static readonly string UnfocusSearchBar = nameof(UnfocusSearchBar);

        public static readonly string ChangeButton = nameof(ChangeButton);

        public static readonly string ClearSearchEntry = nameof(ClearSearchEntry);

        public static readonly string NewItemsAdded = nameof(NewItemsAdded);

        public static readonly string NewProcessAdded = nameof(NewProcessAdded);

        public static readonly string ItemPreviousPage = nameof(ItemPreviousPage);

        public static readonly string ProcessPreviousPage = nameof(ProcessPreviousPage);

        /// <summary>
        /// Every field name here is unique, so every value here is unique. A field that shared a
        /// name with a base key would hide that key while keeping the same string.
        /// </summary>
        public static readonly string OpenNextPage = nameof(OpenNextPage);

    }
}
