// Stand-in for the maker's servers: the Smart Profiles API, the AutoPilot decision endpoint and sign-in, as the program's and library's clients call them.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SmartProfilesServer;

public static class StandInServer
{
    // Builds the server from the command line (--urls, --SignInExpirySeconds, --ProfilesFile); options given here win over the command line.
    public static WebApplication Create(string[] args, StandInOptions? options = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        var config = builder.Configuration;
        options ??= new StandInOptions
        {
            SignInExpiry = TimeSpan.FromSeconds(config.GetValue("SignInExpirySeconds", 300)),
            ProfilesFile = config["ProfilesFile"] ?? new StandInOptions().ProfilesFile
        };
        var app = builder.Build();
        var log = app.Logger;

        var profiles = JsonNode.Parse(File.ReadAllText(options.ProfilesFile))!.AsObject();
        var usage = new ConcurrentDictionary<int, int>();
        var events = new ConcurrentQueue<JsonObject>();
        var signIn = new SignInService(options);

        // Smart Profiles API
        app.MapGet("/smart-profiles/{publicId}/config", (string publicId, string? store) =>
            profiles[publicId] is JsonNode profile
                ? Results.Json(new JsonObject { ["config"] = profile.DeepClone() })
                : Results.NotFound(new { error = "profile not found" }));

        app.MapPost("/events", (JsonObject body) =>
        {
            if (string.IsNullOrWhiteSpace(body["event"]?.GetValue<string>()))
                return Results.BadRequest(new { error = "event is required" });
            body["receivedAt"] = DateTime.UtcNow;
            events.Enqueue(body);
            log.LogInformation("event {Event}", body.ToJsonString());
            return Results.Ok(new { recorded = events.Count });
        });

        app.MapGet("/autopilot-plus/profile/usage/{id:int}/device/{device?}", (int id, string? device, string? deviceid) =>
        {
            var known = profiles.Any(p => p.Value?["id"]?.GetValue<int>() == id);
            if (!known)
                return Results.Json(new { update = 0 });
            var count = usage.AddOrUpdate(id, 1, (_, n) => n + 1);
            log.LogInformation("usage of profile {Id} on '{Device}' ({DeviceId}): {Count}", id, device, deviceid, count);
            return Results.Json(new { update = 1 });
        });

        // AutoPilot decision
        app.MapPost("/autopilot/decision", (JsonElement body) =>
            Results.Json(new { status = "ok", action = Decide(body), model = "stand-in-rules" }));

        // Sign-in (paths as BRITEZA.Protection.K names them)
        app.MapPost("/auth/start", (JsonObject body, HttpRequest req) =>
            Results.Json(signIn.Start(body["provider"]?.GetValue<string>() ?? "steam", $"{req.Scheme}://{req.Host}{req.PathBase}/auth/page/")));
        app.MapGet("/auth/status/{state}", (string state) =>
            signIn.Status(state) is { } status ? Results.Json(status) : Results.NotFound(new { error = "unknown state" }));
        app.MapGet("/auth/page/{state}", (string state, string? name, bool? cancel) =>
            Results.Content(signIn.OpenPage(state, name, cancel == true), "text/html"));
        app.MapGet("/auth/me", (HttpRequest req) =>
            signIn.Me(req.Headers.Authorization.ToString().Replace("Bearer ", "")) is { } me ? Results.Json(me) : Results.Unauthorized());
        app.MapPost("/auth/refresh", (JsonObject body) =>
            signIn.Refresh(body["refreshToken"]?.GetValue<string>() ?? "") is { } tokens ? Results.Json(tokens) : Results.Unauthorized());

        return app;
    }

    // The action from the figures AutopilotClient sends: below target with TDP left -> raise; over target with TDP above minimum -> lower.
    public static string Decide(JsonElement body)
    {
        double Get(string name) => body.TryGetProperty(name, out var v) ? v.GetDouble() : 0;
        var fpsRatio = Get("fps_ratio");
        var gpuUsage = Get("gpu_usage");
        var cpuUsage = Get("cpu_usage");
        var tdpHeadroom = Get("tdp_headroom");

        if (gpuUsage < 15 && cpuUsage < 8)
            return "idle";
        if (fpsRatio < 0.95 && tdpHeadroom > 0)
            return "increase_tdp";
        if (fpsRatio > 1.05 && tdpHeadroom < 1)
            return "decrease_tdp";
        if (fpsRatio >= 0.98 && gpuUsage < 60 && tdpHeadroom < 0.5)
            return "decrease_tdp";
        return "maintain";
    }
}
