/*
 * Instruction kinds. PlanningInstruction sends GoalNote as G and every other kind as C.
 */
namespace NORVOTRO.Model
{
    public enum InstructionType
    {
        None,
        VisitIns,
        CarePlan,
        GoalNote,
        OBNote,
        ProviderText,
    }
}
