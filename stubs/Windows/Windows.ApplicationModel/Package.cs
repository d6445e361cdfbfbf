// Stand-in for the Windows Runtime (not the real one): the app package is the program's base directory.
using System;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public static Package Current { get; } = new Package();

        public StorageFolder InstalledLocation { get; } = new StorageFolder(AppContext.BaseDirectory);
    }
}
