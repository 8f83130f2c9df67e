/*
 * Wraps one native telemetry instance behind a pointer supplied by TelemetryManager, and forwards
 * that pointer to the native library for start, state and event submission, pause and resume.
 * Terminate stops the instance, destroys it by ID and zeroes the pointer; it is reached through
 * Dispose, Release or, as a fallback, the finalizer. A zero pointer marks the wrapper as spent,
 * which IsValid reports and which TelemetryManager.DestroyTelemetryInstance also sets. The user ID
 * is handed over as a null-terminated ASCII byte buffer pinned for the duration of the call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveVo.CSharpIntegration
{
	public class Telemetry : IDisposable
	{
		public const string DLLName = "libdsruntime";

		/// <summary>
		/// Signature of the managed callback registered with the native instance; it receives a
		/// single string argument.
		/// </summary>
		public delegate void OnUserSpecificConfigurationAvailableDelegate(string UserSpecificConfigurationJSONString);


		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern UInt64 Telemetry_GetTelemetryInstanceID(IntPtr TelemetryIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool Telemetry_Start(IntPtr TelemetryIntPtr, string GameID, string BuildID);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool Telemetry_SetStateSerialized(IntPtr TelemetryIntPtr, string StateKey, string StateData);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool Telemetry_SubmitSerialized(IntPtr TelemetryIntPtr, string EventKey, string EventData);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool Telemetry_IsPaused(IntPtr TelemetryIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern void Telemetry_Pause(IntPtr TelemetryIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern void Telemetry_Resume(IntPtr TelemetryIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool Telemetry_IsTerminated(IntPtr TelemetryIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern void Telemetry_Terminate(IntPtr TelemetryIntPtr);

		/// <summary>
		/// MarshalAs I1 reads the native return value as a single byte, unlike the other bool
		/// imports, which use the default four-byte marshaling.
		/// </summary>
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static extern bool Telemetry_SetOnlinePlatformIdentifier(IntPtr TelemetryIntPtr, string OnlinePlatformIdentifier);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		static extern bool Telemetry_SetOnlinePlatformUserID(IntPtr TelemetryIntPtr, IntPtr OnlinePlatformUserIDIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern void Telemetry_SetOnUserSpecificConfigurationAvailableCallback(IntPtr TelemetryIntPtr, IntPtr OnUserSpecificConfigurationAvailableCallback);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryManager_DestroyTelemetryInstance(IntPtr TelemetryIntPtr);
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryManager_DestroyTelemetryInstanceByID(UInt64 TelemetryInstanceID);

		public Telemetry(IntPtr InTelemetryImplIntPtr)
		{
			TelemetryImplIntPtr = InTelemetryImplIntPtr;
		}

		~Telemetry()
		{
			// Skipped when Dispose or TelemetryManager has already zeroed the pointer.
			if(TelemetryImplIntPtr != IntPtr.Zero)
			{
				System.Console.WriteLine("Warning:This is not safe if dispose is not used");
				Terminate();
			}
		}

		public UInt64 GetTelemetryInstanceID()
		{
			return Telemetry_GetTelemetryInstanceID(TelemetryImplIntPtr);
		}

		public bool Start(string GameID, string BuildID)
		{
			return Telemetry_Start(TelemetryImplIntPtr, GameID, BuildID);
		}

		public bool SetStateSerialized(string StateKey, string StateData)
		{
			return Telemetry_SetStateSerialized(TelemetryImplIntPtr, StateKey, StateData);
		}

		public bool SubmitSerialized(string EventKey, string EventData)
		{
			return Telemetry_SubmitSerialized(TelemetryImplIntPtr, EventKey, EventData);
		}

		public void Pause()
		{
			Telemetry_Pause(TelemetryImplIntPtr);
		}

		public bool IsPaused()
		{
			return Telemetry_IsPaused(TelemetryImplIntPtr);
		}

		public void Resume()
		{
			Telemetry_Resume(TelemetryImplIntPtr);
		}

		public bool IsTerminated()
		{
			return Telemetry_IsTerminated(TelemetryImplIntPtr);
		}

		private void Terminate()
		{
			if(TelemetryImplIntPtr != IntPtr.Zero)
			{
				// Stops the native instance first, then looks up its ID through the still-set
				// pointer to destroy it. The pointer is zeroed only afterwards, so a repeat call
				// finds zero and does nothing.
				Telemetry_Terminate(TelemetryImplIntPtr);

				TelemetryManager_DestroyTelemetryInstanceByID(GetTelemetryInstanceID());

				TelemetryImplIntPtr = IntPtr.Zero;

				System.Console.WriteLine("telemetery Terminate");
			}
		}

		public void Release()
		{
			Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			// Stops the finalizer from running Terminate again after an explicit Dispose.
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing)
		{
			if(disposing)
			{
				Terminate();
				System.Console.WriteLine("telemetery dispose");
			}
		}

		public bool SetOnlinePlatformIdentifier(string OnlinePlatformIdentifier)
		{
			return Telemetry_SetOnlinePlatformIdentifier(TelemetryImplIntPtr, OnlinePlatformIdentifier);
		}

		/// <summary>
		/// Encodes the ID plus a terminator as UTF-16, then converts to ASCII, where characters
		/// outside ASCII become '?'. Example: "ab" gives six UTF-16 bytes, then 0x61 0x62 0x00 for
		/// the native side.
		/// </summary>
		public bool SetOnlinePlatformUserID(string OnlinePlatformUserID)
		{
			Encoding DestinationCodePage = Encoding.ASCII;
			Encoding SourceCodePage = Encoding.Unicode;

			var SourceCodePageBytes = SourceCodePage.GetBytes(OnlinePlatformUserID + "\0");
			var DestinationCodePageBytes = Encoding.Convert(SourceCodePage, DestinationCodePage, SourceCodePageBytes);

			return SetOnlinePlatformUserID(DestinationCodePageBytes);
		}

		/// <summary>
		/// Pins the object so its address stays fixed during the native call, then frees the pin
		/// immediately after, so the address is valid only for that call.
		/// </summary>
		public bool SetOnlinePlatformUserID(object OnlinePlatformUserID)
		{
			GCHandle PinnedOnlinePlatformUserID = GCHandle.Alloc(OnlinePlatformUserID, GCHandleType.Pinned);
			bool bResult = Telemetry_SetOnlinePlatformUserID(TelemetryImplIntPtr, PinnedOnlinePlatformUserID.AddrOfPinnedObject());
			PinnedOnlinePlatformUserID.Free();

			return bResult;
		}

		public void SetOnUserSpecificConfigurationAvailableCallback(OnUserSpecificConfigurationAvailableDelegate OnUserSpecificConfigurationAvailableCallbackDelegate)
		{
			// Kept in a field so this wrapper keeps referencing the delegate while native code
			// holds only its function pointer.
			OnUserSpecificConfigurationAvailableCallback = OnUserSpecificConfigurationAvailableCallbackDelegate;
			Telemetry_SetOnUserSpecificConfigurationAvailableCallback(TelemetryImplIntPtr, Marshal.GetFunctionPointerForDelegate(OnUserSpecificConfigurationAvailableCallbackDelegate));
		}

		public bool IsValid()
		{
			return TelemetryImplIntPtr != IntPtr.Zero;
		}

		/// <summary>
		/// Internal so TelemetryManager can zero it after destroying the instance by ID; every
		/// native call passes it as is, even when zero.
		/// </summary>
		internal IntPtr TelemetryImplIntPtr;
		private OnUserSpecificConfigurationAvailableDelegate OnUserSpecificConfigurationAvailableCallback;
	};

}
