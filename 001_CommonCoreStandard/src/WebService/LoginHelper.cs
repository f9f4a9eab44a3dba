using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Properties;
using Xamarin.Forms;

namespace Common.CoreStandard.WebService
{
    /// <summary>
    /// Signs in and out. The session (ticket, login, name, id) goes to Settings; the credentials of the last sign-in are
    /// kept for this run, and in the account store when remembered or kept for offline sign-in.
    /// </summary>
    public static class LoginHelper
    {
        private static string _login;
        private static string _password;

        public static event EventHandler<EventArgs> LoginedAlternative;

        private static IUtility accounts => DependencyService.Get<IUtility>();

        /// <summary>
        /// Without a network, a stored account of the user signs in offline (no ticket) when the app allows offline work or
        /// keeps offline credentials. A successful sign-in sends "AuthenticationComplete"; the caller opens the main page.
        /// </summary>
        public static async Task<LoginInfo> Login(string user, string password, bool remember, string url = null)
        {
            url = url ?? Settings.Url;
            LoginInfo loginInfo;
            if (ApplicationBase.IsNetworkReachable)
            {
                loginInfo = await WebServiceHelper.Execute<LoginInfo>("AUTH.LOGIN",
                                new { LOGIN = user, PASSWORD = password, APPID = ApplicationBase.Current.AppId },
                                new ExecuteParameters { IsAnonymous = true, CustomUrl = url })
                            ?? new LoginInfo { FailReason = Resources.UnableConnectToServer };
            }
            else
            {
                var account = accounts.FindAccountForService(user, url);
                var canSignInOffline = Settings.SaveLocalOfflineUserCredentials || ApplicationBase.Current.AllowOffline;
                loginInfo = canSignInOffline && account != null && account.Password == password
                    ? new LoginInfo { Success = true, Login = account.Login, UserId = account.UserId, UserName = account.UserName }
                    : new LoginInfo { FailReason = Resources.NoNetworkConnection };
            }

            if (!loginInfo.Success)
                return loginInfo;

            _login = user;
            _password = password;
            Settings.RememberMe = remember;
            if (remember || Settings.SaveLocalOfflineUserCredentials)
                accounts.Save(new Account { Login = user, Password = password, ServerUrl = url, UserName = loginInfo.UserName, UserId = loginInfo.UserId });
            setSession(loginInfo, loginInfo.Login ?? user);
            // The apps' pages hear of it on the main thread, also after a sign-in again that a call made in the background.
            if (Device.IsInvokeRequired)
                await Device.InvokeOnMainThreadAsync(() => MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete"));
            else
                MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
            return loginInfo;
        }

        /// <summary>
        /// Signs in again with the credentials of this run, else with the remembered account of the current address; null
        /// when there is neither.
        /// </summary>
        public static Task<LoginInfo> TryLoginFromCurrentSessionOrSecureStorage()
        {
            if (_login != null)
                return Login(_login, _password, Settings.RememberMe);

            var account = Settings.RememberMe ? accounts.FindAccountForService(Settings.Url) : null;
            return account == null ? Task.FromResult<LoginInfo>(null) : Login(account.Login, account.Password, true);
        }

        /// <summary>
        /// Sends "UserLogout", ends the ticket on the server and forgets the session; the stored account is deleted unless
        /// it is kept for offline sign-in.
        /// </summary>
        public static void Logout()
        {
            MessagingCenter.Send(ApplicationBase.Current, "UserLogout");
            if (Settings.IsAutenticated)
                WebServiceHelper.ExecuteNonQuery("AUTH.LOGOUT", null);
            if (!Settings.SaveLocalOfflineUserCredentials)
                accounts.Delete(Settings.UserLogin, Settings.Url);

            _login = _password = null;
            Settings.RememberMe = false;
            Settings.Ticket = null;
            Settings.UserLogin = null;
            Settings.UserName = null;
            Settings.UserId = null;
        }

        /// <summary>
        /// Signs in with data of another kind (loginType is a LoginType) and raises LoginedAlternative on success. Sends no
        /// "AuthenticationComplete": the caller does.
        /// </summary>
        public static async Task LoginAlternative(string jsonAuthData, int loginType)
        {
            if (await TryLoginAlternative(jsonAuthData, loginType))
                LoginedAlternative?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Asks the user for the new password the server demands (tempPassMessage says why) and sets it with the ticket of
        /// the sign-in; false when the user cancels or the server refuses it.
        /// </summary>
        public static async Task<bool> CheckTempPass(string tempPassMessage, string ticket)
        {
            var prompt = await UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                Message = tempPassMessage,
                InputType = InputType.Password,
                OkText = Resources.Ok,
                CancelText = Resources.Cancel
            });
            if (!prompt.Ok || string.IsNullOrEmpty(prompt.Text))
                return false;

            var result = await WebServiceHelper.Execute<RequestResult>("AUTH.SETTEMPPASSWORD", new { TICKET = ticket, PASSWORD = prompt.Text },
                new ExecuteParameters { IsAnonymous = true });
            if (result == null || !result.Success)
            {
                ApplicationBase.Current.ShowToast(result?.ErrorMessage ?? Resources.UnableConnectToServer);
                return false;
            }
            return true;
        }

        internal static async Task<bool> TryLoginAlternative(string jsonAuthData, int loginType)
        {
            var loginInfo = await WebServiceHelper.Execute<LoginInfo>("AUTH.LOGINALTERNATIVE", new { TYPE = loginType, DATA = jsonAuthData },
                new ExecuteParameters { IsAnonymous = true });
            if (loginInfo == null || !loginInfo.Success)
            {
                ApplicationBase.Current.ShowToast(loginInfo?.FailReason ?? Resources.UnableConnectToServer);
                return false;
            }

            // No password to sign in again with, so nothing is remembered.
            _login = _password = null;
            Settings.RememberMe = false;
            setSession(loginInfo, loginInfo.Login);
            return true;
        }

        private static void setSession(LoginInfo loginInfo, string login)
        {
            Settings.Ticket = loginInfo.Ticket;
            Settings.UserLogin = login?.ToUpper();
            Settings.UserId = loginInfo.UserId;
            Settings.UserName = loginInfo.UserName;
        }
    }
}
