/*
 * Lets the user pick a source and a target pick list from two caller-filled collections and hands
 * the pair back through CloseCallback. The caller supplies FromPickLists, ToPickLists and the
 * callback. Save passes the two selections. Close passes two nulls, so the callback must treat a
 * null pair as a cancel.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace NORVOTRO.ViewModel.PickList
{
    internal class PickListMergeViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Receives (from, to) on save and (null, null) on close; with no callback set, neither
        /// command reports anything to the caller.
        /// </summary>
        public Action<PickListRecord, PickListRecord> CloseCallback { get; set; }
        
        public ObservableCollection<PickListRecord> FromPickLists { get; set; }
        
        public ObservableCollection<PickListRecord> ToPickLists { get; set; }
        
        private PickListRecord _fromPickList;
        
        public PickListRecord FromPickList
        {
            get
            {
                return this._fromPickList;
            }
            set
            {
                this._fromPickList = value;
                this.NotifyPropertyChanged("FromPickList");
            }
        }
        
        private PickListRecord _toPickList;
        
        public PickListRecord ToPickList
        {
            get
            {
                return this._toPickList;
            }
            set
            {
                this._toPickList = value;
                this.NotifyPropertyChanged("ToPickList");
            }
        }
        
        /// <summary>
        /// Becomes true only in CloseCommand; SaveCommand leaves it unchanged.
        /// </summary>
        public bool IsClosing { get; private set; }
        
        public ICommand CloseCommand
        {
            get
            {
                return this.GetCommand("CloseCommand", delegate (object _)
                {
                    IsClosing = true;
                    if (CloseCallback != null)
                    {
                        CloseCallback(null, null);
                    }
                }, delegate (object _)
                {
                    return true;
                });
            }
        }
        
        public ICommand SaveCommand
        {
            get
            {
                return this.GetCommand("SaveCommand", delegate (object _)
                {
                    if (CloseCallback != null)
                    {
                        CloseCallback(FromPickList, ToPickList);
                    }
                }, delegate (object _)
                {
                    // Save is enabled only when both sides are chosen and are different instances.
                    // Picking the same record on both sides disables it, while two distinct
                    // records with equal contents still pass, since ReferenceEquals ignores any
                    // Equals override.
                    return FromPickList != null && ToPickList != null && !ReferenceEquals(FromPickList, ToPickList);
                });
            }
        }
    }
}
