/*
 * Stores one address record for one person, two persons or an organization, with postal address,
 * phone and fax numbers, e-mail addresses and homepages, and renders it as text. AdressArt picks
 * which sub-object the text members read: natürlichePerson1, both natürlichePerson entries, or
 * JuristischePerson. getAdressKopfAlsString builds the recipient block through getAp and
 * Herr_Zu_Herrn, where underscores glue name parts until one final replace turns them into spaces,
 * and getKompletteAdresseAlsString appends the formatted Anschrift. Only [DataMember] properties
 * belong to the data contract, so the computed text properties are not serialized.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace JallaTia.Data.Datenhaltung.GTG_Adresse
{
    /// <summary>
    /// Felder zu Anschrift, Ansprechpartner etc. für Auswertungen, Briefe usw.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GTG_Adresse
    {

        /// <summary>
        /// The header is trimmed before the line break and the whole result again, which removes
        /// the empty first line of a two-person header and the trailing break that an empty Land
        /// leaves in the formatted Anschrift.
        /// </summary>
        public string getKompletteAdresseAlsString
        {
            get
            {
                string str = string.Empty;
                str = getAdressKopfAlsString.Trim() + System.Environment.NewLine;
                str += this.Anschrift.GetFormatierteAnschrift();
                return str.Trim();
            }
        }

        /// <summary>
        /// Builds the multi-line recipient block for the current AdressArt, adds an optional
        /// "z.Hd." line and at the end turns every underscore into a space, both those getAp
        /// inserts and any underscore in the stored names. A trailing line break is usually left
        /// for the caller to trim.
        /// </summary>
        public string getAdressKopfAlsString
        {
            get
            {
                string str = string.Empty;
                switch (this.AdressArt)
                {
                    case eAdressArt.zweiPersonenAdresse:
                        {
                            // Person1 comes first if its Anrede contains "frau" in any case,
                            // otherwise person2 if its Anrede does, otherwise the stored order
                            // stays. Example: person1 "Herr", person2 "Frau" prints person2 first;
                            // two "Frau" entries keep the stored order.
                            GTG_Adresse_natürlichePerson ap1, ap2;
                            // wenn mehrere derselben Anreden, zunächst Frau
                            if ((this.natürlichePerson1.Anrede.ToLower().IndexOf("frau") >= 0))
                            {
                                ap1 = this.natürlichePerson1;
                                ap2 = this.natürlichePerson2;
                            }
                            else if ((this.natürlichePerson2.Anrede.ToLower().IndexOf("frau") >= 0))
                            {
                                ap1 = this.natürlichePerson2;
                                ap2 = this.natürlichePerson1;
                            }
                            else
                            {
                                ap1 = this.natürlichePerson1;
                                ap2 = this.natürlichePerson2;
                            }

                            // This block opens with an empty line. With no break after the
                            // salutation and the profession right behind it, each person fits on
                            // one line, e.g. "Herr Architekt Hans Meier".
                            str = System.Environment.NewLine;
                            str += this.getAp(ref ap1, false, true);
                            str += this.getAp(ref ap2, false, true);
                            break;
                        }

                    case eAdressArt.einPersonenAdresse:
                        {
                            GTG_Adresse_natürlichePerson ap = this.natürlichePerson1;
                            // A single person gets the salutation on its own line and the
                            // profession below the name: Anrede "Herr", AkademischerTitel "Dr.
                            // med.", Vorname "Hans", Nachname "Meier", Beruf "Architekt" give
                            // "Herr ", "Dr. med. Hans Meier" and "Architekt" after the underscore
                            // replacement.
                            str = this.getAp(ref ap, true, false);
                            break;
                        }

                    case eAdressArt.juristischePerson:
                        {
                            // The salutation, if any, is followed by a line break even when it is
                            // blank, so each Bezeichnung line starts on a fresh line; blank
                            // Bezeichnung values are skipped and the others pass through
                            // Herr_Zu_Herrn.
                            if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Anrede))
                            {
                                str = this.JuristischePerson.Anrede;
                                str += " ";
                            }

                            str += System.Environment.NewLine;
                            if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung1))
                            {
                                str = str + Herr_Zu_Herrn(this.JuristischePerson.Bezeichnung1) + System.Environment.NewLine;
                            }

                            if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung2))
                            {
                                str = str + Herr_Zu_Herrn(this.JuristischePerson.Bezeichnung2) + System.Environment.NewLine;
                            }

                            if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung3))
                            {
                                str = str + Herr_Zu_Herrn(this.JuristischePerson.Bezeichnung3) + System.Environment.NewLine;
                            }

                            break;
                        }
                }

                // The contact line always starts on its own line, adding a break only when the
                // block does not already end with one. The replace is case-sensitive and hits
                // every "Herr ", e.g. "Herr Beispiel" prints as "z.Hd. Herrn Beispiel".
                if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
                {
                    if (!str.EndsWith(System.Environment.NewLine))
                        str += System.Environment.NewLine;
                    str = str + "z.Hd. " + this.ZusätzlicherAnsprechPartner.Replace("Herr ", "Herrn ") + System.Environment.NewLine;
                }

                return str.Replace("_", " ");
            }
        }

        /// <summary>
        /// Lists Telefon and Fax entries, then e-mail addresses, one per line with a label; Mobil
        /// entries and blank numbers or addresses are skipped. The final Trim drops the last break,
        /// so without entries the result is an empty string.
        /// </summary>
        public string getKommunikationsMittelAlsString
        {
            get
            {
                string str = string.Empty;
                foreach (GTG_Adresse_TelekommunikationsMittel tmg in this.Telekommunikation)
                {
                    if (!string.IsNullOrWhiteSpace(tmg.Nummer))
                    {
                        if (tmg.Art == GTG_Adresse_TelekommunikationsMittel.eArt.Telefon)
                        {
                            str = str + "Tel     : " + tmg.Nummer + System.Environment.NewLine;
                        }
                        else if (tmg.Art == GTG_Adresse_TelekommunikationsMittel.eArt.Fax)
                        {
                            str = str + "Fax     : " + tmg.Nummer + System.Environment.NewLine;
                        }
                    }
                }

                foreach (GTG_Adresse_EmailAdresse ema in this.EmailAdresse)
                {
                    if (!string.IsNullOrWhiteSpace(ema.EMailAdresse))
                    {
                        str = str + "E-Mail   : " + ema.EMailAdresse + System.Environment.NewLine;
                    }
                }

                return str.Trim();
            }
        }

        /// <summary>
        /// Optional contact person: it adds the "z.Hd." header line, is appended to AlsText, takes
        /// the first list column for person addresses and serves as their grouping label.
        /// </summary>
        [DataMember]
        public string ZusätzlicherAnsprechPartner { get; set; }
        [DataMember]
        public string Notizen { get; set; }
        [DataMember]
        public string Funktion { get; set; }

        [DataMember]
        public bool IstGruppiert { get; set; } = false;

        [DataMember]
        public int AdressId { get; set; } = 0;

        /// <summary>
        /// Selects which sub-object the text members read; the sub-objects not chosen are still
        /// created and serialized but ignored when formatting.
        /// </summary>
        [DataMember]
        public eAdressArt AdressArt { get; set; } = GTG_Adresse.eAdressArt.einPersonenAdresse;

        [DataMember]
        public GTG_Adresse_JuristischePerson JuristischePerson { get; set; } = new GTG_Adresse.GTG_Adresse_JuristischePerson();

        [DataMember]
        public GTG_Adresse_natürlichePerson natürlichePerson1 { get; set; } = new GTG_Adresse_natürlichePerson();

        [DataMember]
        public GTG_Adresse_natürlichePerson natürlichePerson2 { get; set; } = new GTG_Adresse_natürlichePerson();

        [DataMember]
        public GTG_Adresse_Anschrift Anschrift { get; set; } = new GTG_Adresse_Anschrift();

        [DataMember]
        public List<GTG_Adresse_TelekommunikationsMittel> Telekommunikation { get; set; } = new System.Collections.Generic.List<GTG_Adresse_TelekommunikationsMittel>();

        [DataMember]
        public List<GTG_Adresse_EmailAdresse> EmailAdresse { get; set; } = new System.Collections.Generic.List<GTG_Adresse_EmailAdresse>();

        [DataMember]
        public List<GTG_Adresse_Homepage> Homepages { get; set; } = new System.Collections.Generic.List<GTG_Adresse_Homepage>();

        /// <summary>
        /// The query is the getAnrschriftAlsOneLine text appended as it is, trailing space
        /// included; with an empty address the query part stays empty.
        /// </summary>
        public void InGoogleZeigen()
        {
            string Adresse = "https://maps.google.com/maps?q=" + this.Anschrift.getAnrschriftAlsOneLine();
            System.Diagnostics.Process.Start(Adresse);
        }

        #region SubStructures

        /// <summary>
        /// A value outside these three matches no case: the header and AlsText then hold only the
        /// contact person, and both list columns return an empty string.
        /// </summary>
        public enum eAdressArt
        {
            einPersonenAdresse = 0,
            zweiPersonenAdresse = 1,
            juristischePerson = 2
        }

        [Serializable]
        [DataContract]
        public class GTG_Adresse_natürlichePerson
        {

            [DataMember]
            public string Anrede { get; set; } = "";
            [DataMember]
            public string Beruf { get; set; } = "";

            [DataMember]
            public string AkademischerTitel { get; set; } = "";
            [DataMember]
            public string Adelstitel { get; set; } = "";
            [DataMember]
            public string Namenszusatz { get; set; } = "";
            [DataMember]
            public string Nachname { get; set; } = "";
            [DataMember]
            public string Vorname { get; set; } = "";

            /// <summary>
            /// Surname form used by EinzeiligeSchreibweise: optionally the title reduced by
            /// AkadTitelWennDrOderProf, then Adelstitel and Namenszusatz, then Nachname.
            /// Namenszusatz is only read when Adelstitel is not null. Example: title "Prof. Dr.
            /// med.", Adelstitel "Freiherr", Namenszusatz "von", Nachname "Stein" give "Prof. Dr.
            /// Freiherr von Stein".
            /// </summary>
            private string getNachnameFürDruck(ref GTG_Adresse_natürlichePerson ap, bool mitAkadTitel)
            {
                string str = "";
                if (mitAkadTitel)
                {
                    if (ap.AkadTitelWennDrOderProf != null)
                    {
                        if (ap.AkadTitelWennDrOderProf.Length > 0)
                        {
                            str = str + ap.AkadTitelWennDrOderProf + " ";
                        }
                    }
                }

                if (ap.Adelstitel != null)
                {
                    if (ap.Adelstitel.Length > 0)
                    {
                        str = str + ap.Adelstitel + "_";
                    }

                    if (ap.Namenszusatz != null)
                    {
                        if (ap.Namenszusatz.Length > 0)
                        {
                            str = str + ap.Namenszusatz + "_";
                        }
                    }
                }

                str += ap.Nachname;
                return str.Replace("_", " ");
            }

            /// <summary>
            /// Surname form first, then ", Vorname" unless the first name is blank: "Dr. Meier,
            /// Hans", or "Dr. Meier" alone. Vorname must not be null, since Trim is called on it.
            /// </summary>
            public string EinzeiligeSchreibweise
            {
                get
                {
                    GTG_Adresse_natürlichePerson ap = this;
                    string erg = getNachnameFürDruck(ref ap, true);
                    if (Vorname.Trim() != string.Empty)
                    {
                        erg = erg + ", " + Vorname;
                    }

                    return erg;
                }
            }

            /// <summary>
            /// Natural reading order with the full, unreduced AkademischerTitel in front: "Dr. med.
            /// Hans von Meier". The title is not passed to getNachnameFürDruck here, so it appears
            /// only once.
            /// </summary>
            public string EinzeiligeSchreibweise2
            {
                get
                {
                    GTG_Adresse_natürlichePerson ap = this;
                    string erg = getNachnameFürDruck(ref ap, false);
                    if (Vorname.Trim() != string.Empty)
                    {
                        erg = Vorname + " " + erg;
                    }

                    if (!string.IsNullOrWhiteSpace(AkademischerTitel))
                    {
                        erg = AkademischerTitel + " " + erg;
                    }

                    return erg;
                }
            }

            /// <summary>
            /// Case-insensitive substring tests in a fixed order; "Prof. Dr." is tested before
            /// "Prof." because "Prof." also matches it. Examples: "prof. dr. rer. nat." gives
            /// "Prof. Dr.", "Dr.-Ing." gives "Dr.", "Dipl.-Ing." gives an empty string.
            /// AkademischerTitel must not be null.
            /// </summary>
            public string AkadTitelWennDrOderProf
            {
                get
                {
                    if ((this.AkademischerTitel.ToLower().IndexOf("Prof. Dr.".ToLower()) >= 0))
                    {
                        return "Prof. Dr.";
                    }
                    else if ((this.AkademischerTitel.ToLower().IndexOf("Prof.".ToLower()) >= 0))
                    {
                        return "Prof.";
                    }
                    else if ((this.AkademischerTitel.ToLower().IndexOf("Dr.".ToLower()) >= 0))
                    {
                        return "Dr.";
                    }
                    else
                        return string.Empty;
                }
            }
        }

        [Serializable]
        [DataContract]
        public class GTG_Adresse_JuristischePerson
        {

            [DataMember(Name = "Anrede", Order = 0)]
            public string Anrede { get; set; } = "";
            [DataMember]
            public string Bezeichnung1 { get; set; } = "";
            [DataMember]
            public string Bezeichnung2 { get; set; } = "";
            [DataMember]
            public string Bezeichnung3 { get; set; } = "";

            /// <summary>
            /// Grouping label: Bezeichnung3 if it is not blank; otherwise Bezeichnung2 when it
            /// starts with "Herr" or "Frau" (case-sensitive prefix); otherwise "[Stamm]". E.g.
            /// Bezeichnung2 "Einkauf" with an empty Bezeichnung3 gives "[Stamm]".
            /// </summary>
            public string GetBezeichnung3BeiGruppierung()
            {
                if (string.IsNullOrWhiteSpace(this.Bezeichnung3))
                {
                    if (this.Bezeichnung2.StartsWith("Herr") || this.Bezeichnung2.StartsWith("Frau"))
                    {
                        return this.Bezeichnung2;
                    }
                    else
                    {
                        return "[Stamm]";
                    }
                }
                else
                {
                    return this.Bezeichnung3;
                }
            }

            /// <summary>
            /// Returns the first of Bezeichnung2 and Bezeichnung3 that starts with "Herr" or
            /// "Frau", case-sensitive, or an empty string; Bezeichnung1 is never checked.
            /// </summary>
            public string GetNatürlichePerson()
            {
                if (this.Bezeichnung2.StartsWith("Herr") || this.Bezeichnung2.StartsWith("Frau"))
                    return this.Bezeichnung2;
                if (this.Bezeichnung3.StartsWith("Herr") || this.Bezeichnung3.StartsWith("Frau"))
                    return this.Bezeichnung3; else
                    return string.Empty;
            }
        }

        #endregion               // SubStructures

        /// <summary>
        /// Formats one person for the header. Beruf puts a break after the salutation and the
        /// profession on a line after the name; BerufNachAnrede puts the profession right after the
        /// salutation instead. Spaces inside titles become underscores and titles, Adelstitel and
        /// Namenszusatz are joined by underscores, so the parts stay glued until
        /// getAdressKopfAlsString replaces every underscore with a space. The result always ends
        /// with a line break.
        /// </summary>
        private string getAp(ref GTG_Adresse_natürlichePerson Ap, bool Beruf, bool BerufNachAnrede)
        {
            // A null Beruf is set to an empty string on the person object itself, so the change
            // outlasts this call. Anrede and Vorname are read without null checks.
            if (Ap.Beruf == null)
            {
                Ap.Beruf = "";
            }

            string str = string.Empty;
            if (Ap.Anrede.Length > 0)
            {
                str = Ap.Anrede;
                str += " ";
                if (Beruf)
                {
                    str += System.Environment.NewLine;
                }
            }

            if (BerufNachAnrede)
            {
                if ((Ap.Beruf != null) && Ap.Beruf.Length > 0)
                {
                    str = str + Ap.Beruf + " ";
                }
            }

            if (Ap.AkademischerTitel != null)
            {
                if (Ap.AkademischerTitel.Length > 0)
                {
                    str = str + Ap.AkademischerTitel.Replace(" ", "_") + "_";
                }
            }

            // An empty first name leaves "_ " in its place, which the caller's replacement turns
            // into two spaces.
            if (Ap.Vorname.Length > 0)
            {
                str = str + Ap.Vorname + " ";
            }
            else
            {
                str += "_ ";
            }

            if (Ap.Adelstitel != null)
            {
                if (Ap.Adelstitel.Length > 0)
                {
                    str = str + Ap.Adelstitel.Replace(" ", "_") + "_";
                }
            }

            if (Ap.Namenszusatz != null)
            {
                if (Ap.Namenszusatz.Length > 0)
                {
                    str = str + Ap.Namenszusatz.Replace(" ", "_") + "_";
                }
            }

            str = str + Ap.Nachname + System.Environment.NewLine;
            if (Beruf && Ap.Beruf != null && !string.IsNullOrWhiteSpace(Ap.Beruf))
            {
                str = str + Ap.Beruf + System.Environment.NewLine;
            }

            return str;
        }

        /// <summary>
        /// Rewrites a leading "Herr " in any case to "Herrn ": "Herr Beispiel" and "HERR Beispiel"
        /// both become "Herrn Beispiel", while "Herrn Beispiel" and "Herrmann AG" stay unchanged
        /// because their fifth character is not a space.
        /// </summary>
        private string Herr_Zu_Herrn(string str)
        {
            if ((str.ToLower().StartsWith("herr ")) & !str.ToLower().StartsWith("herrn "))
            {
                str = "Herrn " + str.Remove(0, 5);
            }

            return str;
        }

        public override System.String ToString()
        {
            return this.AlsText;
        }

        /// <summary>
        /// First list column. For person addresses a set contact person wins, shown with
        /// underscores as spaces, else the one-line names, joined by "; " for two persons. For
        /// organizations a natural person found in Bezeichnung2 or Bezeichnung3 wins, else
        /// Bezeichnung1 plus " - " and each further Bezeichnung without "Herr" or "Frau".
        /// </summary>
        public string GTG_Listen_Bezeichnung1()
        {
            switch (this.AdressArt)
            {
                case eAdressArt.zweiPersonenAdresse:
                    {
                        if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
                        {
                            return this.ZusätzlicherAnsprechPartner.Replace("_", " ");
                        }
                        else
                        {
                            return this.natürlichePerson1.EinzeiligeSchreibweise + "; " + this.natürlichePerson2.EinzeiligeSchreibweise;
                        }
                    }

                case eAdressArt.einPersonenAdresse:
                    {
                        if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
                        {
                            return this.ZusätzlicherAnsprechPartner.Replace("_", " ");
                        }
                        else
                        {
                            return this.natürlichePerson1.EinzeiligeSchreibweise;
                        }
                    }

                case eAdressArt.juristischePerson:
                    {
                        string np = this.JuristischePerson.GetNatürlichePerson();
                        if (!string.IsNullOrWhiteSpace(np))
                        {
                            return np;
                        }
                        else
                        {
                            // Here no Bezeichnung starts with Herr or Frau, but Contains still
                            // drops one that mentions either word anywhere, e.g. "Abteilung Frau
                            // Muster".
                            string erg = this.JuristischePerson.Bezeichnung1;
                            if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung2))
                            {
                                if (!this.JuristischePerson.Bezeichnung2.Contains("Herr") && !this.JuristischePerson.Bezeichnung2.Contains("Frau"))
                                    erg = erg + " - " + this.JuristischePerson.Bezeichnung2;
                            }

                            if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung3))
                            {
                                if (!this.JuristischePerson.Bezeichnung3.Contains("Herr") && !this.JuristischePerson.Bezeichnung3.Contains("Frau"))
                                    erg = erg + " - " + this.JuristischePerson.Bezeichnung3;
                            }

                            return erg;
                        }
                    }

                default:
                    {
                        return string.Empty;
                    }
            }
        }

        /// <summary>
        /// Second list column, filled only with what the first column displaced: person names when
        /// the contact person took the first column, the organization text when a natural person
        /// did. Example: Bezeichnung1 "Muster GmbH", Bezeichnung2 "Einkauf", Bezeichnung3 "Frau
        /// Muster" give "Frau Muster" in column one and "Muster GmbH - Einkauf" here. Otherwise it
        /// is empty.
        /// </summary>
        public string GTG_Listen_Bezeichnung2()
        {
            switch (this.AdressArt)
            {
                case eAdressArt.einPersonenAdresse:
                    {
                        if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
                        {
                            return this.natürlichePerson1.EinzeiligeSchreibweise.Replace("_", " ");
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }

                case eAdressArt.zweiPersonenAdresse:
                    {
                        if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
                        {
                            return this.natürlichePerson1.EinzeiligeSchreibweise.Replace("_", " ") + "; " + this.natürlichePerson2.EinzeiligeSchreibweise.Replace("_", " ");
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }

                case eAdressArt.juristischePerson:
                    {
                        string np = this.JuristischePerson.GetNatürlichePerson();
                        if (!string.IsNullOrWhiteSpace(np))
                        {
                            string erg = JuristischePerson.Bezeichnung1;
                            if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung2))
                            {
                                if (!this.JuristischePerson.Bezeichnung2.Contains("Herr") && !this.JuristischePerson.Bezeichnung2.Contains("Frau"))
                                    erg = erg + " - " + this.JuristischePerson.Bezeichnung2;
                            }

                            if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung3))
                            {
                                if (!this.JuristischePerson.Bezeichnung3.Contains("Herr") && !this.JuristischePerson.Bezeichnung3.Contains("Frau"))
                                    erg = erg + " - " + this.JuristischePerson.Bezeichnung3;
                            }

                            return erg;
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }

                default:
                    {
                        return string.Empty;
                    }
            }
        }

        /// <summary>
        /// One line joined with ", ": names for persons, Bezeichnung1 to 3 for organizations with
        /// blank ones left out, then the contact person. Bezeichnung2 and Bezeichnung3 must not be
        /// null because Trim is called on them.
        /// </summary>
        public string AlsText
        {
            get
            {
                string str = string.Empty;
                switch (this.AdressArt)
                {
                    case eAdressArt.zweiPersonenAdresse:
                        {
                            str = this.natürlichePerson1.EinzeiligeSchreibweise + "; " + this.natürlichePerson2.EinzeiligeSchreibweise;
                            break;
                        }

                    case eAdressArt.einPersonenAdresse:
                        {
                            str = this.natürlichePerson1.EinzeiligeSchreibweise;
                            break;
                        }

                    case eAdressArt.juristischePerson:
                        {
                            str = this.JuristischePerson.Bezeichnung1;
                            if ((this.JuristischePerson.Bezeichnung2.Trim() ?? "") != (string.Empty ?? ""))
                            {
                                str = str + ", " + this.JuristischePerson.Bezeichnung2;
                            }

                            if ((this.JuristischePerson.Bezeichnung3.Trim() ?? "") != (string.Empty ?? ""))
                            {
                                str = str + ", " + this.JuristischePerson.Bezeichnung3;
                            }

                            break;
                        }
                }

                if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
                {
                    str = str + ", " + this.ZusätzlicherAnsprechPartner;
                }

                return str;
            }
        }

        /// <summary>
        /// Organizations delegate to GTG_Adresse_JuristischePerson.GetBezeichnung3BeiGruppierung;
        /// person addresses use the contact person, or "[Stamm]" when none is set.
        /// </summary>
        public string GetBezeichnung3BeiGruppierung()
        {
            if (this.AdressArt == eAdressArt.juristischePerson)
            {
                return this.JuristischePerson.GetBezeichnung3BeiGruppierung();
            }
            else
            {
                if (string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
                {
                    return "[Stamm]";
                }
                else
                {
                    return this.ZusätzlicherAnsprechPartner;
                }
            }
        }

        /// <summary>
        /// Optional reduced title and first name, always followed by a space: "Dr. Hans " or, with
        /// no title and an empty Vorname, a lone space. Underscores are not replaced here.
        /// </summary>
        public string getVornameFürDruck(ref GTG_Adresse_natürlichePerson ap, bool mitAkadTitel)
        {
            string str = string.Empty;
            if (mitAkadTitel)
            {
                if (ap.AkadTitelWennDrOderProf != null)
                {
                    if (ap.AkadTitelWennDrOderProf.Length > 0)
                    {
                        str = str + ap.AkadTitelWennDrOderProf + " ";
                    }
                }
            }

            str = str + ap.Vorname + " ";
            return str;
        }
    }

    [Serializable]
    [DataContract]
    public class GTG_Adresse_Homepage
    {
        [DataMember]
        public string Adresse { get; set; } = "";
        [DataMember]
        public string Beschreibung { get; set; } = "";

        public GTG_Adresse_Homepage()
        {
        }

        public GTG_Adresse_Homepage(string Adresse)
        {
            this.Adresse = Adresse;
        }

        public GTG_Adresse_Homepage(string Adresse, string Beschreibung)
        {
            this.Adresse = Adresse;
            this.Beschreibung = Beschreibung;
        }

        public void Aufrufen()
        {
            string Inhalt = this.Adresse;
            if (!Inhalt.StartsWith("http://") && !Inhalt.StartsWith("https://"))
                Inhalt = "http://" + Inhalt;
            System.Diagnostics.Process.Start(Inhalt);
        }
    }

    [Serializable]
    [DataContract]
    public class GTG_Adresse_EmailAdresse
    {
        [DataMember]
        public string EMailAdresse { get; set; } = "";
        [DataMember]
        public string Beschreibung { get; set; } = "";

        public GTG_Adresse_EmailAdresse()
        {
        }

        /// <summary>
        /// Gives "Beschreibung: address", or just the address when the description is blank.
        /// </summary>
        public string GetEinzeiligeSchreibweise()
        {
            string str = string.Empty;
            if (!string.IsNullOrWhiteSpace(this.Beschreibung))
            {
                str = this.Beschreibung + ": ";
            }

            str += this.EMailAdresse;
            return str;
        }

        public GTG_Adresse_EmailAdresse(string EmailAdresse, string Beschreibung)
        {
            this.EMailAdresse = EmailAdresse;
            this.Beschreibung = Beschreibung;
        }

        /// <summary>
        /// Starts nothing for an empty address.
        /// </summary>
        public void Mailto()
        {
            if (this.EMailAdresse.Length > 0)
            {
                System.Diagnostics.Process.Start("mailto://" + this.EMailAdresse);
            }
        }
    }

    [Serializable]
    [DataContract]
    public class GTG_Adresse_TelekommunikationsMittel
    {

        public enum eArt
        {
            Telefon = 0,
            Mobil = 1,
            Fax = 2
        }

        [DataMember]
        public eArt Art { get; set; } = GTG_Adresse_TelekommunikationsMittel.eArt.Telefon;

        public GTG_Adresse_TelekommunikationsMittel()
        {

        }

        /// <summary>
        /// Null, empty or whitespace-only Nummer and Beschreibung are stored as empty strings, so
        /// instances made here never hold null in them.
        /// </summary>
        public GTG_Adresse_TelekommunikationsMittel(eArt Art, string Nummer, string Beschreibung)
        {
            this.Art = Art;
            if (!string.IsNullOrWhiteSpace(Nummer))
            {
                this.Nummer = Nummer;
            }
            else
            {
                this.Nummer = "";
            }

            if (!string.IsNullOrWhiteSpace(Beschreibung))
            {
                this.Beschreibung = Beschreibung;
            }
            else
            {
                this.Beschreibung = "";
            }
            return;
        }

        /// <summary>
        /// No initializer: after the parameterless constructor Nummer and Beschreibung stay null
        /// until set.
        /// </summary>
        [DataMember]
        public string Nummer { get; set; }
        [DataMember]
        public string Beschreibung { get; set; }

        /// <summary>
        /// Same "Beschreibung: value" pattern as the e-mail entry; a null Nummer appends nothing.
        /// </summary>
        public string GetEinzeiligeSchreibweise()
        {
            string str = string.Empty;
            if (!string.IsNullOrWhiteSpace(this.Beschreibung))
            {
                str = this.Beschreibung + ": ";
            }

            str += this.Nummer;
            return str;
        }

        private object getAmtNurNummer()
        {
            object normal_Telefonnummer = IXRITRA.Funktionen.Funktionen.ZiffernFilter(this.Nummer.Trim(), false).Trim();
            if (((string)normal_Telefonnummer).Length > 0)
            {
                return normal_Telefonnummer;
            }
            else
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Prefix test for mobile numbers: "01" in national form, or "1" right after country code
        /// 49 written as 0049, +49, +49- or 0049-. E.g. "0171 123" and "+49-171 123" match, "030
        /// 123" does not. Nummer must not be null.
        /// </summary>
        public bool istHandyNummer()
        {
            if ((this.Nummer.StartsWith("01") | this.Nummer.StartsWith("00491") | this.Nummer.StartsWith("+491") | this.Nummer.StartsWith("+49-1") | this.Nummer.StartsWith("0049-1")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Anrufen()
        {
        }
    }

    [Serializable]
    [DataContract]
    public class GTG_Adresse_Anschrift
    {

        /// <summary>
        /// Two lines, "Straße Hausnummer+Zusatz" and "PLZ Ort", with Hausnummer and
        /// HausnummerZusatz joined without a space: "Hauptstr. 12a" and "10115 Berlin". A Land line
        /// follows unless Land starts with ".", "Deutschland" or "DEU"; an empty Land passes these
        /// tests and adds only a trailing line break. The other fields must be non-null.
        /// </summary>
        public string GetFormatierteAnschrift()
        {
            string str = this.Straße.Trim() + " " + this.Hausnummer + this.HausnummerZusatz.Trim() + System.Environment.NewLine + this.PLZ.Trim() + " " + this.Ort.Trim();
            if (this.Land != null)
            {
                if (this.Land != null)
                {
                    if (!this.Land.StartsWith(".") && !this.Land.StartsWith("Deutschland") && !this.Land.StartsWith("DEU"))
                    {
                        str = str + System.Environment.NewLine + Land;
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// Same fields on one line with ", " between street and town, and without Land: "Hauptstr.
        /// 12a, 10115 Berlin".
        /// </summary>
        public string GetFormatierteAnschrift2()
        {
            string str = this.Straße.Trim() + " " + this.Hausnummer + this.HausnummerZusatz.Trim() + ", " + this.PLZ.Trim() + " " + this.Ort.Trim();
            return str;
        }

        /// <summary>
        /// Each non-blank part is followed by a space, so the result keeps a trailing space and the
        /// house number suffix stands apart: "Hauptstr. 12 a 10115 Berlin ". Blank or null parts
        /// are skipped and Land is never included.
        /// </summary>
        public string getAnrschriftAlsOneLine()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(this.Straße))
            {
                sb.Append(this.Straße + " ");
            }

            if (!string.IsNullOrWhiteSpace(this.Hausnummer))
            {
                sb.Append(this.Hausnummer + " ");
            }

            if (!string.IsNullOrWhiteSpace(this.HausnummerZusatz))
            {
                sb.Append(this.HausnummerZusatz + " ");
            }

            if (!string.IsNullOrWhiteSpace(this.PLZ))
            {
                sb.Append(this.PLZ + " ");
            }

            if (!string.IsNullOrWhiteSpace(this.Ort))
            {
                sb.Append(this.Ort + " ");
            }

            return sb.ToString();
        }

        [DataMember]
        public string Straße { get; set; } = "";
        [DataMember]
        public string Hausnummer { get; set; } = "";
        [DataMember]
        public string HausnummerZusatz { get; set; } = "";
        [DataMember]
        public string Land { get; set; } = "";
        [DataMember]
        public string PLZ { get; set; } = "";
        [DataMember]
        public string Ort { get; set; } = "";
    }
}
