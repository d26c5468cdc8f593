using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game through the host, as `dotnet run --project host` does, on a data folder of its own.
public sealed class GameRun : IDisposable
{
	readonly StringWriter _output = new StringWriter();
	readonly TextWriter _console = System.Console.Out;
	public readonly string DataFolder;

	public GameRun(string dataFolder = null, bool start = true)
	{
		DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA", DataFolder);
		System.Console.SetOut(_output);
		Host.Out = _output;
		if (start) Host.Start();
	}

	// Runs the commands, one a line, and returns what they printed.
	public string Do(params string[] commands)
	{
		int from = _output.GetStringBuilder().Length;
		foreach (string command in commands) Host.Execute(command);
		return _output.ToString().Substring(from);
	}

	public string Output { get { return _output.ToString(); } }

	// Ends this run as the host does at quit: the preferences are written to the data folder.
	public void Dispose()
	{
		PlayerPrefs.Save();
		System.Console.SetOut(_console);
		Host.Out = _console;
	}
}
