/*
 * Wraps one LiteDB file entry together with the GsFileStorage that produced it, copying the
 * entry's id and three UTC timestamps from its metadata into properties at construction. ToArray
 * reads the stored content into memory, and Delete removes the entry through the owning storage by
 * that id.
 */
using System;
using System.IO;
using LiteDB;

namespace IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.FileStorage;

public class GsSQLiteFileInfo
{
    public LiteFileInfo<string>? LiteFileInfo { get; }
    public GsFileStorage? GsFileStorage { get; }

    /// <summary>
    /// An instance made this way has no entry or storage, so ToArray returns null and Delete
    /// throws.
    /// </summary>
    public GsSQLiteFileInfo() { }

    public GsSQLiteFileInfo(GsFileStorage FileStorage, LiteFileInfo<string> LiteFileInfo)
    {
        GsFileStorage = FileStorage;
        this.LiteFileInfo = LiteFileInfo;
        // The LiteDB id is the stored path, such as "/docs/a.txt", and serves as FullName.
        FullName = this.LiteFileInfo.Id;

        // Metadaten
        BsonValue metaValue;
        // Each timestamp is set only when its metadata key exists; otherwise it stays null.
        if (this.LiteFileInfo.Metadata.TryGetValue("CreationTimeUtc", out metaValue))
            CreationTimeUtc = (DateTime?)metaValue;
        if (this.LiteFileInfo.Metadata.TryGetValue("LastWriteTimeUtc", out metaValue))
            LastWriteTimeUtc = (DateTime?)metaValue;
        if (this.LiteFileInfo.Metadata.TryGetValue("LastAccessTimeUtc", out metaValue))
            LastAccessTimeUtc = (DateTime?)metaValue;
    }

    /// <summary>
    /// Erstellungszeitpunkt
    /// </summary>
    public DateTime? CreationTimeUtc { get; private set; }

    /// <summary>
    /// Letzter Schreibzugriff
    /// </summary>
    public DateTime? LastWriteTimeUtc { get; private set; }

    /// <summary>
    /// Letzter Lesezugriff
    /// </summary>
    public DateTime? LastAccessTimeUtc { get; private set; }

    /// <summary>
    /// Vollständiger Dateiname
    /// </summary>
    public string? FullName { get; private set; }

    /// <summary>
    /// Konvertiert die Datenbankdatei in ein Byte Array
    /// </summary>
    public byte[]? ToArray()
    {
        if (LiteFileInfo == null) return null;

        using var stream = new MemoryStream();
        LiteFileInfo.CopyTo(stream);
        stream.Position = 0;
        return stream.ToArray();
    }

    /// <summary>
    /// Datei aus der LiteDB Datenbank löschen
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public bool Delete()
    {
        if (LiteFileInfo == null) throw new InvalidOperationException("LiteFileInfo Objekt ist NULL");
        if (GsFileStorage == null) throw new InvalidOperationException("GsFileStorage Objekt ist NULL");
        // Deletes by id through the owning storage and returns its result, false when nothing was
        // removed.
        return GsFileStorage.Delete(LiteFileInfo.Id);
    }
}
