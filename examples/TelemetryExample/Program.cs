// A session and a TCP stream against stubs/TelemetryServer: TelemetryExample <StreamHost> <StreamPort>
using CyveVo.CSharpIntegration;

// Both callbacks are set first so that lines and assertions raised by the pool and managers below
// reach the console.
LogHandler.GetInstance().SetGlobalLogCallback((Channel, Message) => Console.WriteLine($"log [{Channel}] {Message}"));
AssertHandler.GetInstance().SetGlobalAssertCallback((Condition, FunctionName, FileName, Line, AssertMessage) => Console.WriteLine($"assert {Condition}: {AssertMessage}"));

Console.WriteLine($"pool: {MemoryManager.GetInstance().ConstructMemoryPool()}, HTTP: {HTTPManager.GetInstance().Initialize(true)}, platform: {OnlinePlatformManager.GetInstance().Initialize(true)}");
Telemetry Session = TelemetryManager.GetInstance().CreateTelemetryInstance();
Console.WriteLine($"identity: {Session.SetOnlinePlatformIdentifier("Steam")} {Session.SetOnlinePlatformUserID("Player42")}");
Session.SetOnUserSpecificConfigurationAvailableCallback(Configuration => Console.WriteLine($"user configuration: {Configuration}"));
// Start must come before the state and event records, as a record submitted outside a started
// session is refused.
Console.WriteLine($"start: {Session.Start("ExampleGame", "1.0")}, state: {Session.SetStateSerialized("Level", "{\"Name\":\"Harbour\"}")}, event: {Session.SubmitSerialized("Score", "10")}");
Session.Pause();
// An event submitted while paused is still accepted and reaches the server after the session
// resumes.
Console.WriteLine($"paused: {Session.IsPaused()}, event: {Session.SubmitSerialized("Score", "20")}");
Session.Resume();
Console.WriteLine($"resumed, event: {Session.SubmitSerialized("Score", "30")}");

TelemetryStream Stream = TelemetryManager.GetInstance().CreateTelemetryStreamInstance();
byte[] Buffer = new byte[256];
// A true third argument selects TCP; the host and port are passed as strings.
Console.WriteLine($"connect: {Stream.Connect(args[0], args[1], true)}, send: {Stream.Send("Hello stream")}");
int Count = Stream.Receive(Buffer, 256);
// Receive returns -1 in the wrong state, so the count is clamped to 0 before decoding.
Console.WriteLine($"received: {System.Text.Encoding.UTF8.GetString(Buffer, 0, Math.Max(Count, 0))}, shutdown: {Stream.Shutdown()}");

Session.Release();
// Releasing the manager also ends the stream, which has no release of its own here.
TelemetryManager.GetInstance().Release();
MemoryManager.GetInstance().Release();
