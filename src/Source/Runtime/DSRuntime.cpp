// libdsruntime. The online platform layer is a stand-in: no platform SDK (Steam and the like) is linked,
// and OnlinePlatformManager_Initialize only marks it initialized.
#include <algorithm>
#include <cerrno>
#include <cstdarg>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <curl/curl.h>
#include <map>
#include <mutex>
#include <netdb.h>
#include <new>
#include <random>
#include <string>
#include <sys/socket.h>
#include <unistd.h>
#include <vector>

#define DS_EXPORT extern "C" __attribute__((visibility("default")))

// A failed condition goes to the assert callback; it never aborts.
#define DS_ASSERT(Condition, Message) ((Condition) ? true : (AssertFailed(#Condition, __func__, __FILE__, __LINE__, Message), false))

// Locks the registry and finds the live instance at Pointer, else asserts and returns FailureValue.
#define DS_INSTANCE(Type, Pointer, FailureValue) \
	std::unique_lock<std::recursive_mutex> Lock(RegistryMutex); \
	Type* Instance = FindByPointer(Type##Instances, Pointer); \
	if(!DS_ASSERT(Instance != nullptr, "Not a live " #Type " instance")) \
	{ \
		return FailureValue; \
	}

typedef void (*LogCallback)(const char* LogChannelName, const char* LogMessage);
typedef void (*AssertCallback)(const char* Condition, const char* FunctionName, const char* FileName, uint32_t Line, const char* AssertMessage);

static LogCallback GlobalLogCallback = nullptr;
static AssertCallback GlobalAssertCallback = nullptr;

static void Log(const char* Channel, const char* Format, ...)
{
	char Message[1024];
	va_list Arguments;
	va_start(Arguments, Format);
	vsnprintf(Message, sizeof(Message), Format, Arguments);
	va_end(Arguments);

	if(GlobalLogCallback != nullptr)
	{
		GlobalLogCallback(Channel, Message);
	}
	else
	{
		printf("[%s] %s\n", Channel, Message);
		fflush(stdout);
	}
}

static void AssertFailed(const char* Condition, const char* FunctionName, const char* FileName, uint32_t Line, const char* AssertMessage)
{
	if(GlobalAssertCallback != nullptr)
	{
		GlobalAssertCallback(Condition, FunctionName, FileName, Line, AssertMessage);
	}
	else
	{
		fprintf(stderr, "Assertion failed: %s in %s (%s:%u): %s\n", Condition, FunctionName, FileName, Line, AssertMessage);
	}
}

DS_EXPORT void LogHandler_SetGlobalLogCallback(LogCallback LogCallbackPointer)
{
	GlobalLogCallback = LogCallbackPointer;
}

DS_EXPORT void AssertHandler_SetGlobalAssertCallback(AssertCallback AssertCallbackPointer)
{
	GlobalAssertCallback = AssertCallbackPointer;
}

struct MemoryPoolConfiguration
{
	uint32_t BlockSize;
	uint32_t BlockCount;
};

struct MemoryPool
{
	uint32_t BlockSize;
	uint8_t* Start;
	std::vector<bool> bUsedBlocks;
};

static const uint32_t BlockAlignment = 16;
static const MemoryPoolConfiguration DefaultMemoryPoolConfiguration[] = { { 64, 16 }, { 256, 16 } };

static std::recursive_mutex RegistryMutex;
static std::vector<MemoryPool> MemoryPools;
static void* OwnedHeap = nullptr;

static uint32_t AlignedBlockSize(uint32_t BlockSize)
{
	return (BlockSize + BlockAlignment - 1) / BlockAlignment * BlockAlignment;
}

// The smallest free pool block that fits while a pool is constructed, else the ordinary heap.
static void* MemoryAllocate(size_t Size)
{
	if(MemoryPools.empty())
	{
		return malloc(Size);
	}
	for(MemoryPool& Pool : MemoryPools)
	{
		auto FreeBlock = std::find(Pool.bUsedBlocks.begin(), Pool.bUsedBlocks.end(), false);
		if(Pool.BlockSize >= Size && FreeBlock != Pool.bUsedBlocks.end())
		{
			*FreeBlock = true;
			return Pool.Start + (FreeBlock - Pool.bUsedBlocks.begin()) * Pool.BlockSize;
		}
	}
	Log("MemoryManager", "No free block for %zu bytes", Size);
	return nullptr;
}

static void MemoryFree(void* Memory)
{
	uint8_t* Block = static_cast<uint8_t*>(Memory);
	for(MemoryPool& Pool : MemoryPools)
	{
		if(Block >= Pool.Start && Block < Pool.Start + Pool.BlockSize * Pool.bUsedBlocks.size())
		{
			Pool.bUsedBlocks[(Block - Pool.Start) / Pool.BlockSize] = false;
			return;
		}
	}
	free(Memory);
}

DS_EXPORT uint32_t MemoryManager_GetCustomMemoryPoolRequiredSize(const MemoryPoolConfiguration* Configuration, uint32_t MemoryPoolNum)
{
	uint32_t RequiredSize = 0;
	for(uint32_t Index = 0; Index < MemoryPoolNum; ++Index)
	{
		RequiredSize += AlignedBlockSize(Configuration[Index].BlockSize) * Configuration[Index].BlockCount;
	}
	return RequiredSize;
}

DS_EXPORT uint32_t MemoryManager_GetDefaultMemoryPoolRequiredSize()
{
	return MemoryManager_GetCustomMemoryPoolRequiredSize(DefaultMemoryPoolConfiguration, 2);
}

DS_EXPORT int MemoryManager_IsMemoryPoolConstructed()
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	return !MemoryPools.empty();
}

DS_EXPORT int MemoryManager_ConstructMemoryPoolWithCustomConfiguration(const MemoryPoolConfiguration* Configuration, uint32_t MemoryPoolNum, void* HeapStart)
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	if(!DS_ASSERT(MemoryPools.empty(), "A memory pool is already constructed"))
	{
		return 0;
	}
	uint32_t RequiredSize = MemoryManager_GetCustomMemoryPoolRequiredSize(Configuration, MemoryPoolNum);
	if(RequiredSize == 0)
	{
		Log("MemoryManager", "The memory pool configuration is empty");
		return 0;
	}
	if(HeapStart == nullptr)
	{
		HeapStart = OwnedHeap = aligned_alloc(BlockAlignment, RequiredSize);
	}
	uint8_t* Start = static_cast<uint8_t*>(HeapStart);
	for(uint32_t Index = 0; Index < MemoryPoolNum; ++Index)
	{
		uint32_t BlockSize = AlignedBlockSize(Configuration[Index].BlockSize);
		MemoryPools.push_back({ BlockSize, Start, std::vector<bool>(Configuration[Index].BlockCount, false) });
		Start += size_t(BlockSize) * Configuration[Index].BlockCount;
	}
	std::stable_sort(MemoryPools.begin(), MemoryPools.end(), [](const MemoryPool& A, const MemoryPool& B) { return A.BlockSize < B.BlockSize; });
	Log("MemoryManager", "Memory pool constructed: %u bytes", RequiredSize);
	return 1;
}

DS_EXPORT int MemoryManager_ConstructMemoryPoolWithDefaultConfiguration(void* HeapStart)
{
	return MemoryManager_ConstructMemoryPoolWithCustomConfiguration(DefaultMemoryPoolConfiguration, 2, HeapStart);
}

DS_EXPORT void MemoryManager_Release()
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	if(MemoryPools.empty())
	{
		return;
	}
	MemoryPools.clear();
	free(OwnedHeap);
	OwnedHeap = nullptr;
	Log("MemoryManager", "Memory pool released");
}

static bool bHTTPInitialized = false;
static bool bOnlinePlatformInitialized = false;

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

DS_EXPORT int OnlinePlatformManager_Initialize(int bInternalInitialization)
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	bOnlinePlatformInitialized = true;
	Log("OnlinePlatformManager", "Online platform initialized %s", bInternalInitialization ? "internally" : "externally");
	return 1;
}

static bool IsEmpty(const char* Value)
{
	return Value == nullptr || *Value == '\0';
}

static size_t AppendReply(char* Data, size_t Size, size_t Count, void* Reply)
{
	static_cast<std::string*>(Reply)->append(Data, Size * Count);
	return Size * Count;
}

static bool SetOnlinePlatformValue(std::string& Value, const char* NewValue)
{
	if(!bOnlinePlatformInitialized || IsEmpty(NewValue))
	{
		return false;
	}
	Value = NewValue;
	return true;
}

struct TelemetryRecord
{
	std::string Kind;
	std::string Key;
	std::string Data;
};

class Telemetry
{
public:
	~Telemetry()
	{
		Terminate();
	}

	bool Start(const char* InGameID, const char* InBuildID)
	{
		if(!bHTTPInitialized || IsEmpty(InGameID) || IsEmpty(InBuildID) || bStarted || bTerminated)
		{
			Log("Telemetry", "Cannot start: no HTTP, an empty ID, or started or terminated");
			return false;
		}
		GameID = InGameID;
		BuildID = InBuildID;
		std::random_device RandomDevice;
		char NewSessionID[33];
		snprintf(NewSessionID, sizeof(NewSessionID), "%08x%08x%08x%08x", RandomDevice(), RandomDevice(), RandomDevice(), RandomDevice());
		SessionID = NewSessionID;
		if(!Send({ "start", "", "" }))
		{
			return false;
		}
		bStarted = true;
		Log("Telemetry", "Telemetry started, session %s", SessionID.c_str());
		if(!Reply.empty() && OnUserSpecificConfigurationAvailableCallback != nullptr)
		{
			OnUserSpecificConfigurationAvailableCallback(Reply.c_str());
		}
		return true;
	}

	bool Record(const char* Kind, const char* Key, const char* Data)
	{
		if(!bStarted || bTerminated || IsEmpty(Key))
		{
			Log("Telemetry", "Refused the %s record: not started, terminated, or no key", Kind);
			return false;
		}
		TelemetryRecord NewRecord = { Kind, Key, Data != nullptr ? Data : "" };
		if(bPaused)
		{
			HeldRecords.push_back(NewRecord);
		}
		return bPaused || Send(NewRecord);
	}

	void Resume()
	{
		bPaused = false;
		for(const TelemetryRecord& HeldRecord : HeldRecords)
		{
			Send(HeldRecord);
		}
		HeldRecords.clear();
	}

	void Terminate()
	{
		if(bTerminated)
		{
			return;
		}
		if(bStarted)
		{
			Resume();
			Send({ "end", "", "" });
		}
		bTerminated = true;
		Log("Telemetry", "Telemetry terminated");
	}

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
	std::string Reply;
	void (*OnUserSpecificConfigurationAvailableCallback)(const char*) = nullptr;

private:
	// Posts the record to <DSRUNTIME_TELEMETRY_URL>/<Kind>; true on a 2xx reply, kept in Reply.
	bool Send(const TelemetryRecord& Record)
	{
		const char* ServerURL = getenv("DSRUNTIME_TELEMETRY_URL");
		std::string RecordURL = std::string(ServerURL != nullptr ? ServerURL : "http://localhost:8080") + "/" + Record.Kind;
		const std::string Headers[][2] = { { "GameID", GameID }, { "BuildID", BuildID }, { "SessionID", SessionID }, { "OnlinePlatform", OnlinePlatformIdentifier }, { "UserID", OnlinePlatformUserID }, { "Key", Record.Key } };
		curl_slist* HeaderList = nullptr;
		for(const auto& Header : Headers)
		{
			HeaderList = curl_slist_append(HeaderList, (Header[0] + ": " + Header[1]).c_str());
		}
		Reply.clear();
		CURL* Curl = curl_easy_init();
		curl_easy_setopt(Curl, CURLOPT_URL, RecordURL.c_str());
		curl_easy_setopt(Curl, CURLOPT_HTTPHEADER, HeaderList);
		curl_easy_setopt(Curl, CURLOPT_POSTFIELDS, Record.Data.c_str());
		curl_easy_setopt(Curl, CURLOPT_POSTFIELDSIZE, long(Record.Data.size()));
		curl_easy_setopt(Curl, CURLOPT_WRITEFUNCTION, AppendReply);
		curl_easy_setopt(Curl, CURLOPT_WRITEDATA, &Reply);
		curl_easy_setopt(Curl, CURLOPT_NOSIGNAL, 1L);
		curl_easy_setopt(Curl, CURLOPT_TIMEOUT, 10L);
		CURLcode Result = curl_easy_perform(Curl);
		long Status = 0;
		curl_easy_getinfo(Curl, CURLINFO_RESPONSE_CODE, &Status);
		curl_easy_cleanup(Curl);
		curl_slist_free_all(HeaderList);
		if(Result != CURLE_OK || Status < 200 || Status >= 300)
		{
			Log("Telemetry", "The %s record was not taken: %s, HTTP %ld", Record.Kind.c_str(), curl_easy_strerror(Result), Status);
			return false;
		}
		return true;
	}
};

class TelemetryStream
{
public:
	~TelemetryStream()
	{
		Shutdown();
	}

	bool Connect(const char* IPAddress, const char* Port, bool bInUseTCPProtocol)
	{
		const char* Protocol = bInUseTCPProtocol ? "TCP" : "UDP";
		if(Socket >= 0)
		{
			Log("TelemetryStream", "Stream is already active");
			return false;
		}
		addrinfo Hints = {};
		Hints.ai_family = AF_UNSPEC;
		Hints.ai_socktype = bInUseTCPProtocol ? SOCK_STREAM : SOCK_DGRAM;
		addrinfo* Addresses = nullptr;
		int Error = getaddrinfo(IPAddress, Port, &Hints, &Addresses);
		for(addrinfo* Address = Error == 0 ? Addresses : nullptr; Address != nullptr && Socket < 0; Address = Address->ai_next)
		{
			Socket = socket(Address->ai_family, Address->ai_socktype, Address->ai_protocol);
			if(Socket >= 0 && connect(Socket, Address->ai_addr, Address->ai_addrlen) != 0)
			{
				close(Socket);
				Socket = -1;
			}
		}
		if(Addresses != nullptr)
		{
			freeaddrinfo(Addresses);
		}
		if(Socket < 0)
		{
			Log("TelemetryStream", "Stream cannot connect to %s:%s over %s: %s", IPAddress, Port, Protocol, Error != 0 ? gai_strerror(Error) : strerror(errno));
			return false;
		}
		bUseTCPProtocol = bInUseTCPProtocol;
		Log("TelemetryStream", "Stream connected to %s:%s over %s", IPAddress, Port, Protocol);
		return true;
	}

	bool Send(const void* Buffer, size_t Size)
	{
		size_t SentSize = 0;
		while(Socket >= 0 && SentSize < Size)
		{
			ssize_t Count = send(Socket, static_cast<const char*>(Buffer) + SentSize, Size - SentSize, MSG_NOSIGNAL);
			if(Count < 0)
			{
				Log("TelemetryStream", "Stream cannot send: %s", strerror(errno));
				return false;
			}
			SentSize += Count;
		}
		return Socket >= 0;
	}

	bool Shutdown()
	{
		if(Socket < 0)
		{
			return false;
		}
		shutdown(Socket, SHUT_RDWR);
		close(Socket);
		Socket = -1;
		Log("TelemetryStream", "Stream shut down");
		return true;
	}

	uint64_t ID = 0;
	int Socket = -1;
	bool bUseTCPProtocol = true;
};

static std::map<uint64_t, Telemetry*> TelemetryInstances;
static std::map<uint64_t, TelemetryStream*> TelemetryStreamInstances;
static uint64_t NextTelemetryID = 1;
static uint64_t NextTelemetryStreamID = 1;

template<typename Type>
static Type* FindByPointer(const std::map<uint64_t, Type*>& Instances, void* Pointer)
{
	for(const auto& Entry : Instances)
	{
		if(Entry.second == Pointer)
		{
			return Entry.second;
		}
	}
	return nullptr;
}

template<typename Type>
static Type* CreateInstance(std::map<uint64_t, Type*>& Instances, uint64_t& NextID)
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	void* Memory = MemoryAllocate(sizeof(Type));
	if(Memory == nullptr)
	{
		return nullptr;
	}
	Type* Instance = new(Memory) Type();
	Instance->ID = NextID++;
	Instances[Instance->ID] = Instance;
	return Instance;
}

template<typename Type>
static Type* GetInstanceByID(const std::map<uint64_t, Type*>& Instances, uint64_t ID)
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	auto Entry = Instances.find(ID);
	return Entry != Instances.end() ? Entry->second : nullptr;
}

template<typename Type>
static int DestroyInstance(std::map<uint64_t, Type*>& Instances, Type* Instance)
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	if(Instance == nullptr || FindByPointer(Instances, Instance) == nullptr)
	{
		return 0;
	}
	Instances.erase(Instance->ID);
	Instance->~Type();
	MemoryFree(Instance);
	return 1;
}

DS_EXPORT void* TelemetryManager_CreateTelemetryInstance()
{
	return CreateInstance(TelemetryInstances, NextTelemetryID);
}

DS_EXPORT void* TelemetryManager_GetTelemetryInstanceByID(uint64_t TelemetryInstanceID)
{
	return GetInstanceByID(TelemetryInstances, TelemetryInstanceID);
}

DS_EXPORT int TelemetryManager_DestroyTelemetryInstanceByID(uint64_t TelemetryInstanceID)
{
	return DestroyInstance(TelemetryInstances, GetInstanceByID(TelemetryInstances, TelemetryInstanceID));
}

DS_EXPORT void* TelemetryManager_CreateTelemetryStreamInstance()
{
	return CreateInstance(TelemetryStreamInstances, NextTelemetryStreamID);
}

DS_EXPORT void* TelemetryManager_GetTelemetryStreamInstanceByID(uint64_t TelemetryStreamInstanceID)
{
	return GetInstanceByID(TelemetryStreamInstances, TelemetryStreamInstanceID);
}

DS_EXPORT int TelemetryManager_DestroyTelemetryStreamInstanceByID(uint64_t TelemetryStreamInstanceID)
{
	return DestroyInstance(TelemetryStreamInstances, GetInstanceByID(TelemetryStreamInstances, TelemetryStreamInstanceID));
}

DS_EXPORT int TelemetryManager_DestroyTelemetryStreamInstance(void* TelemetryStreamInstance)
{
	return DestroyInstance(TelemetryStreamInstances, static_cast<TelemetryStream*>(TelemetryStreamInstance));
}

DS_EXPORT void TelemetryManager_Release()
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	while(!TelemetryInstances.empty())
	{
		DestroyInstance(TelemetryInstances, TelemetryInstances.begin()->second);
	}
	while(!TelemetryStreamInstances.empty())
	{
		DestroyInstance(TelemetryStreamInstances, TelemetryStreamInstances.begin()->second);
	}
}

DS_EXPORT uint64_t Telemetry_GetTelemetryInstanceID(void* TelemetryPointer)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, 0);
	return Instance->ID;
}

DS_EXPORT uint64_t TelemetryStream_GetTelemetryStreamInstanceID(void* TelemetryStreamPointer)
{
	DS_INSTANCE(TelemetryStream, TelemetryStreamPointer, 0);
	return Instance->ID;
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
	return SetOnlinePlatformValue(Instance->OnlinePlatformIdentifier, OnlinePlatformIdentifier);
}

DS_EXPORT bool Telemetry_SetOnlinePlatformUserID(void* TelemetryPointer, const char* OnlinePlatformUserID)
{
	DS_INSTANCE(Telemetry, TelemetryPointer, false);
	return SetOnlinePlatformValue(Instance->OnlinePlatformUserID, OnlinePlatformUserID);
}

DS_EXPORT void Telemetry_SetOnUserSpecificConfigurationAvailableCallback(void* TelemetryPointer, void (*Callback)(const char*))
{
	DS_INSTANCE(Telemetry, TelemetryPointer, );
	Instance->OnUserSpecificConfigurationAvailableCallback = Callback;
}

DS_EXPORT int TelemetryStream_Connect(void* TelemetryStreamPointer, const char* IPAddress, const char* Port, int bUseTCPProtocol)
{
	DS_INSTANCE(TelemetryStream, TelemetryStreamPointer, 0);
	return Instance->Connect(IPAddress, Port, bUseTCPProtocol);
}

DS_EXPORT int TelemetryStream_SendString(void* TelemetryStreamPointer, const char* Message)
{
	DS_INSTANCE(TelemetryStream, TelemetryStreamPointer, 0);
	return Instance->Send(Message, Message != nullptr ? strlen(Message) : 0);
}

DS_EXPORT int TelemetryStream_SendBuffer(void* TelemetryStreamPointer, const uint8_t* MessageBuffer, uint32_t MessageSize)
{
	DS_INSTANCE(TelemetryStream, TelemetryStreamPointer, 0);
	return Instance->Send(MessageBuffer, MessageSize);
}

// The registry is unlocked while the read blocks, so that another thread can shut the stream.
DS_EXPORT int TelemetryStream_Receive(void* TelemetryStreamPointer, uint8_t* ReceiveBuffer, uint32_t BufferSize)
{
	DS_INSTANCE(TelemetryStream, TelemetryStreamPointer, -1);
	int Socket = Instance->Socket;
	if(Socket < 0)
	{
		return -1;
	}
	Lock.unlock();
	ssize_t Count = recv(Socket, ReceiveBuffer, BufferSize, 0);
	int ReceiveError = errno;
	Lock.lock();
	if(Count < 0)
	{
		Log("TelemetryStream", "Stream cannot receive: %s", strerror(ReceiveError));
		return -1;
	}
	if(Count == 0 && FindByPointer(TelemetryStreamInstances, TelemetryStreamPointer) == Instance && Instance->Socket == Socket && Instance->bUseTCPProtocol)
	{
		Log("TelemetryStream", "Stream closed by its peer");
		Instance->Shutdown();
	}
	return int(Count);
}

DS_EXPORT int TelemetryStream_Shutdown(void* TelemetryStreamPointer)
{
	DS_INSTANCE(TelemetryStream, TelemetryStreamPointer, 0);
	return Instance->Shutdown();
}

DS_EXPORT int TelemetryStream_IsActive(void* TelemetryStreamPointer)
{
	DS_INSTANCE(TelemetryStream, TelemetryStreamPointer, 0);
	return Instance->Socket >= 0;
}
