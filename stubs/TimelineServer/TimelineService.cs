// Small working replacement for the timeline web service the app talks to: device registration,
// user ids, uploads and deletes, kept in memory. It answers by path, whatever the host name (the
// app reaches it through the proxy setting), and prints a line for each request.
using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace TimelineServer
{
    public class TimelineService
    {
        /// <summary>Registered devices: id to "paid=…&amp;name=…&amp;version=…".</summary>
        public ConcurrentDictionary<string, string> Devices { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>Device uid to its numeric user id, from 1.</summary>
        public ConcurrentDictionary<string, int> Users { get; } = new ConcurrentDictionary<string, int>();

        /// <summary>Uploaded zips by "userId/projectId".</summary>
        public ConcurrentDictionary<string, byte[]> Uploads { get; } = new ConcurrentDictionary<string, byte[]>();

        public WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                await next();
                var request = context.Request;
                Console.WriteLine("[server] " + request.Method + " " + request.Path + request.QueryString + " uid=" + request.Headers["uid"] + " pid=" + request.Headers["pid"] + " -> " + context.Response.StatusCode);
            });
            app.MapGet("/api/Default.aspx", (HttpRequest request) =>
            {
                Devices[request.Query["id"]] = "paid=" + request.Query["paid"] + "&name=" + request.Query["name"] + "&version=" + request.Query["version"];
                return Results.Ok();
            });
            app.MapGet("/timeline", (HttpRequest request) => UserId(request).ToString());
            app.MapPost("/timeline", async (HttpRequest request) =>
            {
                var body = new MemoryStream();
                await request.Body.CopyToAsync(body);
                Uploads[UserId(request) + "/" + request.Headers["pid"]] = body.ToArray();
                return Results.Ok();
            });
            app.MapDelete("/timeline", (HttpRequest request) =>
            {
                byte[] removed;
                return Uploads.TryRemove(UserId(request) + "/" + request.Headers["pid"], out removed) ? Results.Ok() : Results.NotFound();
            });
            return app;
        }

        private int UserId(HttpRequest request)
        {
            lock (Users)
            {
                int id;
                string uid = request.Headers["uid"];
                if (!Users.TryGetValue(uid, out id))
                    Users[uid] = id = Users.Count + 1;
                return id;
            }
        }
    }
}
