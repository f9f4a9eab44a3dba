/*
 * Three Realm-persisted folder kinds share IFolder: analytics folders, case folders that hold
 * cases, and task folders that hold one task list per view. Each is keyed by a string Code.
 * Analytics and case folders derive Code from their numeric JSON FOLDERID, while Folder reads it
 * directly from JSON CODE. Folder.GetTasks chooses which stored list matches the current
 * DocumentFilter.
 */
using Newtonsoft.Json;
using Realms;
using SmartManager.Tools;
using System.Collections.Generic;

namespace SmartManager.Model
{
    [Preserve(AllMembers = true)]
    public class AnalyticsFolder : RealmObject, IFolder
    {
        [Preserve]
        public AnalyticsFolder() { }

        public AnalyticsFolder(string code, string name) : this()
        {
            Code = code;
            Name = name;
        }

        [JsonProperty("NAME")]
        [Preserve]
        public string Name { get; set; }

        [PrimaryKey]
        [Preserve]
        public string Code { get; set; }

        private int _id;
        [JsonProperty("FOLDERID")]
        public int Id { 
            get { return _id; }
            set 
            { 
                _id = value;
                // Keeps the primary key in step with the numeric id: Id 42 gives Code "42", so
                // deserializing FOLDERID also fills the key.
                Code = value.ToString();
            }
        }

        [Preserve]
        public int Count { get; set; }

        [Preserve]
        public int Index { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class CaseFolder : RealmObject, IFolder
    {
        [Preserve]
        public CaseFolder() { }

        public CaseFolder(string code, string name) : this()
        {
            Code = code;
            Name = name;
        }

        [JsonProperty("NAME")]
        [Preserve]
        public string Name { get; set; }

        [PrimaryKey]
        [Preserve]
        public string Code { get; set; }

        private int _id;
        [JsonProperty("FOLDERID")]
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                // Same rule as AnalyticsFolder: Id 7 yields Code "7".
                Code = value.ToString();
            }
        }

        [Preserve]
        public int Count { get; set; }

        [Preserve]
        public IList<Case> Cases { get; }

        [Preserve]
        public int Index { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class Folder : RealmObject, IFolder
    {
        [Preserve]
        public Folder() { }

        /// <summary>
        /// Unlike the other folder constructors, this one also sets Count.
        /// </summary>
        public Folder(string code, string name, int count) : this()
        {
            Code = code;
            Name = name;
            Count = count;
        }

        [JsonProperty("NAME")]
        [Preserve]
        public string Name { get; set; }

        [PrimaryKey]
        [JsonProperty("CODE")]
        [Preserve]
        public string Code { get; set; }

        [JsonProperty("COUNT")]
        [Preserve]
        public int Count { get; set; }

        [Preserve]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Tasks are kept in four separate lists, one per filter view, and GetTasks picks among
        /// them.
        /// </summary>
        [Preserve]
        public IList<TaskInfo> Tasks { get; }

        [Preserve]
        public IList<TaskInfo> TasksDone { get; }

        [Preserve]
        public IList<TaskInfo> TasksFromMe { get; }

        [Preserve]
        public IList<TaskInfo> TasksFavourites { get; }

        [Preserve]
        public int Index { get; set; }

        /// <summary>
        /// Done status takes precedence over the control filter, so Status Done with InControl
        /// FromMe returns TasksDone. Otherwise FromMe and then Favorites are checked, and anything
        /// else falls back to Tasks.
        /// </summary>
        public IList<TaskInfo> GetTasks()
        {
            var filter = DocumentFilter.GetInstance();
            if (filter.Status == DocumentFilter.StatusItem.Done)
                return TasksDone;
            if (filter.InControl == DocumentFilter.ControlItem.FromMe)
                return TasksFromMe;
            if (filter.InControl == DocumentFilter.ControlItem.Favorites)
                return TasksFavourites;
            return Tasks;
        }
    }
}
