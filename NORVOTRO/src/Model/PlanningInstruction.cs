using System;
using System.Collections.Generic;
using NORVOTRO.Model.Const;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A care plan or a goal note for a problem; signed through the e-signature queue once saved.
    /// </summary>
    public class PlanningInstruction : ISignable
    {
        public long IEN { get; set; }
        public long PatientIEN { get; set; }
        public long ProblemIEN { get; set; }
        public long ProviderIEN { get; set; }
        public InstructionType IType { get; set; }
        /// <summary>The server's type code: G for a goal note, C for a care plan.</summary>
        public string TypeCh { get { return IType == InstructionType.GoalNote ? "G" : "C"; } }
        public DateTime Event { get; set; }
        public DateTime EnteredDate { get; set; }
        public long EnteredByIEN { get; set; }
        public WordProcessingField Texts { get; set; } = new WordProcessingField();
        /// <summary>The author's name.</summary>
        public string Author { get; set; }
        public DateTime SignedDate { get; set; }
        /// <summary>A signed instruction is replaced, not changed.</summary>
        public bool IsSigned { get; set; }
        /// <summary>The signed-in user wrote it and the server lets the user delete it (read with the problem's instructions).</summary>
        public bool UserCanDelete { get; set; }

        /// <summary>A copy with a text of its own.</summary>
        public PlanningInstruction Clone()
        {
            var copy = (PlanningInstruction)MemberwiseClone();
            copy.Texts = new WordProcessingField { Value = Texts.Value };
            return copy;
        }

        public bool CanSign()
        {
            return IEN > 0;
        }

        public string SignatureGroupName { get { return IType == InstructionType.GoalNote ? "Goal Note" : "Care Plan"; } }
        public string SignatureUID { get { return IType + ";" + IEN; } }
        public string SignatureText { get { return Texts.Value; } }
        public IEnumerable<int> SignatureGroups { get { return SigGroups.CVG; } }
    }
}
