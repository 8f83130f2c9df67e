using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveVo.CSharpIntegration.Tests
{
	// Collects the runtime's log lines and assertions, and leaves no instance or pool behind a test.
	public class RuntimeTest : IDisposable
	{
		protected static readonly List<(string Channel, string Message)> LogLines = new List<(string, string)>();
		protected static readonly List<(string Condition, string FunctionName, string FileName, uint Line, string AssertMessage)> Asserts = new List<(string, string, string, uint, string)>();

		private static readonly LogHandler.LogDelegate LogCallback = (Channel, Message) =>
		{
			lock(LogLines)
			{
				LogLines.Add((Channel, Message));
			}
		};
		private static readonly AssertHandler.AssertDelegate AssertCallback = (Condition, FunctionName, FileName, Line, AssertMessage) =>
		{
			lock(Asserts)
			{
				Asserts.Add((Condition, FunctionName, FileName, Line, AssertMessage));
			}
		};

		protected RuntimeTest()
		{
			// Wrappers left by earlier tests destroy their native instances when finalized: let them go first.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			LogHandler.GetInstance().SetGlobalLogCallback(LogCallback);
			AssertHandler.GetInstance().SetGlobalAssertCallback(AssertCallback);
			lock(LogLines)
			{
				LogLines.Clear();
			}
			lock(Asserts)
			{
				Asserts.Clear();
			}
		}

		protected static bool Logged(string Channel, string MessagePart)
		{
			lock(LogLines)
			{
				return LogLines.Exists(Line => Line.Channel == Channel && Line.Message.Contains(MessagePart));
			}
		}

		public void Dispose()
		{
			TelemetryManager.GetInstance().Release();
			MemoryManager.GetInstance().Release();
		}
	};
}
