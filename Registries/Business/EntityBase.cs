using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace VeteransAffairs.Registries.Business
{
    /// <summary>
    /// How a detached entity is written when it is synchronised with a data context.
    /// </summary>
    public enum EntityState
    {
        Original,
        Added,
        Modified,
        Deleted
    }

    /// <summary>
    /// Base of every mapped entity. The managers load entities in one data context and save them
    /// through another, so each entity keeps its own original column values (taken when LINQ to
    /// SQL loads it, or when it is made a change-tracking root) and its intended state; a new
    /// context then attaches, inserts or deletes the whole loaded graph from those.
    /// </summary>
    public abstract class EntityBase
    {
        internal static readonly MappingSource Mapping = new AttributeMappingSource();
        static readonly MetaModel Model = Mapping.GetModel(typeof(RegistriesLinqDataContext));

        EntityBase _original;

        public EntityState EntityState { get; private set; }

        public bool IsChangeTrackingRoot { get; private set; }

        // LINQ to SQL calls OnLoaded on every entity it materialises, but finds it only on the entity's
        // own class: each class in Entities.cs declares one that hands on to this.
        protected void OnLoaded()
        {
            _original = CopyColumns();
        }

        public void SetAsChangeTrackingRoot()
        {
            SetAsChangeTrackingRoot(EntityState.Original, false);
        }

        /// <summary>Keeps the values loaded so far as the originals when keepOriginalValues is set.</summary>
        public void SetAsChangeTrackingRoot(bool keepOriginalValues)
        {
            SetAsChangeTrackingRoot(EntityState.Original, keepOriginalValues);
        }

        public void SetAsChangeTrackingRoot(EntityState state, bool keepOriginalValues)
        {
            IsChangeTrackingRoot = true;
            EntityState = state;
            foreach (EntityBase entity in Graph(false))
                if (!keepOriginalValues || entity._original == null)
                    entity._original = entity.CopyColumns();
        }

        public void SetAsInsertOnSubmit()
        {
            EntityState = EntityState.Added;
        }

        public void SetAsUpdateOnSubmit()
        {
            EntityState = EntityState.Modified;
        }

        public void SetAsDeleteOnSubmit()
        {
            EntityState = EntityState.Deleted;
        }

        public void SynchroniseWithDataContext(DataContext context)
        {
            SynchroniseWithDataContext(context, false);
        }

        /// <summary>
        /// Hands this entity and its loaded children (with cascade, also the parents they
        /// reference) to the context: added entities are inserted, deleted ones deleted and the
        /// others attached against their original values, so SubmitChanges updates what changed.
        /// </summary>
        public void SynchroniseWithDataContext(DataContext context, bool cascade)
        {
            var graph = Graph(cascade).ToList();
            foreach (EntityBase entity in graph.Where(e => e.EntityState != EntityState.Added))
            {
                entity.DropChangedParents();
                ITable table = context.GetTable(TableType(entity));
                table.Attach(entity, entity._original ?? entity.CopyColumns());
                if (entity.EntityState == EntityState.Deleted)
                    table.DeleteOnSubmit(entity);
            }
            // A new child already refers to the parent that holds it (the collections set it on Add),
            // so LINQ to SQL copies the parent's generated key into the child's foreign key.
            foreach (EntityBase entity in graph.Where(e => e.EntityState == EntityState.Added))
                context.GetTable(TableType(entity)).InsertOnSubmit(entity);
        }

        // A foreign key the caller changed since loading wins over the parent (or empty relation) loaded
        // with the old key: that relation is unloaded, else LINQ to SQL copies its key back into the
        // foreign key on submit, or refuses the key beside an empty relation.
        void DropChangedParents()
        {
            foreach (MetaAssociation association in MetaOf(this).Associations.Where(a => a.IsForeignKey && IsLoaded(a, this)))
            {
                object parent = association.ThisMember.MemberAccessor.GetBoxedValue(this);
                var key = association.ThisKey.Select(k => k.MemberAccessor.GetBoxedValue(this)).ToList();
                if (_original != null
                    && !key.SequenceEqual(association.ThisKey.Select(k => k.MemberAccessor.GetBoxedValue(_original)))
                    && (parent == null || !key.SequenceEqual(association.OtherKey.Select(k => k.MemberAccessor.GetBoxedValue(parent)))))
                {
                    var field = (System.Reflection.FieldInfo)association.ThisMember.StorageMember;
                    field.SetValue(this, Activator.CreateInstance(field.FieldType));
                }
            }
        }

        /// <summary>This entity and every entity loaded under it; with parents, also those referenced.</summary>
        public IEnumerable<object> ToEntityTree()
        {
            return Graph(true);
        }

        internal IEnumerable<EntityBase> Graph(bool parents)
        {
            var seen = new HashSet<EntityBase>();
            var pending = new Stack<EntityBase>();
            pending.Push(this);
            while (pending.Count > 0)
            {
                EntityBase entity = pending.Pop();
                if (!seen.Add(entity))
                    continue;
                yield return entity;
                foreach (MetaAssociation association in MetaOf(entity).Associations)
                {
                    if (association.IsMany)
                    {
                        foreach (EntityBase child in Loaded(association, entity))
                            pending.Push(child);
                    }
                    else if (parents || !association.IsForeignKey)
                    {
                        var parent = IsLoaded(association, entity)
                            ? association.ThisMember.MemberAccessor.GetBoxedValue(entity) as EntityBase : null;
                        if (parent != null)
                            pending.Push(parent);
                    }
                }
            }
        }

        internal static IEnumerable<EntityBase> Loaded(MetaAssociation association, object entity)
        {
            var set = IsLoaded(association, entity) ? association.ThisMember.MemberAccessor.GetBoxedValue(entity) as IEnumerable : null;
            return set == null ? Enumerable.Empty<EntityBase>() : set.Cast<EntityBase>().ToList();
        }

        // Relations are read only where they hold loaded or assigned values, never through a
        // deferred loader of a context that is gone.
        static bool IsLoaded(MetaAssociation association, object entity)
        {
            return association.ThisMember.StorageAccessor.HasValue(entity);
        }

        static void SetMember(MetaDataMember member, object entity, object value)
        {
            member.MemberAccessor.SetBoxedValue(ref entity, value);
        }

        internal static MetaType MetaOf(object entity)
        {
            return Model.GetMetaType(entity.GetType());
        }

        static Type TableType(object entity)
        {
            return MetaOf(entity).Table.RowType.Type;
        }

        /// <summary>A new instance holding this entity's column values and none of its relations.</summary>
        internal EntityBase CopyColumns()
        {
            var copy = (EntityBase)Activator.CreateInstance(GetType());
            foreach (MetaDataMember member in MetaOf(this).PersistentDataMembers.Where(m => !m.IsAssociation))
                SetMember(member, copy, member.MemberAccessor.GetBoxedValue(this));
            return copy;
        }
    }
}
