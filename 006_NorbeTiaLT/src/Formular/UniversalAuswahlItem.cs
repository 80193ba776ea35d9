using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Funktionen.MVVM;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace NorbeTiaLT.Formular
{
    /// <summary>
    /// Grundlegende Struktur für <see cref="FormularUniversalAuswahl"/>
    /// </summary>
    public class UniversalAuswahlItem : gsBindableBase
    {
        /// <summary>
        /// Run when the item is picked; FormularUniversalAuswahl passes EventArgs as the parameter
        /// for list items and null for options.
        /// </summary>
        public ICommand Command { get; set; }

        private ImageSource _IconImageSource = Icons.Label.Hell;

        /// <summary>
        /// Symbol, das links vor der <see cref="Bezeichnung"/> angezeigt wird.
        /// </summary>
        public ImageSource IconImageSource { get => _IconImageSource;  set => SetProperty(ref _IconImageSource, value); }

        /// <summary>
        /// Bezeichnung des Item.
        /// </summary>
        public string Bezeichnung
        {
            get
            {
                return _Bezeichnung;
            }
            set
            {
                SetProperty(ref _Bezeichnung, value);
            }
        }

        /// <summary>
        /// Zugrundeliegender Wert des Item.
        /// </summary>
        public object Value { get; }

        private string _Bezeichnung = "";

        /// <summary>
        /// <see langword="true"/> = Item kann sortiert werden - dazu notwendige Editierkommandos müssen gesetzt sein
        /// </summary>
        public bool Sortierbar
        {
            get
            {
                return _Sortierbar;
            }
            set
            {
                SetProperty(ref _Sortierbar, value);
            }
        }
        private bool _Sortierbar = false;

        /// <summary>
        /// Position des Items innerhalb der Liste <br/>
        /// Standardwert = -1 = Nicht in der Sortierung aktiv
        /// </summary>
        public int Position
        {
            get
            {
                return _Position;
            }
            set
            {
                SetProperty(ref _Position, value);
            }
        }
        private int _Position = -1;

        /// <summary>
        /// <see cref="Action"/> für "Bearbeiten" im optionalen Kontextmenü oder Swipe
        /// </summary>
        public Action BearbeitenCommand { get; set; } = null;

        /// <summary>
        /// <see cref="Action"/> für "Löschen" im optionalen Kontextmenü oder Swipe
        /// </summary>
        public Action LöschenCommand { get; set; } = null;

        /// <summary>
        /// <see cref="Action"/> für "Duplizieren" im optionalen Kontextmenü oder Swipe
        /// </summary>
        public Action DuplizierenCommand { get; set; } = null;

        /// <summary>
        /// <see langword="true"/> = eine neue Gruppe wird begonnen <br/>
        /// Standardwert = false
        /// </summary>
        public bool StartGroup { get; set; } = false;

        /// <summary>
        /// Uses ToString of the value as the text; a null value throws here.
        /// </summary>
        public UniversalAuswahlItem(object value)
        {
            Bezeichnung = value.ToString();
            Value = value;
        }

        /// <summary>
        /// For bindable values the text follows later changes: the value is watched and its
        /// PropertyChanged keeps the item up to date.
        /// </summary>
        public UniversalAuswahlItem(gsBindableBase value)
        {
            Bezeichnung = value.ToString();
            Value = value;
            value.PropertyChanged += Value_PropertyChanged;
        }

        private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change reported as Bezeichnung updates the text, which is read again from
            // Value.ToString.
            if (e.PropertyName == nameof(Bezeichnung))
            {
                Bezeichnung = Value.ToString();
            }
        }

        public UniversalAuswahlItem(string Bezeichnung, object value)
        {
            this.Bezeichnung = Bezeichnung;
            this.Value = value;
        }

        public override string ToString()
        {
            if (Bezeichnung == null)
                return "";
            else
                return Bezeichnung;
        }

        /// <summary>
        /// True when at least one of edit, delete or duplicate is set.
        /// </summary>
        public bool HatCommands
        {
            get
            {
                if (BearbeitenCommand == null && LöschenCommand == null && DuplizierenCommand == null)
                    return false;
                else return true;
            }
        }
    }

    /// <summary>
    /// Extra action on the pick list; AlsButton puts it in the button row, otherwise it goes to the
    /// toolbar at Order.
    /// </summary>
    public class UniversalOptionItem : UniversalAuswahlItem
    {
        public bool AlsButton { get; set; } = false;

        public UniversalOptionItem(string Bezeichnung) : base(Bezeichnung)
        {
            // Options have no icon unless one is set, unlike list items, which default to the
            // label icon.
            IconImageSource = null;
        }

        public ToolbarItemOrder Order { get; set; }
    }

    /// <summary>
    /// Named group of items; changing Bezeichnung raises no change notification.
    /// </summary>
    public class UniversalSektion : ObservableCollection<UniversalAuswahlItem>
    {
        private string _Bezeichnung;
        public string Bezeichnung
        {
            get
            {
                return _Bezeichnung;
            }
            set
            {
                _Bezeichnung = value;
            }
        }

        public UniversalSektion() : base()
        { }
    }
}
