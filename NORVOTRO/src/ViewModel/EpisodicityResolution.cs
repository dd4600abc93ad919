using System.Collections.Generic;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// The episodicity the user gives a problem's POV, out of the server's episodicity terms.
    /// </summary>
    public class EpisodicityResolution : BaseViewModel
    {
        private QualifierRecord _resolvedEpisodicity;

        public List<QualifierRecord> EREpisodicities { get; private set; } = ProblemRepos.GetStaticEpisodicities();

        public QualifierRecord ResolvedEpisodicity
        {
            get { return _resolvedEpisodicity; }
            set
            {
                _resolvedEpisodicity = value;
                NotifyPropertyChanged("ResolvedEpisodicity");
            }
        }
    }
}
