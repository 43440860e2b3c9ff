/*
 * Debug display of AppManager's user-experience counters and rating denial count. Start disables
 * the component when there is no AppManager, so FixedUpdate never runs against a null manager. It
 * also writes the XP delta from Config once. FixedUpdate polls all five counters on the fixed
 * timestep. It rewrites a label only when its value differs from the cached one.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views.Development
{
    public class UserExperienceDisplay : MonoBehaviour
    {
        [SerializeField]
        private Text lblPositiveXP;
        [SerializeField]
        private Text lblPositiveXPConfirmed;
        [SerializeField]
        private Text lblNegativeXP;
        [SerializeField]
        private Text lblNegativeXPConfirmed;
        [SerializeField]
        private Text lblXPDelta;
        [SerializeField]
        private Text lblNoRating;
        private AppManager appManager;
        
        /// <summary>
        /// The caches start at -10, so the first poll fills every label unless a counter is exactly
        /// -10.
        /// </summary>
        private int xpp = -10;
        private int xppc = -10;
        private int xpn = -10;
        private int xpnc = -10;
        private int noRating = -10;

        void Start()
        {
            appManager = AppManager.Instance;
            if (appManager == null)
            {
                // Disabling stops FixedUpdate, which would otherwise dereference the null
                // appManager.
                enabled = false;
                return;
            }
            lblXPDelta.text = "xpd=" + Config.UserXP_Delta;
        }
        void FixedUpdate()
        {
            int _xpp = appManager.PositiveUserExperience;
            int _xppc = appManager.PositiveUserExperienceConfirmed;
            int _xpn = appManager.NegativeUserExperience;
            int _xpnc = appManager.NegativeUserExperienceConfirmed;
            int _noRating = appManager.AppRatingDenialCount;
            if (xpp != _xpp)
            {
                xpp = _xpp;
                lblPositiveXP.text = "xpp=" + xpp;
            }
            if (xppc != _xppc)
            {
                xppc = _xppc;
                lblPositiveXPConfirmed.text = "xppc=" + xppc;
            }
            if (xpn != _xpn)
            {
                xpn = _xpn;
                lblNegativeXP.text = "xpn=" + xpn;
            }
            if (xpnc != _xpnc)
            {
                xpnc = _xpnc;
                lblNegativeXPConfirmed.text = "xpnc=" + xpnc;
            }
            if (noRating != _noRating)
            {
                noRating = _noRating;
                lblNoRating.text = "noRating=" + noRating;
            }
        }
    }
}
