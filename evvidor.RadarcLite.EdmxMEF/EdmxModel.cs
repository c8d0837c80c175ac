using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using evvidor.Radarc.DSLs.Domain.MEF;
using System.IO;
using System.CodeDom.Compiler;
using EdmxLibrary;
using EdmxLibrary.DataObjects;

namespace evvidor.RadarcLite.EdmxMEF
{
    /// <summary>
    /// Exported through MEF as an IDSLMEF so the host can discover this model provider.
    /// </summary>
    [Export(typeof(IDSLMEF))]
    public class EdmxModel : AbstractDSLMEF
    {   
        /// <summary>
        /// Caches the parsed root of the folder cachedPath with the newest file write time seen
        /// before it was built; DateTime.MinValue with a null root means nothing is cached yet.
        /// </summary>
        private KeyValuePair<DateTime, EdmxRoot> cachedRoot = new KeyValuePair<DateTime, EdmxRoot>(DateTime.MinValue, null);
        private string cachedPath;
        public string test="";

        public override string GetName()
        {
            return "EDMX";
        }
        public override Version GetVersion()
        {
            return new Version(1, 0);
        }
        public override List<AssemblyInfo> GetAssembliesInfo()
        {
            return new List<AssemblyInfo> { 
                new AssemblyInfo { Location = this.GetType().Assembly.Location, Namespaces = new List<string> {"evvidor.RadarcLite.EdmxMEF"}},                 
                new AssemblyInfo { Location = typeof(Entity).Assembly.Location, Namespaces = new List<string> {"EdmxLibrary.DataObjects", "EdmxLibrary" }}
            };
        }

        /// <summary>
        /// Returns the newest write time of any file in the folder, not only model files; an empty
        /// folder gives DateTime.MinValue.
        /// </summary>
        public override DateTime GetLastModifiedTime(string ModelPath)
        {
            string[] filePaths = Directory.GetFiles(ModelPath);
            DateTime maxDateTime = new DateTime();
            foreach (string sFile in filePaths) 
            { 
                DateTime current = File.GetLastWriteTime(sFile);
                if (current.CompareTo(maxDateTime) > 0) {
                    maxDateTime = current;
                }
            }
            return maxDateTime;    
        } 

        public override List<IParticipantMEF> GetElements(string ModelPath)
        {
            EdmxRoot root = this.GetRoot(ModelPath) as EdmxRoot;
            if (root != null)
                return root.Entities.Cast<IParticipantMEF>().Union(new IParticipantMEF[] { root }).ToList();
            return new List<IParticipantMEF>();
        }

        public override IParticipantMEF GetRoot(string ModelPath)
        {
            EdmxRoot edmxRoot = null;
            // Reparses when any file in the folder is newer than the cached time, when nothing
            // has been cached, or when the cached root is another folder's.
            DateTime lastModifiedTime = GetLastModifiedTime(ModelPath);
            if (cachedRoot.Key < lastModifiedTime || cachedRoot.Value == null || cachedPath != ModelPath)
            {
                List<Container> containers = new List<Container>();
                // For each file of the path with edmx extension adds to model
                foreach (string fileName in Directory.GetFiles(ModelPath))
                {
                    // The extension check ignores case, so ".EDMX" also counts.
                    if (String.Compare(Path.GetExtension(fileName), ".edmx", true) == 0)
                    {                      
                        try
                        {      
                            containers.AddRange(EdmxHelper.Parse(fileName));
                        }
                        catch (Exception)
                        {
                            // Any parse failure is replaced by a generic message, and the original
                            // exception is not kept as the inner exception.
                            throw new Exception(Environment.NewLine + Environment.NewLine + "Invalid model: Use 'Validate' in edmx file to see detailed information about the errors");
                        }
                        
                    }
                }
     
             edmxRoot = new EdmxRoot(containers);
             // The folder time is the one read before parsing, so a file written during the parse
             // is picked up on the next call.
             cachedRoot = new KeyValuePair<DateTime, EdmxRoot>(lastModifiedTime, edmxRoot);
             cachedPath = ModelPath;
            }
            else
            {
                edmxRoot = cachedRoot.Value;
            }
            return edmxRoot;
        }

        public override object SearchElement(string ModelPath, string ElementName, string ElementType)
        {
            EdmxRoot edmxRoot = this.GetRoot(ModelPath) as EdmxRoot;
            if (edmxRoot == null) return null;

            // Only the type "EdmxRoot" returns the root; any other type is looked up among the
            // root entities by exact, case-sensitive name.
            if (ElementType == "EdmxRoot") return edmxRoot;
            else {               
                return edmxRoot.GetRootEntities().Find(e => e.Name ==ElementName);
            }
        }

        public override string Validate(string modelPath)
        {
            // Get Model
            EdmxRoot root = this.GetRoot(modelPath) as EdmxRoot;
            // Each failing rule adds its own text, so an empty string means every rule passed or
            // there was no model.
            if (root != null) return new EdmxValidation(root).Validate();
            return string.Empty;
        }
    }
}
