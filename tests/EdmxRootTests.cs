/*
 * Checks EdmxRoot's queries on the sample plus Gold.edmx. That file adds GoldCustomer below
 * VipCustomer, which sits below Customer, and marks GoldCustomer as a federation root.
 */
using System.Linq;
using EdmxLibrary.DataObjects;
using Xunit;

namespace evvidor.RadarcLite.EdmxMEF.Tests
{
    public class EdmxRootTests
    {
        [Fact]
        public void ModelQueries_FollowInheritanceKeysAndReferences()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                // The upper-case "TRUE" still counts, and this one federation root makes the whole
                // root federated; GoldCustomer declares no key of its own.
                folder.Write("Gold.edmx", "<EntityType Name='GoldCustomer' BaseType='Shop.VipCustomer' x:IsFederationRoot='TRUE'><Property Name='Level' Type='Int32'/></EntityType>");
                EdmxRoot root = (EdmxRoot)new EdmxModel().GetRoot(folder.Path);
                Entity customer = root.GetEntityByName("Customer");
                Entity order = root.GetEntityByName("Order");
                Entity gold = root.GetEntityByName("GoldCustomer");

                // GetParentEntity climbs to the top of the chain, while GetFirstParentEntity stops
                // at the direct base.
                Assert.Equal("Customer", root.GetParentEntity(gold).Name);
                Assert.Equal("VipCustomer", root.GetFirstParentEntity(gold).Name);
                Assert.Null(root.GetFirstParentEntity(customer));
                Assert.Equal(new[] { "VipCustomer" }, root.GetSubclasses(customer).Select(e => e.Name));

                Entity flat = root.FlattenEntity(gold);
                Assert.Equal(new[] { "Id" }, flat.Keys.Select(k => k.Name));
                // Own scalars come first, then each ancestor's going up: Level, VipCustomer's
                // Discount, Customer's Name; the key Id and Orders are inherited, and the next two
                // asserts show that gold and the stored entity stay unchanged.
                Assert.Equal(new[] { "Level", "Discount", "Name" }, flat.Scalars.Select(s => s.Name));
                Assert.Equal(new[] { "Orders" }, flat.MultipleReferences.Select(r => r.Name));
                Assert.Empty(gold.Keys);
                Assert.Single(root.GetEntityByName("GoldCustomer").Scalars);

                Assert.Equal("Id", root.GetEntityKey(gold).Name);
                Assert.Equal("Id", root.GetEntityKeyByName("VipCustomer").Name);

                Assert.Equal("Customer", root.GetInverseReference(customer.MultipleReferences[0]).Name);
                Assert.True(root.HasNavigationProperties(order));
                // False although Orders is inherited, so only an entity's own references count
                // here.
                Assert.False(root.HasNavigationProperties(gold));
                Assert.True(root.HasDetails(customer));
                Assert.False(root.HasDetails(order));
                Assert.True(root.IsFederated);
            }
        }

        [Fact]
        public void IsFederated_IsFalseWithoutAFederationRoot()
        {
            using (ModelFolder folder = new ModelFolder())
            {
                Assert.False(((EdmxRoot)new EdmxModel().GetRoot(folder.Path)).IsFederated);
            }
        }
    }
}
