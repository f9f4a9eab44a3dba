// Stand-in for Plugin.Messaging: the phone's dialer, SMS and mail apps, each a line on the console.
using System;

namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number);
    }

    public interface ISmsTask
    {
        bool CanSendSms { get; }
        void SendSms(string recipient);
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(string to);
    }

    public class CrossMessaging : IPhoneCallTask, ISmsTask, IEmailTask
    {
        public static CrossMessaging Current { get; } = new CrossMessaging();

        public IPhoneCallTask PhoneDialer => this;
        public ISmsTask SmsMessenger => this;
        public IEmailTask EmailMessenger => this;

        /// <summary>
        /// All three Can checks are always true here, whereas Plugin.Messaging reports whether the
        /// device can actually dial, text or mail.
        /// </summary>
        bool IPhoneCallTask.CanMakePhoneCall => true;
        bool ISmsTask.CanSendSms => true;
        bool IEmailTask.CanSendEmail => true;

        void IPhoneCallTask.MakePhoneCall(string number) => Console.Out.WriteLine("[call] " + number);
        void ISmsTask.SendSms(string recipient) => Console.Out.WriteLine("[sms] " + recipient);
        void IEmailTask.SendEmail(string to) => Console.Out.WriteLine("[email] " + to);
    }
}
