/*
 * Hosts manual checks against the service layer as a component: a ServiceAccess sibling component
 * resolved on first use, a call that opens this platform's app-update page in the browser, a login
 * request with dummy credentials whose callbacks do nothing, and a GET request run as a coroutine
 * that logs either the downloaded text or the error.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using UnityEngine;
using UnityEngine.Networking;

namespace QUARALIX.GALVEFEN_App.UnitTests
{
    public class UnitTests : MonoBehaviour
    {
        #region -- Members --

        private ServiceAccess _Service;

        #endregion

        #region -- Properties --

        protected ServiceAccess Service
        {
            get
            {
                // The lookup repeats on every access until a ServiceAccess component exists on
                // this GameObject; after that the cached reference is returned.
                if (_Service == null)
                {
                    _Service = gameObject.GetComponent<ServiceAccess>();
                }
                return _Service;
            }
        }
        #endregion

        #region -- Methods --

        private void Awake()
        {
        }

        private void Start()
        {
        }

        #region -- Updater --
        private void Test_UpdateLink()
        {
            // The address is built by plain concatenation of the configured service base, a fixed
            // path and the numeric platform id.
            Application.OpenURL(Config.ServiceUrl + "/web/AppUpdate/" + Config.PlatformId);
        }
        #endregion

        #region -- ServiceAccess --
        private void Test_ServiceAccess_InvalidLogin()
        {
            Service.RequestLogin("asdf", "asdf", 
                (Session session) => 
                {

                }, 
                (StringTable.Str error, object[] errorParams) => 
                {
                
                });
        }

        private void Test_ServiceAccess_NotSupportedException()
        {
            // GetAsync yields an enumerator that StartCoroutine drives, so both callbacks fire on
            // later frames, not before this method returns.
            StartCoroutine(
                Service.GetAsync(
                    "NotSupportedException", "Test", null, 
                    (DownloadHandler result) => 
                    {
                        Debug.Log("Test_ServiceAccess_NotSupportedException - Result: " + result.text);
                    }, 
                    (StringTable.Str error, object[] errorParams) => 
                    {
                        Debug.Log("Test_ServiceAccess_NotSupportedException - Error: " + error);
                    }
                    )
                );
        }
        #endregion

        #endregion
    }
}
