using UnityEngine;

public class DelayCauss : MonoBehaviour {

    public void DelayCossMatColor() {
        // Only forwards to PicsEffectMgr.me.CrossAlpha and keeps no state.
        PicsEffectMgr.me.CrossAlpha();
    }
}
