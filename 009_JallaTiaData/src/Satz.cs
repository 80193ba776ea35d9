/*
 * Plain value holder of four doubles with no behavior.
 */
namespace JallaTia.Data
{
    internal struct Satz
    {
        public double Wert1;
        public double Wert2;
        public double Wert3;
        public double Wert4;
    }
}
