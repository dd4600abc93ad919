using System.Collections.Generic;
using System.Linq;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// A provider's goal notes, care plans, visit instructions and OB notes of a problem, newest
    /// first.
    /// </summary>
    public class ProviderInfo
    {
        public IList<PlanningInstruction> InUnitGoalNotes { get; private set; } = new List<PlanningInstruction>();
        public IList<PlanningInstruction> InUnitCarePlans { get; private set; } = new List<PlanningInstruction>();
        public IList<VisitInstruction> InUnitVisitInstructions { get; private set; } = new List<VisitInstruction>();
        public IList<VisitInstruction> InUnitOBNotes { get; private set; } = new List<VisitInstruction>();

        /// <summary>The newest instruction of each kind (the same objects).</summary>
        public ProviderInfo Latest()
        {
            return new ProviderInfo
            {
                InUnitGoalNotes = InUnitGoalNotes.Take(1).ToList(),
                InUnitCarePlans = InUnitCarePlans.Take(1).ToList(),
                InUnitVisitInstructions = InUnitVisitInstructions.Take(1).ToList(),
                InUnitOBNotes = InUnitOBNotes.Take(1).ToList()
            };
        }
    }
}
