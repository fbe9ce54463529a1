// Example caller of the library: an app guarded by UseAuthorize, with /health exempted.
using GaldaLor.DataProtection.Common.Utils.Authorization;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddHttpClient("default");
builder.Services.Configure<AuthorizationOptions>(builder.Configuration.GetSection("Authorization"));

var app = builder.Build();
// The middleware throws when a token is missing or refused; answer that with a 401.
app.Use(async (context, next) =>
{
    try
    {
        await next(context);
    }
    catch (UnauthorizedAccessException ex)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        await context.Response.WriteAsync(ex.Message);
    }
});
app.UseAuthorize();

app.MapGet("/health", () => "healthy");
app.MapGet("/data", () => "protected data");

app.Run();
