// Stand-in for the Nolics ORMapper library (which can't be had here): the transaction that
// creates, changes and deletes stored objects together.
using System;
using System.Collections.Generic;

namespace Nolics.ORMapper.Base
{
    public class Transaction
    {
        private readonly List<IOdbClass> objects = new List<IOdbClass>();
        private readonly Dictionary<IOdbClass, OdbObjectStates> joinedStates = new Dictionary<IOdbClass, OdbObjectStates>();

        /// <summary>Creates the object on the active provider.</summary>
        public void Create(IOdbClass obj)
        {
            Create(obj, null);
        }

        public void Create(IOdbClass obj, OdbDataProvider provider)
        {
            obj.Create(this, provider ?? OdbDataProvider.Current, ObDataCache.Current);
        }

        public void Join(IOdbClass obj)
        {
            obj.Join(this);
        }

        public void Delete(IOdbClass obj)
        {
            obj.Join(this);
            obj.Delete();
        }

        internal void Enlist(IOdbClass obj, OdbObjectStates state)
        {
            if (!joinedStates.ContainsKey(obj))
            {
                objects.Add(obj);
                joinedStates[obj] = state;
            }
        }

        internal OdbObjectStates StateAtJoin(IOdbClass obj)
        {
            return joinedStates[obj];
        }

        /// <summary>
        /// Runs the objects' events (what they add is committed too), their checks, then stores them
        /// all in one database transaction. On a failure nothing is stored, the objects undo their
        /// fields and the exception is rethrown.
        /// </summary>
        public void Commit()
        {
            try
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    IOdbClass obj = objects[i];
                    OdbObjectStates state = obj.CurrentState;
                    if (state == OdbObjectStates.Created && obj is IOdbEventCreate)
                        ((IOdbEventCreate)obj).CreateObject(obj.Provider);
                    if (obj is IOdbEventVerify)
                        ((IOdbEventVerify)obj).VerifyObject();
                    if (state == OdbObjectStates.Deleted && obj is IOdbEventDelete)
                        ((IOdbEventDelete)obj).DeleteObject();
                }
                foreach (IOdbClass obj in objects)
                {
                    if (obj.CurrentState != OdbObjectStates.Deleted)
                        obj.BeginCommit();
                }
                OdbDataProvider.Store(this, objects);
            }
            catch
            {
                End(true);
                throw;
            }
            End(false);
        }

        private void End(bool undo)
        {
            foreach (IOdbClass obj in objects)
                obj.Leave(this, undo);
            objects.Clear();
            joinedStates.Clear();
        }
    }
}
