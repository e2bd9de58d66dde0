// Stand-in for PoolManager (PathologicalGames: SpawnPool, PrefabPool), written from the callers in src/.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    // The instances of one prefab: despawned ones are kept inactive and handed out again.
    public class PrefabPool
    {
        public Transform prefab;
        public bool limitInstances;
        public int limitAmount = 100;
        public SpawnPool spawnPool;
        public readonly List<Transform> spawned = new List<Transform>();
        public readonly List<Transform> despawned = new List<Transform>();

        public PrefabPool(Transform prefab)
        {
            this.prefab = prefab;
        }

        public int totalCount
        {
            get { return spawned.Count + despawned.Count; }
        }

        internal Transform SpawnInstance(Vector3 pos, Quaternion rot)
        {
            despawned.RemoveAll(t => t == null);
            spawned.RemoveAll(t => t == null);
            Transform inst;
            if (despawned.Count > 0)
            {
                inst = despawned[0];
                despawned.RemoveAt(0);
                inst.position = pos;
                inst.rotation = rot;
            }
            else
            {
                if (limitInstances && totalCount >= limitAmount)
                    return null;
                inst = Object.Instantiate(prefab, pos, rot);
                inst.name += (totalCount + 1).ToString("000");
            }
            spawned.Add(inst);
            return inst;
        }

        internal bool DespawnInstance(Transform inst)
        {
            if (!spawned.Remove(inst))
                return false;
            despawned.Add(inst);
            inst.gameObject.SetActive(false);
            return true;
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        public List<PrefabPool> prefabPools = new List<PrefabPool>();

        public Transform group
        {
            get { return transform; }
        }

        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            if (GetPrefabPool(prefabPool.prefab) != null)
            {
                Debug.LogWarning("SpawnPool " + name + ": a PrefabPool for " + prefabPool.prefab.name + " exists already");
                return;
            }
            prefabPool.spawnPool = this;
            prefabPools.Add(prefabPool);
        }

        public PrefabPool GetPrefabPool(Transform prefab)
        {
            return prefabPools.Find(p => p.prefab == prefab);
        }

        public Transform Spawn(GameObject prefab)
        {
            return Spawn(prefab.transform);
        }

        // Reuses a despawned instance of the prefab or makes a new one; it comes back active under the pool.
        public Transform Spawn(Transform prefab)
        {
            PrefabPool pool = GetPrefabPool(prefab);
            if (pool == null)
            {
                pool = new PrefabPool(prefab);
                CreatePrefabPool(pool);
            }
            Transform inst = pool.SpawnInstance(Vector3.zero, Quaternion.identity);
            if (inst == null)
                return null;
            if (inst.parent != group)
                inst.SetParent(group, true);
            // PoolManager also sends OnSpawned to a spawned instance and OnDespawned to a
            // despawned one; this stub sends neither message, so scripts that wait for them are
            // never called.
            inst.gameObject.SetActive(true);
            return inst;
        }

        public void Despawn(Transform instance)
        {
            foreach (var pool in prefabPools)
            {
                if (pool.DespawnInstance(instance))
                    return;
            }
            Debug.LogError("SpawnPool " + name + ": " + (instance == null ? "null" : instance.name) + " is not a spawned instance of this pool");
        }
    }
}
