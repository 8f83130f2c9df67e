/*
 * Provides one lazily created wrapper over the native online-platform initialization; Initialize
 * forwards its flag and returns the native success value.
 */
namespace CyveVo.CSharpIntegration
{
	using System.Runtime.InteropServices;

	public class OnlinePlatformManager
	{
		const string DLLName = "libdsruntime";

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool OnlinePlatformManager_Initialize(bool bInternalInitialization);

		private static OnlinePlatformManager SingletonInstance;
		public static OnlinePlatformManager GetInstance()
		{
			if(SingletonInstance == null)
			{
				SingletonInstance = new OnlinePlatformManager();
			}
			return SingletonInstance;
		}

		private OnlinePlatformManager()
		{}

		/// <summary>
		/// Clears the shared reference so a later GetInstance creates a new wrapper; nothing native
		/// is released here.
		/// </summary>
		~OnlinePlatformManager()
		{
			SingletonInstance = null;
		}

		public bool Initialize(bool bInternalInitialization)
		{
			return OnlinePlatformManager_Initialize(bInternalInitialization);
		}
	};
}
