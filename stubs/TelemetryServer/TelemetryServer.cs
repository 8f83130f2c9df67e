// Stand-in for the telemetry servers, for the example and the tests: it keeps and prints each telemetry
// record posted over HTTP, answers start with the user's configuration, and echoes stream messages over TCP and UDP.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CyveVo.Stubs
{
	public class TelemetryServer
	{
		public readonly List<(string Kind, NameValueCollection Headers, string Body)> Records = new List<(string, NameValueCollection, string)>();

		private static readonly string[] HeaderNames = { "GameID", "BuildID", "SessionID", "OnlinePlatform", "UserID", "Key" };
		private readonly string ConfigurationFile;
		private readonly HttpListener HttpListener = new HttpListener();
		private readonly TcpListener StreamTcpListener;
		private readonly UdpClient StreamUdpClient;

		public static void Main(string[] Arguments)
		{
			new TelemetryServer(int.Parse(Arguments[0]), int.Parse(Arguments[1]), Arguments[2]);
			Console.WriteLine($"TelemetryServer: HTTP on http://localhost:{Arguments[0]}/, streams on port {Arguments[1]}");
			Thread.Sleep(Timeout.Infinite);
		}

		public TelemetryServer(int HttpPort, int StreamPort, string InConfigurationFile)
		{
			ConfigurationFile = InConfigurationFile;
			HttpListener.Prefixes.Add($"http://localhost:{HttpPort}/");
			HttpListener.Start();
			StreamTcpListener = new TcpListener(IPAddress.Loopback, StreamPort);
			StreamTcpListener.Start();
			StreamUdpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, StreamPort));
			Task.Run(ServeHttp);
			Task.Run(ServeTcp);
			Task.Run(ServeUdp);
		}

		public void Stop()
		{
			HttpListener.Close();
			StreamTcpListener.Stop();
			StreamUdpClient.Close();
		}

		private async Task ServeHttp()
		{
			while(true)
			{
				HttpListenerContext Context = await HttpListener.GetContextAsync();
				string Kind = Context.Request.Url.AbsolutePath.Trim('/');
				NameValueCollection Headers = Context.Request.Headers;
				string Body = new StreamReader(Context.Request.InputStream).ReadToEnd();
				lock(Records)
				{
					Records.Add((Kind, Headers, Body));
				}
				Console.WriteLine($"record {Kind}: {string.Join(" ", HeaderNames.Select(Name => $"{Name}={Headers[Name]}"))} Body={Body}");

				string Reply = (Kind == "start") ? GetUserConfiguration(Headers["UserID"]) : "";
				Context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(Reply));
				Context.Response.Close();
			}
		}

		// The configuration file's member named by the user ID, else its default member.
		private string GetUserConfiguration(string UserID)
		{
			using JsonDocument Configuration = JsonDocument.Parse(File.ReadAllText(ConfigurationFile));
			JsonElement UserConfiguration;
			if(!Configuration.RootElement.TryGetProperty(UserID ?? "default", out UserConfiguration))
			{
				UserConfiguration = Configuration.RootElement.GetProperty("default");
			}
			return UserConfiguration.GetRawText();
		}

		private async Task ServeTcp()
		{
			while(true)
			{
				TcpClient Client = await StreamTcpListener.AcceptTcpClientAsync();
				_ = Task.Run(async () =>
				{
					using NetworkStream Stream = Client.GetStream();
					byte[] Buffer = new byte[4096];
					int Count;
					while((Count = await Stream.ReadAsync(Buffer)) > 0)
					{
						Console.WriteLine($"stream tcp: {Encoding.UTF8.GetString(Buffer, 0, Count)}");
						await Stream.WriteAsync(Buffer.AsMemory(0, Count));
					}
					Client.Close();
				});
			}
		}

		private async Task ServeUdp()
		{
			while(true)
			{
				UdpReceiveResult Message = await StreamUdpClient.ReceiveAsync();
				Console.WriteLine($"stream udp: {Encoding.UTF8.GetString(Message.Buffer)}");
				await StreamUdpClient.SendAsync(Message.Buffer, Message.RemoteEndPoint);
			}
		}
	};
}
