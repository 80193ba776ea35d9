using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Datenaustausch
{
    /// <summary>
    /// An export of a project into a file of one format.
    /// </summary>
    public interface IFileExport
    {
        string Postfix { get; set; }

        string FileExtension { get; }

        Task ExportAsync(string Ziel, string LST);
    }

    /// <summary>
    /// An import of a file into the PELNOMEX exchange form, from which a project is made.
    /// </summary>
    public interface IFileImport
    {
        Task<PELNOMEX.ImEx.Norbetia2.Project> ImportAsync();

        Task<bool> IstGültigeImportDateiAsync();
    }
}
