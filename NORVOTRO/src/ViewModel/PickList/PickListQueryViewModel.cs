/*
 * Holds the criteria of a pick list query in one PickListQueryRecord and returns that record
 * through CloseCallback. The location, clinic stop, provider, provider class, date, hit-limit and
 * pick-list properties are thin wrappers that read and write the record's fields and raise change
 * notifications, so the record always matches what the bindings show. Four lookup commands open a
 * paged selection through GetInputViewEventHandlers and write a choice back only when the lookup
 * reports success. Save hands the live record, not a copy, to the callback, and Close sends null.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace NORVOTRO.ViewModel.PickList
{
    internal class PickListQueryViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Gets the current QueryRecord on save and null on close, so a null argument means nothing
        /// was chosen.
        /// </summary>
        public Action<PickListQueryRecord> CloseCallback { get; set; }
        
        public ICommand GetHospitalLocationCommand
        {
            get
            {
                return this.GetCommand("GetHospitalLocationCommand", delegate (object param)
                {
                    // The current value is passed by ref so the lookup can start from it. It is
                    // copied back through the property, which updates QueryRecord and notifies,
                    // only when ExecuteCommand returns true, so a cancelled lookup leaves the
                    // field as it was.
                    var input = HospitalLocation;
                    PagedDataHandler.NeedDataHandler locationsFetcher = GetInputViewEventHandlers.HospitalLocationsDataHandler;
                    if (GetInputViewEventHandlers.ExecuteCommand(null, "Location", locationsFetcher, PagedDataHandler.PagedDataConstants.DEFAULT_ROW_COUNT, ref input))
                        HospitalLocation = input;
                }, delegate (object param)
                {
                    return true;
                });
            }
        }
        
        public ICommand GetClinicStopCommand
        {
            get
            {
                return this.GetCommand("GetClinicStopCommand", delegate (object param)
                {
                    var input = ClinicStop;
                    PagedDataHandler.NeedDataHandler clinicStopsFetcher = GetInputViewEventHandlers.ClinicalStopsDataHandler;
                    // Same pattern as the location lookup, labelled "Clinic" and fed by the
                    // clinical stops handler.
                    if (GetInputViewEventHandlers.ExecuteCommand(null, "Clinic", clinicStopsFetcher, PagedDataHandler.PagedDataConstants.DEFAULT_ROW_COUNT, ref input))
                        ClinicStop = input;
                }, delegate (object param)
                {
                    return true;
                });
            }
        }
        
        public ICommand GetProviderCommand
        {
            get
            {
                return this.GetCommand("GetProviderCommand", delegate (object param)
                {
                    var input = Provider;
                    PagedDataHandler.NeedDataHandler providersFetcher = GetInputViewEventHandlers.ProvidersDataHandler;
                    if (GetInputViewEventHandlers.ExecuteCommand(null, "Provider", providersFetcher, PagedDataHandler.PagedDataConstants.DEFAULT_ROW_COUNT, ref input))
                        Provider = input;
                }, delegate (object param)
                {
                    return true;
                });
            }
        }
        
        public ICommand GetProviderClassCommand
        {
            get
            {
                return this.GetCommand("GetProviderClassCommand", delegate (object param)
                {
                    var input = ProviderClass;
                    PagedDataHandler.NeedDataHandler providerClassesFetcher = GetInputViewEventHandlers.ProviderClassesDataHandler;
                    if (GetInputViewEventHandlers.ExecuteCommand(null, "Provider Class", providerClassesFetcher, PagedDataHandler.PagedDataConstants.DEFAULT_ROW_COUNT, ref input))
                        ProviderClass = input;
                }, delegate (object param)
                {
                    return true;
                });
            }
        }
        
        /// <summary>
        /// Starts as a fresh record so the wrapper properties below have something to read before a
        /// caller assigns one.
        /// </summary>
        private PickListQueryRecord _queryRecord = new PickListQueryRecord();
        
        public PickListQueryRecord QueryRecord
        {
            get
            {
                return this._queryRecord;
            }
            set
            {
                this._queryRecord = value;
                this.NotifyPropertyChanged("QueryRecord");
                // An empty name tells bindings that every property changed, so the fields read
                // through the new record.
                this.NotifyPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Holds the choices for SelectedPickList; it is kept apart from QueryRecord, which stores
        /// only the chosen entry.
        /// </summary>
        private ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();
        
        public ObservableCollection<PickListRecord> PickLists
        {
            get
            {
                return this._pickLists;
            }
            set
            {
                this._pickLists = value;
                this.NotifyPropertyChanged("PickLists");
            }
        }
        
        public PickListRecord SelectedPickList
        {
            get
            {
                // The selection lives in QueryRecord.PickList, so it travels with the record
                // handed back on save.
                return this.QueryRecord.PickList;
            }
            set
            {
                this.QueryRecord.PickList = value;
                this.NotifyPropertyChanged("SelectedPickList");
            }
        }
        
        public StringId HospitalLocation
        {
            get
            {
                return this.QueryRecord.HospitalLocation;
            }
            set
            {
                this.QueryRecord.HospitalLocation = value;
                // Each wrapper writes straight into QueryRecord, so assigning a new QueryRecord
                // redirects all of them at once.
                this.NotifyPropertyChanged("HospitalLocation");
            }
        }
        
        public StringId ClinicStop
        {
            get
            {
                return this.QueryRecord.ClinicStop;
            }
            set
            {
                this.QueryRecord.ClinicStop = value;
                this.NotifyPropertyChanged("ClinicStop");
            }
        }
        
        public StringId Provider
        {
            get
            {
                return this.QueryRecord.Provider;
            }
            set
            {
                this.QueryRecord.Provider = value;
                this.NotifyPropertyChanged("Provider");
            }
        }
        
        public StringId ProviderClass
        {
            get
            {
                return this.QueryRecord.ProviderClass;
            }
            set
            {
                this.QueryRecord.ProviderClass = value;
                this.NotifyPropertyChanged("ProviderClass");
            }
        }
        
        public DateTime StartDate
        {
            get
            {
                return this.QueryRecord.StartDate;
            }
            set
            {
                this.QueryRecord.StartDate = value;
                this.NotifyPropertyChanged("StartDate");
            }
        }
        
        public DateTime EndDate
        {
            get
            {
                return this.QueryRecord.EndDate;
            }
            set
            {
                this.QueryRecord.EndDate = value;
                this.NotifyPropertyChanged("EndDate");
            }
        }
        
        public int MaxHits
        {
            get
            {
                return this.QueryRecord.MaxHits;
            }
            set
            {
                this.QueryRecord.MaxHits = value;
                // The incoming value is stored first and then replaced by 500 when it is zero or
                // negative. Setting 0 or -3 leaves MaxHits at 500, and setting 20 leaves 20. The
                // notification fires after the correction, so bindings read the corrected value.
                if (value <= 0) this.QueryRecord.MaxHits = 500;
                this.NotifyPropertyChanged("MaxHits");
            }
        }
        
        /// <summary>
        /// Only CloseCommand sets this; saving leaves it false.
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
                        CloseCallback(null);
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
                        // Passes the same instance the wrappers edit, so later changes made
                        // through this view model would still show in the caller's record.
                        CloseCallback(this.QueryRecord);
                    }
                }, delegate (object _)
                {
                    // Enabled when any of location, provider or provider class has a non-empty
                    // Str. When all three are empty, it needs a non-empty clinic stop, MaxHits
                    // above zero and a selected pick list. Example: with all three empty, a clinic
                    // stop set, MaxHits 500 and no pick list chosen, this gives false; selecting a
                    // pick list makes it true.
                    return !(HospitalLocation.Str == "" && Provider.Str == "" && ProviderClass.Str == "") || 
                        (ClinicStop.Str != "" && MaxHits > 0 && SelectedPickList != null);
                });
            }
        }
    }
}
