// Stand-in host program: dotnet run --project stubs/NorreRo.Host -- --urls http://127.0.0.1:5080
var app = await NorreRo.Host.HostApp.CreateAsync(args);
await app.RunAsync();
