/*
 * Configures and runs the ASP.NET Core host, with a SQLite-backed context, controllers that serve
 * JSON and OData, and JWT bearer authentication bound from the "AzureAdB2C" section. Before
 * serving, it creates the database if it is absent and runs the view script. It also serves the
 * Blazor client's files, and index.html for any other path.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.OData;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.ModelBuilder;
using Microsoft.OData.UriParser;
using MELLETIX.Server.Data;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<melletixContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("melletixConnection")));

var oDataBuilder = new ODataConventionModelBuilder();
// Each DbSet<T> property on the context becomes an OData entity set of the same name, so a new
// DbSet enters the EDM model without further registration.
foreach (var set in typeof(melletixContext).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
{
    oDataBuilder.AddEntitySet(set.Name, oDataBuilder.AddEntityType(set.PropertyType.GetGenericArguments()[0]));
}
builder.Services.AddControllers()
    .AddJsonOptions(options => options.JsonSerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles)
    .AddOData(options => options.Select().Expand().Filter().OrderBy().Count().SetMaxTop(null)
        .AddRouteComponents("odata/melletix", oDataBuilder.GetEdmModel(), services => services.AddSingleton<ODataUriResolver>(new StringAsEnumResolver { EnableCaseInsensitive = true })));

builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        builder.Configuration.Bind("AzureAdB2C", options);
        // Keeps claim names such as "sub" as the token issued them, rather than mapping them to
        // ClaimTypes URIs.
        options.MapInboundClaims = false;
    });
builder.Services.AddAuthorization();
builder.Services.AddHttpClient();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var context = scope.ServiceProvider.GetRequiredService<melletixContext>();
    // EnsureCreated builds the schema only when the database does not exist and does not migrate
    // an existing one. The view script runs on every start, so it must succeed when the view
    // already exists.
    context.Database.EnsureCreated();
    context.Database.ExecuteSqlRaw(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "v_quiz_attempt_scores.sql")));
}

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.MapFallbackToFile("index.html");

app.Run();

public partial class Program
{
}
