// Stand-in for the Flurry analytics SDK: prints each event and keeps the list of those logged.
using System;
using System.Collections.Generic;

public static class FlurryAgent {
	public static List<string> events = new List<string>();

	public static void LogEvent(string eventName) {
		events.Add(eventName);
		Console.WriteLine("Flurry event: " + eventName);
	}
}
