/*
 * Plain data holder for one POV entry: its own IEN, the related problem IEN, a primary flag,
 * provider text, an episodicity term and an ICD code. The constructor fills every field, and each
 * property stays freely settable afterwards.
 */
namespace NORVOTRO.Model
{
    public class POV_DTO
    {
        private string problemIEN;
	    private bool isPrimary;
	    private string povIEN;
	    private string episodicityTerm;
	    private string povProviderText;
	    private string iCD;

	    public string ProblemIEN { get => problemIEN; set => problemIEN = value; }
	    public bool IsPrimaryPOV { get => isPrimary; set => isPrimary = value; }
	    public string PovIEN { get => povIEN; set => povIEN = value; }
	    public string EpisodicityTerm { get => episodicityTerm; set => episodicityTerm = value; }
	    public string POVProviderText { get => povProviderText; set => povProviderText = value; }
	    public string ICD { get => iCD; set => iCD = value; }

	    /// <summary>
	    /// The first string becomes PovIEN and the second becomes ProblemIEN, so swapping the two
	    /// arguments still compiles but stores each value in the other's slot.
	    /// </summary>
	    public POV_DTO(string povIEN, string ien, bool isPrimary, string povProviderText, 
                                string episodicityTerm, string icd)
        {
            this.PovIEN = povIEN;
            this.ProblemIEN = ien;
            this.IsPrimaryPOV = isPrimary;
            this.POVProviderText = povProviderText;
            this.EpisodicityTerm = episodicityTerm;
            this.ICD = icd;
        }
    }
}
