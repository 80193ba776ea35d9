/*
 * Exports the project as a .db2 file: when the project's file exists on disk, BackupAsync on its
 * database connection is called with the target path and the schema "main". Otherwise no file is
 * written.
 */
using NorbeTia.Datenbank.Projekt;
using System.IO;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Datenaustausch.DB2
{
    public class NorbeTiaDB2Exporter : IFileExport
    {
        public string Postfix { get; set; } = "";
        private readonly NorbeTia.Datenbank.Projekt.Projekt Projekt;
        public NorbeTiaDB2Exporter(NorbeTia.Datenbank.Projekt.Projekt Projekt)
        {
            this.Projekt = Projekt;
        }
        public string FileExtension => ".db2";
        public async Task ExportAsync(string Ziel, string LST)
        {
            if (File.Exists(Projekt.Pfad) == true)
            {
                await Projekt.DbConnection.BackupAsync(Ziel, "main");
            }
        }
    }
}
