// Stand-in control for the Azure blob server (UnityStub, stub-only): the folder that serves <Root>/<account>/<container>/<blob>.
using System;
using System.IO;
using System.Linq;

namespace UnityStub
{
    public static class BlobFolder
    {
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "blobs");

        // "container/blob/name" of an account -> its file or folder under Root.
        internal static string PathOf(string account, string resourcePath)
        {
            var parts = resourcePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return Path.Combine(new[] { Root, account }.Concat(parts).ToArray());
        }
    }
}
