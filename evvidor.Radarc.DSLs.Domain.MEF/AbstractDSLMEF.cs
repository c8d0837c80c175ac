using System;
using System.Collections.Generic;
using System.Reflection;

namespace evvidor.Radarc.DSLs.Domain.MEF
{
    /// <summary>
    /// Base class for DSL processors.
    /// </summary>
    public abstract class AbstractDSLMEF : IDSLMEF
    {
        #region Fields

        private static readonly object _locker = new object();
        private static Dictionary<string, string> _parametersCache = new Dictionary<string, string>();

        #endregion

        #region Private Properties

        /// <summary>
        ///   Provides a thread-safety property for accessing the parameters cache.
        /// </summary>
        private static Dictionary<string, string> ParametersCache
        {
            get
            {
                lock (_locker)
                {
                    return _parametersCache;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///   This method should be overloaded by subclasses to provide the name of the DSL processor.
        /// </summary>
        /// <returns></returns>
        public abstract string GetName();

        /// <summary>
        ///   This method should be overloaded by subclasses to provide descriptors of the assemblies
        ///   that are needed to reference to be able to cast the element to its native type.
        /// </summary>
        /// <returns></returns>
        public abstract List<AssemblyInfo> GetAssembliesInfo();
 
        public abstract List<IParticipantMEF> GetElements(string modelPath); 

        public abstract IParticipantMEF GetRoot(string modelPath); 

        /// <summary>
        ///   This method should be overloaded by subclasses to search for a specific element in the model.
        /// </summary>
        /// <returns>A non-null value if successful - null otherwise.</returns>
        public abstract object SearchElement(string modelPath, string elementName, string elementType);

        public abstract string Validate(string modelPath);

        /// <summary>
        ///   Returns the value of the specific property of the element.
        /// </summary>
        /// <param name = "elementName">Name of the element.</param>
        /// <param name = "elementType">Type of the element.</param>
        /// <param name = "propertyName">Name of the property.</param>
        /// <returns>Empty string if the property was not found - otherwise the value.</returns>
        public string GetElementPropertyValue(string modelPath, string elementName, string elementType,
                                              string propertyName)
        {
            // The element may be null, in which case FindProperty returns an empty string.
            object elem = SearchElement(modelPath, elementName, elementType);
            // Splitting "Owner.Address.City" gives ["Owner", "Address", "City"]; each segment is
            // resolved against the value returned by the previous one.
            List<string> props = new List<string>(propertyName.Split('.'));
            return FindProperty(elem, props);
        }

        /// <summary>
        ///   Returns the version of the DSL represented by this DSL Processor.
        ///   It is a holistic representation of the version and may change when either the grammar or the DSL's behavior is changed!
        /// </summary>
        /// <returns>A non-null valid string representation of a version.</returns>
        public virtual Version GetVersion()
        {
            // The default of 1.0 applies to every processor that does not override this method.
            return new Version(1, 0);
        }

        /// <summary>
        ///   Returns the last modified timestamp of the DSL Model related to this DSL processor.
        /// </summary>
        /// <returns></returns>
        public virtual DateTime GetLastModifiedTime(string modelPath)
        {
            // By default this is the current time, so each call reports a time no earlier than the
            // previous one.
            return DateTime.Now;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The key joins its parts with '-', so parts that contain '-' can produce the same key.
        /// </summary>
        private string CreateKey(string modelPath, string elementName, string elementType, string propertyName)
        {
            return string.Format("{0}-{1}-{2}-{3}", modelPath, elementName, elementType, propertyName);
        }

        /// <summary>
        /// Walks one segment per call and consumes the list it is given. Returns an empty string
        /// when the list is empty, the object or the final value is null, or a segment names no
        /// public property on the object's runtime type.
        /// </summary>
        private string FindProperty(object obj, List<string> properties)
        {
            string value = "";

            if (properties.Count == 0 || obj == null)
                return value;

            // Properties are looked up on the runtime type, not a declared type, so subclass-only
            // properties resolve.
            Type elemType = obj.GetType();
            string prop = properties[0];
            if (properties.Count > 1)
            {
                // Lookup is case-sensitive, and an empty segment such as the one produced by
                // "A..B" matches nothing.
                PropertyInfo propInfo = elemType.GetProperty(prop);
                if (propInfo == null)
                    return value;

                // A null intermediate value ends the walk with an empty string on the next call.
                object propValue = propInfo.GetValue(obj, null);

                // This removes the first occurrence, which is index 0, so the next call sees the
                // remaining path.
                properties.Remove(prop);
                return FindProperty(propValue, properties);
            }
            else
            {
                PropertyInfo propInfo = elemType.GetProperty(prop);
                if (propInfo == null)
                    return value;

                value = Convert.ToString(propInfo.GetValue(obj, null));
                return value;
            }
        }

        #endregion
    }
}
