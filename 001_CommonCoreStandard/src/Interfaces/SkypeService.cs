/*
 * Asks the user whether to call or message a Skype login and hands the choice to the platform
 * ISkypeProvider.
 */
using Common.CoreStandard.Properties;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace Common.CoreStandard.Interfaces
{
    public static class SkypeService
    {
        //----------------------------------------------------------------------------------------------------
        public static async void CallSkype(string skypeLogin)
        {
            var res = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Skype", Resources.Cancel, null, null, Resources.Call, Resources.Message);
           
            if (res == Resources.Cancel)
            {
                return;
            }

            // Any answer other than Cancel or Call opens a chat.
            await DependencyService.Get<ISkypeProvider>().Open(skypeLogin, res == Resources.Call ? SkypeAction.Phone : SkypeAction.Chat);
        }
        //----------------------------------------------------------------------------------------------------
    }
}
