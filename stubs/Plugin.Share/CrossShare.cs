// Stand-in for Plugin.Share. Not the real library: what the device's share sheet gets is recorded in CrossShare.Shared.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new ShareSheet();

        // handle: every message handed to the share sheet, in order
        public static List<ShareMessage> Shared { get; } = new List<ShareMessage>();

        class ShareSheet : IShare
        {
            public Task<bool> Share(ShareMessage message)
            {
                lock (Shared) Shared.Add(message);
                return Task.FromResult(true);
            }
        }
    }
}
