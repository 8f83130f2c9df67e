#pragma once

#include <cstddef>
#include <cstdint>
#include <mutex>
#include <string>
#include <vector>

#define DS_EXPORT extern "C" __attribute__((visibility("default")))

// Evaluates to the condition; a failed condition goes to the assert callback and never aborts.
#define DS_ASSERT(Condition, Message) ((Condition) ? true : (AssertFailed(#Condition, __func__, __FILE__, __LINE__, Message), false))

// Locks the registry and finds the live instance that Pointer names; otherwise asserts and returns FailureValue.
#define DS_INSTANCE(Type, Pointer, FailureValue) \
	std::unique_lock<std::recursive_mutex> Lock(RegistryMutex); \
	Type* Instance = Find##Type(Pointer); \
	if(!DS_ASSERT(Instance != nullptr, "Not a live " #Type " instance")) \
	{ \
		return FailureValue; \
	}

void Log(const char* Channel, const char* Format, ...);
void AssertFailed(const char* Condition, const char* FunctionName, const char* FileName, uint32_t Line, const char* AssertMessage);

// A free pool block, the smallest that fits, while a pool is constructed; otherwise the ordinary heap.
void* MemoryAllocate(size_t Size);
void MemoryFree(void* Memory);

extern std::recursive_mutex RegistryMutex;
extern bool bHTTPInitialized;
extern bool bOnlinePlatformInitialized;

struct TelemetryRecord
{
	std::string Kind;
	std::string Key;
	std::string Data;
};

class Telemetry
{
public:
	~Telemetry();
	bool Start(const char* InGameID, const char* InBuildID);
	bool Record(const char* Kind, const char* Key, const char* Data);
	void Resume();
	void Terminate();

	uint64_t ID = 0;
	bool bStarted = false;
	bool bPaused = false;
	bool bTerminated = false;
	std::string GameID;
	std::string BuildID;
	std::string SessionID;
	std::string OnlinePlatformIdentifier;
	std::string OnlinePlatformUserID;
	std::vector<TelemetryRecord> HeldRecords;
	void (*OnUserSpecificConfigurationAvailableCallback)(const char*) = nullptr;

private:
	bool Send(const TelemetryRecord& Record, std::string* Reply);
};

class TelemetryStream
{
public:
	~TelemetryStream();
	bool Connect(const char* IPAddress, const char* Port, bool bInUseTCPProtocol);
	bool Send(const void* Buffer, size_t Size);
	bool Shutdown();

	uint64_t ID = 0;
	int Socket = -1;
	bool bUseTCPProtocol = true;
};

Telemetry* FindTelemetry(void* Pointer);
TelemetryStream* FindTelemetryStream(void* Pointer);
