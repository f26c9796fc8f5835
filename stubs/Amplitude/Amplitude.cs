// Stand-in for the Amplitude analytics SDK: each call printed.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Amplitude {
	private static Amplitude instance;
	public static Amplitude Instance => instance ??= new Amplitude();

	static Amplitude() {
		Engine.OnReset += () => instance = null;
	}

	/// <summary>
	/// Unlike the Amplitude SDK, nothing is queued or uploaded to Amplitude's servers; each call
	/// only goes to Engine.Out.
	/// </summary>
	public void logEvent(string eventName) => Print("logEvent " + eventName);

	public void logEvent(string eventName, IDictionary<string, object> properties) =>
		Print("logEvent " + eventName + " " + Format(properties));

	public void setUserProperty(string property, object value) => Print("setUserProperty " + property + " = " + value);

	public void setUserProperties(IDictionary<string, object> properties) => Print("setUserProperties " + Format(properties));

	public void addUserProperty(string property, int value) => Print("addUserProperty " + property + " + " + value);

	private static string Format(IDictionary<string, object> properties) =>
		"{" + string.Join(", ", properties.Select(p => p.Key + ": " + p.Value)) + "}";

	private static void Print(string call) => Engine.Out.WriteLine("Amplitude: " + call);
}
