using System;
using System.Collections.Generic;
using NORVOTRO.Model.Const;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A visit instruction or an OB note for a problem at a visit; signed through the e-signature
    /// queue once saved.
    /// </summary>
    public class VisitInstruction : ISignable
    {
        private readonly InstructionType _type;

        public VisitInstruction(InstructionType type)
        {
            _type = type;
        }

        public long IEN { get; set; }
        public long VisitIEN { get; set; }
        public long ProblemIEN { get; set; }
        public long PatientIEN { get; set; }
        public long ProviderIEN { get; set; }
        public DateTime EnteredDate { get; set; }
        public DateTime VisitDate { get; set; }
        public string Facility { get; set; }
        public string Location { get; set; }
        /// <summary>The author's name.</summary>
        public string ProviderName { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>The signed-in user wrote it and the server lets the user delete it (read with the problem's instructions).</summary>
        public bool UserCanDelete { get; set; }
        public WordProcessingField Texts { get; set; } = new WordProcessingField();

        /// <summary>A copy with a text of its own.</summary>
        public VisitInstruction Clone()
        {
            var copy = (VisitInstruction)MemberwiseClone();
            copy.Texts = new WordProcessingField { Value = Texts.Value };
            return copy;
        }

        public bool CanSign()
        {
            return IEN > 0;
        }

        public string SignatureGroupName { get { return _type == InstructionType.OBNote ? "OB Note" : "Visit Instruction"; } }
        public string SignatureUID { get { return _type + ";" + IEN; } }
        public string SignatureText { get { return Texts.Value; } }
        public IEnumerable<int> SignatureGroups { get { return SigGroups.CVG; } }
    }
}
