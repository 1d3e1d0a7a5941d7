// Stand-in for Mono.Android's Android.Content.Res.AssetFileDescriptor: where an asset's bytes lie (a file,
// an offset into it and a length).
namespace Android.Content.Res
{
    public sealed class AssetFileDescriptor
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fileDescriptor, long startOffset, long length)
        {
            FileDescriptor = fileDescriptor;
            StartOffset = startOffset;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset { get; }

        public long Length { get; }

        /// <summary>Closes the descriptor; the asset's file stays as it is.</summary>
        public void Close()
        {
        }
    }
}
