/*
 * Acts as a static gateway between the problem-list screens and a server reached by named remote
 * calls. Most reads send one call and split each returned row on "^" into record objects. Writes
 * build "^"-joined rows with Params and IEN, send them, and turn the string reply into an
 * OperationResult through GetOperationResult. Many saves and deletes first tell RefreshManager
 * they are starting and cancel that notice when the reply is not a success. Shared static
 * dictionaries and lists hold server answers between calls; of these, only the Load* dictionaries
 * are rebuilt on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using NORVOTRO.Interface.Rpc;
using NORVOTRO.Util;
using NORVOTRO.Util.Refresh;
using NORVOTRO.VueCentric.Rpc;
using MSC.VC.Common;
using MSC.VC.Common.Service.Message;
using MSC.VC.Common.VueCentric;

namespace NORVOTRO.Model.Repository
{
    /// <summary>
    /// Static-only repository: every member is static and all server traffic goes through the
    /// single RPCClient field.
    /// </summary>
    [Guid("E925531D-1789-4873-B5B8-2E1AC65C5872")]
    public class ProblemRepos
    {
        /// <summary>
        /// The private constructor keeps callers from creating instances; everything is reached
        /// through the type itself.
        /// </summary>
        private ProblemRepos() { }

        /// <summary>
        /// Runs once, before the first use of any static member, so IsBEHPovCvg holds the
        /// assembly-name check before any call that branches on it. The property has a public
        /// setter, so later code can still override the value.
        /// </summary>
        static ProblemRepos()
        {
            IsBEHPovCvg = GetBEHPovCvg;
        }

        /// <summary>
        /// One client object is shared by every method here, sync and async alike.
        /// </summary>
        private static readonly IRpcClient RPCClient = new VueCentric.Rpc.RpcClient();
        /// <summary>
        /// Each of these six dictionaries is null until its Load* method runs, and each load
        /// replaces the whole dictionary rather than adding to it. GetAsthmaClassification reads
        /// _classifications directly, so LoadAsthmaClassifications (through
        /// GetAsthmaClassifications) must have run first.
        /// </summary>
        private static Dictionary<string, AsthmaClassRecord>  _classifications;
        private static Dictionary<string, TreatmentRecord>    _treatmentRecords;
        private static Dictionary<string, QualifierRecord>    _episodicityRecords;
        private static Dictionary<string, QualifierRecord>    _severityRecords;
        private static Dictionary<string, QualifierRecord>    _clinicalCourseRecords;
        private static Dictionary<string, QualifierRecord>    _findingSiteRecords;
        /// <summary>
        /// Memo caches for yes/no and mapping answers. No method of this class removes entries, so
        /// an answer stays cached for the life of the process.
        /// </summary>
        private static Dictionary<string, string[]>           _icdSemanticsCache = new Dictionary<string, string[]>();
        private static Dictionary<string, bool>               _isTaxonomyInjuryCache = new Dictionary<string, bool>();
        private static Dictionary<string, bool>               _showAbnormCache = new Dictionary<string, bool>();
        private static Dictionary<string, bool>               _showFractureHealingsCache = new Dictionary<string, bool>();
        /// <summary>
        /// Raw row lists fetched once, on first request; later calls rebuild records from these
        /// rows without calling the server.
        /// </summary>
        private static List<string>                           _cachedEdSubTopicData = null;
        private static List<string>                           _treatmentsCache = null;

        /// <summary>
        /// Each flag is set to true when a load meets a repeated term and drops the later row.
        /// Nothing in this class sets them back to false.
        /// </summary>
        public static bool HasDuplicateEpisodicities;
        public static bool HasDuplicateSeverities;
        public static bool HasDuplicateClinicalCourses;
        public static bool HasDuplicateFindingSites;
        public static bool HasDuplicateTreatments;

        /// <summary>
        /// EducationDataIsStale is set to true by every education write and delete here; this class
        /// never clears it.
        /// </summary>
        public static List<ReadinessRecord>           ReadinessRecords { get; set; }
        public static bool                            EducationDataIsStale { get; set; }

        /// <summary>
        /// Each call reloads from the server, with no caching, and returns the records in the
        /// dictionary's enumeration order.
        /// </summary>
        public static List<QualifierRecord> GetStaticEpisodicities()
        {
            LoadEpisodicities();
            return _episodicityRecords.Values.ToList();
        }

        /// <summary>
        /// Builds a new dictionary and assigns it only at the end, so the field never holds a
        /// half-filled set.
        /// </summary>
        private static void LoadEpisodicities()
        {
            var cache = new Dictionary<string, QualifierRecord>();
            // Each row holds term, description ID and concept ID as "^" pieces 1 to 3. For
            // example, "Acute^11^22" gives Term "Acute", SNOMEDDescID "11" and SNOMEDConceptID
            // "22".
            var results = RPCClient.CallList("BGOSNLK SUBSET", "EHR IPL POV EPISODICITIES");

            foreach (var result in results)
            {
                // Type "E" marks the record as an episodicity. SetAsPOV and SetAsPOVSpecial later
                // search the problem's qualifiers for this letter.
                var qualifier = new QualifierRecord
                                   {
                                       Term = result.Piece("^", 1),
                                       SNOMEDDescID = result.Piece("^", 2),
                                       SNOMEDConceptID = result.Piece("^", 3),
                                       Type = "E",
                                       Delete = "0"
                                   };
                // Dictionary.Add throws when the key already exists. Catching that here keeps the
                // first row with a given term, drops later ones and records that a duplicate was
                // seen.
                try
                {
                    cache.Add(qualifier.Term, qualifier);
                }
                catch
                {
                    HasDuplicateEpisodicities = true;
                }
            }
            _episodicityRecords = cache;
        }

        /// <summary>
        /// Same reload-every-call pattern as the episodicities, using the severity subset and Type
        /// "S".
        /// </summary>
        public static List<QualifierRecord> GetSeverities()
        {
            LoadSeverities();
            return _severityRecords.Values.ToList();
        }

        private static void LoadSeverities()
        {
            var cache = new Dictionary<string, QualifierRecord>();
            var results = RPCClient.CallList("BGOSNLK SUBSET", "EHR IPL SEVERITY");
            foreach (var result in results)
            {
                var qualifier = new QualifierRecord
                                   {
                                       Term = result.Piece("^", 1),
                                       SNOMEDDescID = result.Piece("^", 2),
                                       SNOMEDConceptID = result.Piece("^", 3),
                                       Type = "S",
                                       Delete = "0"
                                   };

                // As for episodicities, the first row for a term wins and later rows only set
                // HasDuplicateSeverities.
                try
                {
                    cache.Add(qualifier.Term, qualifier);
                }
                catch
                {
                    HasDuplicateSeverities = true;
                }
            }
            _severityRecords = cache;
        }

        /// <summary>
        /// Unlike the other qualifier lists, this one is sorted by Term with an ordinal comparison,
        /// so uppercase letters sort before lowercase ones.
        /// </summary>
        public static List<QualifierRecord> GetClinicalCourses()
        {
            LoadClinicalCourses();
            var lst = _clinicalCourseRecords.Values.ToList();
            lst.Sort((x, y) => string.CompareOrdinal(x.Term, y.Term));
            return lst;
        }

        private static void LoadClinicalCourses()
        {
            var cache = new Dictionary<string, QualifierRecord>();
            // Same row layout as the other subsets; the record Type is "C".
            var results = RPCClient.CallList("BGOSNLK SUBSET", "EHR IPL CLINICAL COURSE");
            foreach (var result in results)
            {
                var qualifier = new QualifierRecord
                                   {
                                       Term = result.Piece("^", 1),
                                       SNOMEDDescID = result.Piece("^", 2),
                                       SNOMEDConceptID = result.Piece("^", 3),
                                       Type = "C",
                                       Delete = "0"
                                   };

                try
                {
                    cache.Add(qualifier.Term, qualifier);
                }
                catch
                {
                    HasDuplicateClinicalCourses = true;
                }
            }
            _clinicalCourseRecords = cache;
        }

        /// <summary>
        /// Reloads the finding-site subset on every call and returns it unsorted.
        /// </summary>
        public static List<QualifierRecord> GetFindingSites()
        {
            LoadFindingSites();
            return _findingSiteRecords.Values.ToList();
        }

        private static void LoadFindingSites()
        {
            var cache = new Dictionary<string, QualifierRecord>();
            // Same row layout as the other subsets; the record Type is "F".
            var results = RPCClient.CallList("BGOSNLK SUBSET", "EHR IPL FINDING SITE");
            foreach (var result in results)
            {
                var qualifier = new QualifierRecord
                                   {
                                       Term = result.Piece("^", 1),
                                       SNOMEDDescID = result.Piece("^", 2),
                                       SNOMEDConceptID = result.Piece("^", 3),
                                       Type = "F",
                                       Delete = "0"
                                   };

                try
                {
                    cache.Add(qualifier.Term, qualifier);
                }
                catch
                {
                    HasDuplicateFindingSites = true;
                }
            }
            _findingSiteRecords = cache;
        }

        /// <summary>
        /// Treatment rows are fetched only once, but the records are rebuilt on every call, so each
        /// call returns fresh objects with IsSelected false.
        /// </summary>
        public static List<TreatmentRecord> GetTreatments()
        {
            LoadTreatments();
            return _treatmentRecords.Values.ToList();
        }

        private static void LoadTreatments()
        {
            var cache = new Dictionary<string, TreatmentRecord>();

            // The raw list is cached even when it is empty, so an empty first reply is reused and
            // the server is not asked again.
            if (_treatmentsCache == null)
                _treatmentsCache = RPCClient.CallList("BGOSNLK TREAT", "").ToList();

            foreach (var result in _treatmentsCache)
            {
                var term = result.Piece(1);
                // This uses an explicit key check rather than catching the Add exception. The
                // first row for a term is kept and the flag records the duplicate.
                if (cache.ContainsKey(term))
                {
                    HasDuplicateTreatments = true;
                    continue;
                }
                // Row pieces 1 to 6 are term, description ID, concept ID, ICD, status and group.
                var treatment = new TreatmentRecord
                {
                    SNOMEDDesc = term,
                    SNOMEDDescID = result.Piece("^", 2),
                    SNOMEDConceptID = result.Piece("^", 3),
                    ICD = result.Piece("^", 4),
                    Status = result.Piece("^", 5),
                    Group = result.Piece("^", 6),
                    IsSelected = false
                };
                cache.Add(term, treatment);
            }
            _treatmentRecords = cache;
        }

        public static OperationResult AddTreatment(TreatmentRecord tr)
        {
            // IEN(tr.IEN) sends an empty first piece when the treatment has no positive IEN. The
            // sixth piece is always empty, and the row travels together with the current patient
            // handle.
            var ienRow = Params(IEN(tr.IEN), tr.SNOMEDConceptID, tr.VisitIEN.ToString(), tr.ProblemIEN.ToString(), tr.PatientIEN.ToString(), "", tr.ProviderIEN.ToString());
            var tmpResult = RPCClient.CallString("BGOVTR SET", Context.Patient.Handle, new[] {ienRow});
            return GetOperationResult(tmpResult);
        }

        public static OperationResult DeleteTreatment(TreatmentRecord tr)
        {
            // Sends the treatment IEN as it stands, with no IEN() blanking.
            var tmpResult = RPCClient.CallString("BGOVTR DEL", tr.IEN);
            return GetOperationResult(tmpResult);
        } 

        public static string GetProblemID(int patientIEN)
        {
            return RPCClient.CallString("BGOPROB NEXTID", patientIEN);
        }

        public static bool CancelAsyncCall(int handle)
        {
            return RPCClient.CancelAsyncCall(handle);
        }

        /// <summary>
        /// Joins the values with "^". String.Join writes a null element as an empty string, so
        /// Params("a", null, "b") gives "a^^b".
        /// </summary>
        private static string Params(params string[] rowData)
        {
            return String.Join("^", rowData);
        }

        /// <summary>
        /// Finds, among the visit's POV rows, the first whose piece 24 converts to this problem's
        /// IEN, and returns at once if there is none. The injury is built only when piece 13 holds
        /// a date that IPDate can read. The fracture healing from piece 30 is set in every case
        /// except the early return for empty injury fields.
        /// </summary>
        public static void GetInjuryForProblem(ref ProblemRecord pr, int visitIEN, NORVOTRO.ViewModel.ProblemViewModel pvm)
        {
            long problemIEN = pr.IEN;
            var rpList = (RPCClient.CallList("BGOVPOV GET", visitIEN));
            // A row whose piece 24 is not a number converts to 0, so it only matches a problem
            // whose IEN is 0.
            var row = rpList.FirstOrDefault(i => i.Piece("^", 24).ToIntDef(0) == problemIEN);
            if (String.IsNullOrEmpty(row)) return;

            var idt = row.Piece("^", 13);
            var date = String.IsNullOrEmpty(idt) ? null : IPDate.ToIPDate(idt);
            if (date != null) {
                var injury = new InjuryRecord {
                    Date = date.DateTime,
                    AssociatedWith = row.Piece("^", 12),
                    Cause = row.Piece("^", 14),
                    Code = row.Piece("^", 25),
                    Place = row.Piece("^", 15),
                    Episodicity = row.Piece("^", 11),
                    VisitIEN = visitIEN
                };

                // This early return also skips the fracture-healing assignment below, so pvm keeps
                // its previous selection.
                if (AllInjuryFieldsAreEmpty(injury)) return;

                // A place other than "~" is cut at its first "~". A place with no "~" (or an
                // empty one) is kept as it is.
                if (injury.Place != "~" && injury.Place.Contains("~"))
                {
                    injury.Place = injury.Place.Substring(0, injury.Place.IndexOf('~'));
                }

                pr.Injury = injury;
            }

            // Set fracture healing to the Problem View Model
            pvm.SelectedFractureHealing = new HealingRecord(row.Piece("^", 30));
            pvm.ActivePOV.SelectedHealing = pvm.SelectedFractureHealing;
        }

        private static bool AllInjuryFieldsAreEmpty(InjuryRecord inj)
        {
            // A Place of exactly "~" counts as empty, matching the treatment of "~" in
            // GetInjuryForProblem and the POV writers.
            return String.IsNullOrEmpty(inj.AssociatedWith) &&
                String.IsNullOrEmpty(inj.Cause) &&
                String.IsNullOrEmpty(inj.Code) &&
                String.IsNullOrEmpty(inj.Episodicity) &&
                (String.IsNullOrEmpty(inj.Place) || inj.Place == "~");

        }

        /// <summary>
        /// Each visit row becomes a POVRecord. Its healing is marked selected only when the healing
        /// has a non-empty concept ID, so the UI shows an existing choice as checked.
        /// </summary>
        public static List<POVRecord> GetPOVs(int visitIEN)
        {
            var results = RPCClient.CallList("BGOVPOV GET", visitIEN);
            var povs = new List<POVRecord>();
            foreach (var result in results)
            {
                POVRecord pov = new POVRecord(result);
                pov.SelectedHealing.IsSelected = pov.SelectedHealing.SNOMEDConceptID != String.Empty;
                povs.Add(pov);
            }
            return povs;            
        }

        public static POVRecord GetPOV(int visitIEN, long povIen)
        {
            // Passes "visitIEN^povIen" as one argument. An empty or null reply means no such POV,
            // and the method returns null.
            var result = RPCClient.CallString("BGOVPOV GET", visitIEN + "^" + povIen);
            if (String.IsNullOrEmpty(result)) return null;
            POVRecord pov =  new POVRecord(result);
            pov.SelectedHealing.IsSelected = pov.SelectedHealing.SNOMEDConceptID != String.Empty;

            return pov;
        }

        public static List<ItemRecord> RetrieveInjuryCauses(string term, int isLexicon, DateTime visitDate, string gender, int eCodeMode, int displayTextMode)
        {
            var items = new List<ItemRecord>();
            // The visit date is sent in FileMan format through DateFunctions, and every number is
            // written with the invariant culture so the server gets the same digits whatever the
            // client's locale.
            var parms = Params(term, isLexicon.ToString(), DateFunctions.DateToFMDate(visitDate).ToString(CultureInfo.InvariantCulture), gender, eCodeMode.ToString(CultureInfo.InvariantCulture), displayTextMode.ToString(CultureInfo.InvariantCulture));
            var results = RPCClient.CallList("BGOICDLK ICDLKUP", parms);
            foreach (var result in results)
            {
                // Reply rows carry the IEN in piece 2, the description in piece 3 and the mapped
                // ICD in piece 4.
                var item = new ItemRecord
                               {
                                   SNOMEDDesc = result.Piece("^", 3),
                                   IEN = result.Piece("^", 2).ToIntDef(0),
                                   MappedICD = result.Piece("^", 4)
                               };
                items.Add(item);
            }
            return items;
        }

        public static OperationResult DeletePOV(POVRecord pov)
        {
            // The delete is announced before the call and withdrawn only when the reply parses as
            // a failure, so a successful delete leaves the notice in place.
            RefreshManager.NotifyDeleting(pov);

            // Delete the POV
            var tmpResult = RPCClient.CallString("BGOVPOV DEL", pov.POVIEN, pov.ProblemIEN);
            var opResult = GetOperationResult(tmpResult);
            if (opResult.StatusOk == false) RefreshManager.CancelDeleting(pov);
            return opResult;
        }

        public static OperationResult SetUsedForInpatient(long problemIEN, long visitIEN)
        {
            // Setting and removing the inpatient flag use the same remote call; only the extra
            // trailing 1 in DeleteUsedForInpatient asks for removal.
            string tmpResult = RPCClient.CallString("BGOHOS HOSP", problemIEN, visitIEN);
            return GetOperationResult(tmpResult);
        }

        public static OperationResult DeleteUsedForInpatient(long problemIEN, long visitIEN)
        {
          string tmpResult = RPCClient.CallString("BGOHOS HOSP", problemIEN, visitIEN, 1);
            return GetOperationResult(tmpResult);
        }


        /// <summary>
        /// Returns false without a server call when both codes are empty. A reply starting with "-"
        /// is shown as an error and gives false. Otherwise the result is true only when the reply
        /// is exactly "1".
        /// </summary>
        internal static bool IsAsthmaCode(string iCdCode, string snomedDescId)
        {
            if (String.IsNullOrEmpty(iCdCode) && String.IsNullOrEmpty(snomedDescId)) return false;

            var tmpResult = RPCClient.CallString("BGOASLK CHKASM", iCdCode, snomedDescId);
            var opResult = GetOperationResult(tmpResult);
            if (opResult.StatusOk.HasValue && !opResult.StatusOk.GetValueOrDefault()) Utility.ShowError(opResult.Message, "Error IsAsthmaCode");
            return opResult.StatusOk.HasValue && opResult.StatusOk.GetValueOrDefault() && tmpResult == "1";
        }

        /// <summary>
        /// The result is cached under "conceptID_visitIEN", for example "123_45". A failing reply
        /// is shown once and then cached as false, because it is not "1", so later calls do not ask
        /// again.
        /// </summary>
        internal static bool IsTaxonomyInjury(string conceptID, int visitIEN)
        {
            if (String.IsNullOrEmpty(conceptID) && visitIEN == 0) return false;
            var key = String.Format("{0}_{1}", conceptID, visitIEN);
            if (!_isTaxonomyInjuryCache.ContainsKey(key))
            {
                var tmpResult = RPCClient.CallString("BGOVPOV2 INJURY", conceptID, visitIEN);
                var opResult = GetOperationResult(tmpResult);
                
                if (opResult.StatusOk.HasValue && !opResult.StatusOk.GetValueOrDefault()) Utility.ShowError(opResult.Message, "Error IsTaxonomyInjury");
                _isTaxonomyInjuryCache.Add(key, tmpResult == "1");
            }
            return _isTaxonomyInjuryCache[key];
        }

        /// <summary>
        /// Reloads the classifications for this code pair, replacing _classifications, and returns
        /// a copy of its values.
        /// </summary>
        public static IList<AsthmaClassRecord> GetAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            LoadAsthmaClassifications(iCdCode, sNomedDescId);
            return new List<AsthmaClassRecord>(_classifications.Values);
        }

        public static AsthmaClassRecord GetAsthmaClassification(string code)
        {
            // An empty code or a code not in the last-loaded set gives a new, empty
            // AsthmaClassRecord rather than null.
            return (code != "" && _classifications.ContainsKey(code)) ? _classifications[code] : new AsthmaClassRecord();
        }

        private static void LoadAsthmaClassifications(string iCdCode, string sNomedDescId)
        {
            var cache = new Dictionary<string, AsthmaClassRecord>();
            // The request is "icd^descID^ASTHMA SEVERITY", and each reply row's piece 2 becomes
            // both the key and the Classification.
            var results = RPCClient.CallList("BGOPROB GET CLASS", iCdCode + "^" + sNomedDescId + "^ASTHMA SEVERITY");
            foreach (var result in results)
            {
                var record = new AsthmaClassRecord
                    {
                        Classification = result.Piece("^", 2),
                        VAsthmaIEN = 0
                    };
                cache.Add(record.Classification, record);
            }
            _classifications = cache;
        }

        /// <summary>
        /// Builds a new list on each call and does not fill the ReadinessRecords property. Any
        /// exception, including one from a repeated term, is reported, and the rows added before it
        /// are still returned.
        /// </summary>
        public static List<ReadinessRecord> GetReadinessRecords()
        {
            var cache = new Dictionary<string, ReadinessRecord>();
            try
            {
                var results = RPCClient.CallList("BGOUTL DICLKUP", "99999.15^^^1^^^^1^");
                foreach (var result in results)
                {
                    var record = new ReadinessRecord
                    {
                        IEN = result.Piece("^", 1).ToIntDef(0),
                        Term = result.Piece("^", 2),
                    };
                    cache.Add(record.Term, record);
                }
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e, "GetReadinessRecords() Error");
            }
            return new List<ReadinessRecord>(cache.Values);
        }

        /// <summary>
        /// A new collection is returned on each call, so a caller may change its copy without
        /// affecting other callers.
        /// </summary>
        public static ObservableCollection<string> GetComprehensionLevels()
        {
            return new ObservableCollection<string>
                               {
                                   "POOR",
                                   "FAIR",
                                   "GOOD",
                                   "GROUP-NO ASSESSMENT",
                                   "REFUSED"
                               };
        }
        
        public static ObservableCollection<string> AsthmaControls { get; set; } 

        /// <summary>
        /// Returns a new list of the three control levels on each call; the AsthmaControls property
        /// is not touched.
        /// </summary>
        public static ObservableCollection<string> GetAsthmaControls()
        {
            return new ObservableCollection<string>
                               {
                                   "WELL CONTROLLED", 
                                   "NOT WELL CONTROLLED", 
                                   "VERY POORLY CONTROLLED"
                               };
        }

        /// <summary>
        /// Reads piece 1 as problem IEN, 2 as description, 3 as date, 4 and 5 as provider, 6 as
        /// IEN, 7 as type, 8 as topic, 9 as comprehension, 10 as duration and 11 as readiness.
        /// Blank rows are skipped.
        /// </summary>
        public static List<EducationRecord> GetVisitEducations(int visitIEN)
        {
            var visitEdData = new List<EducationRecord>();
            var visitEdValues = RPCClient.CallList("BGOVPED2 GETPVED", visitIEN);
            if (visitEdValues.Count <= 0) return visitEdData; 

            foreach (var visitEdValue in visitEdValues)
            {
                if (String.IsNullOrEmpty(visitEdValue)) continue;
                var topicStr = "";
                // Piece 12 is read only when the row has more than 11 pieces; its part after the
                // first "-" becomes EdMneumonic. For example, "X-ABC" gives "ABC".
                if (visitEdValue.PieceCount("^") > 11)
                {
                    topicStr = visitEdValue.Piece("^", 12).Piece("-", 2);
                }
                // An empty duration becomes 0. Any other value goes through Convert.ToInt32, which
                // is outside the try block below, so a non-numeric duration throws out of the
                // method.
                var ed = new EducationRecord
                {
                    ProblemIEN = visitEdValue.Piece("^", 1).ToIntDef(0),
                    Description = visitEdValue.Piece("^", 2),
                    ProviderIEN = visitEdValue.Piece("^", 4).ToIntDef(0),
                    ProviderName = visitEdValue.Piece("^", 5),
                    IEN = visitEdValue.Piece("^", 6).ToIntDef(0),
                    EducationType = visitEdValue.Piece("^", 7),
                    Topic = visitEdValue.Piece("^", 8),
                    ComprehensionLevel = visitEdValue.Piece("^", 9),
                    PortionOfDuration = visitEdValue.Piece("^", 10) == "" ? 0 : Convert.ToInt32(visitEdValue.Piece("^", 10)),
                    ReadinessToLearn = visitEdValue.Piece("^", 11),
                    EdMneumonic = topicStr,
                    VisitIEN = visitIEN
                };
                // A date that does not parse is reported, and the record is still added with its
                // default EducationDate.
                try
                {
                    ed.EducationDate = Convert.ToDateTime(visitEdValue.Piece("^", 3));
                    
                }
                catch (Exception e)
                {
                    MessageService.ErrorMessage("Exception getting EducationDate: [" + visitEdValue.Piece("^", 3) + "]", e, "GetVisitEducations Exception");
                }
                visitEdData.Add(ed);
            }

            return visitEdData;
        }

        /// <summary>
        /// Topic rows are fetched once and cached. If the first fetch returns nothing, the empty
        /// list stays cached and every later call also returns an empty collection without asking
        /// the server.
        /// </summary>
        public static ObservableCollection<EducationRecord> GetEdSubtopics()
        {
            var eds = new ObservableCollection<EducationRecord>();
            if (_cachedEdSubTopicData == null)
            {
                _cachedEdSubTopicData = RPCClient.CallList("BGOVPED2 TOPIC", null).ToList();
                if (_cachedEdSubTopicData.Count <= 0) return eds;
            }
            foreach (var subItem in _cachedEdSubTopicData)
            {
                // Each topic row gives IEN, topic and mnemonic from pieces 1 to 3, and every
                // record starts unselected.
                var ed = new EducationRecord
                {
                    IEN = subItem.Piece("^", 1).ToIntDef(0),
                    Topic = subItem.Piece("^", 2),
                    EdMneumonic = subItem.Piece("^", 3),
                    IsSelected = false
                };
                eds.Add(ed);
            }
            return eds;
        }

        public static OperationResult DeleteAsthmaControl(int ien)
        {
            string tmpResult = RPCClient.CallString("BGOVAST DEL", ien);
            return GetOperationResult(tmpResult);
        }

        /// <summary>
        /// Marks education data stale and announces the save before anything is sent. The duration
        /// sent is per problem, or multiplied by the education count when isMultipleProblems is
        /// set. For example, 5 minutes with 3 educations on multiple problems sends 15, while 2
        /// minutes with 3 educations on one problem is raised to 3.
        /// </summary>
        public static OperationResult AddVisitEducation(ProblemRecord pr,EducationRecord[] education, int visitIEN, 
                                                        string comprehensionLevel, ReadinessRecord readiness, int educationDuration, bool isMultipleProblems = false)
        {
            EducationDataIsStale = true;
            RefreshManager.NotifySaving(education);
            int totalDuration = isMultipleProblems ? educationDuration * education.Length : educationDuration;
            if (totalDuration > 0 && totalDuration < education.Length) totalDuration = education.Length;  // If duration given, it needs to be at least one minute for each EDUCATION

            // "@" is sent for a missing comprehension level, for a zero duration whatever
            // totalDuration is, and for a null readiness or one with a null Term and IEN 0.
            string parms = Params(comprehensionLevel ?? "@",
                                  educationDuration == 0 ? "@" : totalDuration.ToString(CultureInfo.InvariantCulture),
                                  readiness == null ? "@" : (readiness.Term == null && readiness.IEN == 0) ? "@" : readiness.Term,
                                  education.Length.ToString(CultureInfo.InvariantCulture));

            // create rows to transport education data to server
            var eduRows = new string[education.Length];
            for (int i = 0; i < education.Length; i++)
            {
                string topic = education[i].Topic;
                // A topic containing "-" is sent as its second "-" piece. For example, "AB-CD" is
                // sent as "CD".
                if (education[i].Topic.Contains("-")) topic = education[i].Topic.Piece("-", 2);
                eduRows[i] = Params(pr.IEN.ToString(), pr.SNOMEDDescID, topic, education[i].IEN.ToString());
            }
            // The first argument is "patientHandle^visitIEN", followed by the shared settings row
            // and then one row per education.
            string tmpResult = RPCClient.CallString("BGOVPED2 PROBEDU", Params(Context.Patient.Handle.ToString(), visitIEN.ToString()), parms, eduRows);

            var opResult = GetOperationResult(tmpResult);

            if (opResult.StatusOk == false)
                RefreshManager.CancelSaving(education);
            return opResult;
        }

        public static OperationResult DeleteVisitEducation(EducationRecord ed)
        {
            EducationDataIsStale = true;
            // An IEN of 0 means the education was never saved, so it returns a zero-code result
            // without a server call. The stale flag has already been set at this point.
            if (ed.IEN == 0) return new OperationResult(0, string.Empty);
            RefreshManager.NotifyDeleting(ed);
            var tmpResult = RPCClient.CallString("BGOVPED DEL", ed.IEN);
            var opResult = GetOperationResult(tmpResult);
            if (opResult.StatusOk == false) RefreshManager.CancelDeleting(ed);
            return opResult;
        }

        public static OperationResult DeleteUncheckedEducations(ProblemRecord prob, IEnumerable<EducationRecord> allEducationsForVisit)
        {
            // Selects this problem's visit educations whose mnemonic no longer appears in
            // prob.Educations. The query is deferred and runs as the loop enumerates it.
            var toDelete = allEducationsForVisit.Where(x => x.ProblemIEN == prob.IEN && !prob.Educations.Any(y => y.EdMneumonic == x.EdMneumonic));
            EducationDataIsStale = true;
            foreach (var ed in toDelete)
            {
                RefreshManager.NotifyDeleting(ed);
                var tmpResult = RPCClient.CallString("BGOVPED DEL", ed.IEN);
                var opResult = GetOperationResult(tmpResult);
                // Stops at the first failed delete and returns its result; deletes already done
                // before it are not undone.
                if (!opResult.StatusOk.GetValueOrDefault())
                {
                    RefreshManager.CancelDeleting(ed);
                    return opResult;
                }
            }
            return new OperationResult(0, string.Empty);
        }

        public static List<ProblemRecord> GetProblemRecords(bool getOBNotes, string type = "C, A, E, O, S, P, R", string cptyp = "A", int num = 999)
        {
            // The last argument is 2 when OB notes are wanted and 1 otherwise. Blank or whitespace
            // rows are removed before parsing.
            var showProbs = RPCClient.CallList("BGOPROB GET", Context.Patient.Handle, type, cptyp, num, getOBNotes ? 2 : 1);
            var records = showProbs.Where(s => !string.IsNullOrEmpty(s.Trim())).ToList();
            return ProblemRecord.FromRecords(records);
        }

        public static int GetProblemRecordsAsync(Action<int, IList<string>> handler, bool getOBNotes, string type = "C, A, E, O, S, P, R" , string cptyp = "A", int num = 999)
        {
            // Returns the async handle that CancelAsyncCall takes. The handler receives the raw
            // rows, without the blank-row filtering done in GetProblemRecords.
            return RPCClient.CallListAsync(handler, "BGOPROB GET", Context.Patient.Handle, type, cptyp, num, getOBNotes ? 2 : 1);
        }

        public static List<ProblemRecord> GetInactiveProblemRecords(bool getOBNotes, string type = "I", string cptyp = "A", int num = 999)
        {
            // Same call as GetProblemRecords but with status type "I" by default.
            var showProbs = RPCClient.CallList("BGOPROB GET", Context.Patient.Handle, type, cptyp, num, getOBNotes ? 2 : 1);
            var records = showProbs.Where(s => !string.IsNullOrEmpty(s.Trim())).ToList();
            return ProblemRecord.FromRecords(records);
        }

        /// <summary>
        /// Returns ICD terms per concept ID, asking the server only for IDs not already in
        /// _icdSemanticsCache. A concept for which the server sends no "~t" rows gets no entry in
        /// the result.
        /// </summary>
        public static Dictionary<string,string[]> GetICDSemantics(string[] conceptIDs)
        {
            var dic = new Dictionary<string, string[]>();
            var retrieval = conceptIDs.Where(x => !_icdSemanticsCache.ContainsKey(x));
            var conceptIDz = retrieval.ToArray();

            if(conceptIDz.Length > 0)
            {
                var results = RPCClient.CallList("BGOPROB2 MAP", new object[] {conceptIDz});
               
                // "XXX" marks that no "C" row has been seen yet, so there is no finished concept
                // to store when the first "C" row arrives.
                string id = "XXX";
                List<string> list = null;
                // A "C" row starts a new concept, taking its ID from piece 2, and stores the
                // previous concept's list. Each "~t" row adds its piece 3 to the current list. For
                // example, "C^A", "~t^x^t1", "~t^x^t2", "C^B", "~t^y^t3" give A = [t1, t2] and B =
                // [t3].
                for (int ii = 0; ii < results.Count; ii++)
                {
                    if (results[ii].StartsWith("C"))
                    {
                        var conceptDescID = results[ii].Piece("^", 2);
                        if (id != "XXX" && list != null)
                        {
                            if (!dic.Keys.Contains(id))
                            {
                                dic.Add(id, list.ToArray());
                                _icdSemanticsCache.Add(id, list.ToArray());
                            }
                            
                            list = null;
                        }
                        id = conceptDescID;
                    }
                    else if (results[ii].StartsWith("~t"))
                    {
                        if (list == null)
                        {
                            list = new List<string>();
                            list.Add(results[ii].Piece("^", 3));
                        }
                        else
                        {
                            list.Add(results[ii].Piece("^", 3));
                        }
                    }
                    // The last concept has no following "C" row to trigger its store, so it is
                    // stored once the final row has been handled.
                    if (ii == results.Count - 1)
                    {
                        if (list != null)
                        {
                            dic.Add(id, list.ToArray());
                            _icdSemanticsCache.Add(id, list.ToArray());
                        }
                    }
                }
            }
            if (dic.Count != conceptIDs.Length)
            {
                // retrieval is a deferred query, so here it runs again against the now-updated
                // cache. Except therefore keeps every requested ID that is now cached, and the
                // ContainsKey check drops IDs already in dic, which leaves the IDs that were
                // cached before this call.
                var toAdd = (conceptIDs.Except(retrieval)).Where(x => !dic.ContainsKey(x));
                foreach (var i in toAdd)
                {
                    dic.Add(i, _icdSemanticsCache[i]);
                }
            }

            return dic;
        }

        public static ProblemRecord GetProblemRecord(long problemIEN, bool getOBNote = false)
        {

            // Passes "1" to include OB notes and an empty string otherwise, then returns the first
            // parsed record, or null when no rows come back.
            var result = RPCClient.CallList("BGOPROB1 GETONE", problemIEN, getOBNote ? "1" : "");
            var records = result.Where(s => !string.IsNullOrEmpty(s.Trim())).ToList();
            return ProblemRecord.FromRecords(records).FirstOrDefault();
        }

        public static IList<string> GetCarePlanData(long problemIEN, int maxNum)
        {
            // The care-plan data comes from the OB call when IsBEHPovCvg is true, and from the
            // visit-instruction call otherwise.
            return RPCClient.CallList((IsBEHPovCvg) ? "BGOVOB PROBDATA" : "BGOVVI PROBDATA", problemIEN, maxNum);
        }

        /// <summary>
        /// True if this is the BEHPovCvg build of the product
        /// </summary>
        public static bool IsBEHPovCvg { get; set; }

        /// <summary>
        /// Figure out if this is the BEHPOVCVG build of the product
        /// (based on the name of the assembly)
        /// </summary>
        public static bool GetBEHPovCvg { get { return ProductName.ToUpper().Equals("BEHPOVCVG"); } }

        /// <summary>
        /// The simple name of the assembly that contains this class. GetBEHPovCvg compares it in
        /// upper case, so differences in letter case do not matter.
        /// </summary>
        public static string ProductName 
        { get { 
            var asm = typeof(ProblemRepos).Assembly;
            return asm.GetName().Name; 
        }}

        public static List<string> GetProblemDetails(long problemIEN, long patientIEN)
        {
            // Returns the detail rows as a list, without parsing them.
            var result = RPCClient.CallList("BGOPRDD DETAIL", problemIEN, patientIEN);
            return result.ToList();
        }

        public static OperationResult AddProblem(ProblemRecord record)
        {
            // Announces the save, then sends the problem rows, a blank visit IEN when the visit
            // has none, an empty argument and the build flag "1" or "0".
            RefreshManager.NotifySaving(record);
            var recordValues = ProblemRecord.ToRecords(record);
            var recordArray = new string[recordValues.Count];
            recordValues.CopyTo(recordArray, 0);
            var tmpResult = RPCClient.CallString("BGOPROB SET", Context.Patient.Handle, record.IEN, IEN(record.Visit.IEN), recordArray, "", IsBEHPovCvg ? "1" : "0");
            var opResult = GetOperationResult(tmpResult);

            // Get the ICD code if it's blank
            if (string.IsNullOrEmpty(record.ICD) && opResult.StatusOk.HasValue && opResult.StatusOk.Value)
            {
                // opResult.Code is the reply's first piece as an integer; it is used here as the
                // IEN to read the saved problem back so the server-assigned ICD can be copied.
                var problem = GetProblemRecord(opResult.Code);
                if (problem != null) record.ICD = problem.ICD;
                return opResult;
            }
            
            // Cancel if it doesn't make it back from the DB.
            if (opResult.StatusOk.HasValue && opResult.StatusOk.GetValueOrDefault() == false) RefreshManager.CancelSaving(record);
            return opResult;
        }

        public static OperationResult UpdateProblem(ProblemRecord problem)
        {
            RefreshManager.NotifySaving(problem);
            // The order matters. A status other than PersonalHx first clears the flag, and a flag
            // that is still set then forces Inactive. So a PersonalHx problem with the flag set is
            // sent as Inactive, and any other status is sent without the flag.
            if (problem.Status != ProblemStatus.PersonalHx) problem.IsPersonalHistory = false;
            if (problem.IsPersonalHistory) problem.Status = ProblemStatus.Inactive;
            var recordValues = ProblemRecord.ToRecords(problem);
            var recordArray = new string[recordValues.Count];
            recordValues.CopyTo(recordArray, 0);
            var tmpResult = RPCClient.CallString("BGOPROB1 EDIT", Context.Patient.Handle, IEN(problem.IEN), IEN(Context.Encounter.Handle), recordArray);
            var opResult = GetOperationResult(tmpResult);
            // A StatusOk of null counts as failure here and cancels the save notice, unlike the
            // "== false" checks in some other methods.
            if (!opResult.StatusOk.GetValueOrDefault()) RefreshManager.CancelSaving(problem);
            return opResult;
        }

        public static OperationResult DeleteProblem(ProblemRecord record, string deleteType, string otherReason)
        {
            RefreshManager.NotifyDeleting(record);
            // The second piece is "P" for a personal-history problem and empty otherwise, followed
            // by the delete type, the other reason and the problem ID.
            var tmpResult = RPCClient.CallString("BGOPROB DEL", Params(record.IEN.ToString(), record.IsPersonalHistory ? "P" : "",
                                                                       deleteType, otherReason, record.ProblemID));
            var opResult = GetOperationResult(tmpResult);
            if (!opResult.StatusOk.GetValueOrDefault()) RefreshManager.CancelDeleting(record);
            return opResult;
        }

        public static CommentRecord AddCommentRecord(CommentRecord record) {

            RefreshManager.NotifySaving(record);
            // Get the Comment Lines
            var recordValues = CommentRecord.ToRecords(record);
            var recordArray = new string[recordValues.Count];
            recordValues.CopyTo(recordArray, 0);
            // A reply starting with '-' is an error: the save notice is cancelled, the error is
            // shown and an empty CommentRecord is returned. Any other reply is prefixed with "N^"
            // so CommentRecord.FromRecord can parse it.
            var tmpResult = RPCClient.CallString("BGOPRBN SET", recordArray);
            CommentRecord newRecord = new CommentRecord();
            if (tmpResult[0] != '-')
            {
                var res = "N^" + tmpResult;
                newRecord = CommentRecord.FromRecord(res);
            }
            else
            {
                RefreshManager.CancelSaving(record);
                Utility.ShowError(tmpResult, "Error adding Comment");
            }
            return newRecord;
        }

        public static OperationResult DeleteCommentRecord(CommentRecord record)
        {
            RefreshManager.NotifyDeleting(record);
            // The comment is found by problem, facility and comment IEN sent as one "^" row.
            var tmpResult = RPCClient.CallString("BGOPRBN DEL", Params(record.ProblemIEN.ToString(), record.FacilityIEN.ToString(), record.CommentIEN.ToString()));
            var opResult = GetOperationResult(tmpResult);
            if (!opResult.StatusOk.GetValueOrDefault()) RefreshManager.CancelDeleting(record);
            return opResult;
        }

        public static OperationResult AddVisitInstruction(VisitInstruction record)
        {
            // Sends the record IEN as it stands, whereas ReplaceVisitInstruction blanks a
            // non-positive IEN. The last two pieces are empty, and the text lines follow as rows.
            var tmpResult = RPCClient.CallString("BGOVVI SET", Params(record.IEN.ToString(), record.VisitIEN.ToString(), record.ProblemIEN.ToString(),
                                                                      record.PatientIEN.ToString(), "", ""), record.Texts.GetRows());
            return GetOperationResult(tmpResult);
        }

        public static OperationResult AddOBNote(VisitInstruction record)
        {
            // Same row layout as AddVisitInstruction, sent to the OB-note call.
            var tmpResult = RPCClient.CallString("BGOVOB SET", Params(record.IEN.ToString(), record.VisitIEN.ToString(), record.ProblemIEN.ToString(),
                                                                      record.PatientIEN.ToString(), "", ""), record.Texts.GetRows());
            return GetOperationResult(tmpResult);
        }

        public static OperationResult AddCarePlan(PlanningInstruction record)
        {
            // A blank text is refused locally with code -1, so no server call is made.
            if (record.Texts.Value.Length == 0) return new OperationResult(-1, "Cannot add blank Instruction"); 
            // The first row is type, IEN (blank when new), event date and current user. The second
            // row is an empty piece, "A", the current user and the event date. The text lines
            // follow.
            var tmpResult = RPCClient.CallString("BGOCPLAN SET", record.PatientIEN, record.ProblemIEN, 
                                                 Params(record.TypeCh , IEN(record.IEN), DateFunctions.DateToFMDateStr(record.Event), Context.User.Handle.ToString()),
                                                 Params("", "A", Context.User.Handle.ToString(), DateFunctions.DateToFMDateStr(record.Event)),
                                                 record.Texts.GetRows());
            return GetOperationResult(tmpResult);
        }

        public static OperationResult ReactivatePlan(PlanningInstruction record)
        {
            // Same layout as AddCarePlan except that the first row carries the record's provider
            // IEN, and there is no blank-text check.
            var tmpResult = RPCClient.CallString("BGOCPLAN SET", record.PatientIEN, record.ProblemIEN,
                                                 Params(record.TypeCh, IEN(record.IEN), DateFunctions.DateToFMDateStr(record.Event), record.ProviderIEN.ToString()),
                                                 Params("", "A",Context.User.Handle.ToString(), DateFunctions.DateToFMDateStr(record.Event)),
                                                 record.Texts.GetRows());
            return GetOperationResult(tmpResult);
        }

        public static OperationResult LogicalDeleteRestorePlan(PlanningInstruction record)
        {
            // This is the same call and row layout as ReactivatePlan; the server action depends
            // only on what the record holds.
            var tmpResult = RPCClient.CallString("BGOCPLAN SET", record.PatientIEN, record.ProblemIEN,
                                                 Params(record.TypeCh, IEN(record.IEN), DateFunctions.DateToFMDateStr(record.Event), record.ProviderIEN.ToString()),
                                                 Params("", "A", Context.User.Handle.ToString(), DateFunctions.DateToFMDateStr(record.Event)),
                                                 record.Texts.GetRows());
            return GetOperationResult(tmpResult);
        }

        public static OperationResult ReplaceVisitInstruction(VisitInstruction record)
        {
            // Both replace methods refuse a null record or blank text locally with code -1, before
            // any server call.
            if (record == null) return new OperationResult(-1, "Null record");
            if (record.Texts.Value.Length == 0) return new OperationResult(-1, "Cannot replace with a blank Instruction");
            var tmpResult = RPCClient.CallString("BGOVVI SET", Params(IEN(record.IEN), record.VisitIEN.ToString(), record.ProblemIEN.ToString(),
                                                 record.PatientIEN.ToString(), "", ""), record.Texts.GetRows());
            return GetOperationResult(tmpResult);
        }

        public static OperationResult ReplaceOBNote(VisitInstruction record) {
            if (record == null) return new OperationResult(-1, "Null record");
            if (record.Texts.Value.Length == 0) return new OperationResult(-1, "Cannot replace with a blank OB Note");
            var tmpResult = RPCClient.CallString("BGOVOB SET", Params(IEN(record.IEN), record.VisitIEN.ToString(), record.ProblemIEN.ToString(),
                record.PatientIEN.ToString(), "", ""), record.Texts.GetRows());
            return GetOperationResult(tmpResult);
        }

        public static OperationResult ReplaceCarePlan(PlanningInstruction record, long oldIEN)
        {
            // Same guards as ReplaceVisitInstruction; the old IEN is added as a fifth piece of the
            // second row.
            if (record == null) return new OperationResult(-1, "Null record");
            if (record.Texts.Value.Length == 0) return new OperationResult(-1, "Cannot replace with a blank Instruction");
            // Planning Instruction ^ OldIen is the CarePlan being replaced with text edited
            var tmpResult = RPCClient.CallString("BGOCPLAN SET", record.PatientIEN, record.ProblemIEN, 
                                                 Params(record.TypeCh, IEN(record.IEN), DateFunctions.DateToFMDateStr(record.Event), record.ProviderIEN.ToString()),
                                                 Params("", "A", Context.User.Handle.ToString(), DateFunctions.DateToFMDateStr(record.Event), oldIEN.ToString()),
                                                 record.Texts.GetRows());
 
            return GetOperationResult(tmpResult);
        }

        /// <summary>
        /// Turns zero or negative IENs into an empty string, which the callers here send in place
        /// of a missing IEN. For example, 0 gives "" and 42 gives "42".
        /// </summary>
        private static string IEN(long ien)
        {
            return ien <= 0 ? "" : ien.ToString();
        }

        public static OperationResult SignInstruction(InstructionType type, long iIEN)
        {
            // VisitIns selects the visit-instruction call prefix; every other InstructionType
            // selects the care-plan prefix.
            var rpcPrefix = type == InstructionType.VisitIns ? "BGOVVI" : "BGOCPLAN";
            var tmpResult = RPCClient.CallString(rpcPrefix + " SIGN", iIEN, Context.User.Handle);
            return GetOperationResult(tmpResult);
        }

        public static OperationResult SignOBNote(long iIEN)
        {
            var tmpResult = RPCClient.CallString("BGOVOB SIGN", iIEN, Context.User.Handle);
            return GetOperationResult(tmpResult);
        }

        public static OperationResult DeleteInstruction(InstructionType type, long instrIEN)
        {
            // Uses the same prefix choice as SignInstruction, here for the delete call.
            var rpcPrefix = type == InstructionType.VisitIns ? "BGOVVI" : "BGOCPLAN";
            var tmpResult = RPCClient.CallString(rpcPrefix + " DEL", instrIEN);
            return GetOperationResult(tmpResult);
        }

        public static OperationResult DeleteOBNote(VisitInstruction obNote)
        {
            var tmpResult = RPCClient.CallString("BGOVOB DEL", obNote.IEN);
            return GetOperationResult(tmpResult);
        }

        public static OperationResult SetCarePlanEnteredInError(PlanningInstruction record, string reason, string otherReason)
        {
            // The three entered-in-error methods send "IEN^reason^otherReason" to the call for
            // their record kind.
            var tmpResult = RPCClient.CallString("BGOCPLAN EIE", Params(record.IEN.ToString(), reason, otherReason));
            return GetOperationResult(tmpResult);
        }

        public static OperationResult SetVisitInstructionEnteredInError(VisitInstruction record, string reason, string otherReason)
        {
            var tmpResult = RPCClient.CallString("BGOVVI EIE", Params(record.IEN.ToString(), reason, otherReason));
            return GetOperationResult(tmpResult);
        }

        public static OperationResult SetOBNoteEnteredInError(VisitInstruction record, string reason, string otherReason)
        {
            var tmpResult = RPCClient.CallString("BGOVOB EIE", Params(record.IEN.ToString(), reason, otherReason));
            return GetOperationResult(tmpResult);
        }

        public static bool ProviderCanDelete(InstructionType type, long cpIen, long provIen)
        {
            // Returns true only when the reply is exactly "1"; any other reply, including an
            // error, gives false.
            var rpcPrefix = type == InstructionType.VisitIns ? "BGOVVI" : "BGOCPLAN";
            var tmpResult = RPCClient.CallString(rpcPrefix + " OKDEL", cpIen, provIen);
            return tmpResult == "1";
        }

        public static OperationResult ChangeCarePlanStatus(PlanningInstruction record, string status, string comment)
        {
            // The status and comment are sent as separate arguments, not joined with "^".
            var tmpResult = RPCClient.CallString("BGOCPLAN UPSTAT", record.IEN, record.ProblemIEN, status, comment);
            return GetOperationResult(tmpResult);
        }

        public static string GetCombinedICD(ProblemRecord problem, bool padResults = true)
        {
            // If problem has a snomed concept and description, but not icd code, return the unmapped icd code
            if (string.IsNullOrEmpty(problem.ICD)) {
                var result = "";
                if (!String.IsNullOrEmpty(problem.SNOMEDConceptID) && !String.IsNullOrEmpty(problem.SNOMEDDescID))
                    result = ".9999";
                return result;
            }
            // An ICD that already contains "|" is returned as it is, so an already combined value
            // is not combined twice.
            if (problem.ICD.Contains("|")) return problem.ICD;
            // For example, ICD "J45" with AdditionalICD "E11" gives "J45 | E11", or "J45|E11" when
            // padResults is false, which is the form SetAsPOV sends to the server.
            if (!String.IsNullOrEmpty(problem.AdditionalICD)) return problem.ICD + (padResults ? " | " : "|") + problem.AdditionalICD;
            return problem.ICD;
        }
        
        #region Generic Code

        public static StringId EMGetCPTCode(int visitIEN, int patientIEN)
        {
            StringId cpt = null;
            // Asks for the visit's "MEDICAL" CPT rows, leaving the second piece of the request
            // empty.
            List<string> cptRes = RPCClient.CallList("BGOVCPT GET", Params(patientIEN.ToString(), String.Empty, visitIEN.ToString(), "MEDICAL")).ToList();
            if (cptRes.Count > 0)
            {
                // A first row starting with "-" is shown as an error and null is returned.
                // Otherwise the last row's pieces 4 and 11 make up the result, and no rows at all
                // also give null.
                if (cptRes[0].StartsWith("-")) { Utility.ShowError("EMGetCPTCode error: " + cptRes[0].Piece("^", 1) + "  Message: " + cptRes[0].Piece("^", 2), "EMGetCPTCode error"); }
                else { cpt = new StringId(cptRes.Last().Piece("^", 4), cptRes.Last().Piece("^", 11)); }
            }
            return cpt;
        }
        
        public static string EMGetCPTLongName(string cptCode)
        {
            return RPCClient.CallString("BGOCPTPR GETLNAME", cptCode);
        }

        /// <summary>
        /// Deletes the original CPT first, and saves the new code only if that delete succeeded or
        /// there was none to delete. A failed delete returns the delete result. The method returns
        /// null when there is no original IEN and no new code.
        /// </summary>
        public static OperationResult EMSaveCPTCode(int visitIEN, string cptCode, int patientIEN, string originalCPTIEN)
        {
            OperationResult opResult = null;
            // Delete Old
            bool saveNew = true;
            if (!string.IsNullOrEmpty(originalCPTIEN))
            {
                opResult = GetOperationResult(RPCClient.CallString("BGOVCPT DEL", originalCPTIEN));
                if (opResult.StatusOk.HasValue)
                    saveNew = opResult.StatusOk.Value;
            }

            // Save New CPT
            if (saveNew && !string.IsNullOrEmpty(cptCode))
            {
                opResult = GetOperationResult(RPCClient.CallString("BGOVCPT SET", 
                                Params(visitIEN.ToString(), 
                                cptCode, 
                                patientIEN.ToString())));
            }

            return opResult;
        }

        /// <summary>
        /// The request is "PROVIDER|BGOZ CAC|BGOZ VIEW ONLY|functionKey^disableParam". The first
        /// reply piece holds four "|" flags, and the second holds two "~" fields. SecurityKeys is
        /// used as an unassigned local, so it is a struct, and every one of its fields must be set
        /// here before it can be returned.
        /// </summary>
        public static SecurityKeys CheckSecurity(string sDisableParam = "", string sFunctionKey = "")
        {
            SecurityKeys _sec;
            var result = "PROVIDER|BGOZ CAC|BGOZ VIEW ONLY|" + sFunctionKey + "^" + sDisableParam;
            result = RPCClient.CallString("BGOUTL CHKSEC", result);

            string r1key = result.Piece("^", 1);
            string r2key = result.Piece("^", 2);
            _sec.IsProvider = r1key.Piece("|", 1) == "1";
            _sec.IsCAC = r1key.Piece("|", 2) == "1";
            _sec.IsViewOnly = r1key.Piece("|", 3) == "1";
            // IsEnabled is true when the key flag is "1" or when no function key was asked about.
            _sec.IsEnabled = r1key.Piece("|", 4) == "1" | string.IsNullOrEmpty(sFunctionKey);

            // DisabledForUser is true when the first "~" field is "1" or when no disable parameter
            // was given. DisabledForClass needs both a parameter and a non-empty second field.
            _sec.DisabledForUser = r2key.Piece("~", 1) == "1" | string.IsNullOrEmpty(sDisableParam);
            _sec.DisabledForClass = !string.IsNullOrEmpty(r2key.Piece("~", 2)) && !string.IsNullOrEmpty(sDisableParam);

            return _sec;
        }

        public static ObservableCollection<string> GetInjuryPlaces()
        {
            var injPlace = new ObservableCollection<string>();
            // Returns piece 2 of each reply row in upper case, in reply order.
            var rawData = RPCClient.CallList("BGOUTL3 GETSET", "9000010.07", ".11");
            foreach (string item in rawData)
            {
                injPlace.Add(item.Piece("^", 2).ToUpper());
            }
            return injPlace;
        }

        public static ObservableCollection<string> GetInjuryAssociatedReasons()
        {
            var assocRes = new ObservableCollection<string>();
            // Same handling as GetInjuryPlaces, with a different field argument.
            var rawData = RPCClient.CallList("BGOUTL3 GETSET", "9000010.07", ".07");
            foreach (string item in rawData)
            {
                assocRes.Add(item.Piece("^", 2).ToUpper());
            }
            return assocRes;
        }

        public static List<String> GetFindingHeaders()
        {
            var retVal = new List<String>();

            // Any failure is reported and the list is returned as filled so far, which is empty if
            // the call itself failed.
            try
            {
                var result = RPCClient.CallList("CIAVMRPC GETPARLI", "BGO NORMAL/ABNORMAL");
                retVal.AddRange(result);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("Exception getting Findings Headers", e, "GetFindingHeaders Exception");
            }

            return retVal;
        }

        public static List<String> GetTemplates(string type)
        {
            var retVal = new List<String>();

            try
            {
                // The parameter name is built as "BGO IPL " + type + " TEMPLATE". Failures are
                // reported and an empty or partial list is returned.
                var result = RPCClient.CallList("CIAVMRPC GETPARLI", "BGO IPL " + type + " TEMPLATE", "ALL", "N", Context.User.Handle.ToString());
                retVal.AddRange(result);
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage("Exception processing template list", e, "GetTemplates Exception");
            }

            return retVal;
        }

        public static bool GetIncludeEyeRelated()
        {
           // True only when the system-level value is exactly "1".
           var retVal = RPCClient.CallString("CIAVMRPC GETPAR", "BGO IPL EYE DX", "ALL");
           return retVal == "1";
        }

        public static void SetIncludeEyeRelated(string value)
        {
            // Writes the value at the user level ("USR"), while GetIncludeEyeRelated reads at
            // "ALL".
            RPCClient.CallString("CIAVMRPC SETPAR", "BGO IPL EYE DX", value, "USR" );
        }

        public static string GetCoreTabSettings()
        {
            return RPCClient.CallString("CIAVMRPC GETPAR", "BGO IPL CORE TABS", "ALL");
        }

        public static void SetCoreTabSettings(string settings)
        {
            // Like the eye setting, this is written at the user level and read at "ALL".
            RPCClient.CallString("CIAVMRPC SETPAR", "BGO IPL CORE TABS", settings, "USR");
        }

        public static string GetAppSettings(string setting, string id)
        {
            return RPCClient.CallString("CIAVMRPC GETPAR", "BEH PARAMETER", id, setting);
        }
        public static void SetAppSettings(string setting, string id, string value)
        {
            // The argument order is value, id, setting, which differs from GetAppSettings (id,
            // setting). The reply list is ignored.
            RPCClient.CallList("CIAVMRPC SETPAR", "BEH PARAMETER", value, id, setting);
        }

        private static OperationResult GetOperationResult(string rpcResponse)
        {
            // A null reply counts as success with code 0. Otherwise piece 1 is the code and piece
            // 2, when present, is the message, and the result is a failure only when piece 1
            // starts with "-". For example, "15" gives code 15 and success, and "-1^Bad" gives
            // code -1, message "Bad" and failure.
            if (rpcResponse == null) return new OperationResult(0, "", true);
            if (rpcResponse.PieceCount("^") == 1) return new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0), "", !rpcResponse.Piece("^", 1).StartsWith("-"));
            if (rpcResponse.PieceCount("^") > 1) return new OperationResult(rpcResponse.Piece("^", 1).ToIntDef(0), rpcResponse.Piece("^", 2), !rpcResponse.Piece("^", 1).StartsWith("-"));
            return new OperationResult(0, "", true);
        }
        #endregion

        public static Visit GetVisitIEN(Visit visit, int patientIen)
        {
            // Gets visit IEN and lock status
            try
            {
                // Sends the visit string, the provider's SIEN and "1", and reads the IEN from
                // reply piece 6 and the lock state from piece 8.
                var rs = RPCClient.CallString("BEHOENCX FETCH", patientIen, visit.VisitStr, visit.Provider.SIEN, "1");
                // When piece 6 is not an integer, the visit is returned unchanged, with neither
                // IEN nor lock updated.
                if (int.TryParse(rs.Piece("^", 6).Trim(), out var i))
                {
                    visit.IEN = i;
                    visit.IsLocked = (rs.Piece("^", 8) != "0"); // FALSE if EDIT LOCK contains "0"
                }
            }
            catch (Exception e)
            {
                // Ignore if the visit cannot be retrieved or created
                MessageService.ErrorMessage("CreateVisit failed", e);
            }
            return visit;
        }

        public static string GetFractureHealings(string snomedConceptID)
        {
            // Returns the raw reply for the overload below to parse.
            return RPCClient.CallString("BGOVPOV1 FRAC", snomedConceptID);
        }

        public static ObservableCollection<HealingRecord> GetFractureHealings(string row, out string fractureSummary)
        {
            // Piece 1 is the summary, and piece 2 lists healings separated by ";". For example,
            // "S^a;b" gives summary "S" and three records, "a", "b" and the added NA/Unk entry.
            fractureSummary = row.Piece("^", 1);
            var healingsStr = row.Piece("^", 2);
            var count = healingsStr.PieceCount(";");
            var fractureHealings = new ObservableCollection<HealingRecord>();
            for (var i = 1; i <= count; i++)
            {
                var healingStr = healingsStr.Piece(";", i);
                var healing = new HealingRecord(healingStr);
                fractureHealings.Add(healing);
            }

            // The NA/Unk entry is added only when at least one healing was listed.
            if (count > 0) // If there are records, add an unknown, which is not in the server's list
            {
                var unkHealing = new HealingRecord("NA/Unk|");
                fractureHealings.Add(unkHealing);
            }
            return fractureHealings;
        }


        public static bool GetShowFractureHealings(string snomedConceptID)
        {
            if(!_showFractureHealingsCache.ContainsKey(snomedConceptID)) {
                var results = RPCClient.CallString("BGOVPOV1 FRAC", snomedConceptID);
                // A reply of just "^" means there are no healings to show. The answer is cached
                // per concept ID.
                var show = results != "^";
                _showFractureHealingsCache.Add(snomedConceptID, show);
            }
            return _showFractureHealingsCache[snomedConceptID];
        }

        public static bool GetShowAbNorm(string snomedDescID, string type) {
            // The key is the description ID and type joined with no separator. The result is true
            // only when the reply is "1", and it is cached.
            var key = snomedDescID + type;
            if (!_showAbnormCache.ContainsKey(key)) {
                var results = RPCClient.CallString("BGOVPOV1 QUALLK", snomedDescID, type);
                var show = results == "1";
                _showAbnormCache.Add(key, show);
            }
            return _showAbnormCache[key];
         }

        public static OperationResult SetAsPOVSpecial(NORVOTRO.ViewModel.ProblemViewModel pvm, IList<POVRecord> povs)
        {
            ProblemRecord pr = pvm.Problem;
            bool isPrimary = pvm.IsPrimaryPOV;
            string provider = pvm.POVProviderText;
            string findingConceptID = pr.FindingSNOMEDConceptID;
            string asthmaControl = pr.AsthmaControl;
            InjuryRecord injury = pr.Injury;
            // An empty POV provider, or one still equal to the original provider text, is replaced
            // with the problem's current ProviderText.
            if (String.IsNullOrEmpty(provider)) provider = pr.ProviderText;
            else if (provider == pr.OriginalProviderText) provider = pr.ProviderText; // Original provider not changed


            // An empty POV list is refused with an error message and a failed result, before any
            // save is announced.
            if (!povs.Any())
            {
                Utility.ShowError("Should not be calling this routine since there are no POVs.", "Zero POVs call error");
                return new OperationResult(-1, "Not POVs invalid call to the SetAsPOVSpecial function", false);
            }

            // Every POV is announced as saving, and every one is cancelled below if the single
            // combined call fails.
            foreach (var pov in povs) RefreshManager.NotifySaving(pov);

            string fractureHealingConceptID = null;
            var frac = pvm.SelectedFractureHealing;
            if (frac != null)
            {
                fractureHealingConceptID = pvm.SelectedFractureHealing.SNOMEDConceptID;
            }

            // Take ProblemRecord and produce two rows 
            // the 2nd one to contain Last Updated By, and better time stamp
            // We will pass ProblemRecord and the POV IENS
            // First 3 args in POV record
            var povRow = Params("",
                                Context.Encounter.Handle.ToString(),
                                pr.IEN.ToString(),
                                Context.Patient.Handle.ToString(),
                                provider,
                                pr.SNOMEDDescID,
                                pr.SNOMEDConceptID,
                                "",
                                isPrimary ? "Primary" : "",
                                Context.User.Handle.ToString(),
                                asthmaControl,
                                "",
                                "",
                                fractureHealingConceptID);

            // All POV IENs go in one array with one shared row, so every POV receives the same
            // provider, primary flag, asthma control and fracture healing.
            var povIens = povs.Select(pov => pov.POVIEN.ToString()).ToArray();

            // Qualifier array only contains episodicity, others stored as problem text or dedicated node [.12]
            var episodicityQualifier = pr.Qualifiers.Find(qr => qr.Type == "E");
            var qual = "";
            if (episodicityQualifier != null)
                qual = Params("Q", episodicityQualifier.Type, episodicityQualifier.Term, episodicityQualifier.SNOMEDConceptID, episodicityQualifier.EnteredByIEN.ToString(), episodicityQualifier.EnteredDate, episodicityQualifier.Delete);

            var injurySeg = "";
            if (injury != null)
            {
                // This changes the problem's own injury object, so a "~" place stays blank after
                // the call.
                if (injury.Place == "~") injury.Place = "";
                // "@" passes through as it is, "FIRST VISIT" becomes "First", and any other value,
                // including empty, becomes "Revisit".
                var episodicity = (injury.Episodicity == "@") ? "@" : (injury.Episodicity == "FIRST VISIT") ? "First" : "Revisit";
                // True only when every injury field is "@", and the result sends "@" as the
                // fifth piece of the injury row.
                var onffCondition = (injury.AssociatedWith == "@") && (injury.Code == "@") && (injury.Place == "@") && (injury.Cause == "@") && (injury.Episodicity == "@");
                // The onset is sent as a FileMan date string built from its display text, or empty
                // when there is none.
                var onset = (injury.Onset == null) ? "" : DateFunctions.DateToFMDateStr(injury.Onset.Display, false);
                injurySeg = Params(injury.AssociatedWith, injury.Code, injury.Place, episodicity, (onffCondition) ? "@" : "", onset);
            }

            var result = RPCClient.CallString("BGOVPOV3 EDIT", povRow, povIens, qual, injurySeg, findingConceptID);
            var opResult = GetOperationResult(result);
            if (!opResult.StatusOk.GetValueOrDefault())
            {
                foreach (var pov in povs) RefreshManager.CancelSaving(pov);
            }
            return opResult;
        }

        public static OperationResult SetAsPOV(NORVOTRO.ViewModel.ProblemViewModel pvm, IList<POVRecord> povs)
        {
            // Each POV row is sent in its own call, with rows[0] swapped in each time and the
            // qualifier, injury and finding entries shared across all calls.
            RefreshManager.NotifySaving(pvm, povs);
            // Take ProblemRecord and produce two rows 
            // the 2nd one to contain Last Updated By, and better time stamp
            // We will pass ProblemRecord and the POV IENS

            var rows = new string[4];
            // This updates pvm.POVProviderText itself, using the same fallback rule as
            // SetAsPOVSpecial.
            if (string.IsNullOrEmpty(pvm.POVProviderText)) pvm.POVProviderText = pvm.Problem.ProviderText;
            else if (pvm.POVProviderText == pvm.Problem.OriginalProviderText) pvm.POVProviderText = pvm.Problem.ProviderText; // Original provider not changed
            string fractureHealingConceptID = null;
            var allPovRows = new List<string>();
            // With no POVs, one row is built for the problem's own POVIEN, using the unpadded
            // combined ICD. The fracture healing is sent only when that POV is the active one.
            if (!povs.Any())
            {
                if (pvm.Problem.POVIEN == pvm.ActivePOV.POVIEN)
                {
                    var t = pvm.Problem.FractureHealings.FirstOrDefault(h => h.IsSelected);
                    if (t != null) fractureHealingConceptID = t.SNOMEDConceptID;
                }
                allPovRows.Add(Params(pvm.Problem.POVIEN.ToString(),
                                   Context.Encounter.Handle.ToString(),
                                   pvm.Problem.IEN.ToString(),
                                   Context.Patient.Handle.ToString(),
                                   pvm.POVProviderText,
                                   pvm.Problem.SNOMEDDescID,
                                   pvm.Problem.SNOMEDConceptID,
                                   GetCombinedICD(pvm.Problem, false),
                                   pvm.IsPrimaryPOV ? "Primary" : "",
                                   Context.User.Handle.ToString(),
                                   pvm.Problem.AsthmaControl,
                                   "",
                                   "",
                                   fractureHealingConceptID));
            }
            else
            {
                foreach (var pov in povs)
                {
                    // Reset for each POV so that only the active POV carries the selected healing.
                    // Params writes this "" and the null in the other branch the same way.
                    fractureHealingConceptID = "";
                    if (pov.POVIEN == pvm.ActivePOV.POVIEN)
                    {
                        var t = pvm.Problem.FractureHealings.FirstOrDefault(h => h.IsSelected);
                        if (t != null) fractureHealingConceptID = t.SNOMEDConceptID;
                    }
                    allPovRows.Add(Params(pov.POVIEN.ToString(),
                         Context.Encounter.Handle.ToString(),
                         pvm.Problem.IEN.ToString(),
                         Context.Patient.Handle.ToString(),
                         pvm.POVProviderText,
                         pvm.Problem.SNOMEDDescID,
                         pvm.Problem.SNOMEDConceptID,
                         pov.ICD,
                         pvm.IsPrimaryPOV ? "Primary" : "",
                         Context.User.Handle.ToString(),
                         pov.AsthmaControl,
                         "",
                         "",
                         fractureHealingConceptID));
                }
            }
            // Qualifier array only contains episodicity, others stored as problem text
            var episodicityQualifier = pvm.Problem.Qualifiers.Find(qr => qr.Type == "E");
            rows[1] = (episodicityQualifier == null)
                ? ""
                : Params("Q", episodicityQualifier.Type, episodicityQualifier.Term, episodicityQualifier.SNOMEDConceptID, episodicityQualifier.EnteredByIEN.ToString(), episodicityQualifier.EnteredDate, episodicityQualifier.Delete);

            var injury = pvm.Problem.Injury;
            if (injury != null)
            {
                if (injury.Place == "~") injury.Place = "";
                var episodicity = (injury.Episodicity == "@") ? "@" : (injury.Episodicity == "FIRST VISIT") ? "First" : "Revisit";
                var onffCondition = (injury.AssociatedWith == "@") && (injury.Code == "@") && (injury.Place == "@") && (injury.Cause == "@") && (injury.Episodicity == "@");
                var onset = (injury.Onset == null) ? "" : DateFunctions.DateToFMDateStr(injury.Onset.Display, false);
                rows[2] = Params(injury.AssociatedWith, injury.Code, injury.Place, episodicity, (onffCondition) ? "@" : "", onset);
            }
            rows[3] = pvm.Problem.FindingSNOMEDConceptID;

            // allPovRows always holds at least one row, so at least one call is made and this
            // starting value is always replaced.
            OperationResult opResult = new OperationResult(0, "", true);
            foreach (var povRow in allPovRows)
            {
                rows[0] = povRow;

                var result = RPCClient.CallString("BGOVPOV SET", rows);
                opResult = GetOperationResult(result);
                // Stops at the first failed row. Rows saved before it stay saved, and CancelSaving
                // gets the failing row.
                if (opResult.StatusOk == false)
                {
                    RefreshManager.CancelSaving(pvm, povs, povRow);
                    break;
                }
            }
            return opResult;
        }

        /// <summary>
        /// The int overload converts to string first, so it shares a cache entry with the string
        /// overload for the same ID.
        /// </summary>
        public static string GetCachedValue(string rpcName) { return GetCachedValue(rpcName, new object[] { }); }
        public static string GetCachedValue(string rpcName, int id) { return GetCachedValue(rpcName, new object[] {id.ToString()}); }
        public static string GetCachedValue(string rpcName, string id) { return GetCachedValue(rpcName, new object[] { id }); }
        public static string GetCachedValue(string rpcName, params object[] args)
        {
            var key = rpcName;
            // The key is the RPC name followed by "^" and each argument, with null arguments
            // adding nothing after their "^". For example, ("CIAVMRPC GETPAR", "X", "ALL") gives
            // "CIAVMRPC GETPAR^X^ALL".
            foreach (var arg in args) key += "^" + (arg != null ? arg.ToString() : null);
            // Entries are never removed, so a cached reply lasts for the life of the process.
            if (!CachedValues.ContainsKey(key)) CachedValues.Add(key, RPCClient.CallString(rpcName, args));
            return CachedValues[key];
        }
        private static readonly Dictionary<string, string> CachedValues = new Dictionary<string, string>();


        /// <param name="paramName">The parameter to retrieve</param>
        public static string GetParam(string paramName, bool returnCached = true) {
            // With returnCached false the server is asked directly, and the cache entry is neither
            // read nor updated.
            if (returnCached)
                return GetCachedValue("CIAVMRPC GETPAR", paramName);
            return RPCClient.CallString("CIAVMRPC GETPAR", paramName);
        }

        /// <param name="paramName">The parameter to retrieve</param>
        /// <param name="entity">"ALL" for System, "DIV" for Institution, "LOC" for Hospital, "SRV" for Service, "USR[CL]" for User Class, "PKG" for Package, etc.</param>
        public static string GetParam(string paramName, string entity, int instance = 1, bool returnCached = true) {
            // The instance number is sent as a string, which makes the cache key match a call that
            // passes the same values as text.
            if (returnCached)
                return GetCachedValue("CIAVMRPC GETPAR", paramName, entity, instance.ToString());
            return RPCClient.CallString("CIAVMRPC GETPAR", paramName, entity, instance.ToString());
        }

        /// <param name="paramName">The parameter to retrieve</param>
        /// <param name="entity">"ALL" for System, "DIV" for Institution, "LOC" for Hospital, "SRV" for Service, "USR[CL]" for User Class, "PKG" for Package, etc.</param>
        /// <param name="setting">If provided, returns setting, not value; Use "ALL" for entity if using specific instance (not only places, like packages).</param>
        public static string GetParam(string paramName, string entity, string setting, bool returnCached = true) {
            // Same caching rule as the other GetParam overloads, with a setting in place of an
            // instance number.
            if (returnCached)
                return GetCachedValue("CIAVMRPC GETPAR", paramName, entity, setting);
            return RPCClient.CallString("CIAVMRPC GETPAR", paramName, entity, setting);
        }

        /// <param name="paramName">The parameter to retrieve</param>
        public static IList<string> GetParamList(string paramName) {
            // This list read is never cached.
            return RPCClient.CallList("CIAVMRPC GETPARLI", paramName);
        }


        public static List<LatDupRecord> GetLateralityEquivalents(ProblemRecord problem)
        {
            // CheckProblems
            var rows = RPCClient.CallList("BGOVPOV1 LATCHK", Params(Context.Patient.Handle.ToString(), problem.SNOMEDConceptID, problem.IEN.ToString()));
            if (rows == null) return null;
            var latDups = new List<LatDupRecord>();
            foreach (var row in rows)
            {
                // Each row is parsed with the flag true; CheckForDuplication parses with false.
                var dup = new LatDupRecord(row, true);
                latDups.Add(dup);
            }
            return latDups;
        }

        public static List<LatDupRecord> CheckForDuplication(ProblemRecord problem, long exactMatchIEN = 0)
        {
            // An exact-match IEN of 0 or less is sent as an empty piece.
            var exactMatch = exactMatchIEN > 0 ? exactMatchIEN.ToString() : "";
            var rows = RPCClient.CallList("BGOPROB2 DUPCHK", Params(Context.Patient.Handle.ToString(), problem.SNOMEDConceptID, problem.Laterality, exactMatch));
            if (rows == null) return null;
            var latDups = new List<LatDupRecord>();
            var descOfExactMatch = "";
            var lateralityMatch = false;
            // The order of the rows matters. An "Add" row records its description and, when
            // lateralized, turns on lateralityMatch. Any later "Select/Edit" row then becomes
            // "Select/Replace" and gains " with " plus that description. For example, an Add row
            // "Left knee" followed by a Select/Edit row "Knee" gives "Knee with Left knee".
            foreach (var row in rows)
            {
                var dup = new LatDupRecord(row, false);
                switch (dup.Action)
                {
                    case "Add":
                        descOfExactMatch = dup.Desc;
                        if (dup.Lateralized) lateralityMatch = true;
                        break;
                    case "Select/Edit":
                        if (lateralityMatch)
                        {
                            dup.Action = "Select/Replace";
                            if (descOfExactMatch != "") dup.Desc += " with " + descOfExactMatch;
                        }
                        break;
                    default:
                        break;
                }
                latDups.Add(dup);
            }
            return latDups;
        }

        public static int ResetItemStatuses(long ien)
        {
            // Returns the reply as an integer, or 0 when it is not a number.
            return RPCClient.CallString("BGOSNOP2 UPSTAT", ien).ToIntDef(0);
        }
    }
}
