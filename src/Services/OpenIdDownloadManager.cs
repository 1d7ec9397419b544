/*
 * Declares a service class with only an empty constructor and no state.
 */
namespace BrilaRa.Services
{
    public class OpenIdDownloadManager
    {
        public OpenIdDownloadManager()
        {
            
        }

    }
}
