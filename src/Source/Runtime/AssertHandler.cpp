#include "DSRuntime.h"

#include <cstdio>

typedef void (*AssertCallback)(const char* Condition, const char* FunctionName, const char* FileName, uint32_t Line, const char* AssertMessage);

static AssertCallback GlobalAssertCallback = nullptr;

void AssertFailed(const char* Condition, const char* FunctionName, const char* FileName, uint32_t Line, const char* AssertMessage)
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

DS_EXPORT void AssertHandler_SetGlobalAssertCallback(AssertCallback AssertCallbackPointer)
{
	GlobalAssertCallback = AssertCallbackPointer;
}
