using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// The game server stand-in (stubs/GameServer), started once for the test run on a free loopback
/// port; GAMESERVER_URL points the game at it. It keeps its data for the whole run, so each test
/// makes its own profiles.
/// </summary>
public static class ServerFixture
{
	static Process s_Server;

	public static string Url { get; private set; }

	public static void Start()
	{
		if (s_Server == null) {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// tests/bin/<configuration>/net10.0/ -> stubs/GameServer/bin/<configuration>/net10.0/
			DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/', '\\'));
			string dll = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "stubs", "GameServer", "bin", bin.Parent.Name, bin.Name, "GameServer.dll");
			ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port);
			info.RedirectStandardOutput = true;
			s_Server = Process.Start(info);
			s_Server.StandardOutput.ReadLine();
			AppDomain.CurrentDomain.ProcessExit += (s, e) => s_Server.Kill();
			Url = "http://127.0.0.1:" + port + "/service/json";
		}
		Environment.SetEnvironmentVariable("GAMESERVER_URL", Url);
	}
}
