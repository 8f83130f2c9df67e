using System.Collections.Concurrent;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveVo.CSharpIntegration.Tests
{
	// Collects the runtime's log lines and assertions, and leaves no instance or pool behind a test.
	public class RuntimeTest : IDisposable
	{
		private static readonly ConcurrentQueue<string> CallbackLines = new ConcurrentQueue<string>();
		private static readonly LogHandler.LogDelegate LogCallback = (Channel, Message) => CallbackLines.Enqueue($"[{Channel}] {Message}");
		private static readonly AssertHandler.AssertDelegate AssertCallback = (Condition, FunctionName, FileName, Line, AssertMessage) => CallbackLines.Enqueue($"assert {Condition} | {FunctionName} | {FileName}:{Line} | {AssertMessage}");

		protected RuntimeTest()
		{
			// Wrappers of earlier tests destroy their native instances when finalized.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			LogHandler.GetInstance().SetGlobalLogCallback(LogCallback);
			AssertHandler.GetInstance().SetGlobalAssertCallback(AssertCallback);
			CallbackLines.Clear();
		}

		protected static string[] CallbackLinesStartingWith(string Start)
		{
			return CallbackLines.Where(Line => Line.StartsWith(Start)).ToArray();
		}

		public void Dispose()
		{
			TelemetryManager.GetInstance().Release();
			MemoryManager.GetInstance().Release();
		}
	};
}
