using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PushTests : ServerGameTest
{
	[Fact]
	public void PushManagerRegistersItsSenderIdsAndSendsNoTokenWhileNoneIsRegistered()
	{
		StartOnServer();
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			// As the scene holds it, with its sender id set.
			PushManager push = new GameObject("PushManager").AddComponent<PushManager>();
			push.ANDROID_SENDER_IDS = new string[] { "1234" };
			Engine.RunFrames(60);
			Assert.Empty(push.PushToken);
		} finally {
			Console.SetOut(console);
		}
		Assert.Contains("GCM: Register 1234", log.ToString());
		Assert.DoesNotContain("setPushToken", log.ToString());
	}
}
