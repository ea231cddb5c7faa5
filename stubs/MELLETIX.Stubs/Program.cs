// Stand-ins for the outside services MELLETIX talks to, for running and testing on one machine.
// Not the real services: see README.md, "Stand-ins".
using MELLETIX.Stubs;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
var app = builder.Build();
app.UseCors();

SignIn.Map(app.MapGroup("/b2c"), app.Configuration);
Flows.Map(app.MapGroup("/flows"));
MSGraph.Map(app.MapGroup("/msidentity"), app.MapGroup("/graph"), Path.Combine(app.Environment.ContentRootPath, "directory.json"));

app.Run();
