#include "DSRuntime.h"

#include <map>
#include <new>

std::recursive_mutex RegistryMutex;

static std::map<uint64_t, Telemetry*> Telemetries;
static std::map<uint64_t, TelemetryStream*> TelemetryStreams;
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

Telemetry* FindTelemetry(void* Pointer)
{
	return FindByPointer(Telemetries, Pointer);
}

TelemetryStream* FindTelemetryStream(void* Pointer)
{
	return FindByPointer(TelemetryStreams, Pointer);
}

template<typename Type>
static Type* CreateInstance(std::map<uint64_t, Type*>& Instances, uint64_t& NextID)
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	void* Memory = MemoryAllocate(sizeof(Type));
	if(Memory == nullptr)
	{
		Log("TelemetryManager", "No memory for a new instance");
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

// Terminates or shuts the instance through its destructor, frees its memory and unregisters it.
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
	return CreateInstance(Telemetries, NextTelemetryID);
}

DS_EXPORT void* TelemetryManager_GetTelemetryInstanceByID(uint64_t TelemetryInstanceID)
{
	return GetInstanceByID(Telemetries, TelemetryInstanceID);
}

DS_EXPORT int TelemetryManager_DestroyTelemetryInstanceByID(uint64_t TelemetryInstanceID)
{
	return DestroyInstance(Telemetries, GetInstanceByID(Telemetries, TelemetryInstanceID));
}

DS_EXPORT void* TelemetryManager_CreateTelemetryStreamInstance()
{
	return CreateInstance(TelemetryStreams, NextTelemetryStreamID);
}

DS_EXPORT void* TelemetryManager_GetTelemetryStreamInstanceByID(uint64_t TelemetryStreamInstanceID)
{
	return GetInstanceByID(TelemetryStreams, TelemetryStreamInstanceID);
}

DS_EXPORT int TelemetryManager_DestroyTelemetryStreamInstanceByID(uint64_t TelemetryStreamInstanceID)
{
	return DestroyInstance(TelemetryStreams, GetInstanceByID(TelemetryStreams, TelemetryStreamInstanceID));
}

DS_EXPORT int TelemetryManager_DestroyTelemetryStreamInstance(void* TelemetryStreamInstance)
{
	return DestroyInstance(TelemetryStreams, static_cast<TelemetryStream*>(TelemetryStreamInstance));
}

DS_EXPORT void TelemetryManager_Release()
{
	std::lock_guard<std::recursive_mutex> Lock(RegistryMutex);
	while(!Telemetries.empty())
	{
		DestroyInstance(Telemetries, Telemetries.begin()->second);
	}
	while(!TelemetryStreams.empty())
	{
		DestroyInstance(TelemetryStreams, TelemetryStreams.begin()->second);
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
