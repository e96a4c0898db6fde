// Stand-in for the Nolics ORMapper library (which can't be had here): the value behind a link
// property and the collection behind a relation property.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Nolics.ORMapper.Base
{
    /// <summary>The object that a link property points to, loaded by its key when first read.</summary>
    public struct LinkToValue<T> where T : class
    {
        private T value;
        private ObKey key;
        private bool resolved;

        public T Value
        {
            get { return value; }
        }

        /// <summary>Loads the object with the key, unless the link already holds it.</summary>
        public void Resolve(ObKey key, IOdbView owner)
        {
            if (resolved && key.Equals(this.key))
                return;
            value = (T)OdbClass.Load(typeof(T), key, owner.Provider, owner.Cache);
            this.key = key;
            resolved = true;
        }

        public void ResolveNull()
        {
            value = null;
            key = null;
            resolved = true;
        }

        public void Unresolve()
        {
            value = null;
            key = null;
            resolved = false;
        }
    }

    /// <summary>The objects of type T whose link property (linkProperty) points to the parent.</summary>
    public class Relation<T> : Collection<T> where T : class, IOdbClass
    {
        private readonly IOdbClass parent;
        private readonly string linkProperty;

        public Relation(IOdbClass parent, string linkProperty, bool fLoaded)
        {
            this.parent = parent;
            this.linkProperty = linkProperty;
        }

        public IOdbClass Parent
        {
            get { return parent; }
        }

        /// <summary>Reloads the objects whose link holds the foreign key.</summary>
        public void DoAutoRefresh(ObKey fk)
        {
            Fill(LoadLinked(fk, linkProperty));
        }

        /// <summary>Takes the objects that link to the parent from the loader, when it loaded any.</summary>
        public void LoadRelation2(GroupLoader loader, ObKey fk, string group)
        {
            List<T> found = new List<T>();
            foreach (object obj in loader)
            {
                T child = obj as T;
                if (child != null && fk.Equals(child.GetForeignKey(fk.GetType())))
                    found.Add(child);
            }
            if (found.Count > 0)
                Fill(found);
        }

        /// <summary>Refuses to delete the parent while objects link to it through a Restricted link.</summary>
        public void CheckDelete(ObKey fk, string linkProperty)
        {
            LinkToAttribute link = (LinkToAttribute)FieldValueAttribute.GetValueType(typeof(T), linkProperty);
            if (link.Constraint == ConstraintModes.Restricted
                && LoadLinked(fk, linkProperty).Count > 0)
            {
                throw new NolnetException("errRestricted", "{0} can't be deleted while {1} objects link to it.",
                    parent.GetType().Name, typeof(T).Name);
            }
        }

        private List<T> LoadLinked(ObKey fk, string property)
        {
            List<T> linked = new List<T>();
            if (fk.IsNull)
                return linked;
            OdbClassManager.OdbClassInfo info = OdbClassManager.GetClassInfo(typeof(T), true);
            LinkToAttribute link = (LinkToAttribute)FieldValueAttribute.GetValueType(typeof(T), property);
            OdbDataProvider provider = parent.Provider ?? fk.Provider ?? OdbDataProvider.Current;
            foreach (IOdbView obj in provider.LoadWhere(info, link.LinkColumns(typeof(T)), fk.Keys(), parent.Cache ?? ObDataCache.Current))
                linked.Add((T)obj);
            return linked;
        }

        private void Fill(List<T> items)
        {
            Clear();
            foreach (T item in items)
                Add(item);
        }
    }
}
