/*
 * Value type holding six boolean flags. Being a struct, it is copied on assignment.
 */
namespace NORVOTRO.Model.Repository
{
    public struct SecurityKeys
    {
        public bool IsProvider;
        public bool IsCAC;
        public bool IsViewOnly;
        public bool IsEnabled;
        public bool DisabledForUser;
        public bool DisabledForClass;
    }
}
