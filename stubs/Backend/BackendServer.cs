// Stand-in for the game's web service (the one AzureServiceManager calls at baseAddress + endpoint):
// a plain HTTP server on 127.0.0.1. GET values come in the query string, POST values as a form; the
// answer is JSON. A login token it does not know gives 403 Forbidden. Run it alone (Main) or start it
// from a test or the host with BackendServer.Start.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public class BackendServer
{
	private readonly HttpListener listener = new HttpListener();
	private readonly BackendService service;

	private BackendServer(BackendState state, int port)
	{
		State = state;
		service = new BackendService(state);
		BaseAddress = "http://127.0.0.1:" + port + "/";
		service.BaseAddress = BaseAddress;
		listener.Prefixes.Add(BaseAddress);
	}

	/// <summary>Ends in "/"; the client's baseAddress.</summary>
	public string BaseAddress { get; private set; }

	/// <summary>The in-memory state; lock it when changing it while the server runs.</summary>
	public BackendState State { get; private set; }

	/// <summary>Starts on the port, or on a free loopback port when it is 0, with the state from seed.json beside this assembly.</summary>
	public static BackendServer Start(int port = 0)
	{
		string seedPath = Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location), "seed.json");
		BackendServer server = new BackendServer(BackendState.Load(seedPath), port == 0 ? FreePort() : port);
		server.listener.Start();
		Task.Run(server.Serve);
		return server;
	}

	public void Stop()
	{
		listener.Close();
	}

	private static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	private async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception) when (!listener.IsListening)
			{
				return;
			}
			catch (HttpListenerException)
			{
				continue;
			}
			try
			{
				Answer(context);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
	}

	private void Answer(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		NameValueCollection values = new NameValueCollection(request.QueryString);
		if (request.HttpMethod == "POST")
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				values.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
		}
		string endpoint = request.Url.AbsolutePath.Trim('/');

		BackendService.Answer answer;
		lock (State)
			answer = service.Handle(endpoint, values);

		HttpListenerResponse response = context.Response;
		response.StatusCode = answer.Status;
		response.ContentType = answer.ContentType;
		response.ContentLength64 = answer.Body.Length;
		try
		{
			response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
			response.Close();
		}
		catch (Exception)
		{
			response.Abort();
		}
	}

	public static void Main(string[] args)
	{
		int port = 8089;
		string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BACKEND_PORT");
		if (!string.IsNullOrEmpty(setting))
			port = int.Parse(setting);
		BackendServer server = Start(port);
		Console.WriteLine("Backend stand-in listening on " + server.BaseAddress);
		Thread.Sleep(Timeout.Infinite);
	}
}
