using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace CyveVo.CSharpIntegration.Tests
{
	public class MemoryManagerTests : RuntimeTest
	{
		[Fact]
		public void CallerMemoryPoolPlacesInstancesInTheSmallestFreeBlockUntilFull()
		{
			MemoryManager Memory = MemoryManager.GetInstance();
			TelemetryManager Manager = TelemetryManager.GetInstance();
			// { BlockSize, BlockCount } pairs, the larger first: the pool still fills the smaller block first.
			IntPtr Configuration = Marshal.AllocHGlobal(16);
			Marshal.Copy(new int[] { 250, 1, 64, 1 }, 0, Configuration, 4);
			uint RequiredSize = Memory.GetMemoryPoolRequiredSize(Configuration, 2);
			Assert.Equal(256u + 64u, RequiredSize);
			IntPtr Heap = Marshal.AllocHGlobal((int)RequiredSize);
			Marshal.Copy(Enumerable.Repeat((byte)0xAB, (int)RequiredSize).ToArray(), 0, Heap, (int)RequiredSize);

			Assert.True(Memory.ConstructMemoryPool(Configuration, 2, Heap));
			Assert.True(Memory.IsMemoryPoolConstructed());
			TelemetryStream Stream = Manager.CreateTelemetryStreamInstance();
			Telemetry Session = Manager.CreateTelemetryInstance();
			Assert.True(Stream.IsValid() && Session.IsValid());
			byte[] HeapBytes = new byte[RequiredSize];
			Marshal.Copy(Heap, HeapBytes, 0, (int)RequiredSize);
			Assert.Contains(HeapBytes, Byte => Byte != 0xAB);

			TelemetryStream NoBlock = Manager.CreateTelemetryStreamInstance();
			Assert.False(NoBlock.IsValid());
			Assert.True(Logged("MemoryManager", "No free block"));
			Assert.True(Manager.DestroyTelemetryStreamInstance(Stream));
			TelemetryStream FreedBlock = Manager.CreateTelemetryStreamInstance();
			Assert.True(FreedBlock.IsValid());

			Manager.Release();
			Memory.Release();
			Assert.False(MemoryManager.GetInstance().IsMemoryPoolConstructed());
			Assert.True(Manager.CreateTelemetryInstance().IsValid());
			Marshal.FreeHGlobal(Heap);
			Marshal.FreeHGlobal(Configuration);
		}

		[Fact]
		public void DefaultMemoryPoolHoldsEachKindOfInstance()
		{
			MemoryManager Memory = MemoryManager.GetInstance();
			Assert.True(Memory.GetMemoryPoolRequiredSize() > 0);
			Assert.True(Memory.ConstructMemoryPool());
			Assert.True(Memory.IsMemoryPoolConstructed());
			Telemetry Session = TelemetryManager.GetInstance().CreateTelemetryInstance();
			TelemetryStream Stream = TelemetryManager.GetInstance().CreateTelemetryStreamInstance();
			Assert.True(Session.IsValid() && Stream.IsValid());
		}

		[Fact]
		public void EmptyConfigurationConstructsNoPool()
		{
			Assert.False(MemoryManager.GetInstance().ConstructMemoryPool(IntPtr.Zero, 0));
			Assert.False(MemoryManager.GetInstance().IsMemoryPoolConstructed());
		}
	};
}
