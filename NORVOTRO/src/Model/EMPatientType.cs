/*
 * Distinguishes new from established patients, stored as 0 and 1.
 */
namespace NORVOTRO.Model
{
    public enum EMPatientType
    {
        NewPatient = 0,
        EstablishedPatient = 1,
    }
}
