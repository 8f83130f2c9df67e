using System;
using Xunit;

namespace CyveVo.CSharpIntegration.Tests
{
	public class HandlerTests : RuntimeTest
	{
		[Fact]
		public void LogCallbackReceivesRuntimeLinesWithTheirChannel()
		{
			Assert.True(MemoryManager.GetInstance().ConstructMemoryPool());
			MemoryManager.GetInstance().Release();

			Assert.True(Logged("MemoryManager", "Memory pool constructed"));
			Assert.True(Logged("MemoryManager", "Memory pool released"));
		}

		[Fact]
		public void AssertCallbackReceivesFailedRuntimeAssertions()
		{
			Telemetry Unknown = TelemetryManager.GetInstance().GetTelemetryInstanceByID(999999);
			Assert.False(Unknown.IsValid());
			Assert.False(Unknown.Start("Game", "Build"));

			Assert.True(MemoryManager.GetInstance().ConstructMemoryPool());
			Assert.False(MemoryManager.GetInstance().ConstructMemoryPool());

			lock(Asserts)
			{
				Assert.Equal(2, Asserts.Count);
				Assert.Equal(("Instance != nullptr", "Telemetry_Start", "Not a live Telemetry instance"), (Asserts[0].Condition, Asserts[0].FunctionName, Asserts[0].AssertMessage));
				Assert.EndsWith("Telemetry.cpp", Asserts[0].FileName);
				Assert.True(Asserts[0].Line > 0);
				Assert.Equal(("MemoryPools.empty()", "MemoryManager_ConstructMemoryPoolWithCustomConfiguration"), (Asserts[1].Condition, Asserts[1].FunctionName));
				Assert.EndsWith("MemoryManager.cpp", Asserts[1].FileName);
			}
		}
	};
}
