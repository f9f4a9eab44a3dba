/*
 * Carries the case folder picked in the folder chooser to the handler of its OnFolderChoosed
 * event.
 */
using System;
using SmartManager.Model;

namespace SmartManager.View
{
    public class CaseFolderChooseEventArgs : EventArgs
    {
        public CaseFolder SelectedFolder { get; set; }

        public CaseFolderChooseEventArgs(CaseFolder selectedFolder)
        {
            SelectedFolder = selectedFolder;
        }
    }
}
