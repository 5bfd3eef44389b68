using System;
using System.IO;

namespace Beldator.Utilities
{
    /// <summary>
    /// A temporary file, deleted on Dispose under the name it has then.
    /// </summary>
    public class TempFile : IDisposable
    {
        public string Name { get; set; }

        public TempFile()
        {
            Name = Path.GetTempFileName();
        }

        public void Dispose()
        {
            try
            {
                if (!string.IsNullOrEmpty(Name) && File.Exists(Name))
                    File.Delete(Name);
            }
            catch
            {
            }
        }
    }
}
