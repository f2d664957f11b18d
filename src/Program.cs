/*
 * Configures and starts the web API. It sets up controllers with a response envelope filter and
 * fee-schedule status JSON converters, the PostgreSQL-backed context, scoped services, JWT bearer
 * sign-in that can also read a cookie, and the middleware pipeline. The schema is created at
 * startup, before the first request is served.
 */
using System.Text;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings;
using MeldaLix.Infrastructure.Identity;
using MeldaLix.Infrastructure.Persistence;
using MeldaLix.Infrastructure.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers(options => options.Filters.Add<ApiResponseEnvelopeFilter>())
    .AddJsonOptions(options =>
    {
        options.JsonSerializerOptions.Converters.Add(new FeeScheduleStatusJsonConverter());
        options.JsonSerializerOptions.Converters.Add(new NullableFeeScheduleStatusJsonConverter());
    });
builder.Services.AddHttpContextAccessor();
builder.Services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(Program).Assembly));
builder.Services.AddDbContext<ApplicationDbContext>(options =>
    options.UseNpgsql(builder.Configuration.GetConnectionString("DefaultConnection")));
// The interface resolves to the same scoped context, so all services in one request share a single
// change tracker.
builder.Services.AddScoped<IApplicationDbContext>(sp => sp.GetRequiredService<ApplicationDbContext>());

// One CurrentUser per request serves IUser, ICurrentOrganizationIdProvider and
// ICurrentUserContextService. The factory registrations below resolve this same instance instead
// of creating three.
builder.Services.AddScoped<CurrentUser>();
builder.Services.AddScoped<IUser>(sp => sp.GetRequiredService<CurrentUser>());
builder.Services.AddScoped<ICurrentOrganizationIdProvider>(sp => sp.GetRequiredService<CurrentUser>());
builder.Services.AddScoped<ICurrentUserContextService>(sp => sp.GetRequiredService<CurrentUser>());
// Each area's import (SettingsImportType) is an ISettingsImporter in this assembly.
foreach (var importer in typeof(Program).Assembly.GetTypes()
             .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(ISettingsImporter).IsAssignableFrom(t)))
    builder.Services.AddScoped(typeof(ISettingsImporter), importer);
builder.Services.AddScoped<IFileStorageService, LocalFileStorageService>();
builder.Services.AddScoped<ICustomFeeScheduleParser, CustomFeeScheduleParser>();
builder.Services.AddScoped<IEmailSender, SmtpEmailSender>();
builder.Services.AddScoped<IAuthenticationService, AuthenticationService>();
builder.Services.AddScoped<IAuthenticatorService, AuthenticatorService>();
builder.Services.AddScoped<IProfileService, ProfileService>();
// As with CurrentUser, one instance per request serves both session interfaces.
builder.Services.AddScoped<SessionActivityService>();
builder.Services.AddScoped<ISessionSettingsService>(sp => sp.GetRequiredService<SessionActivityService>());
builder.Services.AddScoped<IUserLastAccessService>(sp => sp.GetRequiredService<SessionActivityService>());
builder.Services.AddScoped<MeldaLix.Application.BillingProjection.Common.IExecutionContextAccessor, MeldaLix.Application.BillingProjection.Common.ExecutionContextAccessor>();
builder.Services.AddScoped<MeldaLix.Application.InsuranceArAnalysis.Common.ArWorkspace>();

var jwtSection = builder.Configuration.GetSection(JwtOptions.SectionName);
builder.Services.Configure<JwtOptions>(jwtSection);
// Read directly here because the bearer options below use the values at startup. A missing section
// gives the defaults.
var jwt = jwtSection.Get<JwtOptions>() ?? new JwtOptions();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        // With mapping off, claims keep the types written in the token. CurrentUser's lookups by
        // ClaimTypes.NameIdentifier, ClaimTypes.Email and OrganizationId match only when the token
        // carries those exact types.
        options.MapInboundClaims = false;
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidIssuer = jwt.Issuer,
            ValidateAudience = true,
            ValidAudience = jwt.Audience,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt.SigningKey)),
            ValidateLifetime = true,
            ClockSkew = TimeSpan.FromSeconds(30),
            NameClaimType = System.Security.Claims.ClaimTypes.NameIdentifier
        };
        // The cookie login of AuthController writes the access token into the accessToken cookie.
        options.Events = new JwtBearerEvents
        {
            OnMessageReceived = context =>
            {
                // A token from the Authorization header takes precedence, and the cookie is read
                // only when none arrived.
                if (string.IsNullOrEmpty(context.Token) && context.Request.Cookies.TryGetValue("accessToken", out var cookie))
                    context.Token = cookie;
                return Task.CompletedTask;
            }
        };
    });
builder.Services.AddAuthorization();
builder.Services.AddExceptionHandler<CustomExceptionHandler>();
builder.Services.AddProblemDetails();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the schema from the model only when the database has none. It does not
    // apply migrations or change an existing schema.
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
}

// Order matters here. The exception handler wraps everything after it. InactivityMiddleware runs
// after authentication, so the user is known, and before authorization.
app.UseExceptionHandler();
app.UseMiddleware<CorrelationIdMiddleware>();
app.UseAuthentication();
app.UseMiddleware<InactivityMiddleware>();
app.UseAuthorization();
app.MapControllers();

app.Run();

public partial class Program
{
}
