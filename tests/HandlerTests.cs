/*
 * Checks that the callbacks installed by RuntimeTest get the runtime's log lines, prefixed with
 * their channel, and its failed assertions with condition, function, file and message.
 */
namespace CyveVo.CSharpIntegration.Tests
{
	public class HandlerTests : RuntimeTest
	{
		[Fact]
		public void LogCallbackReceivesRuntimeLinesWithTheirChannel()
		{
			Assert.True(MemoryManager.GetInstance().ConstructMemoryPool());
			MemoryManager.GetInstance().Release();

			Assert.Equal(new[] { "[MemoryManager] Memory pool constructed: 5120 bytes", "[MemoryManager] Memory pool released" }, CallbackLinesStartingWith("["));
		}

		[Fact]
		public void AssertCallbackReceivesFailedRuntimeAssertions()
		{
			// ID 999999 names no live instance, so Start fails and raises an assertion, as does a
			// second pool construction.
			Telemetry Unknown = TelemetryManager.GetInstance().GetTelemetryInstanceByID(999999);
			Assert.False(Unknown.Start("Game", "Build"));
			Assert.True(MemoryManager.GetInstance().ConstructMemoryPool());
			Assert.False(MemoryManager.GetInstance().ConstructMemoryPool());

			// Both assertions must arrive in this order, joined by commas.
			Assert.Matches(@"^assert Instance != nullptr \| Telemetry_Start \| .*DSRuntime.cpp:\d+ \| Not a live Telemetry instance,assert MemoryPools.empty\(\) \| MemoryManager_ConstructMemoryPoolWithCustomConfiguration \| .*DSRuntime.cpp:\d+ \| A memory pool is already constructed$", string.Join(",", CallbackLinesStartingWith("assert")));
		}
	};
}
