/*
 * Fetches, uploads and deletes attachments through the web service, choosing between two families
 * of procedures by the server version in Settings.Properties.ItVersion. When that version is empty
 * or older than 2019.08 as compared by VersionHelper, each operation casts the ISourceKey to a
 * task, document or case key and calls the matching per-kind procedure. Otherwise it calls a
 * single generic procedure that identifies the attachment by id, or identifies the owner by the
 * key's dictionary form. On the older path, a key of any other kind produces a default result
 * object without sending a request. The remaining methods pass straight through to the service.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using SmartManager.Interfaces;

using Common.CoreStandard;
using Common.CoreStandard.Helpers;

using SmartManager.Model;
using SmartManager.Model.Result;


namespace SmartManager.Repository
{
    public class AttachmentRepository
    {
        public static async Task<GetAttachmentResult> GetAttachmentFile(ISourceKey key, long id, int ndor)
        {
            // This default is returned unchanged when the older path meets a key that is none of
            // the three kinds.
            var result = new GetAttachmentResult();

            var versionString = Settings.Properties.ItVersion;
            // An empty version counts as old, so the per-kind procedures are used until a version
            // is known.
            if (string.IsNullOrEmpty(versionString) || VersionHelper.StringToCompactedVersion(versionString) < VersionHelper.StringToCompactedVersion("2019.08"))
            {
                // On this path the attachment is addressed by owner key plus ndor; the id argument
                // is not sent, and result.Id is not set.
                var taskKey = key as Model.TaskKey.TaskKey;
                if (taskKey != null)
                {
                    result = await WebServiceHelper.Execute<GetAttachmentResult>("DESKTOP.TASK.GETATTACHMENT", new { id = taskKey.Id, ndor });
                }
                else
                {
                    var documentKey = key as Model.TaskKey.DocumentKey;
                    if (documentKey != null)
                    {
                        result = await WebServiceHelper.Execute<GetAttachmentResult>("WFA1ORIG", new { arso = documentKey.Arso, keyValue = documentKey.KeyValue, ndor});              
                    }
                    else
                    {
                        var caseKey = key as Model.TaskKey.CaseKey;
                        if (caseKey != null)
                        {
                            result = await WebServiceHelper.Execute<GetAttachmentResult>("DESKTOP.CASE.GETATTACHMENT", new { id = caseKey.Id, ndor});
                        }
                    }
                }           
                return result;
            }
             
            // The newer procedure needs only the attachment id. needFile asks for the file
            // contents in the reply.
            result = await WebServiceHelper.Execute<GetAttachmentResult>("GETATTACHMENTEX", new { id, needFile = true });
            if (result != null)
            {
                // The id is copied onto the reply so callers get it back; a null reply is returned
                // as null.
                result.Id = id;
            }
            return result;
        }


        public static async Task<AddAttachmentResult> AddAttachment(ISourceKey key, string fileName, string tempName)
        {
            var result = new AddAttachmentResult();

            var versionString = Settings.Properties.ItVersion;
            if (string.IsNullOrEmpty(versionString) || VersionHelper.StringToCompactedVersion(versionString) < VersionHelper.StringToCompactedVersion("2019.08"))
            {
                var message = string.Empty;
                var taskKey = key as Model.TaskKey.TaskKey;
                if (taskKey != null)
                {
                    // The untyped Execute overload returns the reply as a string, which is read
                    // below as a boolean.
                    message = await WebServiceHelper.Execute("DESKTOP.TASK.ADDATTACHMENT", new { id = taskKey.Id, fileName, fileTempName = tempName });
                }
                else
                {
                    var documentKey = key as Model.TaskKey.DocumentKey;
                    if (documentKey != null)
                    {
                        message = await WebServiceHelper.Execute("DESKTOP.DOCUMENT.ADDATTACHMENT", new { arso = documentKey.Arso, keyValue = documentKey.KeyValue, fileName, fileTempName = tempName });
                    }
                    else
                    {
                        var caseKey = key as Model.TaskKey.CaseKey;
                        if (caseKey != null)
                        {
                            message = await WebServiceHelper.Execute("DESKTOP.CASE.ADDATTACHMENT", new { id = caseKey.Id, fileName, fileTempName = tempName });
                        }
                    }
                }
                // An empty reply leaves Success at its default. Any other text must read as true
                // or false, or Convert.ToBoolean throws FormatException.
                if (!string.IsNullOrEmpty(message))
                {
                    result.Success = System.Convert.ToBoolean(message);
                }
                return result;
            }

            // The newer procedure receives one object: OBJECT holds the owner key's fields, and
            // PARAMETERS holds the file name and the temporary name, sent as FILEPATH.
            var keyDictionary = key.ToDictionary();
            var parametersDictionary = new Dictionary<string, object>
            {
                {"FILENAME", fileName},
                {"FILEPATH", tempName}
            };
            var requestDictionary = new Dictionary<string, object>
            {
                {"OBJECT", keyDictionary},
                {"PARAMETERS", parametersDictionary}
            };

            result = await WebServiceHelper.Execute<AddAttachmentResult>("SM.ADDATTACHMENT", requestDictionary);
            return result;
        }

        public static async Task<DeleteAttachmentResult> DeleteAttachment(ISourceKey key, int ndor, long id)
        {
            var result = new DeleteAttachmentResult();

            var versionString = Settings.Properties.ItVersion;
            // The version check applies only to positive ids. An id of zero or below skips it and
            // goes straight to DELETEATTACHMENTEX, whatever the server version.
            if (id > 0)
            {
                if (string.IsNullOrEmpty(versionString) || VersionHelper.StringToCompactedVersion(versionString) < VersionHelper.StringToCompactedVersion("2019.08"))
                {
                    var message = string.Empty;
                    var taskKey = key as Model.TaskKey.TaskKey;
                    if (taskKey != null)
                    {
                        // The older procedures address the attachment by owner key and ndor, as
                        // the fetch path does.
                        message = await WebServiceHelper.Execute("DESKTOP.TASK.DELETEATTACH", new { id = taskKey.Id, ndor });
                    }
                    else
                    {
                        var documentKey = key as Model.TaskKey.DocumentKey;
                        if (documentKey != null)
                        {
                            message = await WebServiceHelper.Execute("DESKTOP.DOCUMENT.DELETEATTACH", new { arso = documentKey.Arso, keyValue = documentKey.KeyValue, ndor });
                        }
                        else
                        {
                            var caseKey = key as Model.TaskKey.CaseKey;
                            if (caseKey != null)
                            {
                                message = await WebServiceHelper.Execute("DESKTOP.CASE.DELETEATTACH", new { id = caseKey.Id, ndor });
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(message))
                    {
                        result.Success = System.Convert.ToBoolean(message);
                    }
                    return result;
                }
            }

            result = await WebServiceHelper.Execute<DeleteAttachmentResult>("DELETEATTACHMENTEX", new { id });
            return result;
        }

        public static Task<string> RemoveAttachment(long id)
        {
            // Deletes by id alone, with no version check, and returns the raw reply text.
            return WebServiceHelper.Execute("DELETEATTACHMENTBYID", new { id });
        }


        public static Task<string> GetAdditionalInfoFile(string arso, string keyValue, string kidCopy)
        {
            return WebServiceHelper.Execute("DESKTOP.DOCUMENT.GETDETAILFILE", new { arso, keyValue, kidCopy });
        }

        public static Task<List<AttachmentType>> GetAttachmentTypes(GetAttachmentsTypesParam getAttachmentsTypesParam)
        {
            return WebServiceHelper.Execute<List<AttachmentType>>("SM.GETATTACHMENTTYPES", getAttachmentsTypesParam);
        }
    }
}
