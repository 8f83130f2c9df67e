/*
 * Serves as the shared factory for native telemetry and telemetry stream instances. Create and Get
 * calls wrap the returned native pointer in a new Telemetry or TelemetryStream object; if the
 * native side returns a null pointer, the wrapper still exists and its IsValid reports false. The
 * Destroy methods that take a wrapper destroy by ID and then zero the wrapper's pointer, so that
 * wrapper's own cleanup no longer passes the old pointer. Dispose or Release shuts down the native
 * manager and clears the shared reference.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVo.CSharpIntegration
{
	public class TelemetryManager : IDisposable
	{
		public delegate void AssertDelegate(string Condition, string FunctionName, string FileName, uint Line, string AssertMessage);
		public delegate void LogDelegate(string LogChannelName, string LogMessage);

		const string DLLName = "libdsruntime";

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr TelemetryManager_CreateTelemetryStreamInstance();
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr TelemetryManager_GetTelemetryStreamInstanceByID(UInt64 TelemetryStreamInstanceID);
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryManager_DestroyTelemetryStreamInstanceByID(UInt64 TelemetryStreamInstanceID);
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryManager_DestroyTelemetryStreamInstance(IntPtr TelemetryStreamInstanceIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr TelemetryManager_CreateTelemetryInstance();
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr TelemetryManager_GetTelemetryInstanceByID(UInt64 TelemetryInstanceID);
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryManager_DestroyTelemetryInstanceByID(UInt64 TelemetryInstanceID);
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryManager_DestroyTelemetryInstance(IntPtr TelemetryInstanceIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern void TelemetryManager_Release();

		private static TelemetryManager SingletonInstance;

		/// <summary>
		/// Creates the manager on first use and returns that same object until Dispose clears it.
		/// </summary>
		public static TelemetryManager GetInstance()
		{
			if(SingletonInstance == null)
			{
				SingletonInstance = new TelemetryManager();
			}
			return SingletonInstance;
		}

		private TelemetryManager()
		{}

		~TelemetryManager()
		{
			if(SingletonInstance != null)
			{
				// Reached only while the shared reference is still set; an explicit Dispose both
				// clears it and suppresses this finalizer.
				System.Console.WriteLine("Warning:This is not safe if finalize is used");
				TelemetryManager_Release();
				SingletonInstance = null;
			}
		}

		/** TELEMETRY STREAM **/

		public TelemetryStream CreateTelemetryStreamInstance()
		{
			return new TelemetryStream(TelemetryManager_CreateTelemetryStreamInstance());
		}

		/// <summary>
		/// Each call builds a new wrapper object, even when asked twice for the same ID.
		/// </summary>
		public TelemetryStream GetTelemetryStreamInstanceByID(UInt64 TelemetryStreamInstanceID)
		{
			return new TelemetryStream(TelemetryManager_GetTelemetryStreamInstanceByID(TelemetryStreamInstanceID));
		}

		/// <summary>
		/// Destroys by ID only; any TelemetryStream wrapper for that instance keeps its pointer.
		/// </summary>
		public bool DestroyTelemetryStreamInstanceByID(UInt64 TelemetryStreamInstanceID)
		{
			return TelemetryManager_DestroyTelemetryStreamInstanceByID(TelemetryStreamInstanceID);
		}

		public bool DestroyTelemetryStreamInstance(TelemetryStream TelemetryStreamInstance)
		{
			// A null or already zeroed wrapper returns false without any native call.
			if(TelemetryStreamInstance == null || !TelemetryStreamInstance.IsValid())
			{
				return false;
			}

			// We shouldn't call TelemetryManager_DestroyTelemetryStreamInstance because TelemetryStream does that automatically.
			// Since the TelemetryStreamInstance is also responsible to release the IntPtr.
			bool bResult = TelemetryManager_DestroyTelemetryStreamInstanceByID(TelemetryStreamInstance.GetTelemetryStreamInstanceID());
			TelemetryStreamInstance.TelemetryStreamImplIntPtr = IntPtr.Zero; // It must be released by C++ code. It's just nullifies C# object.

			return bResult;
		}

		/** TELEMETRY **/

		public Telemetry CreateTelemetryInstance()
		{
			return new Telemetry(TelemetryManager_CreateTelemetryInstance());
		}

		public Telemetry GetTelemetryInstanceByID(UInt64 TelemetryInstanceID)
		{
			return new Telemetry(TelemetryManager_GetTelemetryInstanceByID(TelemetryInstanceID));
		}

		/// <summary>
		/// Only the native instance is destroyed; a Telemetry wrapper for it still holds its
		/// pointer, and its IsValid stays true.
		/// </summary>
		public bool DestroyTelemetryInstanceByID(UInt64 TelemetryInstanceID)
		{
			return TelemetryManager_DestroyTelemetryInstanceByID(TelemetryInstanceID);
		}

		public bool DestroyTelemetryInstance(Telemetry TelemetryInstance)
		{
			if(TelemetryInstance == null || !TelemetryInstance.IsValid())
			{
				return false;
			}

			// We shouldn't call TelemetryManager_DestroyTelemetryInstance because Telemetry does that automatically.
			// Since the TelemetryInstance is also responsible to release the IntPtr.

			bool bResult = TelemetryManager_DestroyTelemetryInstanceByID(TelemetryInstance.GetTelemetryInstanceID());
			// Zeroing here makes the wrapper's Terminate, and so its Dispose and finalizer, skip
			// the native calls.
			TelemetryInstance.TelemetryImplIntPtr = IntPtr.Zero;

			return bResult;
		}

		public void Release()
		{
			Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing)
		{
			// There is no guard on SingletonInstance here, so every Dispose call reaches the
			// native release.
			if(disposing)
			{
				TelemetryManager_Release();
				SingletonInstance = null;
			}
		}
	};
}
