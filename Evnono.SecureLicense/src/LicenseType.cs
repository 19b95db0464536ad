/*
 * Names a license type and groups the checks and assemblies that belong to it. Both collections
 * are created on first access, and Validate hands the whole decision to the check collection.
 */
using System.ComponentModel;

namespace Evnono.SecureLicense
{
    public class LicenseType
    {
        #region Private Variables

        /// <summary>
        /// Created on first access to LicenseChecks, so callers never get null and an unused type
        /// allocates nothing.
        /// </summary>
        private LicenseCheckCollection _LicenseChecks;
        private LicenseAssemblyCollection _LicenseAssemblies;
        private string _Name = string.Empty;

        #endregion

        #region Constructors

        public LicenseType()
        {
        }

        public LicenseType(string name)
        {
            _Name = name;
        }

        #endregion

        #region Member Methods

        /// <summary>
        /// Returns whatever LicenseCheckCollection.Validate gives for this context. The getter
        /// creates the collection on demand, so this call works even if no checks were ever added.
        /// </summary>
        public bool Validate(LicenseContext context)
        {
            return LicenseChecks.Validate(context);
        }

        #endregion

        #region Member Properties

        public LicenseCheckCollection LicenseChecks
        {
            get
            {
                if (_LicenseChecks == null)
                {
                    _LicenseChecks = new LicenseCheckCollection();
                }
                return _LicenseChecks;
            }
        }

        /// <summary>
        /// Created on demand in the same way as LicenseChecks. The instance is kept, so items added
        /// through it persist.
        /// </summary>
        public LicenseAssemblyCollection LicenseAssemblies
        {
            get
            {
                if (_LicenseAssemblies == null)
                {
                    _LicenseAssemblies = new LicenseAssemblyCollection();
                }
                return _LicenseAssemblies;
            }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        #endregion
    }
}
