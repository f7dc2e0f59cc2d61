// Local replacement of the app's backend server (CAPI): start it with `dotnet run --project stubs/Capi -- --urls http://127.0.0.1:PORT`.
await Capi.CapiServer.Build(args).RunAsync();
