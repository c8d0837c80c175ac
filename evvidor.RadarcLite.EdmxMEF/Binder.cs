using System;
using System.Runtime.Serialization;

namespace evvidor.RadarcLite.EdmxMEF
{
    /// <summary>
    /// Resolves a serialized type name to a Type, falling back to assemblies already loaded in the
    /// current application domain when Type.GetType cannot find it.
    /// </summary>
    public class Binder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;
            // Only the simple assembly name is compared, so a match ignores version, culture and
            // public key token.
            String currentAssembly = assemblyName.Split(',')[0];
            // Get the array of assemblies which are currently loaded
            // into the current application domain.
            System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // A type that resolves by its name alone is returned without looking at the assembly
            // name.
            Type type = Type.GetType(typeName);
            if (type != null) return type;
            // Iterate through the assemblies, looking at each assembly's
            // fully qualified name and type name for a match.
            foreach (System.Reflection.Assembly assembly in assemblies)
            {
                if (currentAssembly == assembly.FullName.Split(',')[0])
                {
                    // when there is a match, return that type
                    typeToDeserialize = assembly.GetType(typeName);
                    // Stops at the first loaded assembly with that simple name; the result stays
                    // null if that assembly lacks the type.
                    break;
                }
            }
            // If no match is found, return null, & the deserializer will
            // typically create an exception when it receives null.
            return typeToDeserialize;

        }

    }
}
