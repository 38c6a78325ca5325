/*
 * Checks SettingsReader, which looks a key up in its sources in the order they are passed and
 * returns the first value found. That value is converted to the asked type, or null when the key
 * is missing or the value does not parse. The last test checks that CommandLineHelper's build,
 * split and parse steps hand a value back unchanged.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Utils.Settings;
using Xunit;

namespace Sync.Tests.Foundation
{
	public class SettingsReaderTests
	{
		/// <summary>
		/// Serves a fixed dictionary as a settings source: GetValue gives null for an absent key,
		/// and GetSettings hands out the dictionary itself.
		/// </summary>
		private sealed class DictionarySource : ISettingsSource
		{
			private readonly Dictionary<string, string> settings;

			public DictionarySource(Dictionary<string, string> settings) { this.settings = settings; }

			public string GetValue(string key) { string value; return settings.TryGetValue(key, out value) ? value : null; }

			public IDictionary<string, string> GetSettings() { return settings; }
		}

		private static SettingsReader CreateReader()
		{
			// The bare "ignored" argument has no /Key:Value form and adds no setting.
			var commandLine = new CommandLineSettingsSource(new[] { "/LocatorServiceBaseUri:http://127.0.0.1:5000/", "/TcpServerPort:7000", "ignored" });
			var environment = new DictionarySource(new Dictionary<string, string> { { "TcpServerPort", "8000" }, { "EnableAutoUpdate", "true" } });
			var appConfig = new DictionarySource(new Dictionary<string, string> { { "EnableAutoUpdate", "false" }, { "UpdateCheckInterval", "01:30:00" }, { "ClientType", "Desktop" } });
			return new SettingsReader(commandLine, environment, appConfig);
		}

		[Fact]
		public void FirstSourceThatHasTheKeyWins()
		{
			var reader = CreateReader();

			// The lowercase key still finds LocatorServiceBaseUri, so lookups ignore case.
			Assert.Equal(new Uri("http://127.0.0.1:5000/"), reader.GetUri("locatorservicebaseuri"));
			// 7000 from the command line beats 8000 from the environment, just as true from the
			// environment beats false from app config.
			Assert.Equal(7000, reader.GetInt("TcpServerPort"));
			Assert.Equal(true, reader.GetBool("EnableAutoUpdate"));
			Assert.Equal(TimeSpan.FromMinutes(90), reader.GetTimeSpan("UpdateCheckInterval"));
			Assert.Equal("Desktop", reader.GetString("ClientType"));
		}

		[Fact]
		public void MissingOrUnparseableValuesAreNull()
		{
			var reader = CreateReader();

			Assert.Null(reader.GetString("Missing"));
			// "Desktop" is not an int and "7000" is not a URI, so both come back null rather than
			// throwing.
			Assert.Null(reader.GetInt("ClientType"));
			Assert.Null(reader.GetBool("Missing"));
			Assert.Null(reader.GetUri("TcpServerPort"));
		}

		[Fact]
		public void MergedSettingsKeepTheFirstSourcesValue()
		{
			var settings = CreateReader().GetSettings();

			Assert.Equal("7000", settings["tcpserverport"]);
			Assert.Equal("true", settings["EnableAutoUpdate"]);
			// Seven entries over three sources, less the repeated TcpServerPort and
			// EnableAutoUpdate, leave five keys.
			Assert.Equal(5, settings.Count);
		}

		[Fact]
		public void RestartArgumentsAreReadBackUnchanged()
		{
			// The backslash and the space are what the build, split and parse round trip has to
			// carry through.
			var arguments = new Dictionary<string, string> { { "SyncFolderPath", @"/Users/me/Sync\Backup 2" } };

			var parsed = CommandLineHelper.ParseParameters(CommandLineHelper.SplitParameters(CommandLineHelper.BuildArgumentsString(arguments)));

			Assert.Equal(@"/Users/me/Sync\Backup 2", parsed["SyncFolderPath"]);
		}
	}
}
