/*
 * Wraps the native memory pool: callers can ask whether it exists, query the size needed for the
 * default or a custom configuration, construct it, and later release it. All calls go through one
 * lazily created wrapper. Dispose or Release frees the native pool and clears the shared
 * reference, so a later GetInstance builds a fresh wrapper. The finalizer performs the same
 * release as a last resort.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVo.CSharpIntegration
{
	public class MemoryManager : IDisposable
	{
		const string DLLName = "libdsruntime";

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool MemoryManager_IsMemoryPoolConstructed();
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool MemoryManager_ConstructMemoryPoolWithDefaultConfiguration(IntPtr HeapStartIntPtr);
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool MemoryManager_ConstructMemoryPoolWithCustomConfiguration(IntPtr MemoryPoolConfig, uint MemoryPoolNum, IntPtr HeapStartIntPtr);
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern UInt32 MemoryManager_GetDefaultMemoryPoolRequiredSize();
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern UInt32 MemoryManager_GetCustomMemoryPoolRequiredSize(IntPtr MemoryPoolConfig, uint MemoryPoolNum);
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern void MemoryManager_Release();

		private static MemoryManager SingletonInstance;
		public static MemoryManager GetInstance()
		{
			if(SingletonInstance == null)
			{
				SingletonInstance = new MemoryManager();
			}
			return SingletonInstance;
		}

		private MemoryManager()
		{}

		~MemoryManager()
		{
			if(SingletonInstance != null)
			{
				System.Console.WriteLine("Warning:This is not safe if finalize is used");
				MemoryManager_Release();
				SingletonInstance = null;
			}
		}

		public bool IsMemoryPoolConstructed()
		{
			return MemoryManager_IsMemoryPoolConstructed();
		}

		/// <summary>
		/// Overloads without a heap start pass IntPtr.Zero for it; overloads without a config use
		/// the native default configuration.
		/// </summary>
		public bool ConstructMemoryPool()
		{
			return MemoryManager_ConstructMemoryPoolWithDefaultConfiguration(IntPtr.Zero);
		}

		public bool ConstructMemoryPool(IntPtr HeapStartIntPtr)
		{
			return MemoryManager_ConstructMemoryPoolWithDefaultConfiguration(HeapStartIntPtr);
		}

		public bool ConstructMemoryPool(IntPtr MemoryPoolConfig, UInt32 MemoryPoolNum)
		{
			return MemoryManager_ConstructMemoryPoolWithCustomConfiguration(MemoryPoolConfig, MemoryPoolNum, IntPtr.Zero);
		}

		public bool ConstructMemoryPool(IntPtr MemoryPoolConfig, UInt32 MemoryPoolNum, IntPtr HeapStartIntPtr)
		{
			return MemoryManager_ConstructMemoryPoolWithCustomConfiguration(MemoryPoolConfig, MemoryPoolNum, HeapStartIntPtr);
		}

		public UInt32 GetMemoryPoolRequiredSize()
		{
			return MemoryManager_GetDefaultMemoryPoolRequiredSize();
		}

		/// <summary>
		/// Takes the same config pointer and pool count as the custom ConstructMemoryPool
		/// overloads.
		/// </summary>
		public UInt32 GetMemoryPoolRequiredSize(IntPtr MemoryPoolConfig, UInt32 MemoryPoolNum)
		{
			return MemoryManager_GetCustomMemoryPoolRequiredSize(MemoryPoolConfig, MemoryPoolNum);
		}

		public void Release()
		{
			Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			// Keeps the finalizer from releasing the pool a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases only while SingletonInstance is set; clearing it makes a second Dispose a
		/// no-op.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if(disposing && SingletonInstance != null)
			{
				MemoryManager_Release();
				SingletonInstance = null;
			}
		}
	};
}
