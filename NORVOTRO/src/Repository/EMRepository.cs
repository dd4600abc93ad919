/*
 * Fetches E&M level-of-service definitions over RPC and turns them into EMLevelOfService objects,
 * kept in a static cache. On first use, GetEMOptions asks BGOVEM GETSL for service levels and
 * picks the line containing "^OFFICE VISIT^". It sends that line's first and third fields to
 * BGOVEM GETDATA and gives the returned lines to EMFactory, which parses each caret-separated
 * record. IsNewPatient is a separate RPC call for the current patient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Model;
using NORVOTRO;
using System.Windows.Threading;

namespace NORVOTRO.Repository {
  public class EMFactory {
    public List<EMLevelOfService> GetLevelsOfService(IEnumerable<string> records) {
      var emOptions = new List<EMLevelOfService>();
      // The first record is skipped, and every later record must parse or the whole call throws.
      foreach (var record in records.Skip(1))
        emOptions.Add(_build(record));
      return emOptions;
    }
    EMLevelOfService _build(string record) {
      var parts = record.Split('^');
      // Fields 0, 1, 3, 4 and 6 are read, so at least seven columns are needed; for example
      // "a^b^c^d^e^f^g" gives ien "g", code "b", description "d", CPT code "e" and name "a".
      if (parts.Length < 7) throw new InvalidOperationException("Could not parse E&M record: not enough columns in input data '" + record + "'");
      var ien = parts[6];
      var code = parts[1];
      var description = parts[3];
      var CPTCode = parts[4];
      var name = parts[0];
      return new EMLevelOfService(ien, code, description, CPTCode, name);
    }
  }

  public static class EMRepository {

    public static EMLevelOfService[] GetEMOptions() {
      // The first call fills the cache, and later calls return the same array without any RPC. If
      // building throws, the field stays null, so the next call tries again.
      return _emCache ?? (_emCache = _buildEMCache());
    }
    public static bool IsNewPatient() {
      return RpcClient.CallBool("BGOUTL FIRVIS", Context.Patient.Handle);
    }
    static EMLevelOfService[] _buildEMCache() {
      var levels = _getEMServiceLevels();
      var officeVisit = levels.FirstOrDefault(x => x.Contains("^OFFICE VISIT^"));
      if (officeVisit == null) throw new InvalidOperationException("E&M: No entry found for 'OFFICE VISIT' service level in results of 'BGOVEM GETSL'.");
      var serviceLevelInfo = officeVisit.Split('^');
      var ien = serviceLevelInfo[0];
      // Field 2 of the office-visit line becomes the second half of the "ien;code" key that
      // _getEMDefinitions sends.
      var code = serviceLevelInfo[2];
      var definitions = _getEMDefinitions(ien, code);
      var emFactory = new EMFactory();
      _emCache = emFactory.GetLevelsOfService(definitions).ToArray();
      return _emCache;
    }
    static IList<string> _getEMServiceLevels() {
      const int type = 0;
      return RpcClient.CallList("BGOVEM GETSL", type);
    }
    static IList<string> _getEMDefinitions(string serviceTypeIen, string serviceLevelIen) {
      return RpcClient.CallList("BGOVEM GETDATA", serviceTypeIen + ";" + serviceLevelIen);
    }
    static EMLevelOfService[] _emCache;
  }
}
