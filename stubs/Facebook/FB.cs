// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the sign-in service. There is no
// Facebook here; the signed-in account is a host setting (FB.Account), and with none a login
// comes back cancelled.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult { }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    class Result : ILoginResult, IGraphResult
    {
        public IDictionary<string, object> ResultDictionary { get; set; }
    }

    public static class FB
    {
        /// <summary>
        /// The account this device signs in with (id, first_name, last_name, email), set by the
        /// host; null means none.
        /// </summary>
        public static Dictionary<string, object> Account;

        public static bool IsLoggedIn { get; private set; }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            IsLoggedIn = Account != null;
            System.Console.WriteLine("FB login (" + string.Join(", ", permissions) + "): " + (IsLoggedIn ? Account["id"] : "cancelled"));
            callback(new Result());
        }

        /// <summary>
        /// Answers "/me?fields=a,b" with the id and the fields asked for of the signed-in account.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
        {
            int fields = query.IndexOf("fields=");
            string[] asked = fields < 0 ? new string[0] : query.Substring(fields + 7).Split(',');
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (IsLoggedIn)
            {
                foreach (var entry in Account.Where(e => e.Key == "id" || asked.Contains(e.Key)))
                {
                    result[entry.Key] = entry.Value;
                }
            }
            callback(new Result { ResultDictionary = result });
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
        }
    }
}
