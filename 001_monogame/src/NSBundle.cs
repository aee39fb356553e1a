/*
 * Turns resource names into paths under the Content folder and reads files through TitleContainer.
 * A single shared instance loads Content\filelist.txt into a lookup table the first time it is
 * needed, and existence checks consult only that list. Each lookup tries a language-region variant
 * of the name, then a language variant, then the plain name, using the culture captured once by
 * the static constructor. The byte and string readers swallow exceptions and return null; NSArray
 * and NSDictionary use the byte reader to load property lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

public class NSBundle : NSObject
{
    public static NSBundle bundle = new NSBundle();

    /// <summary>
    /// Path checks compare against this exact backslash prefix. A path starting with "Content/"
    /// does not match it.
    /// </summary>
    const string contentDirectory = "Content\\";

    public static string CurrentRegion = "";
    public static string CurrentLanguage = "";
    /// <summary>
    /// For culture "fr-CA" this gives language "fr" and region "ca". Substring(3) keeps everything
    /// after the first three characters, so "zh-Hans-CN" gives "hans-cn". A neutral culture such as
    /// "fr" gives an empty region.
    /// </summary>
    static NSBundle()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        CurrentLanguage = culture.TwoLetterISOLanguageName.ToLowerInvariant();
        if (culture.IsNeutralCulture || culture.Name.Length < 3)
        {
            CurrentRegion = "";
        }
        else
        {
            CurrentRegion = culture.Name.Substring(3).ToLowerInvariant();
        }
    }

    public static NSBundle mainBundle()
    {
        return bundle;
    }

    /// <summary>
    /// Builds a candidate path and returns the first localized or plain variant found in the file
    /// list, or null. For example, name "menu" with type "png" tries Content\menu.png, then .jpg,
    /// then .xnb.
    /// </summary>
    public string pathForResource(string name, string type, string inDirectory = null)
    {
        ReadFileList();

        string path = name;
        string localizedPath = path;
        if (inDirectory != null)
        {
            path = System.IO.Path.Combine(inDirectory, path);
        }

        // A path that already starts with the content prefix only gets the extension added. Any
        // other path also gets the prefix.
        if (!path.StartsWith(contentDirectory))
        {
            // Asking for png also accepts jpg and xnb files, in that order.
            if (type == "png")
            {
                // image files
                string imageFileName = contentDirectory + path + ".png";
                if (LocalizedFileExists(imageFileName, out localizedPath))
                {
                    return localizedPath;
                }
                imageFileName = contentDirectory + path + ".jpg";
                if (LocalizedFileExists(imageFileName, out localizedPath))
                {
                    return localizedPath;
                }
                imageFileName = contentDirectory + path + ".xnb";
                if (LocalizedFileExists(imageFileName, out localizedPath))
                {
                    return localizedPath;
                }

                return null;
            }
            else
            {
                if (type == null)
                {
                    path = contentDirectory + path;
                }
                else
                {
                    path = contentDirectory + path + "." + type;
                }
            }
        }
        else
        {
            if (type != null)
            {
                path = path + "." + type;
            }
        }

        if (LocalizedFileExists(path, out localizedPath))
        {
            return localizedPath;
        }

        return null;
    }
  

    public NSDictionary<string> infoDictionary()
    {
        // Built once and cached. It holds only a fixed version string under CFBundleVersion.
        if (info == null)
        {
            info = NSMutableDictionary<string>.dictionary();
            info.setObject("1.4.2", "CFBundleVersion");
        }

        return info;
    }

    private NSMutableDictionary<string> info;
    private Dictionary<string, bool> fileList;

    void ReadFileList()
    {
        // Runs only once. Later calls reuse the cached table.
        if (fileList != null)
        {
            return;
        }

        string contents = _readFileAsString(contentDirectory + "filelist.txt");
        var files = contents.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

        fileList = new Dictionary<string, bool>(files.Length);
        foreach (var file1 in files)
        {
            // Empty lines are dropped, and backslashes become forward slashes, so every key uses
            // '/' and omits the content prefix.
            fileList[file1.Replace('\\', '/')] = true;
        }
    }

    /// <summary>
    /// Returns false for any path outside the backslash content prefix. Otherwise it strips the
    /// prefix and looks the rest up in the file list.
    /// </summary>
    internal bool FileExists(string path)
    {
        if (!path.StartsWith(contentDirectory))
        {
            return false;
        }

        ReadFileList();
        path = path.Substring(contentDirectory.Length).Replace('\\', '/'); // either separator may be used on both sides
        return fileList.ContainsKey(path);
    }

    /// <summary>
    /// For example, Content\img\a.png with culture fr-ca becomes Content\img\a.fr-ca.png. With no
    /// region it falls back to LocalizedPath2, which gives a.fr.png.
    /// </summary>
    internal static string LocalizedPath1(string path)
    {
        if (string.IsNullOrEmpty(CurrentRegion))
        {
            return LocalizedPath2(path);
        }

        var localizedPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "." + CurrentLanguage + "-" + CurrentRegion + Path.GetExtension(path));
        return localizedPath;
    }

    internal static string LocalizedPath2(string path)
    {
        var localizedPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "." + CurrentLanguage + Path.GetExtension(path));
        return localizedPath;
    }

    internal bool LocalizedFileExists(string path, out string localizedPath)
    {
        // try the first localized name
        string path1 = LocalizedPath1(path);
        if (FileExists(path1))
        {
            localizedPath = path1;
            return true;
        }

        // now try the second, which is garaunteed to be valid
        string path2 = LocalizedPath2(path);
        if (FileExists(path2))
        {
            localizedPath = path2;
            return true;
        }

        // now try the original path
        localizedPath = path;
        return FileExists(path);
    }

    /// <summary>
    /// Matches against the normalized keys, which use forward slashes and have no content prefix.
    /// It uses plain EndsWith and StartsWith, so localized variants match too. Results come back in
    /// the file-list dictionary's enumeration order.
    /// </summary>
    public NSArray pathsForResourcesOfType(string type, string directory)
    {
        ReadFileList();

        NSMutableArray array = NSMutableArray.arrayWithCapacity(100);
        foreach (var k in fileList.Keys)
        {
            if (k.EndsWith(type) && k.StartsWith(directory))
            {
                array.addObject(k);
            }
        }
        return array;
    }

    public static byte[] _readFileAsBinary(string path)
    {
        try
        {
            using (var Stream = Microsoft.Xna.Framework.TitleContainer.OpenStream(path))
            {
                var reader = new BinaryReader(Stream);
                // Reads the whole stream at once; the length is cast to int. Any exception gives
                // null.
                return reader.ReadBytes((int)Stream.Length);
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static string _readFileAsString(string path)
    {
        try
        {
            using (var Stream = Microsoft.Xna.Framework.TitleContainer.OpenStream(path))
            {
                TextReader reader = new StreamReader(Stream, Encoding.UTF8);
                return reader.ReadToEnd();
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}
