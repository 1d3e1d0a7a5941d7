// Stand-in for Mono.Android's Android.Media.MediaPlayer: plays a sound by printing `[sound] <asset name>` on
// standard output; the sound has then played to its end (Completion).
using System;
using System.IO;
using Java.IO;

namespace Android.Media
{
    public class MediaPlayer
    {
        FileDescriptor source;
        bool prepared;

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public void SetDataSource(FileDescriptor fd, long offset, long length)
        {
            if (fd == null)
                throw new ArgumentNullException(nameof(fd));
            if (offset < 0 || length < 0 || offset + length > new FileInfo(fd.Path).Length)
                throw new ArgumentOutOfRangeException(nameof(length), "The range lies outside the file.");
            source = fd;
        }

        public void Prepare()
        {
            if (source == null)
                throw new InvalidOperationException("No data source set.");
            prepared = true;
            Prepared?.Invoke(this, EventArgs.Empty);
        }

        public void Start()
        {
            if (!prepared)
                throw new InvalidOperationException("The player is not prepared.");
            System.Console.WriteLine("[sound] " + source.Name);
            Completion?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Frees the player; it can play nothing after this.</summary>
        public void Release()
        {
            source = null;
            prepared = false;
        }
    }
}
