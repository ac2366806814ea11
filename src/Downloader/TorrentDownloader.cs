// Stand-in: no BitTorrent engine is served here, and one would outgrow all its callers. Start logs
// that and ends at once in the failed state, so the callers go on.
using System;
using System.Threading.Tasks;
using MachineManager.Helpers;

namespace MachineManager.Downloader
{
    public class TorrentDownloader : Downloader
    {
        public override Task Start()
        {
            Name = System.IO.Path.GetFileName(new Uri(FromUrl).LocalPath);
            Log.ER("Torrent downloads are not supported: '{0}'", FromUrl);
            State = States.Failed;
            return Task.CompletedTask;
        }

        public override void Cancel()
        {
        }
    }
}
