/*
 * Sends task operations to a web service, where each method builds its parameters as a dictionary
 * or anonymous object and passes them to WebServiceHelper.Execute under a named server method.
 * AddTask and DeleteTask read Settings.Properties.ItVersion on every call to choose a route: the
 * DESKTOP.* methods, which return a raw string that is parsed here, or the SM.* methods, which
 * return a typed result. The shorter AddTask overloads fill in defaults and call the full
 * overload. The other methods use a single fixed server method, with no version check, and hold no
 * state between calls.
 */
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using SmartManager.Interfaces;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Model.TaskKey;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SmartManager.Repository
{
    /// <summary>
    ///     Репозиторий для задач
    /// </summary>
    public class TaskRepository
    {
        #region Добавить задачу.
        /// <summary>
        ///     Добавить задачу.
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <param name="userId">Номер до кого задача.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="date">Планиоуемая дата.</param>
        /// <param name="text">Описание.</param>
        /// <param name="parentTaskId">Добавить задачу к родительской(перекрестная).</param>
        /// <param name="needApprove">Признак "Согласовать результат выполнения".</param>
        /// <param name="needComm">Признак "Обязательно откомментировать".</param>
        /// <returns></returns>
        public static async Task<TaskResult> AddTask(ISourceKey key, string userId, string name, DateTime date, string text, int parentTaskId, bool needApprove = false, bool needComm = false)
        {
            // Passing null for participants means the full overload leaves out the PARTICIPANTS
            // key entirely.
            var result = await AddTask(key, userId, name, date, text, parentTaskId, null, needApprove, needComm);
            return result;
        }

        /// <summary>
        ///     Добавить задачу.
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <param name="userId">Номер до кого задача.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="date">Планиоуемая дата.</param>
        /// <param name="text">Описание.</param>
        /// <param name="parentTaskId">Добавить задачу к родительской(перекрестная).</param>
        /// <param name="participants">Соисполнители.</param>
        /// <returns></returns>
        public static async Task<TaskResult> AddTask(ISourceKey key, string userId, string name, DateTime date, string text, int parentTaskId, List<Participant> participants)
        {
            // Both flags are sent as false, so the server always receives NEEDAPPROV and NEEDCOMM
            // even when the caller did not set them.
            var result = await AddTask(key, userId, name, date, text, parentTaskId, participants, false, false);
            return result;
        }
        
        /// <summary>
        ///     Добавить задачу.
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <param name="userId">Номер до кого задача.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="date">Планиоуемая дата.</param>
        /// <param name="text">Описание.</param>
        /// <param name="parentTaskId">Добавить задачу к родительской(перекрестная).</param>
        /// <param name="participants">Соисполнители.</param>
        /// <param name="needApprove">Признак "Согласовать результат выполнения".</param>
        /// <param name="needComm">Признак "Обязательно откомментировать".</param>
        /// <returns></returns>
        public static async Task<TaskResult> AddTask(ISourceKey key, string userId, string name, DateTime date, string text, int parentTaskId, List<Participant> participants, bool needApprove, bool needComm)
        {
            var result = new TaskResult();

            // Both routes below use this same dictionary: the legacy route sends it as is, with
            // extra keys added per key type, and the newer route nests it under PARAMETERS.
            var parameters = new Dictionary<string, object>
            {
                {"USERID", userId},
                {"NAME", name},
                {"DATE", date},
                {"TEXT", text},
                {"NEEDAPPROV", needApprove},
                {"NEEDCOMM", needComm}
            };
            // A parentTaskId of zero or less means there is no parent, so the PARENTTASKID key is
            // left out rather than sent as 0.
            if (parentTaskId > 0)
            {
                parameters.Add("PARENTTASKID", parentTaskId);
            }

            // Both a null list and an empty list leave out the PARTICIPANTS key. The Select
            // projection is deferred, so each Participant.ToDictionary runs when the sequence is
            // enumerated, not on this line.
            if (participants != null && participants.Count > 0)
            {
                var participantsCol = participants.Select(participant => participant.ToDictionary());
                parameters.Add("PARTICIPANTS", participantsCol);
            }

            var serverVersion = Settings.Properties.ItVersion;
            // An empty or missing server version is treated as an old server. For example,
            // "2019.05" compares lower and takes the DESKTOP route, while "2019.06" and later fall
            // through to SM.ADDTASK.
            if (string.IsNullOrEmpty(serverVersion) || VersionHelper.StringToCompactedVersion(serverVersion) < VersionHelper.StringToCompactedVersion("2019.06"))
            {
                var answer = string.Empty;
                // The concrete key type decides which legacy server method is called and which
                // extra keys it gets. A key of any other type matches no case, so answer stays
                // empty and a default TaskResult is returned.
                switch (key)
                {
                    case TaskKey _:
                        var resultTask = await WebServiceHelper.Execute("DESKTOP.TASK.ADD", parameters);
                        answer = resultTask;
                        break;

                    case DocumentKey kDocument:
                        // Document tasks are identified by the three DocumentKey values, added to
                        // the shared parameters.
                        parameters.Add("ARSO", kDocument.Arso);
                        parameters.Add("KEYVALUE", kDocument.KeyValue);
                        parameters.Add("KIDCOPY", kDocument.KidCopy);
                        var resultDoc = await WebServiceHelper.Execute("DESKTOP.DOCUMENT.ADDTASK", parameters);
                        answer = resultDoc;
                        break;

                    case CaseKey kCase:
                        parameters.Add("ID", kCase.Id);
                        var resultCase = await WebServiceHelper.Execute("DESKTOP.CASE.ADDTASK", parameters);
                        answer = resultCase;
                        break;
                }

                // The legacy answer is the new task id as text, and success means that id is
                // positive. For example, "57" gives Id 57 and Success true, while "0" gives Id 0
                // and Success false.
                if (!string.IsNullOrEmpty(answer))
                {
                    result.Id = Convert.ToInt32(answer);
                    result.Success = result.Id > 0;
                }
                return result;
            }

            // A TaskKey is sent as an OBJECT whose TYPE is an empty string. Every other key
            // serializes itself through ToDictionary.
            var key1 = key is TaskKey ? new Dictionary<string, object>() { { "TYPE", string.Empty } } : key.ToDictionary();
            var parameters1 = new Dictionary<string, object>()
            {
                {"OBJECT" , key1 },
                {"PARAMETERS", parameters }
            };

            // This replaces the TaskResult created at the start with the one deserialized from the
            // server response.
            result = await WebServiceHelper.Execute<TaskResult>("SM.ADDTASK", parameters1);

            return result;
        }
        #endregion

        #region Редактировать задачу.
        /// <summary>
        ///     Редактировать задачу.
        /// </summary>
        /// <param name="id">Номер задачи.</param>
        /// <param name="userId">Номер до кого задача.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="date">Планиоуемая дата.</param>
        /// <param name="text">Описание.</param>
        public static Task<string> EditTask(int id, string userId, string name, DateTime date, string text)
        {
            // Editing always uses the legacy DESKTOP.UPDATETASK method, whatever the server
            // version, and returns the raw answer string to the caller.
            var parameters = new Dictionary<string, object>
            {
                {"ID", id},
                {"USERID", userId},
                {"NAME", name},
                {"DATE", date},
                {"TEXT", text}
            };
            return WebServiceHelper.Execute("DESKTOP.UPDATETASK", parameters);
        }

        /// <summary>
        ///     Редактировать задачу.
        /// </summary>
        /// <param name="id">Номер задачи.</param>
        /// <param name="userId">Номер до кого задача.</param>
        /// <param name="name">Наименование.</param>
        /// <param name="date">Планиоуемая дата.</param>
        /// <param name="text">Описание.</param>
        /// <param name="participants">Соисполнители.</param>
        /// <param name="ct"></param>
        public static Task<string> EditTask(int id, string userId, string name, DateTime date, string text, List<Participant> participants, System.Threading.CancellationToken ct)
        {
            var parameters = new Dictionary<string, object>
            {
                {"ID", id},
                {"USERID", userId},
                {"NAME", name},
                {"DATE", date},
                {"TEXT", text}
            };
            // participants must not be null, since Count is read directly. An empty list leaves
            // out the PARTICIPANTS key.
            if (participants.Count > 0)
            {
                var participantsCol = participants.Select(participant => participant.ToDictionary());
                parameters.Add("PARTICIPANTS", participantsCol);
            }
            // The cancellation token reaches the request only through ExecuteParameters.
            return WebServiceHelper.Execute("DESKTOP.UPDATETASK", parameters, new ExecuteParameters { CancellationToken = ct });
        }
        #endregion

        #region Удалить задачу.
        /// <summary>
        ///     Удалить задачу.
        /// </summary>
        /// <param name="id">Номер задачи.</param>
        public static async Task<ResultBase> DeleteTask(int id)
        {
            var result = new ResultBase();

            var serverVersion = Settings.Properties.ItVersion;
            // This is the same version test as in AddTask: an empty version, or one below
            // "2019.06", uses DESKTOP.DELETETASK.
            if (string.IsNullOrEmpty(serverVersion) || VersionHelper.StringToCompactedVersion(serverVersion) < VersionHelper.StringToCompactedVersion("2019.06"))
            {
                var parameters = new
                {
                    ID = id
                };
                var resultTask = await WebServiceHelper.Execute("DESKTOP.DELETETASK", parameters);

                // The legacy answer is parsed with Convert.ToBoolean, so "True" or "true" gives
                // Success true. An empty answer leaves Success at its default.
                string answer = resultTask; 
                if (!string.IsNullOrEmpty(answer))
                {
                    result.Success = Convert.ToBoolean(answer);
                }
                return result;
            }

            var model = new
            {
                ID = id
            };
            // Newer servers return a ResultBase directly, which replaces the default instance
            // created above.
            result = await WebServiceHelper.Execute<ResultBase>("SM.DELETETASK", model);

            return result;
        }

        #endregion

        #region Назначить ответственного за рассмотрение входящей задачи.
        /// <summary>
        ///     Назначить ответственного за рассмотрение входящей задачи
        /// </summary>
        /// <param name="id">Номер задачи.</param>
        public static Task<string> SetResolutionResponsible(int id)
        {
            var parameters = new
            {
                ID = id
            };
            return WebServiceHelper.Execute("DESKTOP.TASK.SETRESPONSIBLE", parameters);
        }
        #endregion

        #region Метод вызывается при входе в какой-либо шаблон, чтобы сохранить время просмотра.

        /// <summary>
        /// Sends the serialized key as OBJECT together with the page id to SM.SAVEVIEWDATE,
        /// whatever the server version.
        /// </summary>
        public static async Task<SaveViewDateResult> SaveViewDate(ISourceKey key, string pageId)
        {
            var dicKey = key.ToDictionary();
            var parameters = new Dictionary<string, object>()
            {
                {"OBJECT", dicKey },
                {"PAGEID", pageId }
            };
            var result = await WebServiceHelper.Execute<SaveViewDateResult>("SM.SAVEVIEWDATE", parameters);
            return result;
        }
        #endregion

        /// <summary>
        /// Добавить задачу в избранное.
        /// </summary>
        /// <param name="id">Номер задачи</param>
        /// <returns></returns>
        public static Task<TaskFavoriteResult> AddToFavorite(int id)
        {
            // This pairs with RemoveFromFavorite: both send only the ID, to SM.TASK.PIN and
            // SM.TASK.UNPIN.
            var parameters = new { ID = id };

            return WebServiceHelper.Execute<TaskFavoriteResult>("SM.TASK.PIN", parameters);
        }

        /// <summary>
        /// Убрать задачу из избранного.
        /// </summary>
        /// <param name="id">Номер задачи</param>
        /// <returns></returns>
        public static Task<TaskFavoriteResult> RemoveFromFavorite(int id)
        {
            var parameters = new { ID = id };

            return WebServiceHelper.Execute<TaskFavoriteResult>("SM.TASK.UNPIN", parameters);
        }

        internal static Task<ResultBase> ReturnToExecutor(int id, string comment)
        {
            // The comment is sent together with the task ID to SM.TASK.CHANGEEXECUTOR.
            var parameters = new { ID = id, COMMENT = comment };

            return WebServiceHelper.Execute<ResultBase>("SM.TASK.CHANGEEXECUTOR", parameters);
        }

        internal static Task<SignTaskResult> TaskSignGet(long id)
        {
            // This takes a long id, while the other sign methods take an int. The returned
            // SignTaskResult has the same type that TaskSignSave accepts.
            var parameters = new { ID = id };

            return WebServiceHelper.Execute<SignTaskResult>("SM.TASK.SIGN.GET", parameters);
        }

        internal static Task<Dictionary<string, object>> TaskSignCheck(int id)
        {
            var parameters = new { ID = id };

            // The check result is not mapped to a model, so callers read the raw keys of the
            // dictionary.
            return WebServiceHelper.Execute<Dictionary<string, object>>("SM.TASK.SIGN.CHECK", parameters);
        }

        internal static Task<ResultBase> TaskSignSave(SignTaskResult info)
        {
            // The signing info is flattened through ToDictionary and sent under the INFO key.
            var parameters = new { INFO = info.ToDictionary() };

            return WebServiceHelper.Execute<ResultBase>("SM.TASK.SIGN.SAVE", parameters);
        }

        /// <summary>
        /// coExecutors is sent as USERID, resolutionText as NAME and addedId as INITIATOR. Unlike
        /// AddTask, PARENTTASKID is always sent, even when it is 0, and the comment flag goes under
        /// NEEDCOMMENT rather than NEEDCOMM.
        /// </summary>
        internal static Task<TaskResult> UpdateTask(string coExecutors, int id, string resolutionText, DateTime date, string resolutionDescription, bool needApprove, bool needComment, int parentTaskId, int priority, DateTime dateRemind, List<Participant> participants, string addedId)
        {
            var parameters = new Dictionary<string, object>
            {
                { "USERID", coExecutors },
                { "NAME", resolutionText },
                { "DATE", date },
                { "TEXT", resolutionDescription },
                { "NEEDAPPROV", needApprove },
                { "NEEDCOMMENT", needComment },
                { "PARENTTASKID", parentTaskId },
                { "PRIORITY", priority },
                { "DATEREMIND" , dateRemind },
                { "INITIATOR" , addedId }
            };
            // participants must not be null here, since Any is called on it directly.
            if (participants.Any())
            {
                var participantsCol = participants.Select(participant => participant.ToDictionary());
                parameters.Add("PARTICIPANTS", participantsCol);
            }
            // The task id goes at the top level beside PARAMETERS instead of inside the parameter
            // dictionary.
            return WebServiceHelper.Execute<TaskResult>("SM.UPDATETASK", new { ID = id, PARAMETERS = parameters });
        }
    }
}
