/*
 * Holds a named point as three doubles and a name, and can copy itself into a fresh instance.
 */
using System;

namespace JallaTia.Data
{
    public class PELNOMEX_Koordinate
    {
        private double _Y;
        private double _X;
        private double _Z;

        public double Y
        {
            get => _Y;
            set => _Y = value;
        }
        public double X
        {
            get => _X;
            set => _X = value;
        }
        public double Z
        {
            get => _Z;
            set => _Z = value;
        }
        public string Name
        {
            get => _Name;
            set => _Name = value;
        }
        /// <summary>
        /// Copies every field into a new object, so later edits to the copy leave this one
        /// unchanged.
        /// </summary>
        public PELNOMEX_Koordinate Clone()
        {
            return new PELNOMEX_Koordinate()
            {
                X = _X,
                Y = _Y,
                Z = _Z,
                Name = _Name
            };
        }
        /// <summary>
        /// Defaults to empty rather than null, so unnamed points and their clones return an empty
        /// Name.
        /// </summary>
        private string _Name = String.Empty;
    }
}
