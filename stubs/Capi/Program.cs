// Local replacement of the app's backend server (CAPI): start it with `dotnet run --project stubs/Capi -- --urls http://127.0.0.1:PORT`.
using System.Threading.Tasks;

namespace Capi
{
    internal static class Program
    {
        static Task Main(string[] args) => CapiServer.Build(args).RunAsync();
    }
}
