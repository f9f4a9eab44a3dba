/*
 * Drives sign-in with a temporary password sent by SMS or e-mail. IsSms switches the screen texts
 * and keyboard between phone mode and e-mail mode; the Send command requests a password, and the
 * SignIn command checks the one the user typed. SendTempPass must succeed before CheckTempPass,
 * because it stores the ticket, login, name and user id that the check sends and then saves to
 * settings. Both methods report results through toasts or the Message property.
 */
using Common.CoreStandard.Helpers;
using Xamarin.Forms;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Верификация по временному паролю
    /// </summary>
    public class AltLoginViewModel : BaseViewModel
    {
        #region Переменные

        private string _id = string.Empty;
        private string _idPlaceholder = string.Empty;
        private string _message = string.Empty;
        private string _password = string.Empty;
        private string _passwordPlaceholder = string.Empty;

        public AltLoginViewModel()
        {
        }

        /// <summary>
        /// Filled by a successful SendTempPass and kept until the next success; a failed request
        /// leaves earlier values in place.
        /// </summary>
        private string _ticket;
        private string _login;
        private string _userId;
        private string _name;
        private Command _send;
        private Command _signIn;
        private bool _isSms;
        private Keyboard _idKeyboard;
        private string _sendText;
        private bool _isSent;

        #endregion

        #region Комманды

        /// <summary>
        /// Нажатие кнопки "Отправить пароль"
        /// </summary>
        public Command Send
        {
            get
            {
                // Created on first access and then cached, so bindings always get the same
                // instance.
                return _send ?? (_send = new Command(() =>
                {
                    SendTempPass();
                }));
            }
        }

        /// <summary>
        /// Вход в систему
        /// </summary>
        public Command SignIn
        {
            get
            {
                return _signIn ?? (_signIn = new Command(() =>
                {
                    CheckTempPass();
                }));
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Вход по СМС
        /// </summary>
        public bool IsSms
        {
            get { return _isSms; }
            set
            {
                SetPropertyChanged(ref _isSms, value);
                // The placeholders, keyboard and button text stay at their initial values until
                // IsSms is first assigned, since only this setter fills them.
                if (IsSms)
                {
                    IdPlaceholder = Properties.Resources.PhoneNumber;
                    IdKeyboard = Keyboard.Telephone;
                    SendText = string.Format("{0} {1}", Properties.Resources.GetPassBy, Properties.Resources.LoginSms);
                    Title = string.Format("{0} {1}", Properties.Resources.SignInBy, Properties.Resources.LoginSms);
                    PasswordPlaceholder = string.Format("{0} {1}", Properties.Resources.PasswordFrom, Properties.Resources.LoginSms);
                }
                else
                {
                    IdPlaceholder = Properties.Resources.Email;
                    IdKeyboard = Keyboard.Email;
                    var loginEmail = Properties.Resources.LoginEmail;
                    SendText = Properties.Resources.PasswordToEmail;
                    Title = Properties.Resources.LoginToEmail;
                    // Reads the e-mail label once; unlike the SMS branch, SendText and Title here
                    // come from dedicated resources rather than being composed.
                    PasswordPlaceholder = string.Format("{0} {1}", Properties.Resources.PasswordFrom, loginEmail);
                }
            }
        }

        /// <summary>
        /// UserId
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { SetPropertyChanged(ref _id, value); }
        }

        /// <summary>
        /// IdPlaceholder
        /// </summary>
        public string IdPlaceholder
        {
            get { return _idPlaceholder; }
            set { SetPropertyChanged(ref _idPlaceholder, value); }
        }

        /// <summary>
        /// IdKeyboard
        /// </summary>
        public Keyboard IdKeyboard
        {
            get { return _idKeyboard; }
            set { SetPropertyChanged(ref _idKeyboard, value); }
        }

        /// <summary>
        /// Отправить
        /// </summary>
        public string SendText
        {
            get { return _sendText; }
            set { SetPropertyChanged(ref _sendText, value); }
        }

        /// <summary>
        /// Цвет кнопок
        /// </summary>
        public Color ButtonColor => ApplicationBase.Current.MainAppColor;

        /// <summary>
        /// Пароль отправлен
        /// </summary>
        public bool IsSent
        {
            get { return _isSent; }
            set { SetPropertyChanged(ref _isSent, value); }
        }

        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { SetPropertyChanged(ref _message, value); }
        }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { SetPropertyChanged(ref _password, value); }
        }

        /// <summary>
        /// Плейсхолдер для пароля
        /// </summary>
        public string PasswordPlaceholder
        {
            get { return _passwordPlaceholder; }
            set { SetPropertyChanged(ref _passwordPlaceholder, value); }
        }

        #endregion

        #region Публичные методы

        /// <summary>
        /// Запрос временного пароля для входа
        /// </summary>
        public async void SendTempPass()
        {
          // Strips phone formatting characters only for the checks below, e.g. "+1 (23) 4-5"
          // becomes "12345"; the request still sends Id unchanged.
          var data = Tools.Text.RemoveSymbol(Id, new char[] { '+', '-', ' ', '(', ')' });
          if (string.IsNullOrEmpty(data))
          {
            ApplicationBase.Current.ShowToast(IsSms ? Properties.Resources.EnterYourPhone : Properties.Resources.EnterYourMail);
            return;
          }

          // E-mail format is checked only in e-mail mode; SMS mode accepts any non-empty stripped
          // value.
          if (!IsSms && !Tools.Text.IsValidEmail(data))
          {
            ApplicationBase.Current.ShowToast(Properties.Resources.WrongEmail);
            return;
          }

          // The second argument picks the channel: 0 for SMS, 1 for e-mail.
          var result =
            await Repository.AltLoginRepository.LoginAlternative(Id, IsSms ? 0 : 1)
                            .ExecuteWithLoading(Properties.Resources.PasswordSending);
          // A null result ends the method with no toast and no state change.
          if (result == null)
          {
            return; 
          }

          // SUCCESS and MESSAGE are read on every non-null result; TICKET, LOGIN and USERNAME are
          // read only on success.
          bool isSuccess = (bool)result["SUCCESS"];
          if (isSuccess)
          {
            _ticket = (string)result["TICKET"];
            _login = (string)result["LOGIN"];
            _name = (string)result["USERNAME"];
            // USERID is optional; when it is absent, _userId keeps its previous value.
            if (result.ContainsKey("USERID"))
            {
              _userId = (string)result["USERID"];
            }
            SendText = Properties.Resources.SendAgainQuestion;
          }

          // Message and IsSent are updated on failure too, so the view reflects the latest
          // attempt.
          Message = (string)result["MESSAGE"];
          IsSent = isSuccess;
        }

        /// <summary>
        /// Проверка временного пароля
        /// </summary>
        public async void CheckTempPass()
        {
          // Uses the ticket from the last successful SendTempPass; before one exists, _ticket is
          // null.
          var checkResult =
            await Repository.AltLoginRepository.CheckTempPasswordAlt(Password, _ticket)
                            .ExecuteWithLoading(Properties.Resources.PasswordVerification);
          if (checkResult == null)
          {
            ApplicationBase.Current.ShowToast(Properties.Resources.VerificationError);
            return;
          }

          var isSuccess = (bool)checkResult["SUCCESS"];

          // A further temporary-password step is needed only when the server flags it and the
          // check itself succeeded.
          var isTempPass = checkResult.ContainsKey("TEMPPASSWORDREQUIRED") &&
                           (bool)checkResult["TEMPPASSWORDREQUIRED"] &&
                           isSuccess;

          var tempPassMessage = checkResult.ContainsKey("TEMPPASSWORDMESSAGE") ? (string)checkResult["TEMPPASSWORDMESSAGE"] : string.Empty;
          if (isTempPass)
          {
            // A false answer from this extra step cancels the sign-in even though the password
            // check passed.
            var isChecked = await WebService.LoginHelper.CheckTempPass(tempPassMessage, _ticket);
            // Завершаем вход если нужно установить новый временный пароль
            if (!isChecked)
            {
              isSuccess = false;
            }
          }
          if (isSuccess)
          {
            // Persists the session only on success; the login is stored upper-cased, and the
            // message, sent with the application as sender, tells subscribers that authentication
            // finished.
            Helpers.Settings.Ticket = _ticket;
            Helpers.Settings.UserLogin = _login.ToUpper();
            Helpers.Settings.UserId = _userId;
            Helpers.Settings.UserName = _name;
            MessagingCenter.Send(ApplicationBase.Current, "AuthenticatedByTempPass");
          }

          // The server message is shown whether or not sign-in succeeded, but an empty one is
          // skipped.
          var errorMessage = (string)checkResult["MESSAGE"];
          if (!string.IsNullOrEmpty(errorMessage))
          {
            ApplicationBase.Current.ShowToast(errorMessage);
          }
        }

        #endregion

    }
}
