/*
 * Selects, with one boolean per part, which parts of a settings set are copied from a source to a
 * target; only Bemerkungen and Symbolcodes start as true. AllTrue switches every option on through
 * reflection. One Merge copies same-named properties between two general GNSS settings objects
 * when AllgemeineGPSEinstellungen is set. The other Merge first empties each selected target
 * collection and then upserts every source item into it.
 */
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using System.Reflection;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen.Models
{
    public class ParameterVerschmelzenOptionen
    {
        [EingabehilfeEditor(1, "APN und Antennenprofile", typeof(bool))]
        public bool APN_und_Antennenprofile { get; set; }

        /// <summary>
        /// All properties here are bool, so setting each public property of the runtime type to
        /// true switches every option on, including the two that already default to true.
        /// </summary>
        public void AllTrue()
        {
            //Alle Felder auf true setzen
            foreach (PropertyInfo info in GetType().GetProperties())
            {
                info.SetValue(this, true);
            }
        }

        public void Merge(GNSS_AllgemeineEinstellungen Quelle, GNSS_AllgemeineEinstellungen Ziel)
        {
            // Properties are paired by name alone across the runtime types of both objects, and
            // each value is assigned as is, so reference values end up shared between Quelle and
            // Ziel; a same-named property on Ziel must be writable and accept the source value's
            // type.
            if (AllgemeineGPSEinstellungen)
            {
                var a1 = Quelle.GetType().GetProperties();
                var a2 = Ziel.GetType().GetProperties();

                foreach (PropertyInfo i1 in a1)
                {
                    foreach (PropertyInfo i2 in a2)
                    {
                        if (i1.Name == i2.Name)
                        {
                            i2.SetValue(Ziel, i1.GetValue(Quelle));
                        }
                    }
                }
            }
        }

        public bool AllgemeineGPSEinstellungen { get; set; }

        public bool ABM { get; set; }

        [EingabehilfeEditor(1, "Bemerkungen", typeof(bool))]
        public bool Bemerkungen { get; set; } = true;

        public bool DES { get; set; }

        public bool GST { get; set; }

        public bool HST { get; set; }

        public bool KST { get; set; }

        public bool LST { get; set; }

        public bool Messtapel { get; set; }

        public bool RH { get; set; }

        [EingabehilfeEditor(1, "Symbolcodes", typeof(bool))]
        public bool Symbolcodes { get; set; } = true;

        public void Merge(Eingabehilfen Quelle, Eingabehilfen Ziel)
        {
            // Each selected collection is cleared before the source items are upserted, so the
            // target ends with the source's contents and loses entries the source lacks;
            // unselected collections are left untouched.
            if (ABM)
            {
                Ziel.ABM.DeleteAll();
                foreach (var item in Quelle.ABM.FindAll())
                    Ziel.ABM.Upsert(item);
            }

            if (DES)
            {
                Ziel.DES.DeleteAll();
                foreach (var item in Quelle.DES.FindAll())
                    Ziel.DES.Upsert(item);
            }

            if (GST)
            {
                Ziel.GST.DeleteAll();
                foreach (var item in Quelle.GST.FindAll())
                    Ziel.GST.Upsert(item);
            }

            if (HST)
            {
                Ziel.HST.DeleteAll();
                foreach (var item in Quelle.HST.FindAll())
                    Ziel.HST.Upsert(item);
            }

            if (KST)
            {
                Ziel.KST.DeleteAll();
                foreach (var item in Quelle.KST.FindAll())
                    Ziel.KST.Upsert(item);
            }

            if (LST)
            {
                Ziel.LST.DeleteAll();
                foreach (var item in Quelle.LST.FindAll())
                    Ziel.LST.Upsert(item);
            }

            if (Messtapel)
            {
                Ziel.Messtapel.DeleteAll();
                foreach (var item in Quelle.Messtapel.FindAll())
                    Ziel.Messtapel.Upsert(item);
            }

            if (RH)
            {
                Ziel.RH.DeleteAll();
                foreach (var item in Quelle.RH.FindAll())
                    Ziel.RH.Upsert(item);
            }

            // The Symbolcodes option drives the SY collection.
            if (Symbolcodes)
            {
                Ziel.SY.DeleteAll();
                foreach (var item in Quelle.SY.FindAll())
                    Ziel.SY.Upsert(item);
            }

            if (Bemerkungen)
            {
                Ziel.Bemerkung.DeleteAll();
                foreach (var item in Quelle.Bemerkung.FindAll())
                    Ziel.Bemerkung.Upsert(item);
            }
        }
    }
}
