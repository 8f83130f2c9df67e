/*
 * Exposes the native HTTP initialization through a lazily created shared wrapper; Initialize
 * passes its flag straight through and returns the native result unchanged.
 */
namespace CyveVo.CSharpIntegration
{
	using System.Runtime.InteropServices;

	public class HTTPManager
	{
		const string DLLName = "libdsruntime";

		[DllImport(DLLName, CallingConvention = CallingConvention.Cdecl)]
		static extern bool HTTPManager_Initialize(bool bInternalInitialization);

		private static HTTPManager SingletonInstance;
		public static HTTPManager GetInstance()
		{
			if(SingletonInstance == null)
			{
				SingletonInstance = new HTTPManager();
			}
			return SingletonInstance;
		}

		/// <summary>
		/// No state is kept here, so each repeated call reaches the native side again.
		/// </summary>
		public bool Initialize(bool bInternalInitialization)
		{
			return HTTPManager_Initialize(bInternalInitialization);
		}
	};

}
