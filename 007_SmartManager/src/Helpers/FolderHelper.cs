/*
 * Syncs the folders stored in Realm with a freshly supplied list, matching them by Code inside a
 * single write transaction. Stored folders missing from the list are removed, matching ones get
 * the new name, count and position, and unknown ones are added. The result tells whether any
 * folder was added or removed.
 */
namespace SmartManager.Helpers
{
    using SmartManager.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Realms;
    
    public class FolderHelper
    {
        /// <summary>
        /// Null input returns true without touching the store, while an empty list removes every
        /// stored T. Renames, count changes or reordering alone return false. Example: stored A,B
        /// and incoming B,C removes A, updates B to index 0, adds C at index 1 and returns true.
        /// </summary>
        public bool ResetRealmFolders<T>(List<T> folders)
            where T : RealmObject, IFolder
        {
            if (folders == null)
            {
                return true;
            }

            bool foldersChanged = false;
            var realm = RealmHelper.GetInstance();
            realm.Write(() =>
            {
                // Removals are collected first and applied after the loop, so the query results
                // are not modified while they are being enumerated.
                var outdatedFolders = new List<T>();
                foreach (var savedFolder in realm.All<T>())
                {
                    if (folders.Any(f => f.Code == savedFolder.Code) == false)
                    {
                        outdatedFolders.Add(savedFolder);
                        foldersChanged = true;
                    }
                }

                foreach (var folder in outdatedFolders)
                {
                    realm.Remove(folder);
                }

                for (int i = 0; i < folders.Count; i++)
                {
                    var folder = folders[i];
                    // Find looks up by primary key, so Code must be T's primary key.
                    var savedFolder = realm.Find<T>(folder.Code);
                    if (savedFolder != null)
                    {
                        savedFolder.Name = folder.Name;
                        savedFolder.Count = folder.Count;
                        // Index records the position in the incoming list, so the stored order
                        // follows the order of the supplied list.
                        savedFolder.Index = i;
                    }
                    else
                    {
                        folder.Index = i;
                        // The caller's own object is added, so it becomes managed by this realm.
                        realm.Add(folder);
                        foldersChanged = true;
                    }
                }
            });

            return foldersChanged;
        }
    }
}
