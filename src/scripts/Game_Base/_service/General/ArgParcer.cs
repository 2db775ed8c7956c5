/*
 * Looks up command-line arguments by substring and caches each result by name, misses included, in
 * a static dictionary. The first lookup logs all arguments; in the editor, Test substitutes a
 * fixed list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class ArgParcer
{
	static Dictionary<string, ArgValue> values = new Dictionary<string, ArgValue>();
	static bool isTest;
	static bool isFirtsInit = true;

	public class ArgValue
	{
		public bool isExists;
		public int value;
		public string strValue;

		/// <summary>
		/// Takes the text after the first colon when that colon follows the match position and at
		/// least two characters remain. Example: "-port:7788" with "-port" gives idx 0, colon at 5,
		/// value "7788"; "-x:5" stores nothing.
		/// </summary>
		public void TryParceValue(int idx, string argument, string argName)
		{
			int i = argument.IndexOf(":");
			if (i != -1 && i > idx)
			{
				i++;
				int l = argument.Length;

				if (l - i > 1)
					strValue = argument.Substring(i, l - i);
			}

			Debug.Log("Parce:" + argName + ", value:" + strValue + ", inArgLine " + argument);
		}

		public int ToIntFafe()
		{
			return nHelp.ToIntFafe(strValue);
		}
	}

	public static ArgValue GetArgValue(string argName)
	{
		if (argName != null)
		{
			ArgValue argValue;
			if (values.TryGetValue(argName, out argValue))
				return argValue;
		}

		ArgValue argCur = new ArgValue();
		string[] args = Environment.GetCommandLineArgs();

		

		if (isFirtsInit)
		{
			isFirtsInit = false;
			string to_log = "";

			for (int i = 0; i < args.Length; i++)
			{
				to_log += i + " " + args[i] + "\n";
			}

			Debug.Log("Args[" + args.Length + "] " + to_log);
		}

		// A null name only triggers the first-call log and is not cached.
		if (argName == null)
			return null;

		if (Application.isEditor && isTest)
		{
			List<string> l = new List<string>();
			l.Add("-ServerEvents:CS");
			l.Add("connectToLocalHost_nikName:client_2");
			l.Add("-port:7788");

			args = l.ToArray();
		}
		for (int i = 0; i < args.Length; i++)
		{
			string argument = args[i];

			// Substring match: "nikName" is found inside "connectToLocalHost_nikName:client_2",
			// and the first matching argument wins.
			var idx = argument.IndexOf(argName);

			if (idx != -1)
			{
				argCur.isExists = true;
				argCur.TryParceValue(idx, argument, argName);

				break;
			}
		}

		values.Add(argName, argCur);

		return argCur;
	}

	public static void Test()
	{
		values.Clear();
		isTest = true;

		Debug.Log("BeginTestParceArgs---------------------");
		Debug.Log("BeginTestParceArgs---------------------");

		GetArgValue("connectToLocalHost");
		GetArgValue("-ServerEvents");
		GetArgValue("nikName");
		GetArgValue("-port");

		Debug.Log("End TestParceArgs---------------------");
		Debug.Log("End TestParceArgs---------------------");

		isTest = false;
	}
}
