// Stand-in for the RBAC service, the authorization server that AuthorizationMiddleware asks; not the
// real service. POST /authorize accepts exactly the tokens given in its "Tokens" setting
// (comma-separated, e.g. --Tokens=abc,def) and refuses every other.
using GaldaLor.DataProtection.BuildingBlocks.Contracts;

var app = WebApplication.CreateBuilder(args).Build();
var tokens = (app.Configuration["Tokens"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);

app.MapPost("/authorize", (AuthorizationRequest request) =>
    new AuthorizationResponse { Result = new Result { Success = tokens.Contains(request.UserOperationContext.User.Token) } });

app.Run();
