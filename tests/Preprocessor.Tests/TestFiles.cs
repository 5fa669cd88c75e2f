/*
 * Shares paths and file helpers across the tests: it finds the preprocessor project folder by
 * walking up from the test binaries, and creates temporary folders and files. The assembly
 * attribute turns off xUnit's parallel runs, so the tests in this assembly run one after another.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Preprocessor.Tests
{
    /// <summary>
    /// Temporary folders and the shipped source folder and example of the preprocessor.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>
        /// Static initializers run in textual order, so this field must stay first for the paths
        /// below it.
        /// </summary>
        internal static readonly string PreprocessorFolder = FindPreprocessorFolder();
        internal static readonly string SourcePath = Path.Combine(PreprocessorFolder, "source");
        internal static readonly string ExampleProject = Path.Combine(PreprocessorFolder, "example", "project.xml");
        internal static readonly string ExampleGlobalConfig = Path.Combine(PreprocessorFolder, "example", "globalconfig.json");

        internal static string NewFolder()
        {
            // Each call gives a new 32-hex-digit folder name; the folders are not deleted
            // afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "preprocessor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string Write(string folder, string name, string content)
        {
            string file = Path.Combine(folder, name);
            // The name may contain subfolders, such as garden/menu.xml, and these are created
            // first.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        private static string FindPreprocessorFolder()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up the parent folders; if no ancestor holds the project folder, directory
            // becomes null and the loop throws NullReferenceException.
            while (!Directory.Exists(Path.Combine(directory.FullName, "de.selsatia.app.tastsensorX.preprocessors.svp")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "de.selsatia.app.tastsensorX.preprocessors.svp");
        }
    }
}
