/*
 * Loads assets from the "resource_bundle" asset bundle through AssetBundlesManager, adds the
 * bundle's asset folder in front of each path, and caches the results by path. The lazily created
 * instance is built under a lock, and InitInstance must run before any load because it creates the
 * cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResourceManager
{
    private static ResourceManager _instance;
    public static ResourceManager Instance {
        get
        {
            lock (_lock)
            {
                if (_instance != null)
                {
                    return _instance;
                }
                _instance = new ResourceManager();
                _instance.InitInstance();
                return _instance;
            }
        }
    }
    
    private static readonly object _lock = new object();
    public static readonly string resourcesBundleName = "resource_bundle";
    private static readonly string resourcesPath = "Assets/ResourceBundle/";
    /// <summary>
    /// Keyed by the relative path and shared by the GameObject, generic and async loaders.
    /// </summary>
    private Dictionary<string, UnityEngine.Object> _resourceDict;
    /// <summary>
    /// Always true here, so every asset that is loaded is stored and returned from the cache on
    /// later calls.
    /// </summary>
    private bool _cache = true;

    public void InitInstance()
    {
        _resourceDict = new Dictionary<string, UnityEngine.Object>();
    }
    
    public GameObject LoadResource(string path)
    {
        if (!_resourceDict.ContainsKey(path))
        {
            var asset = AssetBundlesManager.Instance.LoadAssetFormAB<GameObject>(resourcesBundleName, resourcesPath + path);
            if (_cache)
            {
                _resourceDict[path] = asset;
            }
            return asset;
        }
        else
        {
            return _resourceDict[path] as GameObject;
        }
    }
    
    public T LoadResource<T>(string path) where T : UnityEngine.Object
    {
        if (!_resourceDict.ContainsKey(path))
        {
            var asset = AssetBundlesManager.Instance.LoadAssetFormAB<T>(resourcesBundleName, resourcesPath + path);
            if (_cache)
            {
                _resourceDict[path] = asset;
            }
            return asset;
        }
        else
        {
            // Because one cache serves every type, a path first loaded as a different type gives
            // null here through the as cast.
            return _resourceDict[path] as T;
        }
    }

    public IEnumerator LoadResourceAsync(string path, Action<GameObject> complete)
    {
        if (!_resourceDict.ContainsKey(path))
        {
            // The caching handler is added after the caller's callback, so the multicast delegate
            // runs the caller's code first and then stores the object.
            complete += (gameObject) =>
            {
                if (_cache)
                {
                    _resourceDict[path] = gameObject;
                }
            };
            var cor = AssetBundlesManager.Instance.LoadAssetFromABAsync<GameObject>(resourcesBundleName, resourcesPath + path, complete);
            yield return cor;
            
        }
        else
        {
            // A cached object completes at once, before the coroutine ends.
            complete?.Invoke(_resourceDict[path] as GameObject);
        }

        
    }
    
}
