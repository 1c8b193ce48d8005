using Microsoft.Phone.Marketplace;

namespace AppCore
{
    /// <summary>
    /// Base of the app's view models: what every app of the library shares.
    /// </summary>
    public class CoreViewModel
    {
        /// <summary>
        /// True while the app runs on a trial licence from the store.
        /// </summary>
        public bool IsTrial
        {
            get { return new LicenseInformation().IsTrial(); }
        }
    }
}
