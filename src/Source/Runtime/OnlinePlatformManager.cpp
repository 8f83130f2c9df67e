// Stand-in for the online platform layer: no platform SDK (Steam and the like) is linked.
// It only marks the online platform layer initialized.
#include "DSRuntime.h"

bool bOnlinePlatformInitialized = false;

DS_EXPORT int OnlinePlatformManager_Initialize(int bInternalInitialization)
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	bOnlinePlatformInitialized = true;
	Log("OnlinePlatformManager", "Online platform initialized %s", bInternalInitialization ? "internally" : "externally");
	return 1;
}
