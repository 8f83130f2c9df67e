/*
 * Wraps one native telemetry stream pointer and forwards connection, sending, receiving, shutdown
 * and status queries to the native library. The finalizer destroys the native stream through
 * whatever pointer the wrapper holds at that time. TelemetryManager.DestroyTelemetryStreamInstance
 * sets that pointer to zero after destroying the stream by ID.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVo.CSharpIntegration
{
	public class TelemetryStream
	{
		const string DLLName = "libdsruntime";

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern UInt64 TelemetryStream_GetTelemetryStreamInstanceID(IntPtr TelemetryStreamIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryStream_Connect(IntPtr TelemetryStreamIntPtr, string IPAddress, string Port, bool bUseTCPProtocol);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryStream_SendString(IntPtr TelemetryStreamIntPtr, string Message);
		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryStream_SendBuffer(IntPtr TelemetryStreamIntPtr, byte[] MessageBuffer, UInt32 MessageSize);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern int TelemetryStream_Receive(IntPtr TelemetryStreamIntPtr, byte[] ReceiveBuffer, UInt32 BufferSize);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryStream_Shutdown(IntPtr TelemetryStreamIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryStream_IsActive(IntPtr TelemetryStreamIntPtr);

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool TelemetryManager_DestroyTelemetryStreamInstance(IntPtr TelemetryStreamIntPtr);

		public TelemetryStream(IntPtr InTelemetryStreamImplIntPtr)
		{
			TelemetryStreamImplIntPtr = InTelemetryStreamImplIntPtr;
		}

		~TelemetryStream()
		{
			TelemetryManager_DestroyTelemetryStreamInstance(TelemetryStreamImplIntPtr);
			TelemetryStreamImplIntPtr = IntPtr.Zero;
		}

		public UInt64 GetTelemetryStreamInstanceID()
		{
			return TelemetryStream_GetTelemetryStreamInstanceID(TelemetryStreamImplIntPtr);
		}

		public bool Connect(string IPAddress, string Port, bool bUseTCPProtocol)
		{
			return TelemetryStream_Connect(TelemetryStreamImplIntPtr, IPAddress, Port, bUseTCPProtocol);
		}

		public bool Send(string Message)
		{
			return TelemetryStream_SendString(TelemetryStreamImplIntPtr, Message);
		}

		public bool Send(byte[] MessageBuffer)
		{
			// The array length is sent as the size, so the whole buffer goes out; a null array
			// throws here before any native call.
			return TelemetryStream_SendBuffer(TelemetryStreamImplIntPtr, MessageBuffer, (UInt32)MessageBuffer.Length);
		}

		/// <summary>
		/// BufferSize is passed unchanged and is not compared with ReceiveBuffer.Length; the int
		/// result is the native return value as is.
		/// </summary>
		public int Receive(byte[] ReceiveBuffer, UInt32 BufferSize)
		{
			return TelemetryStream_Receive(TelemetryStreamImplIntPtr, ReceiveBuffer, BufferSize);
		}

		public bool Shutdown()
		{
			return TelemetryStream_Shutdown(TelemetryStreamImplIntPtr);
		}

		public bool IsActive()
		{
			return TelemetryStream_IsActive(TelemetryStreamImplIntPtr);
		}

		/// <summary>
		/// True only while the pointer is non-zero; it does not query the native side.
		/// </summary>
		public bool IsValid()
		{
			return TelemetryStreamImplIntPtr != IntPtr.Zero;
		}

		/// <summary>
		/// Internal so TelemetryManager can zero it; this class has no Dispose, so the finalizer is
		/// the only place in it that destroys the native stream.
		/// </summary>
		internal IntPtr TelemetryStreamImplIntPtr;
	};

}
