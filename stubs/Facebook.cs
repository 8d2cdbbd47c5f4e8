// Stand-in for the Facebook SDK (Facebook.Unity): a sign-in stand-in, not a rebuild. Init calls
// back initialised, GetAppLink answers with no link, login answers a token for one local user
// unless a test has set LoginCancelled, the graph API (friend list) answers empty and AppInvite
// answers cancelled unless a test has set InviteSent. Every call answers at once, before it
// returns.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}
	public interface IAppLinkResult : IResult
	{
		string Url { get; }
		string TargetUrl { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppInviteResult : IResult { }

	/// <summary>One answer type for every call.</summary>
	public class Result : IAppLinkResult, ILoginResult, IGraphResult, IAppInviteResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; } = "";
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string Url { get; set; } = "";
		public string TargetUrl { get; set; } = "";
	}

	public class AccessToken
	{
		/// <summary>Null until a login; then the one local user's token.</summary>
		public static AccessToken CurrentAccessToken { get; private set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		internal static void LogIn()
		{
			CurrentAccessToken = new AccessToken { UserId = "10000000001", TokenString = "stand-in-token-10000000001" };
		}
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			callback(new Result());
		}

		/// <summary>The user's answer to the sign-in dialog: signed in unless a test cancels it.</summary>
		public static bool LoginCancelled;

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (!LoginCancelled) AccessToken.LogIn();
			callback(new Result { Cancelled = LoginCancelled });
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			callback(new Result { ResultDictionary = new Dictionary<string, object> { { "data", new List<object>() } } });
		}

		public static class Mobile
		{
			/// <summary>The user's answer to the invite dialog: cancelled unless a test sends it.</summary>
			public static bool InviteSent;

			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
			{
				callback(new Result { Cancelled = !InviteSent });
			}
		}
	}
}
