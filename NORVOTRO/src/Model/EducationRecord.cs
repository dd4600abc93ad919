using System;
using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    /// <summary>
    /// A patient education given at a visit, or an education subtopic to choose from.
    /// </summary>
    public class EducationRecord
    {
        public int IEN { get; set; }
        public int ProblemIEN { get; set; }
        public int VisitIEN { get; set; }
        public int ProviderIEN { get; set; }
        public string ProviderName { get; set; }
        public string Description { get; set; }
        public string EducationType { get; set; }
        public string Topic { get; set; }
        /// <summary>The topic as a reader writes it: "DISEASE PROCESS" is "Disease Process".</summary>
        public string NormalizedTopic { get { return Topic.ToTitleCase(); } }
        public string EdMneumonic { get; set; }
        public string ComprehensionLevel { get; set; }
        public string ReadinessToLearn { get; set; }
        public int PortionOfDuration { get; set; }
        public DateTime EducationDate { get; set; }
        public bool IsSelected { get; set; }
    }
}
