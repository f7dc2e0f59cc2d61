/*
 * Saves and loads indented Newtonsoft JSON, plain text and raw PNG bytes under two roots: a
 * Data/Json folder beside the project's Assets folder, and Application.persistentDataPath. Each
 * path is built by joining strings with '/', mostly through FileNameWithPath, and writers create
 * missing folders before writing. Readers return null when the file is absent, and the byte
 * writers, deletes and copies catch exceptions and log them with the LogManager.LogFilter prefix
 * instead of throwing. The append methods join successive entries with '~'. Two static flags
 * record vendor folder creation, and CreatePersitentFolder and CreateVendorFolder share one of
 * them.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class FileHelper
{

    /// <summary>
    /// Relative to the folder above Application.dataPath, and shared by Write(object, string) and
    /// Read&lt;T&gt;(string), so a file written by one is found by the other.
    /// </summary>
    private static string DefaultFolder = "Data/Json";
    /// <summary>
    /// Static, so once it is true, CreateVendorFolder skips the root check for the rest of the
    /// session.
    /// </summary>
    private static bool VendorFolderCreated = false;
    /// <summary>
    /// Set to true whenever CreateVendorFolder creates a subfolder, and never reset.
    /// </summary>
    private static bool VendorSubfolderCreated = false;

    /// <summary>
    /// Writes to Data/Json next to the Assets folder. Any existing content is replaced, and the
    /// text is written as UTF-8.
    /// </summary>
    public static void Write(object c, string fileName)
    {
        // Serialising happens before any folder is made, so an exception from JsonConvert leaves
        // the disk untouched.
        string json = JsonConvert.SerializeObject(c, Formatting.Indented) ;

        //Converting a Json-String to a file.
        string folder = Application.dataPath + "/../" + DefaultFolder;
        // Directory.CreateDirectory also makes any missing parents, so both Data and Json appear
        // on the first call.
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        // File.Create truncates an existing file to zero length before the bytes are written.
        FileStream fs = File.Create(FileNameWithPath(folder, fileName));
        byte[] data = Encoding.UTF8.GetBytes(json);
        fs.Write(data, 0, data.Length);
        fs.Close();
    }

    /// <summary>
    /// The folder is used exactly as given, either absolute or relative to the process working
    /// directory.
    /// </summary>
    public static void Write(object c, string folder, string fileName)
    {
        string json = JsonConvert.SerializeObject(c, Formatting.Indented);

        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        // File.WriteAllText replaces any existing content.
        File.WriteAllText(FileNameWithPath(folder, fileName), json);
    }

    /// <summary>
    /// Returns the JSON it wrote, so callers can reuse the text without reading the file again. For
    /// example, folder "Cache", fileName "user" and extension "json" write
    /// persistentDataPath/Cache/user.json.
    /// </summary>
    public static string WritePersistent(object c, string folder, string fileName, string extension)
    {
        string json = JsonConvert.SerializeObject(c, Formatting.Indented);

        //Converting a Json-String to a file.
        string folderPath = Application.persistentDataPath + "/" + folder;
        // The dot is added here, so the extension is passed without one: ".json" would give
        // "user..json".
        string fileNope = fileName + "." + extension;
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        string path = FileNameWithPath(folderPath, fileNope);

        if (path != null)
        {
            File.WriteAllText(path, json);
            return json;
        }

        return "";
    }


    /// <summary>
    /// Objects are separated by '~', written only when the file already exists, so readers must
    /// split on '~' before deserialising.
    /// </summary>
    public static string AppendPersistent(object c, string folder, string fileName, string extension)
    {
        string json = JsonConvert.SerializeObject(c, Formatting.Indented);

        //Converting a Json-String to a file.
        string folderPath = Application.persistentDataPath + "/" + folder;
        string fileNope = fileName + "." + extension;
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        string path = FileNameWithPath(folderPath, fileNope);

        // Existence is checked before the write, so the first object in a new file has no leading
        // separator. Three calls produce "{...}~{...}~{...}".
        bool hasContent = File.Exists(path);

        if (path != null)
        {
            if (hasContent) File.AppendAllText(path, "~"); //separator between json objects
            File.AppendAllText(path, json);
            return json;
        }

        return "";
    }

    /// <summary>
    /// Follows the same '~' convention as AppendPersistent, but takes ready-made text and a full
    /// path instead of an object.
    /// </summary>
    public static void AppendFile(string path, string data)
    {
        // A null or empty path returns without writing anything.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        string directoryName = Path.GetDirectoryName(path);

        if (!Directory.Exists(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }

        if (File.Exists(path))
        {
            File.AppendAllText(path, "~");
        }

        File.AppendAllText(path, data);
    }

    /// <summary>
    /// Any existing content is replaced. The "~" write is immediately overwritten.
    /// </summary>
    public static void WriteFile(string path, string data)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        string directoryName = Path.GetDirectoryName(path);

        // Creating the parent folder first lets the write succeed for a path whose folders do not
        // exist yet.
        if (!Directory.Exists(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }

        if (File.Exists(path))
        {
            File.WriteAllText(path, "~");
        }

        File.WriteAllText(path, data);
    }

    /// <summary>
    /// Write errors are logged and swallowed, so callers get no failure signal.
    /// </summary>
    public static void Write(string imageName, byte[] image)
    {
        // ".png" is always added, so imageName carries no extension. It is the same path that
        // FileExists and FileDelete(string) build.
        string fullName = Application.persistentDataPath + "/" + imageName + ".png";
        try
        {
            // File.WriteAllBytes replaces an existing file.
            File.WriteAllBytes(fullName, image);
        }
        catch (Exception ex)
        {
            Debug.Log(LogManager.LogFilter + " Write File [" + fullName + "] Exception " + ex.Message);
        }
    }

    /// <summary>
    /// Returns the intended path even when the write failed.
    /// </summary>
    public static string Write(string imageName, string ext, byte[] image)
    {
        // The extension is given without a dot, as in WritePersistent.
        string fullName = Application.persistentDataPath + "/" + imageName + "." + ext;
        try
        {
            File.WriteAllBytes(fullName, image);
        }
        catch (Exception ex)
        {
            Debug.Log(LogManager.LogFilter + " Write File [" + fullName + "] Exception " + ex.Message);
        }

        // Lets the caller pass the stored location on, for example to a later load.
        return fullName;
    }

    /// <summary>
    /// Unlike the other byte writers, the name is used as a full path with no root or extension
    /// added. No folder is created, so a missing parent folder ends in a logged exception.
    /// </summary>
    public static void WriteFile(string imageName, byte[] image)
    {
        string fullName = imageName;
        try
        {
            File.WriteAllBytes(fullName, image);
        }
        catch (Exception ex)
        {
            Debug.Log(LogManager.LogFilter + " Write File [" + fullName + "] Exception " + ex.Message);
        }
    }


    public static void WriteVendorImage(string vendor, string imageName, byte[] image)
    {
        // Formatting a byte[] prints its type name, not its contents.
        Debug.Log(string.Format("WriteVendorImage - [{0}]", image));
        // Runs first so that both the Vendors folder and the vendor's subfolder exist before the
        // write.
        CreateVendorFolder(vendor);
        string fullName = Application.persistentDataPath + "/" + Encode.VendorFolder + "/" + vendor + "/" + imageName + ".png";
        try
        {
            File.WriteAllBytes(fullName, image);
        }
        catch (Exception ex)
        {
            Debug.Log(LogManager.LogFilter + " Write File [" + fullName + "] Exception " + ex.Message);
        }
    }

    /// <summary>
    /// Loads the texture but does not hand it back to the caller.
    /// </summary>
    public static System.Collections.IEnumerator Read(string imageName)
    {
        string url = "File://" + Application.persistentDataPath + "/" + imageName + ".png";
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
        // Suspends until the request completes, so this method only does work when run through
        // StartCoroutine.
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Texture2D td = ((DownloadHandlerTexture)www.downloadHandler).texture;
        }
    }

    /// <summary>
    /// When the file is missing, this returns null, as the other Read overloads do.
    /// </summary>
    public static object Read<T>(string fileName)
    {
        // This placeholder is replaced on success, and the missing-file path returns null instead.
        object c = new object();
        string folder = Application.dataPath + "/../" + DefaultFolder;
        string fn = FileNameWithPath(folder, fileName);
        // The file is read whole, then parsed. The return type is object, so callers cast the
        // result to T.
        if (File.Exists(fn))
        {
            StreamReader sr = File.OpenText(fn);
            string json = sr.ReadToEnd();
            c = JsonConvert.DeserializeObject<T>(json);
            sr.Close();

            return c;
        }
        return null;
    }

    /// <summary>
    /// The folder is used as given, with no root added, matching Write(object, string, string).
    /// </summary>
    public static object Read<T>(string folder, string fileName)
    {
        object c = new object();
        string fn = FileNameWithPath(folder, fileName);
        if (File.Exists(fn))
        {
            StreamReader sr = File.OpenText(fn);
            string json = sr.ReadToEnd();
            c = JsonConvert.DeserializeObject<T>(json);
            sr.Close();

            return c;
        }

        return null;
    }

    /// <summary>
    /// Builds the same path as WritePersistent, so an object written with the same folder, name and
    /// extension reads back here.
    /// </summary>
    public static object ReadPersistent<T>(string folder, string fileName, string extension)
    {
        object c = new object();
        string folderPath = Application.persistentDataPath + "/" + folder;
        string fileNope = fileName + "." + extension;
        string fn = FileNameWithPath(folderPath, fileNope);
        if (File.Exists(fn))
        {
            StreamReader sr = File.OpenText(fn);
            string json = sr.ReadToEnd();
            c = JsonConvert.DeserializeObject<T>(json);
            sr.Close();

            return c;
        }

        return null;
    }

    /// <summary>
    /// A missing file gives null, while an existing empty file gives "".
    /// </summary>
    public static string ReadPersistent(string folder, string fileName, string extension)
    {
        string json = "";
        string folderPath = Application.persistentDataPath + "/" + folder;
        string fileNope = fileName + "." + extension;
        string fn = FileNameWithPath(folderPath, fileNope);
        if (File.Exists(fn))
        {
            StreamReader sr = File.OpenText(fn);
            json = sr.ReadToEnd();
            sr.Close();

            return json;
        }

        return null;
    }

    /// <summary>
    /// As in ReadPersistent, null means the file is absent and "" means it is empty.
    /// </summary>
    public static string Read(string folder, string fileName)
    {
        string c = "";
        string fn = FileNameWithPath(folder, fileName);
        if (File.Exists(fn))
        {
            StreamReader sr = File.OpenText(fn);
            string json = sr.ReadToEnd();
            sr.Close();

            return json;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Any I/O error is logged and gives null. A single Read call may fill fewer bytes than the
    /// file length.
    /// </summary>
    public static byte[] ReadBytes(string folder, string fileName)
    {
        byte[] content = null;
        string folderPath = folder;
        try
        {
            string fn = FileNameWithPath(folderPath, fileName);
            if (File.Exists(fn))
            {
                FileStream fs = File.OpenRead(fn);
                // The buffer is sized from the stream length at the time the file is opened.
                content = new byte[fs.Length];
                fs.Read(content, 0, content.Length);
                fs.Close();

                return content;
            }
            else
            {
                return null;
            }
        }
        catch (Exception ex)
        {
            Debug.Log(LogManager.LogFilter + " " + ex.Message);
        }

        return content;
    }

    /// <summary>
    /// Joins with a single '/' and trims nothing, so a folder ending in '/' gives
    /// "Data/Json//a.json". Pass folders without a trailing slash.
    /// </summary>
    private static string FileNameWithPath(string folder, string fileName)
    {
        return folder + "/" + fileName;
    }

    /// <summary>
    /// Checks the same path that Write(string, byte[]) and FileDelete(string) use, so the same name
    /// works for all three.
    /// </summary>
    public static bool FileExists(string imageName)
    {
        string fullName = Application.persistentDataPath + "/" + imageName + ".png";
        return File.Exists(fullName);
    }
    /// <summary>
    /// Sets VendorFolderCreated for any folder it creates, which can make CreateVendorFolder skip
    /// creating the Vendors folder.
    /// </summary>
    public static bool CreatePersitentFolder(string folder)
    {
        // Stays true when the folder already exists, and turns false only when creation throws.
        bool good = true;
        string fullName = Application.persistentDataPath + "/" + folder;
        try
        {
            if (!Directory.Exists(fullName))
            {
                Directory.CreateDirectory(fullName);
                VendorFolderCreated = true;
            }
        }
        catch (Exception ex)
        {
            good = false;
            Debug.Log(LogManager.LogFilter + " Create Folder [" + fullName + "] Exception " + ex.Message);
        }

        return good;
    }

    /// <summary>
    /// The Vendors root must exist before the vendor subfolder. If it is missing, creating the
    /// subfolder with CreateDirectory makes it too.
    /// </summary>
    public static void CreateVendorFolder(string vendor)
    {
        // When the flag is already set, the root is assumed to exist and only the vendor subfolder
        // is checked.
        if (!VendorFolderCreated)
        {
            string fullName = Application.persistentDataPath + "/" + Encode.VendorFolder;
            try
            {
                if (!Directory.Exists(fullName))
                {
                    Directory.CreateDirectory(fullName);
                    VendorFolderCreated = true;
                }
            }
            catch (Exception ex)
            {
                Debug.Log(LogManager.LogFilter + " Create Folder [" + fullName + "] Exception " + ex.Message);
            }
        }

        string fullNameVendor = Application.persistentDataPath + "/" + Encode.VendorFolder + "/" + vendor;
        try
        {
            if (!Directory.Exists(fullNameVendor))
            {
                Directory.CreateDirectory(fullNameVendor);
                VendorSubfolderCreated = true;
            }
        }
        catch (Exception ex)
        {

            Debug.Log(LogManager.LogFilter + " Create Subfolder [" + fullNameVendor + "] Exception " + ex.Message);
        }
    }

    /// <summary>
    /// File.Delete treats a missing file as no error, but a missing folder raises an exception,
    /// which is logged.
    /// </summary>
    public static void FileDelete(string imageName)
    {
        string fullName = Application.persistentDataPath + "/" + imageName + ".png";
        try
        {
            File.Delete(fullName);
        }
        catch (Exception ex)
        {
            // Logs the short name, not the full path.
            Debug.Log(LogManager.LogFilter + " Delete File [" + imageName + "] Exception " + ex.Message);
        }
    }

    public static void FileDelete(string imageName, string extension)
    {
        string fullName = Application.persistentDataPath + "/" + imageName + "." + extension;
        try
        {
            File.Delete(fullName);
        }
        catch (Exception ex)
        {
            Debug.Log(LogManager.LogFilter + " Delete File [" + imageName + "] Exception " + ex.Message);
        }
    }

    /// <summary>
    /// Empties an existing file while keeping it in place. A missing file is left alone.
    /// </summary>
    public static void ClearFileData(string localFilePath)
    {
        // Unlike the image helpers, localFilePath must include its own extension.
        string fullName = Application.persistentDataPath + "/" + localFilePath;
        if (!File.Exists(fullName))
        {
            return;
        }
        try
        {
            // Writing an empty string keeps the file and its folder in place.
            File.WriteAllText(fullName, string.Empty);
        }
        catch (Exception ex)
        {
            Debug.Log(LogManager.LogFilter + " File [" + localFilePath + "] Open Exception " + ex.Message);
        }
    }

    /// <summary>
    /// File.Copy will not overwrite, so an existing destination logs an exception and keeps its old
    /// content.
    /// </summary>
    public static void FileCopy(string source, string dest)
    {
        // Both names are given without an extension, and ".png" is added to each.
        string sourceFullName = Application.persistentDataPath + "/" + source + ".png";
        try
        {
            // A missing source is skipped without any log entry.
            if (File.Exists(sourceFullName))
            {
                string destFullName = Application.persistentDataPath + "/" + dest + ".png";
                File.Copy(sourceFullName, destFullName);
            }
        }
        catch (Exception ex)
        {
            Debug.Log(LogManager.LogFilter + " Copy File Source [" + source + "] Destination [" + dest + "] Exception " + ex.Message);
        }
    }

    /// <summary>
    /// Returns names relative to the subfolder, keeping the leading '/'. A missing folder throws.
    /// </summary>
    public static string[] GetLocalFileNames(string subFolder)
    {
        string serverPhotosURL = Convert.ToString(Application.persistentDataPath + "/" + subFolder);
        string[] directoryEntries = Directory.GetFiles(serverPhotosURL);

        for (int i = 0; i < directoryEntries.Length; ++i)
        {
            // Strips the root prefix from each full path: persistentDataPath/Photos/a.png becomes
            // "/a.png".
            directoryEntries[i] = directoryEntries[i].Replace(Application.persistentDataPath + "/" + subFolder, "");
        }
        return directoryEntries;
    }

}
