using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.HilfsKlassen;
using System.Collections.Generic;

namespace NorbeTiaLT.Klassen.PointEditorManager
{
    /// <summary>
    /// Hält die noch nicht gespeicherten Änderungen je Berechnungsschritt (nach ID), damit jedes
    /// Punkt-Popup desselben Schrittes dieselben Änderungen sieht.
    /// </summary>
    public class PointEditorManager
    {
        public static PointEditorManager Instanz { get; } = new PointEditorManager();

        private readonly Dictionary<int, PointEditor> _punkte = new Dictionary<int, PointEditor>();

        public PointEditor GetPoint(int id)
        {
            if (!_punkte.TryGetValue(id, out var p))
            {
                p = new PointEditor();
                _punkte.Add(id, p);
            }
            return p;
        }

        public void RemovePoint(int id)
        {
            _punkte.Remove(id);
        }
    }

    /// <summary>
    /// Ausstehende Änderungen an einem Punkt: jedes Feld merkt sich den gespeicherten Wert und ob er geändert wurde.
    /// </summary>
    public class PointEditor
    {
        public PointEditorFeld<Punktnummer> P1 { get; } = new PointEditorFeld<Punktnummer>();
        public PointEditorFeld<string> SY { get; } = new PointEditorFeld<string>();
        public PointEditorFeld<string> Bemerkung { get; } = new PointEditorFeld<string>();
        public PointEditorFeld<decimal> Antennenhöhe { get; } = new PointEditorFeld<decimal>();

        public bool Dirty => P1.Dirty || SY.Dirty || Bemerkung.Dirty || Antennenhöhe.Dirty;

        /// <summary>
        /// Übernimmt die gespeicherten Werte als Ausgangsstand (nicht geändert).
        /// </summary>
        public void Set(BerechnungsschrittWerte Werte)
        {
            P1.Setzen(new Punktnummer(Werte.P1, Werte.OA));
            SY.Setzen(Werte.SY);
            Bemerkung.Setzen(Werte.BEM);
            Antennenhöhe.Setzen(Werte.GNSS_AH.GetValueOrDefault());
        }
    }

    public class PointEditorFeld<T>
    {
        private T _original;
        private T _value;

        public bool Dirty { get; private set; }

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                Dirty = true;
            }
        }

        internal void Setzen(T v)
        {
            _original = v;
            _value = v;
            Dirty = false;
        }

        /// <summary>
        /// Verwirft die Änderung.
        /// </summary>
        public void Clear()
        {
            _value = _original;
            Dirty = false;
        }

        public static implicit operator bool(PointEditorFeld<T> f) => f.Dirty;

        public static implicit operator T(PointEditorFeld<T> f) => f.Value;

        public static bool operator ==(PointEditorFeld<T> f, T v) => EqualityComparer<T>.Default.Equals(f.Value, v);

        public static bool operator !=(PointEditorFeld<T> f, T v) => !(f == v);

        public override bool Equals(object obj) => obj is PointEditorFeld<T> f && ReferenceEquals(this, f);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => Value?.ToString();
    }
}
