#include "DSRuntime.h"

#include <cstdarg>
#include <cstdio>

typedef void (*LogCallback)(const char* LogChannelName, const char* LogMessage);

static LogCallback GlobalLogCallback = nullptr;

void Log(const char* Channel, const char* Format, ...)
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

DS_EXPORT void LogHandler_SetGlobalLogCallback(LogCallback LogCallbackPointer)
{
	GlobalLogCallback = LogCallbackPointer;
}
