/*
 * Uploads a file and sets the current channel's avatar. SendFile returns the string produced by
 * WebServiceHelper.SendFile, and SetAvatar sends a file name together with the current channel
 * code.
 */
using System;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Belralio.Model;

namespace Belralio.Repository
{
    public static class ProfileRepository
    {
        public static async Task<string> SendFile(string filePath)
        {
            return await WebServiceHelper.SendFile(filePath);
        }

        /// <summary>
        /// Reads Settings.CurrentChannel when called; if it is null, reading Code throws before any
        /// request is made.
        /// </summary>
        public static Task<SetAvatarRequestResult> SetAvatar(string fileName)
        {
            return WebServiceHelper.Execute<SetAvatarRequestResult>("EVENTS.CHANNEL.SETAVATAR",
                new
                {
                    FILENAME = fileName, CHANNELCODE = (Settings.CurrentChannel.Code?.ToUpper())
                });
        }
    }
}
