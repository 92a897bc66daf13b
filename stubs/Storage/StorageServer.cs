// Stand-in for the cloud blob storage server: each container is a folder of a data folder that starts as a copy of
// seed/. GET and PUT /container/blob, and GET /container?prefix=P lists the names that start with P, one a line.
// It serves by path, whatever host a request names, so the app reaches it through http_proxy.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class StorageServer
{
    public static WebApplication Start(int port, string data)
    {
        data = Path.GetFullPath(data);
        if (Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "seed"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(data, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "seed"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.Urls.Add("http://127.0.0.1:" + port);
        app.MapGet("/{container}", (string container, string prefix) =>
            string.Join("\n", Directory.GetFiles(Path.Combine(data, container), (prefix ?? "") + "*").Select(Path.GetFileName)));
        app.MapGet("/{container}/{blob}", (string container, string blob) =>
            File.Exists(Path.Combine(data, container, blob)) ? Results.File(Path.Combine(data, container, blob)) : Results.NotFound());
        app.MapPut("/{container}/{blob}", async (string container, string blob, HttpRequest request) =>
        {
            using (FileStream file = File.Create(Path.Combine(data, container, blob)))
            {
                await request.Body.CopyToAsync(file);
            }
            return Results.Created();
        });
        app.Start();
        return app;
    }

    static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args[1]).WaitForShutdown();
    }
}
