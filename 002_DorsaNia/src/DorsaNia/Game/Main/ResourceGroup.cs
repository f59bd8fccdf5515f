/*
 * A group of resources counts as alive while at least one member is still alive. Alives first
 * checks a cached member, which costs nothing while that member lives. Only after it has died does
 * Alives sweep dead members out of the set and report whether any remain. Add rejects null, and
 * because members are kept in a HashSet, adding the same resource twice has no effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaNia.Game.Main
{
    class ResourceGroup
    {
        #region definition
        /// <summary>
        /// A HashSet, so when AssignResourceGroup merges groups, re-adding a resource that is
        /// already a member changes nothing.
        /// </summary>
        private HashSet<Resource> resources = new HashSet<Resource>();

        /// <summary>
        /// Filled from the set on the first Alives call that finds members, and reassigned only
        /// while it is null. After it dies, each later Alives call falls through to the full sweep.
        /// </summary>
        private Resource firstResource;

        /// <summary>
        /// A reusable buffer, needed because the HashSet cannot be changed while the foreach is
        /// enumerating it.
        /// </summary>
        private List<Resource> removing = new List<Resource>();
        #endregion

        #region property
        public IEnumerable<Resource> Resources
        {
            get
            {
                return resources;
            }
        }
        #endregion

        #region function
        public void Add(Resource resource)
        {
            if (resource == null)
            {
                throw new Exception("Resource is null.");
            }

            resources.Add(resource);
        }

        /// <summary>
        /// An empty group returns false. Otherwise the cached first member decides cheaply. For
        /// example, with three members where the first is dead and one other is alive, the sweep
        /// removes the dead one and leaves two, so the result is true.
        /// </summary>
        public bool Alives()
        {
            if (resources.Count == 0)
            {
                return false;
            }

            if (firstResource == null)
            {
                firstResource = resources.First();
            }

            if (firstResource.Alives)
            {
                return true;
            }

            // ここまで来たらfirstResourceが死亡しているので
            // 他にも生存しているリソースが残っているか探す
            RemoveDeadResources();

            return resources.Count > 0;
        }

        /// <summary>
        /// Runs in two passes, collecting first and then removing. The buffer is cleared afterwards
        /// so the next call starts empty.
        /// </summary>
        public void RemoveDeadResources()
        {
            foreach (var item in resources)
            {
                if (!item.Alives)
                {
                    removing.Add(item);
                }
            }

            if (removing.Count > 0)
            {
                for (int i = 0; i < removing.Count; i++)
                {
                    resources.Remove(removing[i]);
                }
                removing.Clear();
            }
        }
        #endregion
    }
}
