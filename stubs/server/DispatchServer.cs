// Stands in for the dispatch server the app calls: POST /MediDrive5/{Method} (the app's
// ServiceCalls) and POST /autotest/{Method} (TestServiceCalls), JSON in and out, state in memory
// seeded from data.json. Run with: dotnet run --project stubs/server -- --urls http://127.0.0.1:5080
using System.Text.Encodings.Web;
using System.Text.Json;

namespace galbevan.mobile3.server;

public static class DispatchServer
{
	public const string DefaultUrl = "http://127.0.0.1:5080";

	/// <summary>The state of the server started last (tests read it to check what the app sent).</summary>
	public static ServerState State { get; private set; }

	internal static readonly JsonSerializerOptions Json = new()
	{
		PropertyNameCaseInsensitive = true,
		AllowTrailingCommas = true,
		ReadCommentHandling = JsonCommentHandling.Skip,
		Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
	};

	static ServerResponse Fail(string message) => new() { IsSuccess = false, Message = message };

	static readonly Dictionary<string, Func<ServerState, string, object>> MediDrive5 = new(StringComparer.OrdinalIgnoreCase)
	{
		["Login"] = Call<LoginMessage>((s, m) => s.Login(m), e => new LoginResponse { ErrorMessage = e }),
		["InspectionLogin"] = Call<LoginMessage>((s, m) => s.InspectionLogin(m), e => new LoginResponse { ErrorMessage = e }),
		["GetDriverSchedule"] = Call<LoginMessage>((s, m) => s.GetDriverSchedule(m), e => new RunInfo { ErrMsg = e }),
		["PostActionMessage"] = Call<List<ActionMessage>>((s, m) => s.PostActionMessage(m), e => new ActionMessageResponse { serverResponse = Fail(e) }),
		["PostDriverMessage"] = Call<DriverMessage>((s, m) => s.PostDriverMessage(m), Fail),
		["UploadPicture"] = Call<PictureMessage>((s, m) => s.UploadPicture(m), Fail),
		["Logout"] = Call<LogoffMessage>((s, m) => s.Logout(m), Fail),
	};

	static readonly Dictionary<string, Func<ServerState, string, object>> AutoTest = new(StringComparer.OrdinalIgnoreCase)
	{
		["GetUnscheduledTrips"] = Call<GetUnscheduledTripsMessage>((s, m) => s.GetUnscheduledTrips(m), e => new GetUnscheduledTripsResponse { Response = Fail(e) }),
		["PerformScheduleAction"] = Call<TestSchAction>((s, m) => s.PerformScheduleAction(m), Fail),
		["SendMessage"] = Call<SendMessageMessage>((s, m) => s.SendMessage(m), Fail),
	};

	/// <summary>Parses the body as T and runs the handler under the state lock; any failure becomes the method's error shape.</summary>
	static Func<ServerState, string, object> Call<T>(Func<ServerState, T, object> handle, Func<string, object> fail) => (state, body) =>
	{
		T message;
		try { message = JsonSerializer.Deserialize<T>(body, Json); }
		catch (Exception e) { return fail("The request could not be read: " + e.Message); }
		if (message == null)
			return fail("The request was empty.");
		try { lock (state) return handle(state, message); }
		catch (Exception e) { return fail("Server error: " + e.Message); }
	};

	static async Task<IResult> Dispatch(Dictionary<string, Func<ServerState, string, object>> methods, ServerState state, string method, HttpRequest request)
	{
		using var reader = new StreamReader(request.Body);
		var body = await reader.ReadToEndAsync();
		if (!methods.TryGetValue(method, out var call))
			return Results.Text(JsonSerializer.Serialize(Fail("Unknown method " + method + "."), Json), "application/json", statusCode: 404);
		return Results.Text(JsonSerializer.Serialize(call(state, body), Json), "application/json");
	}

	/// <summary>Builds the server; url (else --urls, else DefaultUrl) is where it listens, dataFile the seed (default data.json beside the assembly).</summary>
	public static WebApplication Create(string[] args, string url = null, string dataFile = null)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		if (url != null || builder.Configuration["urls"] == null)
			builder.WebHost.UseUrls(url ?? DefaultUrl);
		var app = builder.Build();
		var state = ServerState.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
		app.MapPost("/MediDrive5/{method}", (string method, HttpRequest request) => Dispatch(MediDrive5, state, method, request));
		app.MapPost("/autotest/{method}", (string method, HttpRequest request) => Dispatch(AutoTest, state, method, request));
		State = state;
		return app;
	}

	/// <summary>Starts the server on the given loopback url (e.g. http://127.0.0.1:5099) and returns it; dispose or StopAsync to stop.</summary>
	public static WebApplication Start(string url, string dataFile = null)
	{
		var app = Create(Array.Empty<string>(), url, dataFile);
		app.StartAsync().GetAwaiter().GetResult();
		return app;
	}

	public static void Main(string[] args)
	{
		var app = Create(args);
		app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Dispatch server listening on " + string.Join(", ", app.Urls)));
		app.Run();
	}
}
