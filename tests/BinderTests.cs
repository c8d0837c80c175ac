using EdmxLibrary.DataObjects;
using Xunit;

namespace evvidor.RadarcLite.EdmxMEF.Tests
{
    public class BinderTests
    {
        [Fact]
        public void BindToType_ResolvesByTheLoadedAssemblyName()
        {
            Binder binder = new Binder();

            // A version that differs from the loaded one still binds; an unknown assembly name
            // gives null.
            Assert.Equal(typeof(Entity), binder.BindToType("EdmxLibrary, Version=9.9.9.9, Culture=neutral, PublicKeyToken=null", typeof(Entity).FullName));
            Assert.Null(binder.BindToType("Unknown, Version=1.0.0.0", typeof(Entity).FullName));
        }
    }
}
