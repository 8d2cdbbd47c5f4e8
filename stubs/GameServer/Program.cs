// Stand-in for the game's server, not a rebuild of it: answers the JSON-RPC methods the client
// (src/GameServer.cs, GameServerRequest.cs) sends, with the keys it reads; all kept in memory.
// Usage: GameServer [port] (default 8080); prints "listening on ..." once ready.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

class Profile {
	public string Id, Token, FriendCode, Name = "", Email = "", Password = "", FacebookId = "", GoogleId = "", PushToken = "";
	public int Score, SocialScore;
	public JsonObject Save;
	public List<Profile> Friends = new List<Profile>();
	public List<JsonObject> Rewards = new List<JsonObject>(), Notifications = new List<JsonObject>();
}

// An error answered as success 0 with error {code, message} (codes as GameServerRequest.EErrorCode).
class ServerError : Exception {
	public int Code;
	public ServerError(int _Code, string _Message) : base(_Message) { Code = _Code; }
}

static class Program {
	static readonly Dictionary<string, Profile> Profiles = new Dictionary<string, Profile>();
	static readonly HashSet<string> Open = new HashSet<string> { "createProfile", "auth", "fbAuth", "googleAuth", "getAppConfig", "timeSync" };
	static readonly Random Rnd = new Random();
	static int s_NextId = 0;

	static void Main(string[] args) {
		int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
		while (true) {
			HttpListenerContext ctx = listener.GetContext();
			JsonObject result = new JsonObject();
			JsonNode id = null;
			string method = null;
			try {
				JsonObject req = JsonNode.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd()) as JsonObject;
				if (req == null) throw new ServerError(404, "Invalid request");
				id = req["id"]?.DeepClone();
				method = Str(req, "method");
				JsonNode custom = req["custom"];
				Profile me;
				if (!(Profiles.TryGetValue(Str(custom, "id") ?? "", out me) && me.Token == Str(custom, "token"))) me = null;
				if (me == null && !Open.Contains(method ?? "")) throw new ServerError(1, "Client not authenticated");
				result["success"] = 1;
				result["data"] = Handle(method, req["params"] as JsonObject ?? new JsonObject(), me);
			} catch (Exception e) {
				ServerError err = e as ServerError ?? new ServerError(404, e.Message);
				result["success"] = 0;
				result["error"] = new JsonObject { ["code"] = err.Code, ["message"] = err.Message };
			}
			Console.WriteLine(method + " -> " + (result["success"].GetValue<int>() == 1 ? "ok" : "error " + result["error"]["code"]));
			byte[] body = Encoding.UTF8.GetBytes(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result }.ToJsonString());
			try {
				ctx.Response.ContentType = "application/json";
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			} catch (Exception e) {
				Console.WriteLine("reply failed: " + e.Message);
			}
		}
	}

	static JsonNode Handle(string _Method, JsonObject _P, Profile _Me) {
		Profile other;
		switch (_Method) {
		case "createProfile":
			return Auth(NewProfile(Str(_P, "name")));
		case "auth":
			other = Profiles.Values.FirstOrDefault(p => p.Email != "" && p.Email == Str(_P, "email"));
			if (other == null) throw new ServerError(8, "No profile for this email");
			if (other.Password != Str(_P, "password")) throw new ServerError(1, "Wrong password");
			return Auth(other);
		case "fbAuth":
			// The sign-in token stands for the identity: the same token finds the same profile.
			return Auth(Profiles.Values.FirstOrDefault(p => p.FacebookId == Str(_P, "token")) ?? NewProfile("", _FacebookId: Str(_P, "token")));
		case "googleAuth":
			return Auth(Profiles.Values.FirstOrDefault(p => p.GoogleId == Str(_P, "token")) ?? NewProfile("", _GoogleId: Str(_P, "token")));
		case "setProfileDetails":
			_Me.Name = Str(_P, "name") ?? _Me.Name;
			return Auth(_Me);
		case "secureProfile":
			Unbound(p => p.Email == Str(_P, "email"), _Me);
			_Me.Email = Str(_P, "email");
			_Me.Password = Str(_P, "password");
			return Auth(_Me);
		case "secureProfileByFb":
			Unbound(p => p.FacebookId == Str(_P, "token"), _Me);
			_Me.FacebookId = Str(_P, "token");
			return Auth(_Me);
		case "secureProfileByGoogle":
			Unbound(p => p.GoogleId == Str(_P, "token"), _Me);
			_Me.GoogleId = Str(_P, "token");
			return Auth(_Me);
		case "processFBAppRequest":
			return new JsonObject { ["reqid"] = Str(_P, "reqid") };
		case "setPushToken":
			_Me.PushToken = Str(_P, "token");
			return new JsonObject { ["token"] = _Me.PushToken };
		case "saveGame":
			int counter = _Me.Save == null ? 1 : Int(_Me.Save["saveCounter"]) + 1;
			_Me.Save = new JsonObject { ["rawData"] = Str(_P, "rawData"), ["hash"] = Str(_P, "hash"), ["saveCounter"] = counter, ["meta"] = _P["meta"]?.DeepClone() };
			_Me.Score = Int(_P["meta"]?["score"]);
			return new JsonObject { ["saveCounter"] = counter };
		case "getMySaveGame":
			return SaveOf(_Me, Int(_P["sendRawData"]) != 0);
		case "getFriendGame":
			return SaveOf(Find(Str(_P, "friendId")), true);
		case "getRandomGame":
			List<Profile> saved = Profiles.Values.Where(p => p != _Me && p.Save != null).ToList();
			if (saved.Count == 0) throw new ServerError(4, "Save not found");
			return SaveOf(saved[Rnd.Next(saved.Count)], true);
		case "addFriend":
			other = Profiles.Values.FirstOrDefault(p => p.FriendCode == Str(_P, "friendCode"));
			if (other == null) throw new ServerError(21, "Friend code does not exist");
			if (other == _Me) throw new ServerError(17, "Player cannot add himself as friend");
			if (_Me.Friends.Contains(other)) throw new ServerError(12, "Already a friend");
			_Me.Friends.Add(other);
			other.Friends.Add(_Me);
			return Friend(other);
		case "removeFriend":
			other = Find(Str(_P, "profileId"));
			if (!_Me.Friends.Remove(other)) throw new ServerError(13, "Friend id not found");
			other.Friends.Remove(_Me);
			return new JsonObject { ["id"] = other.Id };
		case "getFriends":
			return new JsonArray(_Me.Friends.Select(Friend).ToArray());
		case "sendSocialPoint":
			other = Find(Str(_P, "to"));
			other.SocialScore++;
			return Friend(other);
		case "getMyRewards":
			return new JsonArray(_Me.Rewards.Select(r => r.DeepClone()).ToArray());
		case "ackReward":
			Ack(_Me.Rewards, Str(_P, "id"))["ackReward"] = 1;
			return new JsonObject { ["id"] = Str(_P, "id") };
		case "getNotifications":
			return new JsonArray(_Me.Notifications.Where(n => n["ack"] == null).Select(n => n.DeepClone()).ToArray());
		case "ackNotification":
			JsonObject notif = Ack(_Me.Notifications, Str(_P, "id"));
			notif["ack"] = 1;
			return Int(_P["responseData"]) != 0 ? notif.DeepClone() : new JsonObject { ["id"] = Str(_P, "id") };
		case "getActivPromotions":
			return new JsonArray();
		case "getAppConfig":
			return new JsonObject();
		case "timeSync":
			return new JsonObject { ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
		}
		throw new ServerError(404, "Unknown method " + _Method);
	}

	// Each new profile gets one welcome reward and one notification, so those calls have something to answer.
	static Profile NewProfile(string _Name, string _FacebookId = "", string _GoogleId = "") {
		Profile p = new Profile { Id = (++s_NextId).ToString(), Token = Guid.NewGuid().ToString("N"), Name = _Name ?? "", FacebookId = _FacebookId ?? "", GoogleId = _GoogleId ?? "" };
		do { p.FriendCode = Rnd.Next(0x100000, 0xFFFFFF).ToString("X6"); } while (Profiles.Values.Any(o => o.FriendCode == p.FriendCode));
		p.Rewards.Add(new JsonObject { ["id"] = "r" + p.Id, ["rewardType"] = "weak", ["rewardData"] = "100", ["ackReward"] = 0 });
		p.Notifications.Add(new JsonObject { ["id"] = "n" + p.Id, ["type"] = "info", ["to"] = p.Id, ["toName"] = p.Name, ["message"] = "Welcome" });
		Profiles[p.Id] = p;
		return p;
	}

	static JsonObject Auth(Profile _P) {
		return new JsonObject { ["id"] = _P.Id, ["token"] = _P.Token, ["name"] = _P.Name, ["email"] = _P.Email, ["friendCode"] = _P.FriendCode, ["facebookId"] = _P.FacebookId, ["googleId"] = _P.GoogleId };
	}

	static JsonObject Friend(Profile _P) {
		return new JsonObject { ["id"] = _P.Id, ["friendCode"] = _P.FriendCode, ["name"] = _P.Name, ["facebookId"] = _P.FacebookId, ["score"] = _P.Score, ["socialScore"] = _P.SocialScore };
	}

	static JsonObject SaveOf(Profile _P, bool _Raw) {
		if (_P.Save == null) throw new ServerError(4, "Save not found");
		JsonObject save = (JsonObject)_P.Save.DeepClone();
		save["id"] = _P.Id;
		if (!_Raw) save.Remove("rawData");
		return save;
	}

	static Profile Find(string _Id) {
		Profile p;
		if (_Id == null || !Profiles.TryGetValue(_Id, out p)) throw new ServerError(13, "Friend id not found");
		return p;
	}

	static void Unbound(Func<Profile, bool> _Match, Profile _Me) {
		if (Profiles.Values.Any(p => p != _Me && _Match(p))) throw new ServerError(27, "An other profile is already bound on this identity");
	}

	static JsonObject Ack(List<JsonObject> _List, string _Id) {
		JsonObject o = _List.FirstOrDefault(x => Str(x, "id") == _Id);
		if (o == null) throw new ServerError(404, "Unknown id " + _Id);
		return o;
	}

	static string Str(JsonNode _N, string _Key) {
		return (_N as JsonObject)?[_Key]?.ToString();
	}

	static int Int(JsonNode _N) {
		switch (_N?.GetValueKind()) {
		case JsonValueKind.Number: return (int)double.Parse(_N.ToJsonString(), CultureInfo.InvariantCulture);
		case JsonValueKind.True: return 1;
		case JsonValueKind.String: int i; int.TryParse(_N.GetValue<string>(), out i); return i;
		}
		return 0;
	}
}
