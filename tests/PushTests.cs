/*
 * Adds a PushManager to a game already running on the server, then runs 60 frames. It checks that
 * a registration is logged for its sender id, while its token stays empty and nothing calls
 * setPushToken.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PushTests : ServerGameTest
{
	[Fact]
	public void PushManagerRegistersItsSenderIdsAndSendsNoTokenWhileNoneIsRegistered()
	{
		StartOnServer();
		PushManager push = null;
		string log = Logged(() => {
			// As the scene holds it, with its sender id set.
			push = new GameObject("PushManager").AddComponent<PushManager>();
			push.ANDROID_SENDER_IDS = new string[] { "1234" };
			Engine.RunFrames(60);
		});
		Assert.Empty(push.PushToken);
		Assert.Contains("GCM: Register 1234", log);
		Assert.DoesNotContain("setPushToken", log);
	}
}
