/*
 * Static helpers for abbreviating large numbers, walking transform trees, measuring a mesh's
 * widest vertex span, weighted and uniform random picks, layer changes and Unix-second
 * conversions, plus a class whose preserved fields keep Timeline and Cinemachine types in builds.
 * WeightSelect shuffles its input before picking, and formatToMoneyString repeats NumberFormat's
 * digit rule.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine.Timeline;
using Cinemachine;

#region public util
public static class GeneralUtils
{
    /// <summary>
    /// Index n names a group of 3n trailing digits; index 0 is for numbers of three digits or
    /// fewer.
    /// </summary>
    private static string[] unitSuffixes = { "", "K", "M", "B", "T", "C", "D", "E", "F", "G", "H", "I", "J" };
    /// <summary>
    /// Rounds to an integer, then keeps the leading group plus two truncated digits. Example:
    /// 1234567 has 7 digits, len = ceil(4/3) = 2 and intLen = 1, giving "1.23M".
    /// </summary>
    public static string NumberFormat(double number)
    {
        var numberString = number.ToString();
        var numberIntString = number.ToString("#0");
        var digit = numberIntString.Length;

        if (digit <= 3)
        {
            numberString = numberIntString;
        }
        else
        {
            double len = Math.Ceiling((digit - 3) / 3d);

            double intLen = digit - len * 3;

            numberString = numberIntString.Substring(0, (int)intLen) + "." +
                           numberIntString.Substring((int)intLen, 2) + unitSuffixes[(int)len];
        }

        return numberString;
    }

    /// <summary>
    /// Pre-order depth-first walk: each parent is visited before its descendants, and a null action
    /// still walks the whole tree.
    /// </summary>
    public static void Traversal(Transform root, Action<Transform> action)
    {
        if (action != null)
            action.Invoke(root);

        //DFS
        for (int i = 0; i < root.childCount; i++)
            Traversal(root.GetChild(i), action);
    }

    /// <summary>
    /// Checks every ordered pair of vertices, so the cost grows with the square of the vertex
    /// count; fewer than two vertices give 0. Distances are in mesh local space.
    /// </summary>
    public static float CalculateMaxDistance(MeshFilter meshFilter)
    {
        var maxDistance = 0f;
        var vectors = meshFilter.mesh.vertices;
        for (var i = 0; i < vectors.Length; i++)
        {
            var target = vectors[i];
            for (var j = 0; j < vectors.Length; j++)
            {
                if (i == j) continue;
                var origin = vectors[j];
                var currentDistance = (target - origin).magnitude;
                if (maxDistance < currentDistance)
                {
                    maxDistance = currentDistance;
                }
            }
        }

        return maxDistance;
    }

    public static float CalculateMaxDistance(SkinnedMeshRenderer meshRenderer)
    {
        var maxDistance = 0f;
        var vectors = meshRenderer.sharedMesh.vertices;
        for (var i = 0; i < vectors.Length; i++)
        {
            var target = vectors[i];
            for (var j = 0; j < vectors.Length; j++)
            {
                if (i == j) continue;
                var origin = vectors[j];
                var currentDistance = (target - origin).magnitude;
                if (maxDistance < currentDistance)
                {
                    maxDistance = currentDistance;
                }
            }
        }

        return maxDistance;
    }

    /// <summary>
    /// 根据权重随机挑选
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    public static System.Object WeightSelect(List<WeightSelectInfo> list)
    {
        // Builds running totals, skipping weights of zero or less, then rolls 1..total and returns
        // the first entry whose total reaches the roll. Example: weights 2, 0, 3 give totals 2 and
        // 5; rolls 1-2 pick the first target and 3-5 the third.
        int total = 0;
        List<WeightSelectInfo> weightSelect = new List<WeightSelectInfo>();
        // Reorders the caller's list in place.
        Shuffle(list);
        var rnd = new System.Random();
        //计算总的权重
        foreach (var i in list)
        {
            if (i.Weight <= 0)
            {
                continue;
            }

            total += i.Weight;
            weightSelect.Add(new WeightSelectInfo() { Weight = total, Target = i.Target });
        }

        if (total > 0)
        {
            int rndTotal = rnd.Next(1, total + 1);

            foreach (var i in weightSelect)
            {
                if (i.Weight >= rndTotal)
                {
                    return i.Target;
                }
            }
        }

        // Reached when no entry has a positive weight, including when the list is empty.
        throw new Exception("WeightSelect Weight Error!");
    }

    /// <summary>
    /// 随机排序
    /// </summary>
    /// <param name="list"></param>
    /// <typeparam name="T"></typeparam>
    public static void Shuffle<T>(List<T> list)
    {
        // Fisher-Yates from the back: slot i-1 swaps with a random index in 0..i-1.
        var rnd = new System.Random();
        for (var i = list.Count; i > 1; --i)
        {
            int rndIndex = rnd.Next(i);
            T temp = list[i - 1];
            list[i - 1] = list[rndIndex];
            list[rndIndex] = temp;
        }
    }

    /// <summary>
    /// Inserts each item at a random index of the new list, so the input keeps its order.
    /// </summary>
    public static List<T> RandomSort<T>(this List<T> list)
    {
        var rnd = new System.Random();
        var newList = new List<T>();
        foreach (var item in list)
            newList.Insert(rnd.Next(newList.Count + 1), item);
        return newList;
    }

    /// <summary>
    /// The int overload of Random.Range excludes the upper bound, so every index is reachable; an
    /// empty list throws on the indexing.
    /// </summary>
    public static T RandomOne<T>(this List<T> list)
    {
        var rndIndex = UnityEngine.Random.Range(0, list.Count);
        return list[rndIndex];
    }

    /// <summary>
    /// Values below 10000 print in full; larger ones follow NumberFormat's rule, so 123456 gives
    /// "123.45K".
    /// </summary>
    public static string formatToMoneyString(this long number)
    {
        if (number < 10000)
        {
            return number.ToString();
        }

        var numberString = number.ToString();
        var numberIntString = number.ToString("#0");
        var digit = numberIntString.Length;

        if (digit <= 3)
        {
            numberString = numberIntString;
        }
        else
        {
            double len = Math.Ceiling((digit - 3) / 3d);

            double intLen = digit - len * 3;

            numberString = numberIntString.Substring(0, (int)intLen) + "." +
                           numberIntString.Substring((int)intLen, 2) + unitSuffixes[(int)len];
        }

        return numberString;
    }

    /// <summary>
    /// With children true, only direct children change; deeper descendants keep their layers.
    /// </summary>
    public static void ChangeLayer(this Transform transform, LayerMask targetLayer, bool children = false)
    {
        transform.gameObject.layer = targetLayer;
        if (!children) return;
        foreach (Transform item in transform)
        {
            item.gameObject.layer = targetLayer;
        }
    }

    /// <summary>
    /// Whole seconds since the Unix epoch, rounded; the DateTime's Kind is not converted first.
    /// </summary>
    public static long GetTimeStamp(this DateTime dateTime)
    {
        return Convert.ToInt64((dateTime - startDateTime).TotalSeconds);
    }

    private static DateTime startDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);

    public static DateTime GetDateTime(this long timeStamp)
    {
        return startDateTime.AddSeconds(timeStamp);
    }
}
#endregion

/// <summary>
/// Preserve keeps these Timeline and Cinemachine types from being stripped from builds; the fields
/// are never read here.
/// </summary>
public class SignalKeeper
{
    [UnityEngine.Scripting.Preserve]
    public SignalReceiver SignalReceiverKeeper;

    [UnityEngine.Scripting.Preserve]
    public SignalEmitter SignalEmitterKeeper;

    [UnityEngine.Scripting.Preserve]
    public SignalTrack SignalTrackKeeper;

    [UnityEngine.Scripting.Preserve]
    public SignalAsset SignalAssetKeeper;

    [UnityEngine.Scripting.Preserve]
    public AnimationTrack AnimationTrackKeeper;

    [UnityEngine.Scripting.Preserve]
    public CinemachineBrain CinemachineBrain;

    [UnityEngine.Scripting.Preserve]
    public CinemachineVirtualCamera CinemachineVirtualCamera;

    [UnityEngine.Scripting.Preserve]
    public CinemachineSmoothPath CinemachineSmoothPath;
}
