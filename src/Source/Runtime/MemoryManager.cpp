#include "DSRuntime.h"

#include <algorithm>
#include <cstdlib>

struct MemoryPoolConfiguration
{
	uint32_t BlockSize;
	uint32_t BlockCount;
};

struct MemoryPool
{
	uint32_t BlockSize;
	uint32_t BlockCount;
	uint8_t* Start;
	std::vector<bool> bUsedBlocks;
};

static const uint32_t BlockAlignment = 16;
static const MemoryPoolConfiguration DefaultMemoryPoolConfiguration[] = { { 64, 16 }, { 256, 16 } };
static_assert(sizeof(TelemetryStream) <= 64 && sizeof(Telemetry) <= 256, "The default blocks must hold the instances");

static std::vector<MemoryPool> MemoryPools;
static void* OwnedHeap = nullptr;

static uint32_t AlignedBlockSize(uint32_t BlockSize)
{
	return (BlockSize + BlockAlignment - 1) / BlockAlignment * BlockAlignment;
}

void* MemoryAllocate(size_t Size)
{
	if(MemoryPools.empty())
	{
		return malloc(Size);
	}
	for(MemoryPool& Pool : MemoryPools)
	{
		if(Pool.BlockSize < Size)
		{
			continue;
		}
		auto FreeBlock = std::find(Pool.bUsedBlocks.begin(), Pool.bUsedBlocks.end(), false);
		if(FreeBlock != Pool.bUsedBlocks.end())
		{
			*FreeBlock = true;
			return Pool.Start + (FreeBlock - Pool.bUsedBlocks.begin()) * Pool.BlockSize;
		}
	}
	Log("MemoryManager", "No free block of %zu bytes in the memory pool", Size);
	return nullptr;
}

void MemoryFree(void* Memory)
{
	uint8_t* Block = static_cast<uint8_t*>(Memory);
	for(MemoryPool& Pool : MemoryPools)
	{
		if(Block >= Pool.Start && Block < Pool.Start + size_t(Pool.BlockSize) * Pool.BlockCount)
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
		MemoryPools.push_back({ BlockSize, Configuration[Index].BlockCount, Start, std::vector<bool>(Configuration[Index].BlockCount, false) });
		Start += size_t(BlockSize) * Configuration[Index].BlockCount;
	}
	std::stable_sort(MemoryPools.begin(), MemoryPools.end(), [](const MemoryPool& A, const MemoryPool& B) { return A.BlockSize < B.BlockSize; });
	Log("MemoryManager", "Memory pool constructed: %u pools, %u bytes in %s memory", MemoryPoolNum, RequiredSize, OwnedHeap != nullptr ? "runtime" : "caller");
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
