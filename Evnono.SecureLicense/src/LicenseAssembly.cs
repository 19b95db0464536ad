/*
 * Plain data holder for an assembly entry in a license type: a name and a ProtectAllClasses flag.
 * Both are read/write properties with no validation. The name defaults to an empty string and the
 * flag to true.
 */
namespace Evnono.SecureLicense
{
    public class LicenseAssembly
    {
        #region Private Variables

        private string _Name = string.Empty;
        private bool _ProtectAllClasses = true;

        #endregion

        #region Constructors

        public LicenseAssembly()
        { 
        }

        public LicenseAssembly(string name)
        {
            _Name = name;
        }
        #endregion

        #region Member Properties

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public bool ProtectAllClasses
        {
            get { return _ProtectAllClasses; }
            set { _ProtectAllClasses = value; }
        }

        #endregion
    }
}
