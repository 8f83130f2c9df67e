/*
 * Routes native assertion reports to a managed callback. GetInstance lazily creates the one shared
 * handler, and SetGlobalAssertCallback turns a delegate into a function pointer and registers it
 * with the native library.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVo.CSharpIntegration
{
	public class AssertHandler
	{
		public delegate void AssertDelegate(string Condition, string FunctionName, string FileName, uint Line, string AssertMessage);
		public delegate void LogDelegate(string LogChannelName, string LogMessage);

		const string DLLName = "libdsruntime";

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern void AssertHandler_SetGlobalAssertCallback(IntPtr AssertCallbackIntPtr);

		private static AssertHandler SingletonInstance;
		public static AssertHandler GetInstance()
		{
			if(SingletonInstance == null)
			{
				SingletonInstance = new AssertHandler();
			}
			return SingletonInstance;
		}

		private AssertHandler()
		{}

		~AssertHandler()
		{
			SingletonInstance = null;
		}

		public void SetGlobalAssertCallback(AssertHandler.AssertDelegate AssertCallbackDelegate)
		{
			GlobalAssertCallbackDelegate = AssertCallbackDelegate;
			AssertHandler_SetGlobalAssertCallback(Marshal.GetFunctionPointerForDelegate(AssertCallbackDelegate));
		}

		/// <summary>
		/// Holds the registered delegate so it stays reachable while native code keeps only the raw
		/// function pointer. It is replaced on each new registration.
		/// </summary>
		private AssertHandler.AssertDelegate GlobalAssertCallbackDelegate;
	};
}
