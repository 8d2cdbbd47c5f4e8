// The host's part, as the engine plays it: loads level main_menu, creates the object that scene
// holds for the start (Init), and runs the frame loop until Application.Quit or the frame count
// given as the first argument.
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 0;
		Application.LoadLevel("main_menu");
		new GameObject("Init").AddComponent<Init>();
		Engine.Run(frames);
	}
}
