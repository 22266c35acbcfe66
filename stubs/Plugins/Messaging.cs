// Stand-in for Plugin.Messaging (not served here): SendSms raises SmsTask.Sent for the phone.
using System;

namespace Plugin.Messaging
{
    public interface ISmsTask
    {
        bool CanSendSms { get; }
        void SendSms(string recipient, string message);
    }

    public interface IMessaging
    {
        ISmsTask SmsMessenger { get; }
    }

    public class SmsTask : ISmsTask
    {
        public event Action<string, string> Sent;
        public bool CanSendSms => true;
        public void SendSms(string recipient, string message) => Sent?.Invoke(recipient, message);
    }

    public class MessagingImplementation : IMessaging
    {
        public ISmsTask SmsMessenger { get; } = new SmsTask();
    }

    public static class CrossMessaging
    {
        /// <summary>Settable so that a fresh phone can start from a fresh state.</summary>
        public static IMessaging Current { get; set; } = new MessagingImplementation();
    }
}
