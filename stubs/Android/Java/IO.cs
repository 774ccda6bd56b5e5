// Stand-in for the Android host: Java.IO file, writer and exception over System.IO.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(string parent, string child)
        {
            Path = System.IO.Path.Combine(parent, child);
        }

        public File(File parent, string child)
        {
            Path = System.IO.Path.Combine(parent.Path, child);
        }

        public string Path { get; }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(Path); }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public long TotalSpace
        {
            get { return new System.IO.DriveInfo(System.IO.Path.GetFullPath(Path)).TotalSize; }
        }

        public long UsableSpace
        {
            get { return Android.App.Host.FreeStorageBytes ?? new System.IO.DriveInfo(System.IO.Path.GetFullPath(Path)).AvailableFreeSpace; }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        }

        public bool Mkdir()
        {
            if (Exists())
            {
                return false;
            }
            // Directory.CreateDirectory also creates any missing parent folders, so this stub acts
            // like Java's mkdirs, whereas Java's mkdir returns false when the parent does not
            // exist.
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString()
        {
            return Path;
        }
    }

    public class Writer : Java.Lang.Object
    {
    }

    public class FileWriter : Writer
    {
        private readonly System.IO.StreamWriter writer;

        public FileWriter(File file)
        {
            writer = new System.IO.StreamWriter(file.Path, false);
        }

        public Writer Append(string text)
        {
            writer.Write(text);
            return this;
        }

        public void Close()
        {
            writer.Dispose();
        }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message) : base(message)
        {
        }
    }
}
