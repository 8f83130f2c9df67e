/*
 * Checks that a session sends its start, state, event and end records to the server in order with
 * the same identifying headers, gets its user configuration back, and refuses records before a
 * successful start.
 */
using CyveVo.Stubs;

namespace CyveVo.CSharpIntegration.Tests
{
	public class TelemetryTests : RuntimeTest
	{
		[Fact]
		public void SessionRecordsReachTheServerInOrder()
		{
			using TelemetryServer Server = new TelemetryServer(8080, 8081, "configuration.json");
			Telemetry Session = TelemetryManager.GetInstance().CreateTelemetryInstance();
			// Only this test initializes the online platform layer.
			Assert.False(Session.SetOnlinePlatformIdentifier("Steam") || Session.SetOnlinePlatformUserID("Player42"));
			Assert.True(HTTPManager.GetInstance().Initialize(true) && OnlinePlatformManager.GetInstance().Initialize(true));
			Assert.True(Session.SetOnlinePlatformIdentifier("Steam") && Session.SetOnlinePlatformUserID("Player42"));
			string UserConfiguration = null;
			void SetCallback() => Session.SetOnUserSpecificConfigurationAvailableCallback(Configuration => UserConfiguration = Configuration);
			SetCallback();
			GC.Collect();

			Assert.True(Session.Start("Game", "Build"));
			Assert.True(Session.SetStateSerialized("Level", "1") && Session.SubmitSerialized("Score", "10") && Session.SubmitSerialized("Score", "20"));
			Session.Pause();
			Assert.True(Session.IsPaused() && Session.SubmitSerialized("Score", "30"));
			// Four records means start, state and the two events before the pause; the event
			// submitted while paused arrives later, before end.
			Assert.Equal(4, Server.Records.Count);
			Session.Resume();
			// Release sends the end record and, by its return, the configuration from the start
			// reply has reached the callback.
			Session.Release();

			Assert.Equal("{ \"SampleRate\": 0.5, \"Difficulty\": \"Hard\" }", UserConfiguration);
			// Trim drops the trailing spaces of records that have no key or body, such as start
			// and end.
			Assert.Equal(new[] { "start", "state Level 1", "event Score 10", "event Score 20", "event Score 30", "end" }, Server.Records.Select(Record => $"{Record.Kind} {Record.Headers["Key"]} {Record.Body}".Trim()));
			string SessionID = Server.Records[0].Headers["SessionID"];
			// Every record carries the session ID first seen on start.
			Assert.All(Server.Records, Record => Assert.Equal(("Game", "Build", SessionID, "Steam", "Player42"), (Record.Headers["GameID"], Record.Headers["BuildID"], Record.Headers["SessionID"], Record.Headers["OnlinePlatform"], Record.Headers["UserID"])));
		}

		[Fact]
		public void SessionRefusesRecordsOutsideAStartedSession()
		{
			Assert.True(HTTPManager.GetInstance().Initialize(false));
			Telemetry Session = TelemetryManager.GetInstance().CreateTelemetryInstance();
			Assert.False(Session.SubmitSerialized("Score", "10"));
			// An empty game ID is refused.
			Assert.False(Session.Start("", "Build"));
			// No server listens.
			Assert.False(Session.Start("Game", "Build"));
			// A failed start is reported on the Telemetry log channel.
			Assert.NotEmpty(CallbackLinesStartingWith("[Telemetry] The start record was not taken"));
		}
	};
}
