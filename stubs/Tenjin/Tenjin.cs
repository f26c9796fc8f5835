// Stand-in for the Tenjin attribution SDK: one instance per key, each call printed.
using System.Collections.Generic;
using UnityEngine;

public static class Tenjin {
	private static readonly Dictionary<string, BaseTenjin> instances = new Dictionary<string, BaseTenjin>();

	static Tenjin() {
		Engine.OnReset += instances.Clear;
	}

	public static BaseTenjin getInstance(string apiKey) {
		if (!instances.TryGetValue(apiKey, out BaseTenjin instance)) instances[apiKey] = instance = new BaseTenjin(apiKey);
		return instance;
	}
}

public class BaseTenjin {
	public readonly string ApiKey;

	internal BaseTenjin(string apiKey) => ApiKey = apiKey;

	public void OptIn() => Print("OptIn");
	public void OptOut() => Print("OptOut");
	public void Connect() => Print("Connect");
	/// <summary>
	/// Events are only printed here, where the Tenjin SDK reports them to the Tenjin service.
	/// </summary>
	public void SendEvent(string eventName) => Print("SendEvent " + eventName);
	public void SendEvent(string eventName, string eventValue) => Print("SendEvent " + eventName + " = " + eventValue);

	private void Print(string call) => Engine.Out.WriteLine("Tenjin[" + ApiKey + "]: " + call);
}
