// Stand-in for PlayFab, a sign-in and player-data service that cannot be reached here: it signs
// in any non-empty user name and password, keeps each user's data in memory, where a signed-in
// user may read another's by id, and answers on the next frame, as the service's callbacks arrive
// later.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabSettings { public static string TitleId = ""; }

    public class PlayFabError
    {
        public string ErrorMessage;
        public string GenerateErrorReport() => "PlayFab error: " + ErrorMessage;
        public override string ToString() => GenerateErrorReport();
    }

    public static class PlayFabClientAPI
    {
        static readonly Dictionary<string, Dictionary<string, string>> data = new();
        static string user;

        static void Answer<T>(T result, string error, Action<T> ok, Action<PlayFabError> fail) =>
            Host.Later(() => { if (error == null) ok(result); else fail?.Invoke(new PlayFabError { ErrorMessage = error }); });

        static string IdOf(string name) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(name)))[..16];

        static void SignIn(string name, Action<LoginResult> ok, Action<PlayFabError> fail)
        {
            user = name;
            // An unknown name gets an account on its first sign-in. The service's LoginWithPlayFab
            // does not do this; it only signs in accounts that were registered first.
            var created = data.TryAdd(name, new Dictionary<string, string>());
            Answer(new LoginResult { PlayFabId = IdOf(name), NewlyCreated = created }, null, ok, fail);
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> ok, Action<PlayFabError> fail)
        {
            if (string.IsNullOrEmpty(request.Username) || string.IsNullOrEmpty(request.Password))
                Answer<LoginResult>(null, "Invalid username or password", ok, fail);
            else SignIn(request.Username, ok, fail);
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> ok, Action<PlayFabError> fail)
        {
            // The request type here has no AccessToken member, so token is always null and every
            // call is answered with the error. The service signs in a valid Google account.
            var token = (string)JObject.FromObject(request)["AccessToken"];
            if (string.IsNullOrEmpty(token)) Answer<LoginResult>(null, "Invalid Google token", ok, fail);
            else SignIn("google:" + token, ok, fail);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> ok, Action<PlayFabError> fail,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Answer(new GetAccountInfoResult { AccountInfo = new UserAccountInfo { PlayFabId = user == null ? null : IdOf(user), Username = user } },
                user == null ? "Not signed in" : null, ok, fail);

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> ok, Action<PlayFabError> fail)
        {
            var result = new GetUserDataResult { Request = request };
            var who = request.PlayFabId == null ? user : data.Keys.FirstOrDefault(n => IdOf(n) == request.PlayFabId);
            if (who != null)
                foreach (var (k, v) in data[who]) result.Data[k] = new UserDataRecord { Value = v };
            Answer(result, user == null ? "Not signed in" : who == null ? "No account " + request.PlayFabId : null, ok, fail);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> ok, Action<PlayFabError> fail)
        {
            if (user != null)
                foreach (var (k, v) in request.Data) data[user][k] = v;
            Answer(new UpdateUserDataResult(), user == null ? "Not signed in" : null, ok, fail);
        }
    }
}

namespace PlayFab.ClientModels
{
    public class PlayFabAuthenticationContext { public string PlayFabId; }
    public class PlayFabRequestCommon { public PlayFabAuthenticationContext AuthenticationContext; }
    public class LoginWithPlayFabRequest : PlayFabRequestCommon { public string Username, Password; }
    public class LoginWithGoogleAccountRequest : PlayFabRequestCommon { public bool? CreateAccount; public string TitleId; }
    public class LoginResult { public string PlayFabId; public bool NewlyCreated; }
    public class GetAccountInfoRequest : PlayFabRequestCommon { }
    public class UserAccountInfo { public string PlayFabId, Username; }
    public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
    public class GetUserDataRequest : PlayFabRequestCommon { public string PlayFabId; }
    public class UserDataRecord { public string Value; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data = new(); public PlayFabRequestCommon Request; }
    public class UpdateUserDataRequest : PlayFabRequestCommon { public Dictionary<string, string> Data; }
    public class UpdateUserDataResult { }
}

namespace PlayFab.MultiplayerAgent.Model
{
    /// <summary>The game server agent: ReadyForPlayers raises OnServerActiveCallback, as an allocation would.</summary>
    public static class PlayFabMultiplayerAgentAPI
    {
        public static event Action OnServerActiveCallback;
        public static void ReadyForPlayers() => OnServerActiveCallback?.Invoke();
    }
}
