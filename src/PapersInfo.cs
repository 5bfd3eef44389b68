/*
 * Keeps one lazily built paper library, loaded from the library file, then synced and filtered
 * using the ini file named after the executable.
 */
namespace RenlaNor
{
    using Beldator.Utilities;
    using Dz.PaperLibrary;

    public static class PapersInfo
    {
        private static Papers s_PaperLibrary;

        public static Papers PaperLibrary
        {
            get
            {
                if (s_PaperLibrary == null)
                {
                    s_PaperLibrary = Papers.Load(PaperSync.GetLibraryFile());
                    new PaperSync().SyncLocal(ref s_PaperLibrary, false, IniFile);
                    s_PaperLibrary = PaperFilter.Filter(s_PaperLibrary, IniFile);
                }
                return s_PaperLibrary;
            }
        }

        public static string IniFile
        {
            get
            {
                return FileName.GetNewExtFileName(FileName.GetExeFile(), ".ini");
            }
        }

        public static bool SyncLocal(bool force)
        {
            Papers paperLibrary = PaperLibrary;
            // Reading PaperLibrary first makes sure the cache exists. The sync takes the field by
            // reference, so it may replace the cached library.
            return new PaperSync().SyncLocal(ref s_PaperLibrary, force, IniFile);
        }
    }
}
