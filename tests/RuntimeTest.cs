using System.Collections.Concurrent;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveVo.CSharpIntegration.Tests
{
	// Collects the runtime's log lines and assertions, and leaves no instance or pool behind a test.
	public class RuntimeTest : IDisposable
	{
		private readonly ConcurrentQueue<string> CallbackLines = new ConcurrentQueue<string>();

		protected RuntimeTest()
		{
			void SetCallbacks()
			{
				LogHandler.GetInstance().SetGlobalLogCallback((Channel, Message) => CallbackLines.Enqueue($"[{Channel}] {Message}"));
				AssertHandler.GetInstance().SetGlobalAssertCallback((Condition, FunctionName, FileName, Line, AssertMessage) => CallbackLines.Enqueue($"assert {Condition} | {FunctionName} | {FileName}:{Line} | {AssertMessage}"));
			}
			// Only the handlers keep the callbacks alive; wrappers of earlier tests are finalized.
			SetCallbacks();
			// Collecting and waiting runs the finalizers of earlier tests' wrappers now, and the
			// lines they log are cleared before the test starts.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			CallbackLines.Clear();
		}

		protected string[] CallbackLinesStartingWith(string Start)
		{
			return CallbackLines.Where(Line => Line.StartsWith(Start)).ToArray();
		}

		/// <summary>
		/// This runs even when a test built no pool. Instances are released before the pool.
		/// </summary>
		public void Dispose()
		{
			TelemetryManager.GetInstance().Release();
			MemoryManager.GetInstance().Release();
		}
	};
}
