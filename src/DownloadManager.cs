/*
 * Downloads asset bundles, checks each against an MD5 hash and keeps a JSON index of the copies
 * stored under the persistent data path. Init must run first: it sets the index file and bundle
 * folder paths and loads the index, or starts with an empty one. DownloadAssetBundle returns a
 * Task<string> that completes with the stored file path. It completes with null on a network or
 * HTTP error, a hash mismatch or an exception while writing. While the request runs, a progress
 * callback receives the number of bytes downloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class DownloadManager
{
    private static DownloadManager _instance;

    public static DownloadManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DownloadManager();
            }

            return _instance;
        }
    }

    public Dictionary<string,AssetBundleInfo> localOverlapBundleInfo => _localOverlapBundleInfo;
    
    
    private Dictionary<string,AssetBundleInfo> _localOverlapBundleInfo;

    private string _localOverlapInfoPath;

    private string _localAssetBundlePath;
    
    
    public void Init()
    {
        // The index file and the bundle folder sit side by side in the persistent data path.
        _localOverlapInfoPath = Application.persistentDataPath + Path.DirectorySeparatorChar + "local_overlap.json";
        _localAssetBundlePath = Application.persistentDataPath + Path.DirectorySeparatorChar + "assetbundle"; 
        if (File.Exists(_localOverlapInfoPath))
        {
            var json = File.ReadAllText(_localOverlapInfoPath);
            _localOverlapBundleInfo =
                JsonConvert.DeserializeObject<Dictionary<string, AssetBundleInfo>>(json);
        }
        else
        {
            _localOverlapBundleInfo = new Dictionary<string, AssetBundleInfo>();
        }
        
        Debug.Log("OverlapInfo: "+_localOverlapInfoPath);
        Debug.Log("LocalBundle: "+_localAssetBundlePath);
    }

    public Task<string> DownloadAssetBundle(AssetBundleInfo info, Action<ulong> downloadUpdate)
    {
        // Removing the entry first means a failed download leaves no in-memory entry for this
        // name. The index file on disk changes on success, and when a hash mismatch deletes the
        // stored copy.
        if (_localOverlapBundleInfo.ContainsKey(info.Name))
        {
            _localOverlapBundleInfo.Remove(info.Name);
        }

        var groupTask = new TaskCompletionSource<string>();
        Task<string> task = groupTask.Task;
        Action<string> callback = groupTask.SetResult;
        var request = UnityWebRequest.Get(info.Uri);
        var ao = request.SendWebRequest();
        MD5 md5Provider = new MD5CryptoServiceProvider();
        Action updateProgress = null;
        // Reports downloadedBytes, then re-queues itself with a delay of 1 while the download
        // handler is not done. The first call below reports straight away.
        updateProgress = () =>
        {
            if (downloadUpdate != null)
            {
                downloadUpdate(request.downloadedBytes);
            }

            if (request.downloadHandler != null && !request.downloadHandler.isDone)
            {
                Debug.Log(info.Name + " download continue");
                Loom.QueueOnMainThreadWithDely(updateProgress, 1);
            }
        };
        updateProgress();
        ao.completed += operation =>
        {
            if (request.isNetworkError || request.isHttpError)
            {
                callback(null);
            }
            else
            {
                try
                {
                    if (!Directory.Exists(_localAssetBundlePath))
                    {
                        Directory.CreateDirectory(_localAssetBundlePath);
                    }

                    // Any stored file for this bundle is deleted before the hash check, so a
                    // mismatch leaves no copy on disk.
                    var targetFile = _localAssetBundlePath + Path.DirectorySeparatorChar + info.Name;
                    if (File.Exists(targetFile))
                    {
                        File.Delete(targetFile);
                    }

                    // Lowercase hex MD5 of the downloaded bytes with the dashes removed. info.Hash
                    // must use the same form for the comparison to pass.
                    var fileHash = BitConverter.ToString(md5Provider.ComputeHash(request.downloadHandler.data))
                        .Replace("-", "").ToLower();

                    if (!fileHash.Equals(info.Hash))
                    {
                        // Saving the index here writes out the removal made at the start, so the
                        // deleted file is also dropped from the index on disk.
                        File.WriteAllText(_localOverlapInfoPath, JsonConvert.SerializeObject(_localOverlapBundleInfo));
                        callback(null);
                        return;
                    }
                    Debug.Log("bundle download success: " + info.Name);
                    // FileMode.CreateNew throws if the file already exists; the delete above
                    // clears it first.
                    using (var fs = new FileStream(targetFile, FileMode.CreateNew))
                    {
                        fs.Write(request.downloadHandler.data, 0, request.downloadHandler.data.Length);
                    }
                    if (_localOverlapBundleInfo.ContainsKey(info.Name))
                    {
                        _localOverlapBundleInfo.Remove(info.Name);
                    }

                    // The index entry copies the remote info but points Uri at the local file
                    // path.
                    var localInfo = new AssetBundleInfo
                    {
                        Name = info.Name,
                        Hash = info.Hash,
                        Uri = targetFile,
                        Crc = info.Crc,
                        Size = info.Size
                    };
                    _localOverlapBundleInfo.Add(info.Name, localInfo);
                    File.WriteAllText(_localOverlapInfoPath, JsonConvert.SerializeObject(_localOverlapBundleInfo));
                    
                    // The task gets the local path only after both the file and the index have
                    // been written.
                    callback(targetFile);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    callback(null);
                }
            }
        };

        return task;
    }
}
