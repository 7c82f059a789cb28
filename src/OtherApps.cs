/*
 * Fetches a list of apps as XML from a remote server, falling back to a locally saved copy, then
 * loads one icon texture per app from a disk cache or the network and hands both to a caller's
 * callback. One shared static instance holds the list, textures and callback, and GetApps either
 * answers at once from it or starts Load. Downloads run as coroutines started through ROOT. Each
 * finished icon passes through onLoadTextureComplete, which counts arrivals and fires the callback
 * once every slot is filled. lastURLTime is set at that moment and decides whether later calls
 * refetch.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml.Serialization;

public class OtherApps : XMLStoreClass
{
    static string fileNameLocal = "other-apps.xml";
    static string fileNameUrl = "other-apps.xml";
    static string urlPrefix = "http://www.games-catalog.example/other-apps/";
    /// <summary>
    /// Seconds of Time.time after the last completed load during which cached data is reused. For
    /// example, after a load at 50 s, a call at 100 s reuses the data, while a call at 3700 s
    /// refetches (3650 &gt; 3600).
    /// </summary>
    private const float MAX_URL_DELAY = 3600;

    static OtherApps otherApps = null;
    RecordApps recordApps;
    Texture[] iconTextures;
    System.Action<RecordApps, Texture[]> onComplete;
    bool ready = false;
    /// <summary>
    /// Static, so it survives ClearApps. -1 means no load has finished yet, so the first Load
    /// always goes to the network.
    /// </summary>
    static float lastURLTime = -1;
    int count = 0;

    public static void GetApps(System.Action<RecordApps, Texture[]> onComplete)
    {
        if (otherApps == null)
        {
            otherApps = new OtherApps();
        }

        // The callback runs synchronously only when a previous load finished less than
        // MAX_URL_DELAY ago. Otherwise it runs later, once all icons arrive.
        if (otherApps.IsReady() && lastURLTime > 0 && Time.time - lastURLTime < MAX_URL_DELAY)
        {
            onComplete(otherApps.getApps(), otherApps.getTextures());
        }
        else
        {
            otherApps.Load(onComplete);
        }
    }

    public static void ClearApps()
    {
        otherApps = null;
    }

    public bool IsReady()
    {
        return ready;
    }

    public RecordApps getApps()
    {
        return recordApps;
    }

    public Texture[] getTextures()
    {
        return iconTextures;
    }
   
    public void Load(System.Action<RecordApps, Texture[]> onComplete)
    {
        this.onComplete = onComplete;

        if (lastURLTime < 0 || Time.time - lastURLTime > MAX_URL_DELAY)
        {
            loadFromURL();
        }
        else
        {
            // Still inside the window but not ready, for example after ClearApps, the saved XML is
            // read instead of the network.
            recordApps = loadFromLocal();
            LoadIcons();
        }
    }

    void loadFromURL()
    {
        ROOT.initROOT();
        ROOT.Root.StartCoroutine(doLoadFromUrl());
    }

    IEnumerator doLoadFromUrl()
    {
        WWW www = new WWW(urlPrefix + fileNameUrl);

        yield return www;

        if (www.error == null)
        {
            XmlSerializer xm = new XmlSerializer(typeof(RecordApps));
            // The downloaded text is turned back into UTF-8 bytes so XmlSerializer can read it as
            // a stream.
            Stream s = new MemoryStream(new UTF8Encoding().GetBytes(www.text));
            RecordApps res = null;
            // An answer that is no list reads as a failed download.
            try
            {
                res = (RecordApps)xm.Deserialize(s);
            }
            catch (System.InvalidOperationException)
            {
            }
            s.Close();

            Debug.Log("www: " + www.text);
            Debug.Log("res: " + res);

            onLoadFromUrlComplete(res);
        }
        else
        {
            onLoadFromUrlComplete(null);
        }
    }

    RecordApps loadFromLocal()
    {
        RecordApps rec = (RecordApps)LoadFromXml(typeof(RecordApps), fileNameLocal);
        if (rec == null)
        {
            rec = new RecordApps();
            // With nothing stored yet, the built-in RecordApps.appsLocal list is used and written
            // out, so later reads find a file.
            rec.apps = RecordApps.appsLocal;

            save(rec);
        }

        return rec;
    }

    void onLoadFromUrlComplete(RecordApps apps)
    {
        // A network error and unparseable XML both arrive here as null and fall back to the local
        // list.
        if (apps == null)
        {
            apps = loadFromLocal();
        }
        recordApps = apps;
        LoadIcons();
    }

    void LoadIcons()
    {
        count = 0;
        // The count is reset and one slot is made per app. Icons may finish in any order and fill
        // their slots by index. With zero apps no icon completes, so onComplete is never called.
        iconTextures = new Texture[recordApps.apps.Length];
        for (int i = 0; i < recordApps.apps.Length; i++)
        {
            string icon_url = recordApps.apps[i].icon_url;
            // Relative icon paths are resolved against urlPrefix, while absolute http or https
            // URLs are kept as they are.
            if (!icon_url.Contains("http://") && !icon_url.Contains("https://"))
            {
                icon_url = urlPrefix + icon_url;
            }

			LoadTexture(icon_url, i);
        }
    }

	void LoadTexture(string fileName, int index)
	{
        string localFile = GetCacheFile(fileName);
        Texture localTex = localFile != null ? LoadTextureFromLocal(localFile) : null;
        // A cached icon is used only while the last completed load is within MAX_URL_DELAY.
        // Otherwise the icon is downloaded again.
        if (localTex != null && lastURLTime > 0 && Time.time - lastURLTime < MAX_URL_DELAY)
        {
            onLoadTextureComplete(localTex, index);
        }
        else
        {
            ROOT.initROOT();
            ROOT.Root.StartCoroutine(doLoadTextureFromUrl(fileName, index));
        }
	}

    IEnumerator doLoadTextureFromUrl(string url, int index)
    {
        WWW www = new WWW(url);

        yield return www;

        if (www.error == null && www.text != null)
        {
            onLoadTextureFromUrlComplete(www.texture, index);
        }
        else
        {
            onLoadTextureFromUrlComplete(null, index);
        }
    }

	void onLoadTextureFromUrlComplete(Texture tex, int index)
	{
		string fileName = GetCacheFile(recordApps.apps[index].icon_url);
		if (tex != null)
		{
			if (fileName != null)
			{
				SaveTexture(fileName, tex);
			}
		}
		else if (fileName != null)
		{
			// On a failed download, the icon falls back to the disk copy, which may also be null.
			// A null still counts toward completion.
			tex = LoadTextureFromLocal(fileName);
		}

		onLoadTextureComplete(tex, index);
	}
	
	void onLoadTextureComplete(Texture tex, int index)
	{
		// Ignores callbacks arriving after all slots are filled. The last arrival marks ready,
		// saves the list, calls back, then stamps lastURLTime.
		if (count < iconTextures.Length)
		{
			iconTextures[index] = tex;
			count++;
			if (count >= iconTextures.Length)
			{
				ready = true;
				save(recordApps);
				onComplete(recordApps, iconTextures);
				lastURLTime = Time.time;
			}
		}
	}

	string GetCacheFile(string name)
	{
		try
		{
			string basePath = getPath();
			string fileName = basePath + name + ".png";
			// An empty base path is treated as the current directory, so the prefix check has a
			// directory to compare against.
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." + Path.DirectorySeparatorChar : basePath);
			// Returns null, meaning no caching, when the resolved path leaves the base directory
			// (for example through '..' segments) or when resolving it throws.
			if (Path.GetFullPath(fileName).StartsWith(baseFull, System.StringComparison.Ordinal))
			{
				return fileName;
			}
		}
		catch (System.Exception)
		{
		}
		return null;
	}

	void SaveTexture(string fileName, Texture tex)
	{
		byte[] bytes = (tex as Texture2D).EncodeToPNG();
		// Creates any folders the name implies before writing.
		Directory.CreateDirectory(Path.GetDirectoryName(fileName));
		System.IO.File.WriteAllBytes(fileName, bytes);
	}

	Texture LoadTextureFromLocal(string fileName)
	{
		if (File.Exists(fileName))
		{
			Debug.Log("LoadTextureFromLocal: " + fileName);

			//load texture
			byte[] fileData = File.ReadAllBytes(fileName);
			// The 128x128 size is only initial, because LoadImage resizes the texture to the
			// decoded image.
			Texture2D tex = new Texture2D(128, 128, TextureFormat.ARGB32, false);
			tex.LoadImage(fileData);
			return tex;
		}
		return null;
	}
	
	void save(RecordApps record)
	{
		SaveToXml(record, fileNameLocal);
	}
}
