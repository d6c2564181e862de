// Downloads URL to DESTINATION, optionally through PROXY; Ctrl+C cancels and saves a .partial
// file, so running again with the same arguments resumes.
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using Torritix.SupportAssist.Client.DownloadManager;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: Download URL DESTINATION [PROXY]");
    return 2;
}

IDownloadManager manager = new ServiceCollection().AddDownloadManager().BuildServiceProvider().GetRequiredService<IDownloadManager>();
TaskCompletionSource<ProgressEventArgs> completed = new();
manager.OnProgressChange += (sender, e) => Console.WriteLine($"{e.ProgressPercentage}% {e.BytesReceived}/{e.TotalBytes} bytes");
manager.DownloadCompleted += (sender, e) => completed.TrySetResult(e);
Console.CancelKeyPress += (sender, e) =>
{
    e.Cancel = true;
    manager.CancelDownload();
};

manager.DownLoad(args[0], args[1], args.Length > 2 ? new WebProxy(args[2]) : null, true);
ProgressEventArgs result = await completed.Task;
Console.WriteLine($"{result.Status}: {result.Message}");
return result.Status == EDownloadStatus.Completed ? 0 : 1;
