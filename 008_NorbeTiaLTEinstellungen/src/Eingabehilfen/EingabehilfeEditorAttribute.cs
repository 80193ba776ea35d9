/*
 * Marks a property for the input-help editor with a display index, a label, an editor type and a
 * read-only flag. It may appear at most once per property and is not inherited by overriding
 * properties.
 */
using System;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class EingabehilfeEditorAttribute : Attribute
    {
        public int Index { get; set; }
        public string Bezeichnung { get; set; }
        public Type EditType { get; set; }
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Shorter form for editable properties; it chains to the full constructor with IsReadOnly
        /// set to false.
        /// </summary>
        public EingabehilfeEditorAttribute(int Index, string Bezeichnung, Type EditType) : this(Index, Bezeichnung, EditType, false)
        {
        }

        public EingabehilfeEditorAttribute(int Index, string Bezeichnung, Type EditType, bool IsReadOnly)
        {
            this.Index = Index;
            this.Bezeichnung = Bezeichnung;
            this.EditType = EditType;
            this.IsReadOnly = IsReadOnly;
        }
    }
}
