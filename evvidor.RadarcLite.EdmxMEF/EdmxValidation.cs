/*
 * Checks a parsed EDMX root against a fixed set of modelling rules and builds one report string.
 * The constructor stores the root and fills Rules with ValidationRule objects. Each rule pairs a
 * message with a lambda that lists offending names. The lambdas read EdmxRoot only when they run,
 * so Validate sees the root as it is at that call. Validate then runs the rules in list order and
 * appends each rule's Check output to the result.
 */
using EdmxLibrary.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.CodeDom.Compiler;

namespace evvidor.RadarcLite.EdmxMEF
{
    public class EdmxValidation
    {
        /// <summary>
        /// Public, and replaced by LoadRules inside the constructor, so this empty initial list is
        /// never seen by a caller; a caller may still add or remove rules before calling Validate.
        /// </summary>
        public List<ValidationRule> Rules = new List<ValidationRule>();
        private EdmxRoot EdmxRoot;
        
        public EdmxValidation(EdmxRoot edmxRoot)
        {
            this.EdmxRoot = edmxRoot;
            LoadRules();
        }

        private void LoadRules()
        {
            Rules = new List<ValidationRule>
            {
                new ValidationRule(                    
                    "One to one mandatory references are not supported. Please, use 0..1 (not mandatory) in one of the reference ends",
                     ()=> {
                             // Flags one-to-one references where both ends have multiplicity ONE;
                             // a reference with either end at 0..1 passes.
                             return this.EdmxRoot.GetAllSingleReferences()
                                .Where(r=> r.DstDataType.Multiplicity == Multiplicity.ONE && r.SrcDataType.Multiplicity == Multiplicity.ONE)
                                .Select(r=> r.Name);  
                    }
                ),

                new ValidationRule(                    
                    "Mandatory ends are not supported for reflexive references. Please, use 0..1 (not mandatory)",
                    ()=> {
                        // A reference counts as reflexive when both ends name the same entity;
                        // only the destination end's multiplicity is tested, so a mandatory source
                        // end with an optional destination passes.
                        return this.EdmxRoot.GetAllReferences()
                            .Where(r=> r.SrcDataType.EntityName == r.DstDataType.EntityName && r.DstDataType.Multiplicity == Multiplicity.ONE)
                            .Select(r=> r.Name); }
                    ),

                new ValidationRule(
                    "Unidirectional associations are not supported. Please add source and end roles for each association", 
                    ()=> {                        
                        // Every reference must have an inverse; each reference for which
                        // GetInverseReference returns null is reported by name.
                        return this.EdmxRoot.GetAllReferences()
                            .Where(r=> this.EdmxRoot.GetInverseReference(r)==null)
                            .Select(r=> r.Name); }),

                new ValidationRule(                    
                    "Composite primary keys are not supported. Please, use just one attribute as a primary key", 
                    ()=> {
                        // An entity with two key properties has Keys.Count 2 and is reported; an
                        // entity with no key has a count of 0 and passes this rule.
                        return this.EdmxRoot.Entities
                            .Where(e=> e.Entity.Keys.Count>1)
                            .Select(r=> r.Entity.Name); }
                    ),

                new ValidationRule(                    
                    "Non-numeric primary keys are not supported. Please, use a numeric attribute as a primary key", 
                    ()=> {
                        // Type names are compared as strings, so only Int16, Int32 and Int64 keys
                        // pass; a Guid or String key puts the entity in the list.
                        return this.EdmxRoot.Entities
                            .Where(e=> e.Entity.Keys.Any(k=> k.ScalarType.Name!="Int16" && k.ScalarType.Name!="Int32" && k.ScalarType.Name!="Int64") )
                            .Select(e=> e.Entity.Name); }
                    ),

                new ValidationRule(                    
                    "Non valid property identifier: accent marks and whitespaces are not allowed", ()=>{
                            List<char> accents = new List<char> {'à', 'á', 'â', 'ã', 'ä', 'å', 'ç', 'é', 'è', 'ê', 'ë', 'ì', 'í', 'î', 'ï', 'ñ', 'ò', 'ó', 'ô', 'ö', 'õ', 'ù', 'ú', 'û', 'ü', 'ý', 'ÿ'};
                            // Lowercasing first lets the lower-case list also catch upper-case
                            // accented letters, for example 'Á' becomes 'á'; the space test reads
                            // the name as it stands and gives the same answer for every list
                            // entry.
                            return this.EdmxRoot.Entities.SelectMany(e=> e.Entity.Scalars.Where(sc=> accents.Exists(a=> sc.Name.ToLowerInvariant().Contains(a) || sc.Name.Contains(' ')))).Select(s=> s.Name);                    
                        }),

                new ValidationRule(                    
                    "Non valid property identifier", ()=>{
                            // A name containing a space fails this identifier check as well, so
                            // such a property is reported by both this rule and the previous one.
                            var provider = CodeDomProvider.CreateProvider("C#");
                            return this.EdmxRoot.Entities.SelectMany(e=> e.Entity.Scalars.Where(sc=> !provider.IsValidIdentifier(sc.Name) )).Select(s=> s.Name);                    
                        }),

                new ValidationRule(                    
                    "Non valid entity identifier: accent marks and whitespaces are not allowed", 
                    ()=> {
                            List<char> accents = new List<char> {'à', 'á', 'â', 'ã', 'ä', 'å', 'ç', 'é', 'è', 'ê', 'ë', 'ì', 'í', 'î', 'ï', 'ñ', 'ò', 'ó', 'ô', 'ö', 'õ', 'ù', 'ú', 'û', 'ü', 'ý', 'ÿ'};
                            return this.EdmxRoot.Entities
                            .Where(e=> accents.Exists(a=> e.Entity.Name.ToLowerInvariant().Contains(a) || e.Entity.Name.Contains(' ')) )
                            .Select(ent=> ent.Entity.Name); }
                    ),

                new ValidationRule(                    
                    "Non valid entity identifier", 
                    ()=> {
                        // Applies the same C# identifier test to entity names, so an entity name
                        // with a space also appears under both entity rules.
                        var provider = CodeDomProvider.CreateProvider("C#");
                            return this.EdmxRoot.Entities
                            .Where(e=> !provider.IsValidIdentifier(e.Entity.Name) )
                            .Select(ent=> ent.Entity.Name); } 
                    ),

                new ValidationRule(                    
                    "The type SByte is not supported", ()=>{
                            // Matches on the scalar type's name only, and reports each SByte
                            // property by its own name, not by its entity's name.
                            return this.EdmxRoot.Entities.SelectMany(e=> e.Entity.Scalars.Where(s=> s.ScalarType.Name=="SByte")).Select(sc=> sc.Name);                    
                        }),

                new ValidationRule(                    
                    "Complex types are not supported", 
                    ()=> {                        
                        // Any structure in any container fails, so the model passes this rule only
                        // if no container has structures.
                        return this.EdmxRoot.Containers.SelectMany(c=> c.Structures).Select(s=> s.Name); }
                    ),

                new ValidationRule(                    
                    "Federated entities are not supported without any FederationRoot in the model", 
                    ()=> {
                        // Federated entities are reported only when no entity is a federation
                        // root; one root clears every federated entity, and with no federated
                        // entities the list is empty either way.
                        if (!this.EdmxRoot.Entities.Exists(e=> e.Entity.IsFederationRoot))
                            return this.EdmxRoot.Entities.Where(c=> c.Entity.IsFederated).Select(e=> e.Entity.Name); 
                        else return new List<string>();}
                    ),
                new ValidationRule(                    
                    "Home containing items from more than one entity is not supported", 
                    ()=> {
                        // A single entity shown on the home UI passes; with two or more, all of
                        // them are listed, not just the extra ones.
                        if (this.EdmxRoot.Entities.Count(e=> e.Entity.ShowItemsInHomeUI)>1)
                            return this.EdmxRoot.Entities.Where(e=> e.Entity.ShowItemsInHomeUI).Select(e=> e.Entity.Name); 
                        else return new List<string>();}
                    )
            };
        }     

        public string Validate()
        {         
            StringBuilder stringBuilder = new StringBuilder();            
            // ForEach keeps list order, so the messages appear in the report in the order
            // LoadRules added the rules.
            Rules.ForEach(r=> stringBuilder.Append(r.Check()));
            return stringBuilder.ToString();
        }


    }
}
