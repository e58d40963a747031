// Stand-in for the Firebase SDK for Unity (Firebase, Firebase.Messaging): the push service. There is
// no push server here; each handler added to TokenReceived gets a device token made for this run,
// and the host delivers messages with FirebaseMessaging.Deliver.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public class FirebaseNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class FirebaseMessage
    {
        public string From { get; set; }
        public FirebaseNotification Notification { get; set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; set; }
    }

    public static class FirebaseMessaging
    {
        /// <summary>
        /// The device token of this run.
        /// </summary>
        public static readonly string Token = "device-" + Guid.NewGuid().ToString("N");

        static event EventHandler<MessageReceivedEventArgs> messageReceived;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { value(null, new TokenReceivedEventArgs { Token = Token }); }
            remove { }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add { messageReceived += value; }
            remove { messageReceived -= value; }
        }

        /// <summary>
        /// Raises MessageReceived with a message from the push server (the host's push command).
        /// </summary>
        public static void Deliver(string title, string body)
        {
            messageReceived?.Invoke(null, new MessageReceivedEventArgs
            {
                Message = new FirebaseMessage { From = "push", Notification = new FirebaseNotification { Title = title, Body = body } }
            });
        }
    }
}
