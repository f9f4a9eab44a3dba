/*
 * Adds a text comment to a task, document or case and chooses between two server protocols using
 * Settings.Properties.ItVersion. Below 2019.06, or when no version is known, it calls a per-type
 * DESKTOP method with flat parameters and interprets the raw string reply. From 2019.06 it sends
 * one SM.ADDCOMMENT request that wraps the key's own dictionary together with the text parameters.
 */
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Newtonsoft.Json;
using SmartManager.Interfaces;
using SmartManager.Model.Result;
using SmartManager.Model.TaskKey;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartManager.Repository
{
    public class CommentRepository
    {
        public static async Task<AddCommentResult> AddComment(ISourceKey key, string text)
        {
            AddCommentResult result = new AddCommentResult();

            Dictionary<string, object> param = new Dictionary<string, object> {
                    { "TEXT", text }
                };

            if (string.IsNullOrEmpty(Settings.Properties.ItVersion) ||
                VersionHelper.StringToCompactedVersion(Settings.Properties.ItVersion) < VersionHelper.StringToCompactedVersion("2019.06"))
            {
                string data = string.Empty;
                // Pattern matching picks the key type. If the key is none of these three, no
                // request is made, data stays empty, and the branch below sets Success to true.
                if (key is TaskKey t)
                {
                    param.Add("ID", t.Id);
                    data = await WebServiceHelper.Execute("DESKTOP.TASK.ADDCOMMENT", param);

                }
                else if (key is DocumentKey d)
                {
                    param.Add("ARSO", d.Arso);
                    param.Add("KEYVALUE", d.KeyValue);
                    param.Add("KIDCOPY", d.KidCopy);
                    data = await WebServiceHelper.Execute("DESKTOP.DOCUMENT.ADDCOMMENT", param);
                }
                else if (key is CaseKey c)
                {
                    param.Add("ID", c.Id);
                    data = await WebServiceHelper.Execute("DESKTOP.CASE.ADDCOMMENT", param);
                }

                if (data != null)
                {
                    // A reply containing SUCCESS is deserialized as JSON into AddCommentResult.
                    // Any other non-empty reply must be a boolean string such as "true", or
                    // Convert.ToBoolean throws.
                    if (data.Contains("SUCCESS"))
                    {
                        result = JsonConvert.DeserializeObject<AddCommentResult>(data); 
                    }
                    else
                    {
                        result.Success = string.IsNullOrEmpty(data) || System.Convert.ToBoolean(data);
                    }
                }
            }
            else
            {
                // The key supplies its own identifying fields, so this path needs no per-type
                // branching.
                Dictionary<string, object> keyValues = key.ToDictionary();

                var req = new Dictionary<string, object> {
                    { "OBJECT", keyValues },
                    { "PARAMETERS", param }
                };
                  
                result = await WebServiceHelper.Execute<AddCommentResult>("SM.ADDCOMMENT", req);
            }

            return result;
        }
    }
}
