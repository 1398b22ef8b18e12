/*
 * Gathers static utilities shared across the game. Coroutines wait in real time, fetch asset
 * bundles, load images into textures and capture screenshots; bundle and screenshot results arrive
 * through static events, so subscribers must be attached before the coroutine is started with
 * StartCoroutine. Other helpers clean lists, check scenes and quality levels, find or create game
 * objects by name, resample textures and do small angle and interpolation maths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Helpers class defines additional functions for programer.
/// </summary>
public class Helpers
{
    /// <summary>
    /// Asynchronous wait.
    /// 
    /// Usage example:
    /// <example>
    /// <code>
    /// GameManager.Instance.StartCoroutine(Helpers.PauseForSeconds(1f));
    /// </code>
    /// </example>
    /// </summary>
    /// <param name="delay">Delay in seconds.</param>
    public static IEnumerator PauseForSeconds(float delay)
    {
        // Real time ignores Time.timeScale, so the wait still ends while the game is paused; the
        // check runs once per frame.
        float pauseEndTime = Time.realtimeSinceStartup + delay;
        while (Time.realtimeSinceStartup < pauseEndTime)
        {
            yield return 0;
        }
    }


    /// <summary>
    /// Clean null items from list.
    /// </summary>
    /// <example>
    /// <code>
    /// uberList = Helpers.Clean(uberList);
    /// </code>
    /// </example>
    /// <param name="list">Target list.</param>
    /// <returns>Clean target list.</returns>
    public static List<T> Clean<T>(List<T> list)
    {
        // Walks backward so RemoveAt never shifts an item not yet checked. Equals(null) also
        // catches destroyed Unity objects, which the generic == misses because it compares
        // references only.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (list[i] == null || list[i].Equals(null))
            {
                list.RemoveAt(i);
            }
        }

        return list;
    }

    /// <summary>
    /// Check if dictionary contains key-value pair.
    /// </summary>
    /// <example>
    /// <code>
    /// bool hasKeyValue = Helpers.ContainsKeyValue(transform.dictionary, "blue", transform.GetSprite());
    /// </code>
    /// </example>
    /// <param name="dictionary">Dictionary to check.</param>
    /// <param name="expectedKey">Key expected as present.</param>
    /// <param name="expectedValue">Value expected as present.</param>
    /// <returns>True if expected key has expected value. False otherwise.</returns>
    public static bool ContainsKeyValue<K, V>(Dictionary<K, V> dictionary,
        K expectedKey, V expectedValue)
    {
        V value;
        // expectedValue must not be null, since Equals is called on it.
        return dictionary.TryGetValue(expectedKey, out value) &&
               expectedValue.Equals(value);
    }


    /// <summary>
    /// Wrap functionality: Handheld.PlayFullScreenMovie.
    /// </summary>
    public static void PlayVideo(string video, Color bgColor)
    {
        // Any touch cancels playback, and the movie is scaled to fit without cropping.
        Handheld.PlayFullScreenMovie(video, bgColor, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
    }

    /// <summary>
    /// Compare Application.loadedLevelName with param name.
    /// </summary>
    public static bool IsLevel(string[] names)
    {
        // Only the loaded level name is lowercased, so entries in names must be lowercase to
        // match.
        foreach (string aName in names)
        {
            if (Application.loadedLevelName.ToLower() == aName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Compare Application.loadedLevelName with param name.
    /// </summary>
    public static bool IsLevel(string name)
    {
        return IsLevel(new string[] { name });
    }

    /// <summary>
    /// Set appropriate quality rendering by name.
    /// </summary>
    /// <param name="applyExpensiveChanges">Should expensive changes be applied.</param>
    public static void SetQuality(string qualityName, bool applyExpensiveChanges)
    {
        string[] qualityNames = QualitySettings.names;
        // Exact, case-sensitive match; an unknown name changes nothing and logs nothing.
        for (int i = 0; i < qualityNames.Length; ++i)
        {
            if (qualityNames[i] == qualityName)
            {
                QualitySettings.SetQualityLevel(i, applyExpensiveChanges);
                Debug.Log("[Helpers] game quality set to " + qualityName);
                break;
            }
        }
    }

    /// <summary>
    /// Set appropriate quality rendering by name.
    /// </summary>
    public static void SetQuality(string qualityName)
    {
        SetQuality(qualityName, true);
    }

    /// <summary>
    /// Get child transforms.
    /// </summary>
    public static Transform[] GetChildren(Transform parent)
    {
        List<Transform> children = new List<Transform>();
        // Returns a snapshot array, empty when parent has no children, so later reparenting does
        // not alter it.
        if (parent.childCount > 0)
        {
            foreach (Transform child in parent)
                children.Add(child);
        }

        return children.ToArray();
    }


    /// <summary>
    /// Create game object from resources. If game object exists with that name, function returns game object.
    /// </summary>
    /// <example>
    /// <code>
    /// Helpers.InstantiateFromResources("MY_GO");
    /// </code>
    /// </example>
    public static GameObject InstantiateFromResources(string name, string folder)
    {
        // if this object has been instantiated, do nothing
        GameObject go = GameObject.Find(name);

        // GameObject.Find sees only active objects, so an inactive one of the same name is not
        // reused and another is loaded.
        if (go == null)
        {
            Debug.Log("[" + name + "] instantiate");

            if (folder != null)
                folder = folder.Trim('/');

            string[] pathes = new string[] { folder, name };
            // Join treats a null folder as empty and the Trim drops the leftover slash: folder
            // "/UI/" and name "Menu" give "UI/Menu", and a null folder gives "Menu".
            string path = string.Join("/", pathes).Trim('/');
            go = UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;
            // Instantiate names the copy with a clone suffix; renaming it lets the next call find
            // it instead of loading again.
            go.name = name;
        }

        return go;
    }

    public static GameObject InstantiateFromResources(string name)
    {
        return InstantiateFromResources(name, null);
    }


    public static GameObject CreateGameObject(string name, Type[] components)
    {
        // if this object has been instantiated, do nothing
        GameObject go = GameObject.Find(name);

        // Same find-or-create rule as InstantiateFromResources; the components are added only when
        // a new object is made.
        if (go == null)
        {
            go = new GameObject(name, components);
        }

        return go;
    }

    public static GameObject CreateGameObject(string name, Type component)
    {
        return CreateGameObject(name, new Type[] { component });
    }

    /// <summary>
    /// Create game object. If game object exists with that name, function returns game object.
    /// </summary>
    /// <example>
    /// <code>
    /// Helpers.CreateGameObject("MY_GO");
    /// </code>
    /// </example>
    public static GameObject CreateGameObject(string name)
    {
        return CreateGameObject(name, new Type[] { });
    }


    /// <summary>
    /// Get asset bundle from URL.
    /// </summary>
    /// <example>
    /// <code>
    /// &#64;public string mediumSDImageURL;<br/>
    ///  void Start () {<br/>
    ///    Helpers.GetBundle(mediumSDImageURL, 0, delegate(AssetBundle downloadedBundle) {<br/>
    ///      Debug.Log("@ Download and cache completed! Can now load asset
    ///      bundle directly from Caches!" + downloadedBundle.Cache);<br/>
    ///      GetComponent&lt;GUITexture&gt;().texture = downloadedBundle.mainAsset as Texture2D;<br/>
    ///    });<br/>
    ///  }
    /// </code>
    /// </example>
    /// <param name="bundleURL">Url of bundle.</param>
    /// <param name="version">Version of bundle.</param>
    public static IEnumerator GetBundle(string bundleURL, int version)
    {
        // Cache access has to wait until Caching is ready.
        while (!Caching.ready)
            yield return null;
        AssetBundle bundle;
        // The version acts as a cache key: the same URL and version reuse the cached copy instead
        // of downloading again.
        using (WWW www = WWW.LoadFromCacheOrDownload(bundleURL, version))
        {
            yield return www;
            if (www.error != null)
            {
                // The exception ends the coroutine, so BundleLoadedEvent is not raised on failure.
                throw new Exception(String.Format("[Helpers] WWW download had an error: {0}",
                                                  www.error));
            }
            bundle = www.assetBundle;
            Debug.Log(String.Format("[Helpers] bundle: {0} loaded", bundleURL));
        }

        // Every subscriber receives every bundle loaded through this method.
        if (BundleLoadedEvent != null)
            BundleLoadedEvent(bundle);
    }

    public static event Action<AssetBundle> BundleLoadedEvent;


    /// <summary>
    /// Wrapper for WWW.loadImageIntoTexture
    /// </summary>
    public static IEnumerator LoadImageIntoTexture(string filePath, Texture2D texture)
    {
        // filePath must be an absolute local path, since it becomes a file URL; the texture passed
        // in is filled in place.
        WWW www = new WWW("file://" + filePath);
        Debug.Log("--file://" + filePath);
        yield return www;

        // Logs null when the load succeeded; a failed load leaves the texture as it was.
        Debug.Log(www.error);
        if (www.error == null)
            www.LoadImageIntoTexture(texture);
        www.Dispose();
    }


    /// <summary>
    /// Capture screenshot.
    /// </summary>
    public static IEnumerator CaptureScreenshot()
    {
        // Waits for the end of the frame so the screen is fully rendered before ReadPixels copies
        // it.
        yield return new WaitForEndOfFrame();
        Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);

        if (ScreenshotCapturedEvent != null)
            ScreenshotCapturedEvent(screenshot);
    }

    public static event Action<Texture2D> ScreenshotCapturedEvent;


    /// <summary>
    /// Resize texture.
    /// </summary>
    /// <param name="source">Source texture.</param>
    /// <param name="targetWidth">Target width.</param>
    /// <param name="targetHeight">Target height</param>
    /// <returns>Returns new texture.</returns>
    public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        if (source == null)
        {
            return null;
        }

        // Created with mipmaps; only level 0 is written, and Apply rebuilds the other levels from
        // it.
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
        Color[] rpixels = result.GetPixels(0);

        for (int index = 0; index < rpixels.Length; ++index)
        {
            // Row-major index to pixel: with target width 4, index 6 is x 2, y 1, sampled at u 0.5
            // and v 0.25 for a 4 high target.
            int x = index % targetWidth;
            int y = index / targetWidth;

            float xStep = ((float) x / targetWidth);
            float yStep = ((float) y / targetHeight);

            // GetPixelBilinear needs a readable source texture.
            rpixels[index] = source.GetPixelBilinear(xStep, yStep);
        }

        result.SetPixels(rpixels, 0);
        result.Apply();

        return result;
    }


    public static float GetAngleIsometricZ(Vector3 direction)
    {
        // Doubles y before measuring; Angle gives 0 to 180, and a negative cross-product z turns
        // it into 360 minus that, so the result runs clockwise from up: direction 1, 0.5 becomes
        // 1, 1 and gives 45, and straight left gives 270.
        Vector2 newPos = new Vector2(direction.x, direction.y * 2);
        float result = Vector2.Angle(newPos, Vector2.up);
        Vector3 vectorCross = Vector3.Cross(newPos, Vector2.up);
        if (vectorCross.z < 0)
        {
            result = 360.0f - result;
        }

        return result;
    }

    /// <summary>
    /// As Java Swap
    /// </summary>
    public static void Swap<T>(ref T lhs, ref T rhs)
    {
        T temp = lhs;
        lhs = rhs;
        rhs = temp;
    }
    
    /// <summary>
    /// This function work exactly as Mathf.InverseLerp, but it has not a restriction value of 0..1. Use for example face = FlashUtility.BackLerp(-1, 1, Mathf.Sin(Mathf.PI * Time.time)) * -3;
    /// </summary>
    /// <param name="min">Min value</param>
    /// <param name="max">Max value</param>
    /// <param name="val">Current value</param>
    /// <returns>Backwards linear interpolation</returns>
    public static float BackLerp(float min, float max, float val)
    {
        // Unclamped: min -1, max 1 and value 3 give 2; equal min and max divide by zero, giving
        // infinity or NaN.
        return (val - min) / (max - min);
    }
}
