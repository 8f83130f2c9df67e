#include "DSRuntime.h"

#include <cerrno>
#include <cstring>
#include <netdb.h>
#include <sys/socket.h>
#include <unistd.h>

TelemetryStream::~TelemetryStream()
{
	if(Socket >= 0)
	{
		Shutdown();
	}
}

bool TelemetryStream::Connect(const char* IPAddress, const char* Port, bool bInUseTCPProtocol)
{
	const char* Protocol = bInUseTCPProtocol ? "TCP" : "UDP";
	if(Socket >= 0)
	{
		Log("TelemetryStream", "Stream %llu is already active", (unsigned long long)ID);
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
		Log("TelemetryStream", "Stream %llu cannot connect to %s:%s over %s: %s", (unsigned long long)ID, IPAddress, Port, Protocol, Error != 0 ? gai_strerror(Error) : strerror(errno));
		return false;
	}
	bUseTCPProtocol = bInUseTCPProtocol;
	Log("TelemetryStream", "Stream %llu connected to %s:%s over %s", (unsigned long long)ID, IPAddress, Port, Protocol);
	return true;
}

bool TelemetryStream::Send(const void* Buffer, size_t Size)
{
	size_t SentSize = 0;
	while(Socket >= 0 && SentSize < Size)
	{
		ssize_t Count = send(Socket, static_cast<const char*>(Buffer) + SentSize, Size - SentSize, MSG_NOSIGNAL);
		if(Count < 0)
		{
			Log("TelemetryStream", "Stream %llu cannot send: %s", (unsigned long long)ID, strerror(errno));
			return false;
		}
		SentSize += Count;
	}
	return Socket >= 0;
}

bool TelemetryStream::Shutdown()
{
	if(Socket < 0)
	{
		return false;
	}
	shutdown(Socket, SHUT_RDWR);
	close(Socket);
	Socket = -1;
	Log("TelemetryStream", "Stream %llu shut down", (unsigned long long)ID);
	return true;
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
	if(Count == 0 && FindTelemetryStream(TelemetryStreamPointer) == Instance && Instance->Socket == Socket && Instance->bUseTCPProtocol)
	{
		Log("TelemetryStream", "Stream %llu was closed by its peer", (unsigned long long)Instance->ID);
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
