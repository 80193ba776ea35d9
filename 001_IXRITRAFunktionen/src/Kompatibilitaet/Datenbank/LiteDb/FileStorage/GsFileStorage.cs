using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LiteDB;

namespace IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.FileStorage;

public class GsFileStorage
{
    private ILiteStorage<string> FileStorage;

    public GsFileStorage(ILiteStorage<string> speicher)
    {
        FileStorage = speicher;
    }

    /// <summary>
    /// Datei in der LiteDB Datenbank löschen
    /// </summary>
    public bool Delete(string FullName)
    {
        return FileStorage.Delete(FullName);
    }

    /// <summary>
    /// Datei in der LiteDB Datenbank kopieren
    /// </summary>
    /// <exception cref="Exception"></exception>
    public void Copy(string sourceFileName, string destFileName, bool overwrite = false)
    {
        // Copying a file onto itself would delete the source before it is read when overwriting.
        if (sourceFileName == destFileName) throw new Exception("Quell- und Ziel Datei sind identisch");

        // GetFiles matches by prefix, so an exact name comparison picks the file itself rather
        // than one whose name merely starts the same.
        var sourceFile = GetFiles(sourceFileName).FirstOrDefault(x => x.FullName == sourceFileName);
        if (sourceFile == null) throw new Exception("Quell-Datei nicht vorhanden");

        var destFile = GetFiles(destFileName).FirstOrDefault(x => x.FullName == destFileName);

        if (destFile != null && !overwrite)
        {
            throw new Exception("Datei bereits vorhanden " + destFileName);
        }

        if (destFile != null && overwrite == true)
        {
            // The old target is removed before the upload, so a failed upload afterwards leaves no
            // file under that name.
            destFile.Delete();
        }

        using (MemoryStream copyStream = new MemoryStream(sourceFile.ToArray()))
        {
            // The source metadata is taken over, so the copy keeps the original timestamps instead
            // of getting new ones.
            FileStorage.Upload(destFileName, destFileName, copyStream, sourceFile.LiteFileInfo.Metadata);
        }
    }

    /// <summary>
    /// Binarie Dateien laden
    /// </summary>
    public List<GsSQLiteFileInfo> GetFiles(string Path)
    {
        // The argument is used as a LIKE prefix: "/docs" also matches "/docs2/a.txt", and an empty
        // string matches every file.
        return FileStorage.Find("_id LIKE @0", Path + "%").Select(x => new GsSQLiteFileInfo(this, x)).ToList();
    }

    /// <summary>
    /// Datei in die LiteDB Datenbank speichern. Wenn die Datei schon vorhanden ist, wird sie überschrieben.
    /// </summary>
    public GsSQLiteFileInfo Upload(string DbDateiname, FileInfo FileInfo)
    {
        // Backslashes become slashes and a leading slash is added, so "a\b.txt" is stored as
        // "/a/b.txt".
        DbDateiname = DbDateiname.Replace("\\", "/");

        // Muss am Anfang ein Slash sein ?
        if (!DbDateiname.StartsWith("/")) DbDateiname = "/" + DbDateiname;

        // Siehe: https://www.litedb.org/api/file-storage/
        //
        // Dateinamen müssen mit einem Slash beginnen (den ersten Slash bitte nicht vergessen)
        var metaData = new BsonDocument();
        metaData.Add("CreationTimeUtc", FileInfo.CreationTimeUtc);
        metaData.Add("LastWriteTimeUtc", FileInfo.LastWriteTimeUtc);
        // The access time is filled from the last write time of the file on disk.
        metaData.Add("LastAccessTimeUtc", FileInfo.LastWriteTimeUtc);

        // Hochladen der Datei
        LiteFileInfo<string>? uploadedFile = null;
        using (var stream = FileInfo.OpenRead())
        {
            // The stored filename is the bare disk name, while the id is the normalized path.
            uploadedFile = FileStorage.Upload(DbDateiname, FileInfo.Name, stream, metaData);
        }

        return new GsSQLiteFileInfo(this, uploadedFile);
    }

    /// <summary>
    /// Data Array in die LiteDB Datenbank speichern. Wenn die Datei schon vorhanden ist, wird sie überschrieben.
    /// </summary>
    public GsSQLiteFileInfo Upload(string DbDateiname, byte[] data)
    {
        using (MemoryStream stream = new MemoryStream(data))
        {
            return Upload(DbDateiname, stream);
        }
    }

    /// <summary>
    /// Data Stream in die LiteDB Datenbank speichern.  Wenn die Datei schon vorhanden ist, wird sie überschrieben.
    /// </summary>
    public GsSQLiteFileInfo Upload(string DbDateiname, MemoryStream data)
    {
        DbDateiname = DbDateiname.Replace("\\", "/");

        // Muss am Anfang ein Slash sein ?
        if (!DbDateiname.StartsWith("/")) DbDateiname = "/" + DbDateiname;

        // Siehe: https://www.litedb.org/api/file-storage/
        //
        // Dateinamen müssen mit einem Slash beginnen (den ersten Slash mit eingeben)
        var metaData = new BsonDocument();
        // Each timestamp reads the clock separately, so the three values can differ slightly.
        metaData.Add("CreationTimeUtc", DateTime.Now.ToUniversalTime());
        metaData.Add("LastWriteTimeUtc", DateTime.Now.ToUniversalTime());
        metaData.Add("LastAccessTimeUtc", DateTime.Now.ToUniversalTime());

        // Hochladen der Datei
        LiteFileInfo<string>? uploadedFile = null;

        // Rewinds so a stream just written to is uploaded from its start instead of its end.
        data.Position = 0;
        // Here the full path serves as both id and stored filename.
        uploadedFile = FileStorage.Upload(DbDateiname, DbDateiname, data, metaData);


        return new GsSQLiteFileInfo(this, uploadedFile);
    }

    /// <summary>
    /// Daten Stream in Asynchron in die LiteDB Datenbank speichern. Wenn die Datei schon vorhanden ist, wird sie überschrieben.
    /// </summary>
    public async Task<GsSQLiteFileInfo> UploadAsync(string DbDateiname, MemoryStream data)
    {
        // Runs the synchronous upload on a pool thread; the caller must not use the stream until
        // the task finishes.
        return await Task.Run(() => Upload(DbDateiname, data));
    }

    /// <summary>
    /// Daten Array Asynchron in die LiteDB Datenbank speichern. Wenn die Datei schon vorhanden ist, wird sie überschrieben.
    /// </summary>
    public async Task<GsSQLiteFileInfo> UploadAsync(string DbDateiname, byte[] data)
    {
        return await Task.Run(() => Upload(DbDateiname, data));
    }
}
