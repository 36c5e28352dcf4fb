/*
 * Keeps named pools of prefab instances made in Awake and hands out inactive ones by pool name.
 * GameManager asks for cards by their value strings, so each card value needs a pool with the
 * matching name. Deactivating an object is what frees it for reuse, and a pool that runs out grows
 * by one instance per request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
	public static ObjectPool Instance;
	
	[Serializable]
	public class Pool
	{
		[SerializeField] 
		public string name;
		
		[SerializeField] 
		public int size;
		
		[SerializeField] 
		public GameObject prefab;

		[HideInInspector]
		public List<GameObject> objects;

		/// <summary>
		/// Makes size inactive copies of the prefab under one new holder object, so the Hierarchy
		/// stays grouped.
		/// </summary>
		public void Init()
		{
			objects = new List<GameObject>(size);
			GameObject parent = new GameObject("Pool [" + name + "]");
			for (int i = 0; i < size; i++)
			{
				GameObject instance = Instantiate(prefab);
				instance.SetActive(false);
				instance.transform.SetParent(parent.transform);
				objects.Add(instance);
			}
		}

		/// <summary>
		/// Returns the first object that is inactive in the hierarchy. When none is free, it makes
		/// a new instance, which is kept and reused in later calls.
		/// </summary>
		public GameObject GetNextObject()
		{
			for (int i = 0; i < objects.Count; i++)
			{
				if (!objects[i].activeInHierarchy)
				{
					return objects[i];
				}
			}

			Debug.LogWarning("There is no objects in the pool! Expanding the pool!");
			GameObject instance = Instantiate(prefab);
			objects.Add(instance);
			return instance;
		}
	}

	[SerializeField] private List<Pool> pools;
	public Dictionary<string, Pool> poolsByName;

	private void Awake()
	{
		if (Instance)
		{
			Destroy(gameObject);
		}
		else
		{
			Instance = this;
		}

		poolsByName = new Dictionary<string, Pool>(pools.Count);
		for (int i = 0; i < pools.Count; i++)
		{
			pools[i].Init();
			poolsByName.Add(pools[i].name, pools[i]);
		}
	}

	public GameObject Instantiate(string poolName, bool active = true)
	{
		return Instantiate(poolName, Vector3.zero, Quaternion.identity, active);
	}
	public GameObject Instantiate(string poolName, Vector3 position, bool active = true)
	{
		return Instantiate(poolName, position, Quaternion.identity, active);
	}
	/// <summary>
	/// Returns null for an unknown pool name. Otherwise it places the object and sets its active
	/// state; the active flag defaults to true, which marks the object as in use.
	/// </summary>
	public GameObject Instantiate(string poolName, Vector3 position, Quaternion rotation, bool active = true)
	{
		if (!poolsByName.ContainsKey(poolName))
		{
			Debug.LogErrorFormat("The pool with name {0} does not exist!", poolName);
			return null;
		}
		GameObject result = poolsByName[poolName].GetNextObject();
		result.transform.position = position;
		result.transform.rotation = rotation;
		result.SetActive(active);

		return result;
	}

	/// <summary>
	/// Runs the action on every object in the pool, whether it is active or not.
	/// </summary>
	public void ForEach(string poolName, Action<GameObject> action)
	{
		if (!poolsByName.ContainsKey(poolName))
		{
			Debug.LogErrorFormat("The pool with name {0} does not exist!", poolName);
			return;
		}

		for (int i = 0; i < poolsByName[poolName].objects.Count; i++)
		{
			action(poolsByName[poolName].objects[i]);
		}
	}
}
