// The start: registers the scenes and prefabs, loads the splash scene and runs the frame loop in
// real time until Application.Quit, or for the seconds the first argument gives.
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 0f;
		GameHost.Register();
		Engine.LoadScene(0);
		Engine.RunRealTime(seconds);
	}
}
