/*
 * Data shapes for bundle updates: each bundle's name, hash, location, CRC and size, plus a
 * version's manifest details and bundle entries.
 */
using System;
using System.Collections.Generic;

public class AssetBundleInfo
{
    public string Name;
    public string Hash;
    public string Uri;
    public uint Crc;
    public long Size;
}

public class AssetBundleUpgradeInfo
{
    public string ManifestURI;
    public string ManifestHash;
    public uint ManifestCrc;
    public long MainifestSize;
    public Dictionary<string, AssetBundleInfo> OverlapDict;
    public string UpdateNotification;
}
