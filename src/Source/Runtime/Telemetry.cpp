#include "DSRuntime.h"

#include <cstdlib>
#include <curl/curl.h>
#include <random>

static bool IsEmpty(const char* Value)
{
	return Value == nullptr || *Value == '\0';
}

static size_t AppendReply(char* Data, size_t Size, size_t Count, void* Reply)
{
	static_cast<std::string*>(Reply)->append(Data, Size * Count);
	return Size * Count;
}

Telemetry::~Telemetry()
{
	Terminate();
}

// Posts the record to <DSRUNTIME_TELEMETRY_URL>/<Kind>; true on a 2xx reply.
bool Telemetry::Send(const TelemetryRecord& Record, std::string* Reply)
{
	const char* ServerURL = getenv("DSRUNTIME_TELEMETRY_URL");
	std::string RecordURL = std::string(ServerURL != nullptr ? ServerURL : "http://localhost:8080") + "/" + Record.Kind;
	const std::string Headers[][2] = { { "GameID", GameID }, { "BuildID", BuildID }, { "SessionID", SessionID }, { "OnlinePlatform", OnlinePlatformIdentifier }, { "UserID", OnlinePlatformUserID }, { "Key", Record.Key } };
	curl_slist* HeaderList = nullptr;
	for(const auto& Header : Headers)
	{
		HeaderList = curl_slist_append(HeaderList, (Header[0] + ": " + Header[1]).c_str());
	}
	std::string ReplyBody;
	CURL* Curl = curl_easy_init();
	curl_easy_setopt(Curl, CURLOPT_URL, RecordURL.c_str());
	curl_easy_setopt(Curl, CURLOPT_HTTPHEADER, HeaderList);
	curl_easy_setopt(Curl, CURLOPT_POSTFIELDS, Record.Data.c_str());
	curl_easy_setopt(Curl, CURLOPT_POSTFIELDSIZE, long(Record.Data.size()));
	curl_easy_setopt(Curl, CURLOPT_WRITEFUNCTION, AppendReply);
	curl_easy_setopt(Curl, CURLOPT_WRITEDATA, &ReplyBody);
	curl_easy_setopt(Curl, CURLOPT_NOSIGNAL, 1L);
	curl_easy_setopt(Curl, CURLOPT_TIMEOUT, 10L);
	CURLcode Result = curl_easy_perform(Curl);
	long Status = 0;
	curl_easy_getinfo(Curl, CURLINFO_RESPONSE_CODE, &Status);
	curl_easy_cleanup(Curl);
	curl_slist_free_all(HeaderList);
	if(Result != CURLE_OK || Status < 200 || Status >= 300)
	{
		Log("Telemetry", "The %s record of telemetry %llu was not taken: %s, HTTP %ld", Record.Kind.c_str(), (unsigned long long)ID, curl_easy_strerror(Result), Status);
		return false;
	}
	if(Reply != nullptr)
	{
		*Reply = ReplyBody;
	}
	return true;
}

bool Telemetry::Start(const char* InGameID, const char* InBuildID)
{
	if(!bHTTPInitialized || IsEmpty(InGameID) || IsEmpty(InBuildID) || bStarted || bTerminated)
	{
		Log("Telemetry", "Telemetry %llu cannot start: HTTP not initialized, an empty ID, or already started or terminated", (unsigned long long)ID);
		return false;
	}
	GameID = InGameID;
	BuildID = InBuildID;
	std::random_device RandomDevice;
	char NewSessionID[33];
	snprintf(NewSessionID, sizeof(NewSessionID), "%08x%08x%08x%08x", RandomDevice(), RandomDevice(), RandomDevice(), RandomDevice());
	SessionID = NewSessionID;
	std::string UserSpecificConfiguration;
	if(!Send({ "start", "", "" }, &UserSpecificConfiguration))
	{
		return false;
	}
	bStarted = true;
	Log("Telemetry", "Telemetry %llu started, session %s", (unsigned long long)ID, SessionID.c_str());
	if(!UserSpecificConfiguration.empty() && OnUserSpecificConfigurationAvailableCallback != nullptr)
	{
		OnUserSpecificConfigurationAvailableCallback(UserSpecificConfiguration.c_str());
	}
	return true;
}

bool Telemetry::Record(const char* Kind, const char* Key, const char* Data)
{
	if(!bStarted || bTerminated || IsEmpty(Key))
	{
		Log("Telemetry", "Telemetry %llu cannot take a %s record: not started, terminated, or an empty key", (unsigned long long)ID, Kind);
		return false;
	}
	if(bPaused)
	{
		HeldRecords.push_back({ Kind, Key, Data != nullptr ? Data : "" });
		return true;
	}
	return Send({ Kind, Key, Data != nullptr ? Data : "" }, nullptr);
}

void Telemetry::Resume()
{
	bPaused = false;
	for(const TelemetryRecord& HeldRecord : HeldRecords)
	{
		Send(HeldRecord, nullptr);
	}
	HeldRecords.clear();
}

void Telemetry::Terminate()
{
	if(bTerminated)
	{
		return;
	}
	if(bStarted)
	{
		Resume();
		Send({ "end", "", "" }, nullptr);
	}
	bTerminated = true;
	Log("Telemetry", "Telemetry %llu terminated", (unsigned long long)ID);
}

DS_EXPORT int Telemetry_Start(void* TelemetryPointer, const char* GameID, const char* BuildID)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, 0);
	return Instance->Start(GameID, BuildID);
}

DS_EXPORT int Telemetry_SetStateSerialized(void* TelemetryPointer, const char* StateKey, const char* StateData)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, 0);
	return Instance->Record("state", StateKey, StateData);
}

DS_EXPORT int Telemetry_SubmitSerialized(void* TelemetryPointer, const char* EventKey, const char* EventData)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, 0);
	return Instance->Record("event", EventKey, EventData);
}

DS_EXPORT int Telemetry_IsPaused(void* TelemetryPointer)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, 0);
	return Instance->bPaused;
}

DS_EXPORT void Telemetry_Pause(void* TelemetryPointer)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, );
	Instance->bPaused = true;
}

DS_EXPORT void Telemetry_Resume(void* TelemetryPointer)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, );
	Instance->Resume();
}

DS_EXPORT int Telemetry_IsTerminated(void* TelemetryPointer)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, 0);
	return Instance->bTerminated;
}

DS_EXPORT void Telemetry_Terminate(void* TelemetryPointer)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, );
	Instance->Terminate();
}

DS_EXPORT bool Telemetry_SetOnlinePlatformIdentifier(void* TelemetryPointer, const char* OnlinePlatformIdentifier)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, false);
	if(!bOnlinePlatformInitialized || IsEmpty(OnlinePlatformIdentifier))
	{
		return false;
	}
	Instance->OnlinePlatformIdentifier = OnlinePlatformIdentifier;
	return true;
}

DS_EXPORT bool Telemetry_SetOnlinePlatformUserID(void* TelemetryPointer, const char* OnlinePlatformUserID)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, false);
	if(!bOnlinePlatformInitialized || IsEmpty(OnlinePlatformUserID))
	{
		return false;
	}
	Instance->OnlinePlatformUserID = OnlinePlatformUserID;
	return true;
}

DS_EXPORT void Telemetry_SetOnUserSpecificConfigurationAvailableCallback(void* TelemetryPointer, void (*Callback)(const char*))
{
	DS_INSTANCE(Telemetry, TelemetryPointer, );
	Instance->OnUserSpecificConfigurationAvailableCallback = Callback;
}
