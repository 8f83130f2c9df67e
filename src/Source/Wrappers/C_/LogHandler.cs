/*
 * Registers a managed delegate as the native library's global log callback, through one lazily
 * created shared handler whose field keeps the delegate alive.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVo.CSharpIntegration
{
	public class LogHandler
	{
		public delegate void LogDelegate(string LogChannelName, string LogMessage);

		const string DLLName = "libdsruntime";

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern void LogHandler_SetGlobalLogCallback(IntPtr LogCallbackIntPtr);

		private static LogHandler SingletonInstance;
		public static LogHandler GetInstance()
		{
			if(SingletonInstance == null)
			{
				SingletonInstance = new LogHandler();
			}
			return SingletonInstance;
		}

		private LogHandler()
		{}

		~LogHandler()
		{
			SingletonInstance = null;
		}

		public void SetGlobalLogCallback(LogHandler.LogDelegate LogCallbackDelegate)
		{
			// The delegate is stored before the pointer is handed over, so this handler references
			// it for as long as native code may call it.
			GlobalLogCallbackDelegate = LogCallbackDelegate;
			LogHandler_SetGlobalLogCallback(Marshal.GetFunctionPointerForDelegate(LogCallbackDelegate));
		}

		private LogHandler.LogDelegate GlobalLogCallbackDelegate;
	};
}
