// Small working replacement for the timeline web service:
// dotnet run --project stubs/TimelineServer -- --urls http://127.0.0.1:8085
new TimelineServer.TimelineService().Build(args).Run();
