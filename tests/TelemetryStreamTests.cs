/*
 * Runs a stream against the echo server over both TCP and UDP, and checks the states in which
 * Connect, Receive and Shutdown are refused.
 */
using System.Text;
using CyveVo.Stubs;

namespace CyveVo.CSharpIntegration.Tests
{
	public class TelemetryStreamTests : RuntimeTest
	{
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void StreamMessagesComeBackFromTheServer(bool bUseTCPProtocol)
		{
			using TelemetryServer Server = new TelemetryServer(8080, 8081, "configuration.json");
			TelemetryStream Stream = TelemetryManager.GetInstance().CreateTelemetryStreamInstance();
			Assert.True(Stream.Connect("127.0.0.1", "8081", bUseTCPProtocol) && Stream.IsActive());
			byte[] Buffer = new byte[64];
			Assert.True(Stream.Send("Hello"));
			Assert.Equal("Hello", Encoding.ASCII.GetString(Buffer, 0, Stream.Receive(Buffer, 64)));
			// The zero byte comes back in place, so Receive works by count and not by terminator.
			Assert.True(Stream.Send(new byte[] { 1, 2, 0, 3 }));
			Assert.Equal(new byte[] { 1, 2, 0, 3 }, Buffer.Take(Stream.Receive(Buffer, 64)));
			Assert.True(Stream.Shutdown());
			// Once shut down the stream is inactive and a second shutdown fails.
			Assert.False(Stream.IsActive() || Stream.Shutdown());
		}

		[Fact]
		public void StreamRefusesConnectAndReceiveInTheWrongState()
		{
			TelemetryStream Stream = TelemetryManager.GetInstance().CreateTelemetryStreamInstance();
			// Receive before any connect returns -1.
			Assert.Equal(-1, Stream.Receive(new byte[8], 8));
			// Nothing listens on port 1; a UDP connect needs no peer.
			Assert.False(Stream.Connect("127.0.0.1", "1", true));
			Assert.True(Stream.Connect("127.0.0.1", "1", false));
			// A stream that is already connected refuses another connect.
			Assert.False(Stream.Connect("127.0.0.1", "1", false));
		}
	};
}
