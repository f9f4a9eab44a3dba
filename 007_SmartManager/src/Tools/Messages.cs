/*
 * Defines string keys that identify app-wide messages. It extends the shared key set from
 * Common.CoreStandard.Tools.Messages, so both sets are reachable through one type. Each value
 * equals its constant's name, so a sender and a receiver match whether they use the constant or
 * the same literal. The keys cover navigation, folder and list refreshes, comment focus, kanban
 * view changes and task gestures.
 */
namespace SmartManager.Tools
{
    public class Messages : Common.CoreStandard.Tools.Messages
    {
        /// <summary>
        /// Adding a key means adding a new const here. Its value must stay unique across this class
        /// and the base class, since a receiver cannot tell two equal strings apart.
        /// </summary>
        public const string OpenSettingsAction = "OpenSettingsAction";
        public const string TaskSelectedAction = "TaskSelectedAction";
        public const string CaseClickedAction = "CaseClickedAction";
        public const string FolderClickedAction = "FolderClickedAction";
        public const string UpdateActiveFolderCountAction = "UpdateActiveFolderCountAction";
        public const string UpdateAllFolderCountAction = "UpdateAllFolderCountAction";
        public const string RefreshDocumentsListAction = "RefreshDocumentsListAction";
        public const string ReloadFoldersAction = "ReloadFoldersAction";
        public const string UpdateAuthenticatedUser = "UpdateAuthenticatedUser";
        public const string DocumentDetailsUpdatedAction = "DocumentDetailsUpdatedAction";
        public const string ChangeResponsibleAction = "ChangeResponsibleAction";
        public const string UnfocusCommentAction = "UnfocusCommentAction";
        public const string FocusCommentAction = "FocusCommentAction";
        public const string CancelDocumentsLoadAction = "CancelDocumentsLoadAction";
        public const string RefreshFoldersAsyncAction = "RefreshFoldersAsyncAction";
        public const string OpenCasesAction = "OpenCasesAction";
        public const string OpenCaseDetailsAction = "OpenCaseDetailsAction";
        public const string DismissKanbanAction = "DismissKanbanAction";
        public const string TasksKanbanViewAction = "TasksKanbanViewAction";
        public const string CaseFoldersChangedAction = "CaseFoldersChangedAction";
        public const string AnalyticsClickedAction = "AnalyticsClickedAction";
        public const string TaskTappedAction = "TaskTappedAction";
        public const string TaskLongPressingAction = "TaskLongPressingAction";
        public const string TaskCheckAction = "TaskCheckAction";

        /// <summary>
        /// Keys for the Belralio pages and the Formio approval event. They are kept separate from the
        /// task and case actions above.
        /// </summary>
        public const string OpenBelralioChatsPage = "OpenBelralioChatsPage";
        public const string OpenBelralioFeedPage = "OpenBelralioFeedPage";
        public const string OpenBelralioProfilePage = "OpenBelralioProfilePage";
        public const string FormioApproved = "FormioApproved";

        /// <summary>
        /// The empty public constructor allows instances, though every key is a const reached
        /// through the type.
        /// </summary>
        public Messages()
        {           
        }

    }
}
