using System;
using System.IO;
using Xunit;

// The settings' relative paths follow the working directory, which the tests change one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelmeVex.Tests
{
    /// <summary>
    /// A fresh working directory in which the default settings find Patients, Patients.xml and
    /// i3DxData.
    /// </summary>
    public class WorkingFolder : IDisposable
    {
        private readonly string previous = Environment.CurrentDirectory;

        public WorkingFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MelmeVexTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public string Path { get; }

        /// <summary>
        /// Writes a file below the working directory, with its folders.
        /// </summary>
        public string Write(string relativePath, string text = "")
        {
            string path = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(Path, true);
        }
    }
}
