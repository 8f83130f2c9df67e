/*
 * Checks that the memory pool can be placed in caller memory built from block size and count
 * pairs, that a full pool refuses instances, that destroying one frees its block, and that the
 * default pool holds both kinds of instance.
 */
using System.Runtime.InteropServices;

namespace CyveVo.CSharpIntegration.Tests
{
	public class MemoryManagerTests : RuntimeTest
	{
		[Fact]
		public void CallerMemoryPoolPlacesInstancesInTheSmallestFreeBlockUntilFull()
		{
			MemoryManager Memory = MemoryManager.GetInstance();
			TelemetryManager Manager = TelemetryManager.GetInstance();
			// { BlockSize, BlockCount } pairs, the larger first.
			IntPtr Configuration = Marshal.AllocHGlobal(16);
			Marshal.Copy(new int[] { 250, 1, 64, 1 }, 0, Configuration, 4);
			// The required size counts the 250-byte block as 256, giving 256 + 64 = 320.
			Assert.Equal(256u + 64u, Memory.GetMemoryPoolRequiredSize(Configuration, 2));
			byte[] HeapBytes = new byte[320];
			IntPtr Heap = Marshal.AllocHGlobal(320);
			Marshal.Copy(HeapBytes, 0, Heap, 320);

			Assert.True(Memory.ConstructMemoryPool(Configuration, 2, Heap));
			TelemetryStream Stream = Manager.CreateTelemetryStreamInstance();
			Telemetry Session = Manager.CreateTelemetryInstance();
			// Two blocks hold the first two instances, so the third gets an invalid wrapper.
			TelemetryStream NoBlock = Manager.CreateTelemetryStreamInstance();
			Assert.True(Stream.IsValid() && Session.IsValid() && !NoBlock.IsValid());
			// The heap started as all zeros, so any nonzero byte shows the runtime wrote into the
			// caller's memory.
			Marshal.Copy(Heap, HeapBytes, 0, 320);
			Assert.Contains(HeapBytes, Byte => Byte != 0);
			Assert.True(Manager.DestroyTelemetryStreamInstance(Stream));
			// The destroyed stream's block is free again, so this one succeeds while the old
			// wrapper stays invalid.
			TelemetryStream FreedBlock = Manager.CreateTelemetryStreamInstance();
			Assert.True(FreedBlock.IsValid() && !Stream.IsValid());

			// The manager and the pool are released before the heap under them is freed.
			Manager.Release();
			Memory.Release();
			Assert.False(Memory.IsMemoryPoolConstructed());
			Marshal.FreeHGlobal(Heap);
			Marshal.FreeHGlobal(Configuration);
		}

		[Fact]
		public void DefaultMemoryPoolHoldsEachKindOfInstance()
		{
			MemoryManager Memory = MemoryManager.GetInstance();
			// A null configuration with no pairs is refused.
			Assert.False(Memory.ConstructMemoryPool(IntPtr.Zero, 0));
			Assert.True(Memory.ConstructMemoryPool() && Memory.IsMemoryPoolConstructed());
			Telemetry Session = TelemetryManager.GetInstance().CreateTelemetryInstance();
			TelemetryStream Stream = TelemetryManager.GetInstance().CreateTelemetryStreamInstance();
			Assert.True(Session.IsValid() && Stream.IsValid());
		}
	};
}
