// Stand-in for the telemetry servers: keeps and prints the records, and echoes stream messages.
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace CyveVo.Stubs
{
	public class TelemetryServer : IDisposable
	{
		public readonly List<(string Kind, NameValueCollection Headers, string Body)> Records = new();

		private readonly string ConfigurationFile;
		private readonly HttpListener HttpListener = new HttpListener();
		private readonly TcpListener StreamTcpListener;
		private readonly UdpClient StreamUdpClient;

		public static void Main(string[] Arguments)
		{
			new TelemetryServer(int.Parse(Arguments[0]), int.Parse(Arguments[1]), Arguments[2]);
			Console.WriteLine("TelemetryServer: listening");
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

		public void Dispose()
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
				Console.WriteLine($"record {Kind}: {string.Join(" ", new[] { "GameID", "BuildID", "SessionID", "OnlinePlatform", "UserID", "Key" }.Select(Name => $"{Name}={Headers[Name]}"))} Body={Body}");

				// Start is answered with the user ID's configuration, else the default one.
				if(Kind == "start")
				{
					using JsonDocument Configuration = JsonDocument.Parse(File.ReadAllText(ConfigurationFile));
					if(!Configuration.RootElement.TryGetProperty(Headers["UserID"] ?? "default", out JsonElement UserConfiguration))
					{
						UserConfiguration = Configuration.RootElement.GetProperty("default");
					}
					Context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(UserConfiguration.GetRawText()));
				}
				Context.Response.Close();
			}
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
