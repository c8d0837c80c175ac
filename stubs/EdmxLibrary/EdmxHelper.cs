// Replacement of the EDMX reader library, which can't be had here: it reads the conceptual model
// of an .edmx file into the data objects that the EDMX processor uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EdmxLibrary.DataObjects;

namespace EdmxLibrary
{
    public static class EdmxHelper
    {
        /// <summary>
        /// Returns one container for each Schema of the file's conceptual models. Elements are
        /// matched by local name, so every EDMX version reads; malformed XML throws.
        /// </summary>
        public static List<Container> Parse(string fileName)
        {
            return XDocument.Load(fileName).Descendants()
                .Where(e => e.Name.LocalName == "ConceptualModels")
                .SelectMany(c => Children(c, "Schema"))
                .Select(ReadSchema)
                .ToList();
        }

        private static Container ReadSchema(XElement schema)
        {
            List<XElement> associations = Children(schema, "Association").ToList();
            return new Container
            {
                Entities = Children(schema, "EntityType").Select(e => ReadEntity(e, associations)).ToList(),
                Structures = Children(schema, "ComplexType").Select(c => new Structure { Name = Value(c, "Name") }).ToList()
            };
        }

        private static Entity ReadEntity(XElement entityType, List<XElement> associations)
        {
            Entity entity = new Entity
            {
                Name = Value(entityType, "Name"),
                BaseName = WithoutNamespace(Value(entityType, "BaseType")),
                IsFederated = Flag(entityType, "IsFederated"),
                IsFederationRoot = Flag(entityType, "IsFederationRoot"),
                ShowItemsInHomeUI = Flag(entityType, "ShowItemsInHomeUI")
            };
            List<Scalar> properties = Children(entityType, "Property")
                .Select(p => new Scalar { Name = Value(p, "Name"), ScalarType = new ScalarType { Name = WithoutNamespace(Value(p, "Type")) } })
                .ToList();
            List<string> keyNames = Children(entityType, "Key").SelectMany(k => Children(k, "PropertyRef")).Select(p => Value(p, "Name")).ToList();
            entity.Keys = keyNames.Select(name => properties.First(p => p.Name == name)).ToList();
            entity.Scalars = properties.Where(p => !keyNames.Contains(p.Name)).ToList();

            foreach (XElement navigation in Children(entityType, "NavigationProperty"))
            {
                string associationName = WithoutNamespace(Value(navigation, "Relationship"));
                XElement association = associations.First(a => Value(a, "Name") == associationName);
                Reference reference = new Reference
                {
                    Name = Value(navigation, "Name"),
                    NavigationType = new NavigationType { Name = associationName },
                    SrcDataType = ReadEnd(association, Value(navigation, "FromRole")),
                    DstDataType = ReadEnd(association, Value(navigation, "ToRole"))
                };
                if (reference.DstDataType.Multiplicity == Multiplicity.MANY)
                    entity.MultipleReferences.Add(reference);
                else
                    entity.SingleReferences.Add(reference);
            }
            return entity;
        }

        private static ReferenceEnd ReadEnd(XElement association, string role)
        {
            XElement end = Children(association, "End").First(e => Value(e, "Role") == role);
            Multiplicity multiplicity;
            switch (Value(end, "Multiplicity"))
            {
                case "1": multiplicity = Multiplicity.ONE; break;
                case "0..1": multiplicity = Multiplicity.ZERO_OR_ONE; break;
                case "*": multiplicity = Multiplicity.MANY; break;
                default: throw new FormatException("Unknown multiplicity in association " + Value(association, "Name"));
            }
            return new ReferenceEnd { EntityName = WithoutNamespace(Value(end, "Type")), Multiplicity = multiplicity };
        }

        private static IEnumerable<XElement> Children(XElement parent, string localName)
        {
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }

        /// <summary>
        /// The attribute's value, or an empty string when the element lacks it.
        /// </summary>
        private static string Value(XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            return attribute == null ? "" : attribute.Value;
        }

        /// <summary>
        /// True when an attribute of that local name, in any namespace, says "true" in any case.
        /// </summary>
        private static bool Flag(XElement element, string localName)
        {
            return element.Attributes().Any(a => a.Name.LocalName == localName && string.Equals(a.Value, "true", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// "Shop.Customer" or "Self.Customer" gives "Customer".
        /// </summary>
        private static string WithoutNamespace(string qualifiedName)
        {
            return qualifiedName.Substring(qualifiedName.LastIndexOf('.') + 1);
        }
    }
}
