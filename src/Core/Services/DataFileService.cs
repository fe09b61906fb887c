using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Zalrotor.Core.Entities;
using Zalrotor.Core.Transactions;

namespace Zalrotor.Core.Services
{
    /// <summary>
    /// Base of the services: they keep their data in one JSON data file, read and written under
    /// one lock, as they are called from worker threads too.
    /// </summary>
    public abstract class DataFileService : IDisposable
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Set by the program's start.
        /// </summary>
        public static string DataFilePath { get; set; }

        protected T Read<T>(Func<DataFile, T> read)
        {
            lock (_lock)
            {
                return read(JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(DataFilePath)));
            }
        }

        protected void Write(Action<DataFile> change)
        {
            lock (_lock)
            {
                var data = Read(x => x);
                change(data);
                File.WriteAllText(DataFilePath, JsonConvert.SerializeObject(data, Formatting.Indented));
            }
        }

        public void Dispose()
        {
        }
    }

    public class DataFile
    {
        public List<Extension> Extensions { get; set; } = new List<Extension>();
        public List<Article> Articles { get; set; } = new List<Article>();
        public List<PosTransaction> Transactions { get; set; } = new List<PosTransaction>();
    }
}
