/*
 * Wraps an EdmxLibrary Entity so it can be handed out as an IParticipantMEF, reporting the
 * entity's name, the fixed type "Entity", and that it is never a root.
 */
using System;
using evvidor.Radarc.DSLs.Domain.MEF;
using EdmxLibrary.DataObjects;
using EdmxLibrary;

namespace evvidor.RadarcLite.EdmxMEF
{
    [Serializable]
    public class EntityMEF : IParticipantMEF {
        
		Entity entity;

        public Entity Entity {
            get { return entity; }
            set { entity = value; }
        }
 
        public EntityMEF(Entity entity)
        {
            this.Entity = entity;
        }

        public string ElementName()
        {
            // Throws if Entity is null, because the name is read directly from it.
            return this.Entity.Name;
        }

        public string ElementType()
        {
            return "Entity";            
        }

        public bool IsRoot()
        {
            return false;
        }
    }
}
