using System;
using System.IO;

namespace evvidor.RadarcLite.EdmxMEF.Tests
{
    /// <summary>
    /// A temporary model folder, deleted on dispose, that starts with a copy of the sample model.
    /// </summary>
    public sealed class ModelFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

        public ModelFolder(bool withSample = true)
        {
            Directory.CreateDirectory(Path);
            if (withSample)
                System.IO.File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "Model", "Shop.edmx"), File("Shop.edmx"));
        }

        public string File(string fileName)
        {
            return System.IO.Path.Combine(Path, fileName);
        }

        /// <summary>
        /// Writes an EDMX v2 file whose conceptual model is one schema, "Shop", with the given
        /// elements; the prefix x stands for an annotation namespace.
        /// </summary>
        public string Write(string fileName, string schemaElements)
        {
            string path = File(fileName);
            System.IO.File.WriteAllText(path,
                "<edmx:Edmx Version=\"2.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2008/10/edmx\"><edmx:Runtime><edmx:ConceptualModels>" +
                "<Schema Namespace=\"Shop\" Alias=\"Self\" xmlns=\"http://schemas.microsoft.com/ado/2008/09/edm\" xmlns:x=\"urn:test-annotations\">" +
                schemaElements + "</Schema></edmx:ConceptualModels></edmx:Runtime></edmx:Edmx>");
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
