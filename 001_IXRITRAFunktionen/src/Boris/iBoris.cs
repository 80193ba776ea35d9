/*
 * Common contract for land-value and property-value sources. kannBRW and kannIRW tell callers
 * which Get methods an implementation supports. eArtDesAbrufes lists the ways a lookup can be
 * addressed: address, coordinates or parcel identifier.
 */
using IXRITRA.Funktionen.Boris.IRW;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.Boris
{
    public interface iBoris
    {
        bool kannBRW { get; }
        bool kannIRW { get; }
        bool WertermittlungsModus { get; set; }

        //Bodenrichtwerte
        Task<List<BRWErgebnis>> GetBodenRichtwerte();
        Task<List<BRWErgebnis>> GetBodenRichtwerte(int Jahr);

        //Immobilienrichtwerte
        Task<List<Properties>> GetImmobilienrichtwerte(int Jahr);

        //Feststellen ob für das Bundesland Immobilienrichtwerte vorhanden sind
        Task<ExistAntwort> ExistBRW();
        Task<ExistAntwort> ExistIRW();
    }

    public enum eArtDesAbrufes
    {
        Adresse,
        Koordinaten,
        Flurstueckskennzeichen
    }
}
