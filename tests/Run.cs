using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the host as the command line would, in a fresh data folder, and keeps what it printed.</summary>
public sealed class Run {
	public readonly StringWriter output = new StringWriter();
	public readonly Host host;
	public readonly string data;

	public Run(params string[] args) : this(NewDataFolder(), args) {}

	/// <summary>Starts again with the data folder of an earlier run.</summary>
	public static Run In(string dataFolder, params string[] args) {
		return new Run(dataFolder, args);
	}

	Run(string dataFolder, string[] args) {
		data = dataFolder;
		var all = new string[args.Length + 2];
		all[0] = "--data";
		all[1] = data;
		args.CopyTo(all, 2);
		host = Host.Start(all, output);
	}

	public static string NewDataFolder() {
		return Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	}

	public Run Until(float seconds) {
		host.RunUntil(seconds);
		return this;
	}

	public string Output {
		get { return output.ToString(); }
	}
}
