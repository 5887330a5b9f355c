using System.Data.Linq.Mapping;
using System.Linq;

namespace VeteransAffairs.Registries.Business
{
    public static class SerializerUtil
    {
        /// <summary>
        /// A deep copy of an entity: its column values and, recursively, the children loaded in its
        /// collections, each child pointing at its copied parent. Referenced parents outside the
        /// copied tree are not copied.
        /// </summary>
        public static T Clone<T>(T entity) where T : EntityBase
        {
            return (T)Copy(entity);
        }

        static EntityBase Copy(EntityBase entity)
        {
            EntityBase copy = entity.CopyColumns();
            foreach (MetaAssociation association in EntityBase.MetaOf(entity).Associations.Where(a => a.IsMany))
            {
                object set = association.ThisMember.MemberAccessor.GetBoxedValue(copy);
                foreach (EntityBase child in EntityBase.Loaded(association, entity))
                {
                    // Adding to the copied collection points the child copy at its copied parent.
                    set.GetType().GetMethod("Add").Invoke(set, new object[] { Copy(child) });
                }
            }
            return copy;
        }
    }
}
