/*
 * BaseClassNotify gives the bound classes two helpers: SetProperty, which raises PropertyChanged
 * only when the value really changes, and NotifyPropertyChanged, which raises it every time.
 * ShrinkModel holds the item list, the selection, the pixel limit (default 1200) and the preview
 * switch. It watches its collection so that each added ItemRow's PropertyChanged is handled. When
 * Width or Height is set above the limit, it marks that row oversized.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Softone;
using System.Collections.Specialized;

namespace RpImageShrink
{
    public class BaseClassNotify : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        internal void SetProperty<T>(ref T field, T value, string name)
        {
            // Comparison uses the default equality for T. Setting the same value raises no event.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                // The delegate is copied to a local first, so an unsubscribe between the null
                // check and the call cannot make it null.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }


            }
        }

        internal void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


    }

    public class ShrinkModel : BaseClassNotify
    {

        private ObservableCollection<ItemRow> items;
        private ItemRow selectedItem;
        private ItemRow selectedShrinked;

        private int maxPixels = 1200;
        private bool showPreviews = false;

        public ObservableCollection<ItemRow> Items { get => items; set => SetProperty(ref items, value, "Items"); }
        public ItemRow SelectedItem { get => selectedItem; set => SetProperty(ref selectedItem, value, "SelectedItem"); }
        public ItemRow SelectedShrinked { get => selectedShrinked; set => SetProperty(ref selectedShrinked, value, "SelectedShrinked"); }
        public int MaxPixels { get => maxPixels; set => SetProperty(ref maxPixels, value, "MaxPixels"); }
        public bool ShowPreviews { get => showPreviews; set => SetProperty(ref showPreviews, value, "ShowPreviews"); }

        /// <summary>
        /// Items is assigned before the handler is attached, and every later Add goes through
        /// Items_CollectionChanged. The two ItemRow placeholders keep the selections from starting
        /// as null.
        /// </summary>
        public ShrinkModel() 
        {
            Items = new ObservableCollection<ItemRow>();
            SelectedItem = new ItemRow(this.MaxPixels);
            SelectedShrinked = new ItemRow(this.MaxPixels);
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Handlers are detached from removed rows and attached to added rows. This keeps each row
        /// in the list hooked to Item_PropertyChanged exactly once.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null)
            {
                if (e.OldItems != null)
                {
                    foreach (ItemRow item in e.OldItems)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (ItemRow item in e.NewItems)
                    {
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// This handler only ever sets Isoversized to true, never back to false.
        /// ItemRow.CheckOversized recomputes the flag from both sides before any shrink.
        /// </summary>
        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName== "Width")
            {
                if(((ItemRow)sender).Width > this.MaxPixels)
                {
                    ((ItemRow)sender).Isoversized = true;
                }
            }
            else if (e.PropertyName == "Height")
            {
                if (((ItemRow)sender).Height > this.MaxPixels)
                {
                    ((ItemRow)sender).Isoversized = true;
                }
            }
        }
    }
}
