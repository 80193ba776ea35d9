/*
 * Data contract that carries an order back together with its free parameters. Both are stored as
 * byte arrays produced by their AsByte methods, next to an origin marker that defaults to
 * GtgAndroid.
 */
using JallaTia.Data.Datenhaltung.GTG_Auftrag;
using JallaTia.Data.Datenhaltung.GTG_Freieparameter;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenrücktransport {
    [DataContract]
    public class GTG_Datenrücktransport_Auftrag {

        [DataMember]
        public eDatenrücktransportHerkuft Herkunft { get; set; } = eDatenrücktransportHerkuft.GtgAndroid;


        //für den Deserialisieren 
        public GTG_Datenrücktransport_Auftrag() { }

        /// <summary>
        /// Both arguments must be non-null, because AsByte is called on each of them.
        /// </summary>
        public GTG_Datenrücktransport_Auftrag(GTG_Freieparameter Parameter, GTG_Auftrag Auftrag) {
            this.Parameter = Parameter.AsByte();
            this.Auftrag = Auftrag.AsByte();
        }

        [DataMember]
        public byte[] Auftrag { get; set; }

        [DataMember]
        public byte[] Parameter { get; set; }

    }
}
