#include "DSRuntime.h"

#include <curl/curl.h>

bool bHTTPInitialized = false;

DS_EXPORT int HTTPManager_Initialize(int bInternalInitialization)
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	if(bInternalInitialization && curl_global_init(CURL_GLOBAL_DEFAULT) != CURLE_OK)
	{
		Log("HTTPManager", "libcurl could not be initialized");
		return 0;
	}
	bHTTPInitialized = true;
	Log("HTTPManager", "HTTP initialized %s", bInternalInitialization ? "internally" : "externally");
	return 1;
}
