/*
 * Works out which asset bundles need downloading by comparing a remote per-version list with
 * downloaded and shipped bundle info, then loads bundles from streaming assets with their
 * dependencies and reference counts. InitRemoteInfo feeds CalculateDownload, and LoadABManifest
 * must finish before LoadAB or UnloadAB do anything, since both read the stored manifest. A load
 * goes through _innerLoadAB, which raises retain counts and recurses over dependencies, then
 * through a coroutine that reads the file. That coroutine uses the path and CRC from
 * DownloadManager's localOverlapBundleInfo when it lists the bundle. The cache, retain counts and
 * in-progress set are shared by every load and unload, and UnloadAB takes back the counts that
 * loads added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class AssetBundlesManager
{
    /// <summary>
    /// Set by LoadABManifestCoroutine; while it is null, loads return null and unloads do nothing.
    /// </summary>
    private AssetBundleManifest _assetBundlesManifest;

    /// <summary>
    /// Default folder, relative to streaming assets, for bundles that localOverlapBundleInfo does
    /// not list.
    /// </summary>
    private string _uri = "AssetBundles/";

    /// <summary>
    /// Serves as both the manifest bundle's file name and its key in every bundle-info dictionary.
    /// </summary>
    private string _manifestName = "AssetBundles";

    /// <summary>
    /// Cache of loaded bundles by name; a bundle enters only after a successful file read and
    /// leaves in UnloadAB.
    /// </summary>
    private Dictionary<string, UnityEngine.AssetBundle> _assetBundles = new Dictionary<string, UnityEngine.AssetBundle>();

    /// <summary>
    /// Outstanding loads per name; each top-level LoadAB adds one to the bundle and to each
    /// dependency it visits, and UnloadAB takes one away.
    /// </summary>
    private Dictionary<string, int> _assetBundlesRetainCount = new Dictionary<string, int>();

    /// <summary>
    /// Names whose file read is in progress, so a second coroutine for the same name waits instead
    /// of opening the file again.
    /// </summary>
    private HashSet<string> _loadingAssetBundles = new HashSet<string>();

    private static AssetBundlesManager s_instance;

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public static AssetBundlesManager Instance
    {
        get
        {
            if (AssetBundlesManager.s_instance == null)
            {
                AssetBundlesManager.s_instance = new AssetBundlesManager();
            }
            return AssetBundlesManager.s_instance;
        }
    }

    /// <summary>
    /// Resolves with the upgrade entry for the running Application.version. It resolves with null
    /// on a network or HTTP error or when the list has no entry for that version. A response that
    /// is not valid JSON makes DeserializeObject throw inside the completed handler, and then the
    /// task never resolves.
    /// </summary>
    public Task<AssetBundleUpgradeInfo> InitRemoteInfo()
    {
        TaskCompletionSource<AssetBundleUpgradeInfo> taskCompletionSource = new TaskCompletionSource<AssetBundleUpgradeInfo>();
        Task<AssetBundleUpgradeInfo> task = taskCompletionSource.Task;
        // Wrapping SetResult lets the completed handler resolve the task; it must run once per
        // request, because a second SetResult throws.
        Action<AssetBundleUpgradeInfo> callback = new Action<AssetBundleUpgradeInfo>(taskCompletionSource.SetResult);
        UnityWebRequest request = UnityWebRequest.Get("https://stat.game-host.example/t/bundle_upgrade_list");
        UnityWebRequestAsyncOperation requestOperation = request.SendWebRequest();
        // The handler runs when the request finishes, whether it succeeded or not, so both
        // outcomes are handled inside it.
        requestOperation.completed += delegate(AsyncOperation operation)
        {
            if (requestOperation.webRequest.isNetworkError || requestOperation.webRequest.isHttpError)
            {
                callback(null);
            }
            else
            {
                Dictionary<string, AssetBundleUpgradeInfo> upgradeInfos = JsonConvert.DeserializeObject<Dictionary<string, AssetBundleUpgradeInfo>>(requestOperation.webRequest.downloadHandler.text);
                AssetBundleUpgradeInfo upgradeInfo = null;
                // Keys are version strings matched exactly: an entry under "1.2.0" is used only
                // when Application.version is "1.2.0", and any other version resolves null.
                if (upgradeInfos.ContainsKey(Application.version))
                {
                    upgradeInfo = upgradeInfos[Application.version];
                }
                callback(upgradeInfo);
            }
        };
        return task;
    }

    /// <summary>
    /// Resolves with the bundles to fetch: each remote entry whose name is missing from the local
    /// set or whose hash differs, plus the manifest when its hash differs. The local set is the
    /// downloaded list, topped up from the shipped list for this version. For example, a local ui
    /// with hash A and a remote ui with hash B puts ui in the result, and a remote fx unknown
    /// locally is added too.
    /// </summary>
    public Task<Dictionary<string, AssetBundleInfo>> CalculateDownload(AssetBundleUpgradeInfo remoteUpgradeInfo)
    {
        TaskCompletionSource<Dictionary<string, AssetBundleInfo>> taskCompletionSource = new TaskCompletionSource<Dictionary<string, AssetBundleInfo>>();
        Task<Dictionary<string, AssetBundleInfo>> task = taskCompletionSource.Task;
        Action<Dictionary<string, AssetBundleInfo>> callback = new Action<Dictionary<string, AssetBundleInfo>>(taskCompletionSource.SetResult);
        // With no remote info the task resolves with null at once, without reading the shipped
        // list.
        if (remoteUpgradeInfo == null || remoteUpgradeInfo.OverlapDict == null)
        {
            callback(null);
        }
        else
        {
            // The shipped list is read through UnityWebRequest because on some platforms, such as
            // Android, streaming assets sit inside the package rather than as plain files.
            UnityWebRequest request = UnityWebRequest.Get(Path.Combine(Application.streamingAssetsPath, "bundle_intro.json"));
            UnityWebRequestAsyncOperation requestOperation = request.SendWebRequest();
            requestOperation.completed += delegate(AsyncOperation asyncOperation)
            {
                // The result may be null, so it is checked before use.
                Dictionary<string, AssetBundleUpgradeInfo> shippedUpgradeInfos = JsonConvert.DeserializeObject<Dictionary<string, AssetBundleUpgradeInfo>>(requestOperation.webRequest.downloadHandler.text);
                // Copied so that the shipped entries added below do not change DownloadManager's
                // own dictionary.
                Dictionary<string, AssetBundleInfo> localBundleInfos = new Dictionary<string, AssetBundleInfo>(DownloadManager.Instance.localOverlapBundleInfo);
                if (shippedUpgradeInfos != null && shippedUpgradeInfos.ContainsKey(Application.version))
                {
                    AssetBundleUpgradeInfo assetBundleUpgradeInfo = shippedUpgradeInfos[Application.version];
                    foreach (KeyValuePair<string, AssetBundleInfo> shippedEntry in assetBundleUpgradeInfo.OverlapDict)
                    {
                        // Downloaded entries win: a shipped entry is used only for a name the
                        // downloaded list lacks.
                        if (!localBundleInfos.ContainsKey(shippedEntry.Key))
                        {
                            localBundleInfos.Add(shippedEntry.Key, shippedEntry.Value);
                        }
                    }
                    // The shipped manifest details fill in for the manifest only when no
                    // downloaded manifest entry exists.
                    if (!localBundleInfos.ContainsKey(this._manifestName))
                    {
                        localBundleInfos.Add(this._manifestName, new AssetBundleInfo
                        {
                            Name = this._manifestName,
                            Hash = assetBundleUpgradeInfo.ManifestHash,
                            Crc = assetBundleUpgradeInfo.ManifestCrc,
                            Uri = assetBundleUpgradeInfo.ManifestURI,
                            Size = assetBundleUpgradeInfo.MainifestSize
                        });
                    }
                }
                // This is always true because localBundleInfos was constructed above, so the else
                // branch below is never reached.
                if (localBundleInfos != null)
                {
                    Dictionary<string, AssetBundleInfo> downloadInfos = new Dictionary<string, AssetBundleInfo>();
                    foreach (KeyValuePair<string, AssetBundleInfo> remoteEntry in remoteUpgradeInfo.OverlapDict)
                    {
                        if (localBundleInfos.ContainsKey(remoteEntry.Key))
                        {
                            // Only hashes are compared; a changed CRC or size with an equal hash
                            // does not cause a download.
                            if (!localBundleInfos[remoteEntry.Key].Hash.Equals(remoteEntry.Value.Hash))
                            {
                                downloadInfos.Add(remoteEntry.Key, remoteEntry.Value);
                            }
                        }
                        else
                        {
                            downloadInfos.Add(remoteEntry.Key, remoteEntry.Value);
                        }
                    }
                    AssetBundleInfo assetBundleInfo = null;
                    if (localBundleInfos.ContainsKey(this._manifestName))
                    {
                        assetBundleInfo = localBundleInfos[this._manifestName];
                    }
                    // The manifest is fetched when no local entry exists or its hash differs from
                    // the remote ManifestHash.
                    if (assetBundleInfo == null || !assetBundleInfo.Hash.Equals(remoteUpgradeInfo.ManifestHash))
                    {
                        downloadInfos.Add(this._manifestName, new AssetBundleInfo
                        {
                            Name = this._manifestName,
                            Hash = remoteUpgradeInfo.ManifestHash,
                            Crc = remoteUpgradeInfo.ManifestCrc,
                            Uri = remoteUpgradeInfo.ManifestURI,
                            Size = remoteUpgradeInfo.MainifestSize
                        });
                    }
                    callback(downloadInfos);
                }
                else
                {
                    Dictionary<string, AssetBundleInfo> downloadInfos = new Dictionary<string, AssetBundleInfo>(remoteUpgradeInfo.OverlapDict);
                    downloadInfos.Add(this._manifestName, new AssetBundleInfo
                    {
                        Name = this._manifestName,
                        Hash = remoteUpgradeInfo.ManifestHash,
                        Crc = remoteUpgradeInfo.ManifestCrc,
                        Uri = remoteUpgradeInfo.ManifestURI,
                        Size = remoteUpgradeInfo.MainifestSize
                    });
                    callback(downloadInfos);
                }
            };
        }
        return task;
    }

    /// <summary>
    /// Resolves true once the manifest is in memory and false if its bundle could not be read; when
    /// it is already loaded, it resolves at once without reading again.
    /// </summary>
    public Task<bool> LoadABManifest()
    {
        TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
        Task<bool> task = taskCompletionSource.Task;
        Action<bool> callback = new Action<bool>(taskCompletionSource.SetResult);
        if (this._assetBundlesManifest != null)
        {
            callback(true);
        }
        else
        {
            // The read runs as a coroutine started through Loom.Current.
            Loom.Current.StartCoroutine(this.LoadABManifestCoroutine(callback));
        }
        return task;
    }

    private IEnumerator LoadABManifestCoroutine(Action<bool> callback)
    {
        // Default path, used when the manifest is not among the downloaded bundles.
        string abLocalPath = this._uri + this._manifestName;
        uint localCrc = 0U;
        Dictionary<string, AssetBundleInfo> localFileList = DownloadManager.Instance.localOverlapBundleInfo;
        // A downloaded manifest's Uri and Crc replace the default path and the zero CRC.
        if (localFileList.ContainsKey(this._manifestName))
        {
            AssetBundleInfo assetBundleInfo = localFileList[this._manifestName];
            abLocalPath = assetBundleInfo.Uri;
            localCrc = assetBundleInfo.Crc;
        }
        // Path.Combine returns abLocalPath unchanged if it is already rooted, so an absolute Uri
        // is used as is.
        abLocalPath = Path.Combine(Application.streamingAssetsPath, abLocalPath);
        // A CRC of zero makes Unity skip the checksum; a nonzero CRC that does not match makes the
        // load fail.
        AssetBundleCreateRequest request = UnityEngine.AssetBundle.LoadFromFileAsync(abLocalPath, localCrc);
        yield return request;
        UnityEngine.AssetBundle ab = request.assetBundle;
        // Unity's object truth test is false for a null or destroyed bundle.
        if (ab)
        {
            // Unity stores the manifest object in this bundle under the name AssetBundleManifest.
            this._assetBundlesManifest = ab.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            callback(true);
        }
        else
        {
            callback(false);
        }
        yield break;
    }

    /// <summary>
    /// Each call starts a fresh visited set, so every top-level load retains the bundle and its
    /// visited dependencies once.
    /// </summary>
    public Task<UnityEngine.AssetBundle> LoadAB(string assetBundleName)
    {
        return this._innerLoadAB(assetBundleName, new Dictionary<string, bool>());
    }

    private Task<UnityEngine.AssetBundle> _innerLoadAB(string assetBundleName, Dictionary<string, bool> visited)
    {
        Task<UnityEngine.AssetBundle> result;
        // Without a manifest, dependencies cannot be looked up, so null is returned instead of a
        // task and callers must check before awaiting.
        if (this._assetBundlesManifest == null)
        {
            Debug.LogErrorFormat("Bundle Manifest NotFound when load bundle {0}", new object[]
            {
                assetBundleName
            });
            result = null;
        }
        else
        {
            // Stops a name from being loaded or counted twice in one top-level call. For A with
            // dependencies B and C, where B also depends on C, A visits B and B visits C. When A's
            // loop reaches C, it is already visited and returns null, so C is counted once.
            if (visited.ContainsKey(assetBundleName))
            {
                result = null;
            }
            else
            {
                visited.Add(assetBundleName, true);
                TaskCompletionSource<UnityEngine.AssetBundle> taskCompletionSource = new TaskCompletionSource<UnityEngine.AssetBundle>();
                Task<UnityEngine.AssetBundle> task = taskCompletionSource.Task;
                // The count rises before the file is read, so it also counts loads that later
                // fail.
                if (this._assetBundlesRetainCount.ContainsKey(assetBundleName))
                {
                    this._assetBundlesRetainCount[assetBundleName]++;
                }
                else
                {
                    this._assetBundlesRetainCount.Add(assetBundleName, 1);
                }
                Action<UnityEngine.AssetBundle> callback = new Action<UnityEngine.AssetBundle>(taskCompletionSource.SetResult);
                // On a cache hit the task resolves at once and the dependency loop is skipped, so
                // dependency counts are not raised on this path.
                if (this._assetBundles.ContainsKey(assetBundleName) && this._assetBundles[assetBundleName] != null)
                {
                    callback(this._assetBundles[assetBundleName]);
                }
                else
                {
                    // GetAllDependencies returns transitive dependencies, and each is loaded
                    // before this bundle.
                    string[] dependencies = this._assetBundlesManifest.GetAllDependencies(assetBundleName);
                    List<Task<UnityEngine.AssetBundle>> dependencyTasks = new List<Task<UnityEngine.AssetBundle>>();
                    for (int i = 0; i < dependencies.Length; i++)
                    {
                        Task<UnityEngine.AssetBundle> dependencyTask = this._innerLoadAB(dependencies[i], visited);
                        // Null means the name was already visited in this call, and such entries
                        // are left out of the wait.
                        if (dependencyTask != null)
                        {
                            dependencyTasks.Add(dependencyTask);
                        }
                    }
                    // With no dependency tasks, WhenAll is already complete and the continuation
                    // runs at once.
                    Task.WhenAll(dependencyTasks).GetAwaiter().OnCompleted(delegate ()
                    {
                        // The file read starts only after every dependency task has resolved,
                        // whether with a bundle or with null.
                        Loom.Current.StartCoroutine(this.LoadABCoroutine(assetBundleName, callback));
                    });
                }
                result = task;
            }
        }
        return result;
    }

    /// <summary>
    /// Reads one bundle file unless it is cached, and passes the bundle, or null on failure, to the
    /// callback that resolves the load task.
    /// </summary>
    private IEnumerator LoadABCoroutine(string assetBundleName, Action<UnityEngine.AssetBundle> callback)
    {
        // This is checked again here because another load of the same name may have finished while
        // this one was waiting on its dependencies; one still loading is waited for.
        while (this._loadingAssetBundles.Contains(assetBundleName))
        {
            // Waits one frame per pass.
            yield return null;
        }
        if (this._assetBundles.ContainsKey(assetBundleName))
        {
            callback(this._assetBundles[assetBundleName]);
        }
        else
        {
            string abLocalPath = this._uri + assetBundleName;
            uint localCrc = 0U;
            Dictionary<string, AssetBundleInfo> localFileList = DownloadManager.Instance.localOverlapBundleInfo;
            if (localFileList.ContainsKey(assetBundleName))
            {
                AssetBundleInfo assetBundleInfo = localFileList[assetBundleName];
                abLocalPath = assetBundleInfo.Uri;
                localCrc = assetBundleInfo.Crc;
            }
            abLocalPath = Path.Combine(Application.streamingAssetsPath, abLocalPath);
            // Marked before the asynchronous read so that coroutines for the same name wait in the
            // loop above.
            this._loadingAssetBundles.Add(assetBundleName);
            AssetBundleCreateRequest request = UnityEngine.AssetBundle.LoadFromFileAsync(abLocalPath, localCrc);
            yield return request;
            // Cleared after the read whether it succeeded or not, which releases any waiting
            // coroutines.
            this._loadingAssetBundles.Remove(assetBundleName);
            UnityEngine.AssetBundle ab = request.assetBundle;
            // A failed read is not cached, so a later load of the same name tries the file again.
            if (ab != null)
            {
                this._assetBundles.Add(assetBundleName, ab);
            }
            else
            {
                Debug.LogError("bundle加载异常: " + assetBundleName);
            }
            callback(ab);
        }
        yield break;
    }

    /// <summary>
    /// Lowers the retain count. At zero or below, it releases every transitive dependency once and
    /// then unloads the bundle itself. As in a load, the visited set releases each name once per
    /// top-level unload. Names that were never loaded are ignored.
    /// </summary>
    public void UnloadAB(string name, bool unloadAllLoadedObjects, Dictionary<string, bool> visited = null)
    {
        // Without a manifest, nothing is released.
        if (this._assetBundlesManifest != null)
        {
            visited = visited ?? new Dictionary<string, bool>();
            if (!string.IsNullOrEmpty(name) && !visited.ContainsKey(name))
            {
                visited.Add(name, true);
                // A name with no retain count was never loaded or was already unloaded, and is
                // skipped.
                if (this._assetBundlesRetainCount.ContainsKey(name))
                {
                    this._assetBundlesRetainCount[name]--;
                    // A bundle still being read has a count but no cache entry, so it is not
                    // unloaded here even at zero.
                    if (this._assetBundles.ContainsKey(name) && this._assetBundlesRetainCount[name] <= 0)
                    {
                        string[] allDependencies = this._assetBundlesManifest.GetAllDependencies(name);
                        for (int i = 0; i < allDependencies.Length; i++)
                        {
                            // Passing the shared visited set means a dependency reached through
                            // several paths is decremented once.
                            this.UnloadAB(allDependencies[i], unloadAllLoadedObjects, visited);
                        }
                        if (this._assetBundles[name] != null)
                        {
                            Debug.Log("Unload Bundles: " + name);
                            // With true, objects already loaded from the bundle are destroyed as
                            // well; with false they stay alive.
                            this._assetBundles[name].Unload(unloadAllLoadedObjects);
                        }
                        this._assetBundles.Remove(name);
                        // Removing the count lets a later load start again from one.
                        this._assetBundlesRetainCount.Remove(name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads synchronously from an already cached bundle; it logs an error and returns null when
    /// the bundle is not cached.
    /// </summary>
    public T LoadAssetFormAB<T>(string bundleName, string assetName) where T : UnityEngine.Object
    {
        T result;
        if (!this._assetBundles.ContainsKey(bundleName) || null == this._assetBundles[bundleName])
        {
            Debug.LogError(string.Format("AssetBundles named {0} is not loaded", bundleName));
            result = default(T);
        }
        else
        {
            result = this._assetBundles[bundleName].LoadAsset<T>(assetName);
        }
        return result;
    }

    /// <summary>
    /// Coroutine form; when the bundle is not cached it logs an error and never calls complete.
    /// </summary>
    public IEnumerator LoadAssetFromABAsync<T>(string bundleName, string assetName, Action<T> complete) where T : UnityEngine.Object
    {
        if (!this._assetBundles.ContainsKey(bundleName) || null == this._assetBundles[bundleName])
        {
            Debug.LogError(string.Format("AssetBundles named {0} is not loaded", bundleName));
        }
        else
        {
            AssetBundleRequest request = this._assetBundles[bundleName].LoadAssetAsync<T>(assetName);
            yield return request;
            if (complete != null)
            {
                // The as cast gives null if the asset is missing or not of type T.
                complete(request.asset as T);
            }
        }
        yield break;
    }
}
