/*
 * Drives EdmxModel as a host does, first through MEF discovery and then through calls that take
 * the path of a temporary ModelFolder, which holds the sample Shop.edmx unless told otherwise. The
 * tests fix which files feed the model, how the parsed root is reused until a file grows newer,
 * how a broken file surfaces, how elements are found and dotted paths read, and the exact order
 * and wording of the validation report.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using evvidor.Radarc.DSLs.Domain.MEF;
using EdmxLibrary.DataObjects;
using Xunit;

namespace evvidor.RadarcLite.EdmxMEF.Tests
{
    public class EdmxModelTests
    {
        /// <summary>
        /// Breaks every validation rule once; "Badge Line" breaks four of them.
        /// </summary>
        const string FaultyModel = @"
<EntityType Name='Person' x:IsFederated='true'>
  <Key><PropertyRef Name='Id'/></Key>
  <Property Name='Id' Type='Int32'/><Property Name='Año' Type='Int32'/>
  <NavigationProperty Name='Passport' Relationship='Shop.PersonPassport' FromRole='Person' ToRole='Passport'/>
</EntityType>
<EntityType Name='Passport' x:ShowItemsInHomeUI='True'>
  <Key><PropertyRef Name='Id'/></Key>
  <Property Name='Id' Type='Int32'/>
  <NavigationProperty Name='Owner' Relationship='Self.PersonPassport' FromRole='Passport' ToRole='Person'/>
</EntityType>
<EntityType Name='Employee' x:ShowItemsInHomeUI='true' x:IsFederationRoot='false'>
  <Key><PropertyRef Name='Id'/></Key>
  <Property Name='class' Type='Edm.SByte'/><Property Name='Id' Type='Edm.Int64'/>
  <NavigationProperty Name='Manager' Relationship='Shop.Management' FromRole='Subordinate' ToRole='Manager'/>
  <NavigationProperty Name='Subordinates' Relationship='Shop.Management' FromRole='Manager' ToRole='Subordinate'/>
  <NavigationProperty Name='Badge' Relationship='Shop.EmployeeBadge' FromRole='Employee' ToRole='Badge'/>
</EntityType>
<EntityType Name='Badge Line'>
  <Key><PropertyRef Name='Number'/><PropertyRef Name='Code'/></Key>
  <Property Name='Code' Type='String'/><Property Name='Number' Type='Int16'/>
</EntityType>
<ComplexType Name='Address'/>
<Association Name='PersonPassport'><End Type='Shop.Person' Role='Person' Multiplicity='1'/><End Type='Shop.Passport' Role='Passport' Multiplicity='1'/></Association>
<Association Name='Management'><End Type='Shop.Employee' Role='Manager' Multiplicity='1'/><End Type='Shop.Employee' Role='Subordinate' Multiplicity='*'/></Association>
<Association Name='EmployeeBadge'><End Type='Shop.Employee' Role='Employee' Multiplicity='0..1'/><End Type='Shop.Badge Line' Role='Badge' Multiplicity='*'/></Association>";

        [Fact]
        public void Discovery_FindsTheProcessorThroughMef()
        {
            // A catalog over the processor's assembly alone must yield exactly one IDSLMEF export;
            // Assert.Single fails if that assembly exports none or several.
            using (CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(EdmxModel).Assembly)))
            {
                IDSLMEF processor = Assert.Single(container.GetExportedValues<IDSLMEF>());
                Assert.Equal("EDMX", processor.GetName());
                Assert.Equal(new Version(1, 0), processor.GetVersion());
            }
        }

        [Fact]
        public void GetAssembliesInfo_NamesTheProcessorAndReaderAssemblies()
        {
            var infos = new EdmxModel().GetAssembliesInfo();

            // Order matters: the processor's own assembly comes first and the EDMX reader's
            // second, and each Location must name a file that exists on disk.
            Assert.Equal(new[] { "evvidor.RadarcLite.EdmxMEF.dll", "EdmxLibrary.dll" }, infos.Select(i => Path.GetFileName(i.Location)));
            Assert.All(infos, i => Assert.True(File.Exists(i.Location)));
            Assert.Equal(new[] { "evvidor.RadarcLite.EdmxMEF" }, infos[0].Namespaces);
            Assert.Equal(new[] { "EdmxLibrary.DataObjects", "EdmxLibrary" }, infos[1].Namespaces);
        }

        [Fact]
        public void GetLastModifiedTime_IsTheNewestFileOfTheFolder()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                DateTime newest = new DateTime(2024, 5, 6, 7, 8, 9);
                // The sample file is made a day older than notes.txt, so the result shows that
                // files other than .edmx count and that the newest write time in the folder wins.
                File.SetLastWriteTime(folder.File("Shop.edmx"), newest.AddDays(-1));
                File.WriteAllText(folder.File("notes.txt"), "");
                File.SetLastWriteTime(folder.File("notes.txt"), newest);

                Assert.Equal(newest, new EdmxModel().GetLastModifiedTime(folder.Path));
            }
        }

        [Fact]
        public void GetElements_ReturnsTheEntitiesOfTheModelAndTheRoot()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                var elements = new EdmxModel().GetElements(folder.Path);

                // Entities come in this order with one root element last, whose type is EdmxRoot;
                // each entity element is an EntityMEF wrapping the parsed Entity, which the casts
                // below rely on.
                Assert.Equal(new[] { "Customer:Entity", "VipCustomer:Entity", "Order:Entity", "Root:EdmxRoot" },
                    elements.Select(e => e.ElementName() + ":" + e.ElementType()));
                Assert.True(elements.Last().IsRoot());
                Entity customer = ((EntityMEF)elements[0]).Entity;
                Assert.Equal("Id", Assert.Single(customer.Keys).Name);
                Assert.Equal(new[] { "Name" }, customer.Scalars.Select(s => s.Name));
                // Orders ends at Order with many, so it is kept among the multiple references;
                // Order's way back ends at Customer with ONE, so it is single, and its source end
                // is MANY.
                Reference orders = Assert.Single(customer.MultipleReferences);
                Assert.Equal("Orders", orders.Name);
                Assert.Equal("CustomerOrders", orders.NavigationType.Name);
                Assert.Equal("Order", orders.DstDataType.EntityName);
                Reference buyer = Assert.Single(((EntityMEF)elements[2]).Entity.SingleReferences);
                Assert.Equal("Customer", buyer.DstDataType.EntityName);
                Assert.Equal(Multiplicity.ONE, buyer.DstDataType.Multiplicity);
                Assert.Equal(Multiplicity.MANY, buyer.SrcDataType.Multiplicity);
            }
        }

        [Fact]
        public void GetElements_ReadsEveryEdmxFileOfTheFolder()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                // The upper-case extension still counts, and both files share one Root; ordinal
                // sorting keeps the check independent of the order in which files are read.
                folder.Write("Billing.EDMX", "<EntityType Name='Invoice'><Key><PropertyRef Name='Id'/></Key><Property Name='Id' Type='Int32'/></EntityType>");

                var names = new EdmxModel().GetElements(folder.Path).Select(e => e.ElementName());

                Assert.Equal(new[] { "Customer", "Invoice", "Order", "Root", "VipCustomer" }, names.OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void GetRoot_IsCachedUntilAFileChanges()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                EdmxModel model = new EdmxModel();
                IParticipantMEF first = model.GetRoot(folder.Path);
                Assert.Same(first, model.GetRoot(folder.Path));

                folder.Write("Shop.edmx", "<EntityType Name='Invoice'/>");
                // Set a minute ahead so it is later than the time seen when the root was cached;
                // the rewritten file then replaces the sample's content, leaving only Invoice and
                // the root.
                File.SetLastWriteTime(folder.File("Shop.edmx"), DateTime.Now.AddMinutes(1));

                Assert.Equal(new[] { "Invoice", "Root" }, model.GetElements(folder.Path).Select(e => e.ElementName()));

                using (ModelFolder older = new ModelFolder())
                {
                    // This file is older than the root cached for the first folder, yet its own
                    // three entities come back, so a cached root is not reused for another folder.
                    File.SetLastWriteTime(older.File("Shop.edmx"), DateTime.Now.AddDays(-1));
                    Assert.Equal(3, ((EdmxRoot)model.GetRoot(older.Path)).Entities.Count);
                }
            }
        }

        [Fact]
        public void GetRoot_RejectsAMalformedModel()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                // An unclosed tag makes this file malformed even though the valid sample sits
                // beside it; whatever exception type reaches the caller, its message must contain
                // "Invalid model".
                File.WriteAllText(folder.File("Broken.edmx"), "<edmx:Edmx");

                Exception error = Assert.ThrowsAny<Exception>(() => new EdmxModel().GetRoot(folder.Path));
                Assert.Contains("Invalid model", error.Message);
            }
        }

        [Fact]
        public void GetRoot_ReadsKeysReferencesBaseTypesComplexTypesAndFlags()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                folder.Write("Faulty.edmx", FaultyModel);

                EdmxRoot root = (EdmxRoot)new EdmxModel().GetRoot(folder.Path);

                Entity badgeLine = root.GetEntityByName("Badge Line");
                // Keys follow the PropertyRef order, Number then Code, not the Property order;
                // with every property a key, Scalars is left empty.
                Assert.Equal(new[] { "Number", "Code" }, badgeLine.Keys.Select(k => k.Name));
                Assert.Empty(badgeLine.Scalars);
                Entity employee = root.GetEntityByName("Employee");
                // Type names lose their namespace prefix, so Edm.Int64 reads as Int64 and
                // Edm.SByte as SByte.
                Assert.Equal("Int64", employee.Keys.Single().ScalarType.Name);
                Assert.Equal("SByte", employee.Scalars.Single().ScalarType.Name);
                // In Management the Manager end is 1 and the Subordinate end is *, so Manager is
                // single and Subordinates multiple; both ends name Employee.
                Reference manager = employee.SingleReferences.Single();
                Assert.Equal(new[] { "Employee", "Employee" }, new[] { manager.SrcDataType.EntityName, manager.DstDataType.EntityName });
                Assert.Equal(new[] { "Subordinates", "Badge" }, employee.MultipleReferences.Select(r => r.Name));
                // Badge comes from EmployeeBadge, whose Employee end is 0..1.
                Assert.Equal(Multiplicity.ZERO_OR_ONE, employee.MultipleReferences[1].SrcDataType.Multiplicity);
                // Single references are listed before the multiple ones.
                Assert.Equal(new[] { "Manager", "Subordinates", "Badge" }, employee.GetAllReferences().Select(r => r.Name));
                Assert.Equal("Customer", root.GetEntityByName("VipCustomer").BaseName);
                Assert.False(employee.EntityHasParent());
                Assert.Equal(new[] { "Address" }, root.Containers.SelectMany(c => c.Structures).Select(s => s.Name));
                // Flags come from the x: annotation attributes, compared without case: Person's
                // "true" and Passport's "True" count, while Employee's IsFederationRoot="false"
                // sets nothing.
                Assert.Equal(new[] { "Person" }, root.GetRootEntities().Where(e => e.IsFederated).Select(e => e.Name));
                Assert.Equal(new[] { "Passport", "Employee" }, root.GetRootEntities().Where(e => e.ShowItemsInHomeUI).Select(e => e.Name));
                Assert.DoesNotContain(root.GetRootEntities(), e => e.IsFederationRoot);
            }
        }

        [Fact]
        public void SearchElement_FindsTheRootOrAnEntityByName()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                EdmxModel model = new EdmxModel();

                // The result is the Entity itself, not its EntityMEF, and an unknown name gives
                // null rather than an exception.
                Assert.IsType<EdmxRoot>(model.SearchElement(folder.Path, "Root", "EdmxRoot"));
                Assert.Equal("Order", Assert.IsType<Entity>(model.SearchElement(folder.Path, "Order", "Entity")).Name);
                Assert.Null(model.SearchElement(folder.Path, "Nobody", "Entity"));
            }
        }

        [Fact]
        public void GetElementPropertyValue_FollowsADottedPath()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                EdmxModel model = new EdmxModel();

                // The path is followed one member at a time from the found element, and the end
                // value comes back as text.
                Assert.Equal("1", model.GetElementPropertyValue(folder.Path, "Customer", "Entity", "Keys.Count"));
                Assert.Equal("3", model.GetElementPropertyValue(folder.Path, "Root", "EdmxRoot", "Entities.Count"));
                // A member that does not exist, here Length on a list, gives an empty string
                // rather than an exception.
                Assert.Equal("", model.GetElementPropertyValue(folder.Path, "Customer", "Entity", "Keys.Length"));
                // A null value at the end of the path also gives an empty string; the subclass
                // below supplies a Structure with no name.
                Assert.Equal("", new UnnamedStructureModel().GetElementPropertyValue(folder.Path, "Address", "Structure", "Name"));
            }
        }

        /// <summary>
        /// Answers every search with a complex type whose name is null.
        /// </summary>
        class UnnamedStructureModel : EdmxModel
        {
            /// <summary>
            /// Overriding this alone changes what GetElementPropertyValue reads, so that method
            /// finds its element through SearchElement.
            /// </summary>
            public override object SearchElement(string ModelPath, string ElementName, string ElementType)
            {
                return new Structure();
            }
        }

        [Fact]
        public void Validate_PassesTheSampleModel()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                Assert.Equal("", new EdmxModel().Validate(folder.Path));
            }
        }

        [Fact]
        public void Validate_NamesEachOffendingElementAndItsRule()
        {
            // Without the sample, every reported line comes from FaultyModel alone.
            using (ModelFolder folder = new ModelFolder(false))
            {
                folder.Write("Faulty.edmx", FaultyModel);

                // Dropping empty entries gives one entry per error even if the report ends with a
                // line break.
                string[] lines = new EdmxModel().Validate(folder.Path).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

                // Lines are grouped by rule in a fixed order and, within a rule, follow the
                // elements' order, e.g. Passport before Employee for home items; only one line is
                // expected for PersonPassport although both Person and Passport navigate over it.
                string[] expected =
                {
                    "'Passport': One to one mandatory references",
                    "'Manager': Mandatory ends are not supported for reflexive references",
                    "'Badge': Unidirectional associations",
                    "'Badge Line': Composite primary keys",
                    "'Badge Line': Non-numeric primary keys",
                    "'Año': Non valid property identifier: accent marks",
                    "'class': Non valid property identifier",
                    "'Badge Line': Non valid entity identifier: accent marks",
                    "'Badge Line': Non valid entity identifier",
                    "'class': The type SByte is not supported",
                    "'Address': Complex types are not supported",
                    "'Person': Federated entities are not supported",
                    "'Passport': Home containing items",
                    "'Employee': Home containing items",
                };
                // Comparing counts first catches extra or missing lines, which the prefix check
                // alone would miss; StartsWith lets each message go on after the expected words.
                Assert.Equal(expected.Length, lines.Length);
                for (int i = 0; i < expected.Length; i++)
                    Assert.StartsWith("Validation error in element " + expected[i], lines[i]);
            }
        }
    }
}
