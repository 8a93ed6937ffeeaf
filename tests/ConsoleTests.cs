/*
 * Writes a two-entry log file to prefs as XML under one key, reads it back to check that messages
 * and types survive but the stack flag does not, then removes the key and expects null.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ConsoleTests
{
	[Fact]
	public void LogFileIsKeptInPrefsAsXmlWithoutTheStackFlag()
	{
		// Elsewhere reruns this test in a fresh load context and returns true here, so only that
		// run goes on.
		if (Player.Elsewhere()) return;
		Engine.Reset();
		Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "village-game-tests"));
		var file = new LogFileXml();
		file.Logs.Add(new LogInfor("first", "at A()", LogType.Warning) { ShowStack = true });
		// The markup characters in this message check that the XML round trip restores it
		// unchanged.
		file.Logs.Add(new LogInfor("second <&>", "", LogType.Error));
		XmlSupport.WritePrefs("console.logs", file);

		LogFileXml read = XmlSupport.ReadPrefs<LogFileXml>("console.logs");
		Assert.Equal(new[] { "first", "second <&>" }, read.Logs.ConvertAll(l => l.Message));
		Assert.Equal(LogType.Error, read.Logs[1].MessageType);
		Assert.False(read.Logs[0].ShowStack);

		XmlSupport.RemovePrefs("console.logs");
		Assert.Null(XmlSupport.ReadPrefs<LogFileXml>("console.logs"));
	}
}
