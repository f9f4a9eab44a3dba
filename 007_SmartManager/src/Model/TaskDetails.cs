/*
 * Holds one task as the server describes it when it is opened: Newtonsoft.Json fills it from the
 * upper-case keys, and Realm stores it on the device. Each date arrives as a DateTime property.
 * Its getter and setter only convert through RealmDate into a matching DateTimeOffset property,
 * and that offset property is the one that holds the value. Nested objects and the getter-only
 * lists carry the parent task, external parameters, participants, attachments, comments and
 * related task rows along with the task.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    /// <summary>
    /// One task or document task as opened (SM.TASK.GETINFO, DOCMANAGER.GETTASKINFO, DOCMANAGER.GETDOCINFO); stored by Id.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class TaskDetails : RealmObject
    {
        /// <summary>
        /// As the Realm primary key, Id must be unique among stored TaskDetails, and Realm's Find
        /// can fetch a task by it.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("HTMLDESCRIPT")]
        public string HtmlDescript { get; set; }

        [JsonProperty("DOC_CAPTION")]
        public string Caption { get; set; }

        [JsonProperty("DOC_TEXT")]
        public string DocText { get; set; }

        [JsonProperty("DOC_TEXTHTML")]
        public string DocTextHtml { get; set; }

        [JsonProperty("DOC_TYPE")]
        public string DocType { get; set; }

        [JsonProperty("DOC_ORG")]
        public string Organization { get; set; }

        [JsonProperty("DOC_PLANDATE")]
        public DateTime DocPlanDate
        {
            // Nothing is kept in this property itself. Reading converts the stored offset back
            // with RealmDate.ToDate, and writing (which the JSON reader does for DOC_PLANDATE)
            // goes through RealmDate.ToOffset.
            get => RealmDate.ToDate(DocPlanDateOffset);
            set => DocPlanDateOffset = RealmDate.ToOffset(value);
        }

        /// <summary>
        /// Holds the stored form of DocPlanDate. DatePlan, DateAdd and DateFact below pair with
        /// their own offset properties in the same way, so a change to the conversion belongs in
        /// RealmDate, not here.
        /// </summary>
        public DateTimeOffset DocPlanDateOffset { get; set; }

        [JsonProperty("DATEPLAN")]
        public DateTime DatePlan
        {
            get => RealmDate.ToDate(DatePlanOffset);
            set => DatePlanOffset = RealmDate.ToOffset(value);
        }

        public DateTimeOffset DatePlanOffset { get; set; }

        [JsonProperty("DATEADD")]
        public DateTime DateAdd
        {
            get => RealmDate.ToDate(DateAddOffset);
            set => DateAddOffset = RealmDate.ToOffset(value);
        }

        public DateTimeOffset DateAddOffset { get; set; }

        [JsonProperty("DATEFACT")]
        public DateTime DateFact
        {
            get => RealmDate.ToDate(DateFactOffset);
            set => DateFactOffset = RealmDate.ToOffset(value);
        }

        public DateTimeOffset DateFactOffset { get; set; }

        [JsonProperty("STATUS")]
        public string Status { get; set; }

        [JsonProperty("SIGNTYPE")]
        public string SignType { get; set; }

        [JsonProperty("DOC_IMPORTANT")]
        public bool IsImportant { get; set; }

        [JsonProperty("PRIORITY")]
        public int Priority { get; set; }

        [JsonProperty("ISGENERATE")]
        public bool IsGenerate { get; set; }

        [JsonProperty("NEEDAPPROV")]
        public bool NeedApprove { get; set; }

        [JsonProperty("NEEDCOMM")]
        public bool NeedComment { get; set; }

        [JsonProperty("ISAGREE")]
        public bool IsAgree { get; set; }

        [JsonProperty("ISRESPONSIBLE")]
        public bool IsResponsible { get; set; }

        [JsonProperty("ISFAVORITE")]
        public bool IsFavorite { get; set; }

        [JsonProperty("NEEDINITIATORSIGN")]
        public bool NeedInitiatorSignature { get; set; }

        [JsonProperty("HASSIGN")]
        public bool HasSignature { get; set; }

        [JsonProperty("HASNEWCOMMENTS")]
        public bool HasNewComments { get; set; }

        [JsonProperty("ARSO")]
        public string Arso { get; set; }

        [JsonProperty("KEYVALUE")]
        public string KeyValue { get; set; }

        [JsonProperty("KIDCOPY")]
        public string KidCopy { get; set; }

        /// <summary>
        /// HasOrig is an int, not a bool like the flags above, so whatever number the server sends
        /// is kept as it is.
        /// </summary>
        [JsonProperty("HASORIG")]
        public int HasOrig { get; set; }

        /// <summary>
        /// Starts at 1, so a task whose JSON has no ISREAD key counts as read; only an explicit
        /// value from the server changes it.
        /// </summary>
        [JsonProperty("ISREAD")]
        public int IsRead { get; set; } = 1;

        [JsonProperty("CHILDCOUNT")]
        public int ChildCount { get; set; }

        [JsonProperty("CHILDDONECOUNT")]
        public int ChildDoneCount { get; set; }

        [JsonProperty("ADDEDID")]
        public string AddedId { get; set; }

        [JsonProperty("ADDEDFIO")]
        public string AddedFio { get; set; }

        [JsonProperty("ADDEDPHOTO")]
        public string AddedPhoto { get; set; }

        [JsonProperty("DECLARER")]
        public string Declarer { get; set; }

        [JsonProperty("DECLARERID")]
        public string DeclarerId { get; set; }

        [JsonProperty("DECLARERPHOTO")]
        public string DeclarerPhoto { get; set; }

        [JsonProperty("PERFORMER")]
        public string Performer { get; set; }

        [JsonProperty("PERFORMERID")]
        public string PerformerId { get; set; }

        [JsonProperty("CASEID")]
        public int CaseId { get; set; }

        [JsonProperty("ROLE")]
        public string Role { get; set; }

        [JsonProperty("NEXTBUTTONTEXT")]
        public string NextButtonText { get; set; }

        [JsonProperty("PREVIOUSBUTTONTEXT")]
        public string PreviousButtonText { get; set; }

        /// <summary>
        /// Comma-separated attachment TYPE codes that must be signed.
        /// </summary>
        [JsonProperty("DLPSIGNDOCTYPES")]
        public string DlpSignDocTypes { get; set; }

        [JsonProperty("RELARSO")]
        public string RelArso { get; set; }

        [JsonProperty("RELKEYVALUE")]
        public string RelKeyValue { get; set; }

        [JsonProperty("RELKIDCOPY")]
        public string RelKidCopy { get; set; }

        [JsonProperty("RELNAME")]
        public string RelName { get; set; }

        [JsonProperty("RELTYPE")]
        public string RelType { get; set; }

        /// <summary>
        /// Id 0 means the task has no parent.
        /// </summary>
        [JsonProperty("PARENTTASK")]
        public TaskInfo ParentTask { get; set; }

        [JsonProperty("EXTERNALPARAMS")]
        public ExternalParams ExternalParams { get; set; }

        /// <summary>
        /// These lists have only getters, so Realm supplies the list. Newtonsoft.Json fills an
        /// existing list through its getter when there is no setter, so the PARTICIPANTS entries
        /// and the other arrays are added into it rather than assigned.
        /// </summary>
        [JsonProperty("PARTICIPANTS")]
        public IList<Participant> Participants { get; }

        [JsonProperty("ORIGINALS")]
        public IList<Attachment> Attachments { get; }

        [JsonProperty("COMMENTS")]
        public IList<Comment> Comments { get; }

        /// <summary>
        /// MYTASKS, PARENTTASKS and CHILDTASKS reuse the list-row type TaskInfo, so the related
        /// tasks become TaskInfo objects linked from this task.
        /// </summary>
        [JsonProperty("MYTASKS")]
        public IList<TaskInfo> MyTasks { get; }

        [JsonProperty("PARENTTASKS")]
        public IList<TaskInfo> ParentTasks { get; }

        [JsonProperty("CHILDTASKS")]
        public IList<TaskInfo> ChildTasks { get; }
    }
}
