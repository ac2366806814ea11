/*
 * Downloads a single URL into a file over a shared HttpClient and reports progress through the
 * base class's notifying properties. Start resets the progress and picks the target path,
 * optionally a free variant of it. It then streams the response body to disk chunk by chunk,
 * updating Percentage when the length is known. Cancel signals the token that Start created. Any
 * exception removes the file this run opened, records Cancelled or Failed, logs, and rethrows.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MachineManager.Helpers;

namespace MachineManager.Downloader
{
    /// <summary>
    /// Fetches FromUrl over HTTP(S) into ToFolder, named from the URL's last segment.
    /// </summary>
    public class WebDownloader : Downloader
    {
        /// <summary>
        /// One client is shared by every WebDownloader; the infinite timeout lifts HttpClient's
        /// default 100-second limit, so a long download ends only by finishing, failing or Cancel.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// A fresh source is made on each Start; Cancel before any Start finds null and does
        /// nothing.
        /// </summary>
        private CancellationTokenSource cancellation;

        /// <summary>
        /// Ends Completed, or, leaving no partial file, Cancelled or Failed; then the task fails
        /// with the reason.
        /// </summary>
        public override async Task Start()
        {
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            Complete = false;
            Percentage = 0;
            State = States.Active;

            // Set only once the FileStream has opened the target, so a failure before that, such
            // as a bad URL or an error status, never deletes a file that was already at Path.
            bool created = false;
            try
            {
                Directory.CreateDirectory(ToFolder);
                string fileName = System.IO.Path.GetFileName(new Uri(FromUrl).LocalPath);
                string target = System.IO.Path.Combine(ToFolder, fileName);
                if (EnsureUniqueName) target = UniquePath(target);
                Name = System.IO.Path.GetFileName(target);
                Path = target;

                // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                // from the connection rather than buffered whole in memory.
                using (var response = await httpClient.GetAsync(FromUrl, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException(string.Format("'{0}' answered {1} ({2})", FromUrl, (int)response.StatusCode, response.ReasonPhrase));

                    long? length = response.Content.Headers.ContentLength;
                    using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var output = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        created = true;
                        var buffer = new byte[81920];
                        long received = 0;
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                        {
                            // A read that completed even though cancellation was requested still
                            // stops here, before anything is written.
                            token.ThrowIfCancellationRequested();
                            await output.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
                            received += read;
                            // A null length makes the lifted comparison false, so an unknown size
                            // leaves Percentage at 0 until the end. Multiplying before dividing in
                            // long avoids truncation: 40960 received of 163840 gives 4096000 /
                            // 163840 = 25.
                            if (length > 0) Percentage = (int)(received * 100 / length.Value);
                        }
                    }
                }

                // Reaches 100 even when no length was given.
                Percentage = 100;
                Complete = true;
                State = States.Completed;
            }
            catch (Exception e)
            {
                if (created && File.Exists(Path)) File.Delete(Path);
                // A requested cancellation yields Cancelled whatever the exception was. State is
                // set before the log line so the message shows the end state.
                State = token.IsCancellationRequested ? States.Cancelled : States.Failed;
                Log.ER("Download of '{0}' ended {1}: {2}", FromUrl, State, e.Message);
                // A bare throw keeps the original stack; an OperationCanceledException leaves the
                // Start task cancelled, and any other exception leaves it faulted.
                throw;
            }
        }

        public override void Cancel()
        {
            cancellation?.Cancel();
        }

        /// <summary>
        /// The path itself while it is free, else "name (2).ext", "name (3).ext", ...
        /// </summary>
        private static string UniquePath(string path)
        {
            string folder = System.IO.Path.GetDirectoryName(path);
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            string extension = System.IO.Path.GetExtension(path);
            // With "a.zip" taken, tries "a (2).zip", then "a (3).zip", and so on, returning the
            // first that does not exist; a name without an extension, such as "file", becomes
            // "file (2)".
            for (int i = 2; File.Exists(path); i++)
            {
                path = System.IO.Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, extension));
            }
            return path;
        }
    }
}
