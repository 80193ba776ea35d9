/*
 * Holds the display settings for one field of an order type: its label, whether it is shown, and
 * its drop-down choices. The constructors fill these from a label and a '|'-separated choice
 * string, and only the members marked DataMember are serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using IXRITRA.Funktionen.MVVM;

#nullable enable
namespace JallaTia.Data.Datenhaltung.GTG_Programmparameter
{
    [Serializable]
    [DataContract]
    public class GTG_Programmparameter_Auftragsart_Feldbeschriftung : gsBindableBase
    {
        #region Felddefinition

        /// <summary>
        /// Backing field for Bezeichnung; it is written only through the property setter and
        /// SetProperty.
        /// </summary>
        private string _Bezeichnung;

        #endregion Felddefinition

        /// <summary>
        /// Das Feld für diese Einstelltungen ist sichtbar
        /// </summary>
        [DataMember]
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Felder die entweder eine DropDOwnAuswahl oder eine echte Liste zur Verfügung stellen
        /// </summary>
        [DataMember]
        public List<string> DropDownFelder { get; set; } = new List<string>();

        public GTG_Programmparameter_Auftragsart_Feldbeschriftung()
        {
            Visible = true;
            Bezeichnung = string.Empty;
        }

        public GTG_Programmparameter_Auftragsart_Feldbeschriftung(string Bezeichnung, string Auswahl)
        {
            this.Bezeichnung = Bezeichnung;
            // Splits the choices at '|' and drops empty pieces, so "A||B|" adds just "A" and "B";
            // Auswahl must not be null.
            DropDownFelder.AddRange(Auswahl.Split('|', StringSplitOptions.RemoveEmptyEntries).ToList());
            Visible = true;
        }

        /// <summary>
        /// Passes an empty choice string, so DropDownFelder stays empty.
        /// </summary>
        public GTG_Programmparameter_Auftragsart_Feldbeschriftung(string Bezeichnung) : this(Bezeichnung, "")
        { }

        [DataMember]
        public string Bezeichnung
        {
            get => _Bezeichnung;
            set => SetProperty(ref _Bezeichnung, value);
        }
    }
}
