// Stand-in for Mono.Android's Android.Content.Res.AssetManager: the app's assets, the files of the `Assets`
// folder beside the app's assembly (a Xamarin.Android project's Assets folder, copied to the output).
using System.IO;

namespace Android.Content.Res
{
    public sealed class AssetManager
    {
        readonly string folder;

        internal AssetManager(string folder)
        {
            this.folder = folder;
        }

        /// <summary>Opens an asset; a missing asset throws FileNotFoundException, as on Android.</summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException(fileName, fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path, fileName), 0, new FileInfo(path).Length);
        }
    }
}
