// Stand-in for Mono.Android's Java.IO.FileDescriptor: an open file, here the file's path and the asset name it
// was opened for.
namespace Java.IO
{
    public sealed class FileDescriptor
    {
        internal FileDescriptor(string path, string name)
        {
            Path = path;
            Name = name;
        }

        internal string Path { get; }

        internal string Name { get; }
    }
}
