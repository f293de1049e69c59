// Stand-in for the maker's licence server, which can't be had. It answers the licence client's
// POST api/license/check and refuses every installation, so the program keeps the free-tier limit.
// Run: dotnet run --project stubs/LicenseServer --urls http://localhost:5090, then set
// License:ServerUrl to that address.
var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/api/license/check", (LicenseCheckRequest request) => Results.Json(new
{
    valid = false,
    maxConcurrentSessions = 0,
    reason = "no-license"
}));

app.Run();

internal sealed record LicenseCheckRequest(string? MachineName);
